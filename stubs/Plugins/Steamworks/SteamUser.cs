// Stand-in for Steamworks.NET (Steamworks), not the real library: the local user, who has a fixed local id and name.
namespace Steamworks
{
	public static class SteamUser
	{
		public static CSteamID GetSteamID()
		{
			return new CSteamID(SteamUserStats.LocalUserId);
		}
	}

	public static class SteamFriends
	{
		public static string GetFriendPersonaName(CSteamID steamIDFriend)
		{
			return (steamIDFriend.m_SteamID == SteamUserStats.LocalUserId) ? "Player" : "[unknown]";
		}
	}
}
