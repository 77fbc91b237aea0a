// Stand-in for Steamworks.NET (Steamworks), not the real library: the handles, result structs and enums of the leaderboard calls.
namespace Steamworks
{
	public struct CSteamID
	{
		public ulong m_SteamID;

		public CSteamID(ulong id)
		{
			m_SteamID = id;
		}
	}

	public struct SteamAPICall_t
	{
		public ulong m_SteamAPICall;
	}

	public struct SteamLeaderboard_t
	{
		public ulong m_SteamLeaderboard;
	}

	public struct SteamLeaderboardEntries_t
	{
		public ulong m_SteamLeaderboardEntries;
	}

	public struct LeaderboardEntry_t
	{
		public CSteamID m_steamIDUser;
		public int m_nGlobalRank;
		public int m_nScore;
	}

	public struct LeaderboardFindResult_t
	{
		public SteamLeaderboard_t m_hSteamLeaderboard;
		public byte m_bLeaderboardFound;
	}

	public struct LeaderboardScoresDownloaded_t
	{
		public SteamLeaderboardEntries_t m_hSteamLeaderboardEntries;
		public int m_cEntryCount;
	}

	/// <summary>
	/// Steamworks.NET's result also gives the leaderboard, score, whether it changed and the new
	/// and previous global rank; here, only success.
	/// </summary>
	public struct LeaderboardScoreUploaded_t
	{
		public byte m_bSuccess;
	}

	public enum ELeaderboardDataRequest
	{
		k_ELeaderboardDataRequestGlobal = 0,
		k_ELeaderboardDataRequestGlobalAroundUser = 1,
		k_ELeaderboardDataRequestFriends = 2
	}

	public enum ELeaderboardSortMethod
	{
		k_ELeaderboardSortMethodDescending = 2
	}

	public enum ELeaderboardDisplayType
	{
		k_ELeaderboardDisplayTypeNumeric = 1
	}

	public enum ELeaderboardUploadScoreMethod
	{
		k_ELeaderboardUploadScoreMethodKeepBest = 1
	}
}
