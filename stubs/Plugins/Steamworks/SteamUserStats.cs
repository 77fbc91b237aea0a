// Stand-in for Steamworks.NET (Steamworks), not the real library: leaderboards and achievements kept in memory for this run; a download returns the scores uploaded so far.
using System.Collections.Generic;
using System.Linq;

namespace Steamworks
{
	public static class SteamUserStats
	{
		internal const ulong LocalUserId = 1;

		class Score
		{
			public CSteamID user;
			public int score;
			public int[] details;
		}

		class Leaderboard
		{
			public string name;
			public ELeaderboardSortMethod sortMethod;
			public List<Score> scores = new List<Score>();
		}

		class DownloadedEntry
		{
			public LeaderboardEntry_t entry;
			public int[] details;
		}

		// Leaderboard handles and entry handles are indexes + 1 into these lists.
		static List<Leaderboard> _leaderboards = new List<Leaderboard>();
		static List<List<DownloadedEntry>> _downloads = new List<List<DownloadedEntry>>();
		static ulong _lastCall;
		static HashSet<string> _achievements = new HashSet<string>();

		public static SteamAPICall_t FindOrCreateLeaderboard(string pchLeaderboardName, ELeaderboardSortMethod eLeaderboardSortMethod, ELeaderboardDisplayType eLeaderboardDisplayType)
		{
			int index = _leaderboards.FindIndex(b => b.name == pchLeaderboardName);
			if (index < 0)
			{
				// The display type is not kept here, while Steam stores it with a board it
				// creates.
				Leaderboard board = new Leaderboard();
				board.name = pchLeaderboardName;
				board.sortMethod = eLeaderboardSortMethod;
				_leaderboards.Add(board);
				index = _leaderboards.Count - 1;
			}

			LeaderboardFindResult_t result = new LeaderboardFindResult_t();
			result.m_hSteamLeaderboard.m_SteamLeaderboard = (ulong)(index + 1);
			result.m_bLeaderboardFound = 1;
			return NewCall(result);
		}

		public static int GetLeaderboardEntryCount(SteamLeaderboard_t hSteamLeaderboard)
		{
			Leaderboard board = GetBoard(hSteamLeaderboard);
			return (board != null) ? board.scores.Count : 0;
		}

		/// <summary>
		/// Global: ranks start..end (1-based). Around the user: start..end relative to the user's
		/// place (nothing if the user has no score). Friends: the user's own score, the only friend
		/// there is.
		/// </summary>
		public static SteamAPICall_t DownloadLeaderboardEntries(SteamLeaderboard_t hSteamLeaderboard, ELeaderboardDataRequest eLeaderboardDataRequest, int nRangeStart, int nRangeEnd)
		{
			Leaderboard board = GetBoard(hSteamLeaderboard);
			List<int> ranks = new List<int>();
			if (board != null)
			{
				int user_index = board.scores.FindIndex(s => s.user.m_SteamID == LocalUserId);
				if (eLeaderboardDataRequest == ELeaderboardDataRequest.k_ELeaderboardDataRequestGlobal)
				{
					for (int i = nRangeStart - 1; i < nRangeEnd; i++)
					{
						ranks.Add(i);
					}
				}
				else if (eLeaderboardDataRequest == ELeaderboardDataRequest.k_ELeaderboardDataRequestGlobalAroundUser)
				{
					if (user_index >= 0)
					{
						for (int i = user_index + nRangeStart; i <= user_index + nRangeEnd; i++)
						{
							ranks.Add(i);
						}
					}
				}
				else if (user_index >= 0)
				{
					ranks.Add(user_index);
				}
			}
			return Download(board, ranks);
		}

		public static SteamAPICall_t DownloadLeaderboardEntriesForUsers(SteamLeaderboard_t hSteamLeaderboard, CSteamID[] prgUsers, int cUsers)
		{
			Leaderboard board = GetBoard(hSteamLeaderboard);
			List<int> ranks = new List<int>();
			if (board != null)
			{
				for (int i = 0; i < board.scores.Count; i++)
				{
					for (int u = 0; u < cUsers; u++)
					{
						if (board.scores[i].user.m_SteamID == prgUsers[u].m_SteamID)
						{
							ranks.Add(i);
						}
					}
				}
			}
			return Download(board, ranks);
		}

		public static bool GetDownloadedLeaderboardEntry(SteamLeaderboardEntries_t hSteamLeaderboardEntries, int index, out LeaderboardEntry_t pLeaderboardEntry, int[] pDetails, int cDetailsMax)
		{
			pLeaderboardEntry = new LeaderboardEntry_t();
			int download_index = (int)hSteamLeaderboardEntries.m_SteamLeaderboardEntries - 1;
			if (download_index < 0 || download_index >= _downloads.Count || index < 0 || index >= _downloads[download_index].Count)
			{
				return false;
			}

			DownloadedEntry downloaded = _downloads[download_index][index];
			// m_cDetails stays 0 here because Download never sets it. Steam sets it to the number
			// of details the entry has.
			pLeaderboardEntry = downloaded.entry;
			for (int i = 0; i < cDetailsMax && i < downloaded.details.Length && pDetails != null && i < pDetails.Length; i++)
			{
				pDetails[i] = downloaded.details[i];
			}
			return true;
		}

		/// <summary>
		/// Keeps the better of the user's old and new score (higher on a descending board), then
		/// re-ranks the board.
		/// </summary>
		public static SteamAPICall_t UploadLeaderboardScore(SteamLeaderboard_t hSteamLeaderboard, ELeaderboardUploadScoreMethod eLeaderboardUploadScoreMethod, int nScore, int[] pScoreDetails, int cScoreDetailsCount)
		{
			// The upload method is ignored, so the better score always stays. With Steam's
			// ForceUpdate method, the new score replaces the old one even when it is worse.
			Leaderboard board = GetBoard(hSteamLeaderboard);
			LeaderboardScoreUploaded_t result = new LeaderboardScoreUploaded_t();
			if (board != null)
			{
				bool descending = board.sortMethod == ELeaderboardSortMethod.k_ELeaderboardSortMethodDescending;
				Score score = board.scores.Find(s => s.user.m_SteamID == LocalUserId);
				if (score == null)
				{
					score = new Score();
					score.user = SteamUser.GetSteamID();
					score.score = nScore;
					score.details = pScoreDetails.Take(cScoreDetailsCount).ToArray();
					board.scores.Add(score);
				}
				else if (descending ? nScore > score.score : nScore < score.score)
				{
					score.score = nScore;
					score.details = pScoreDetails.Take(cScoreDetailsCount).ToArray();
				}
				// OrderBy is stable: equal scores keep the order they were first uploaded in.
				board.scores = descending ? board.scores.OrderByDescending(s => s.score).ToList() : board.scores.OrderBy(s => s.score).ToList();
				// Only m_bSuccess is set here. Steam's answer also gives the board, the score,
				// whether it changed, and the new and previous global rank.
				result.m_bSuccess = 1;
			}
			return NewCall(result);
		}

		public static bool SetAchievement(string pchName)
		{
			// Any name is accepted and true is returned. Steam returns false for an unknown
			// achievement or before the user's stats have been received.
			_achievements.Add(pchName);
			return true;
		}

		// Nothing to send: achievements are kept in memory for this run.
		public static bool StoreStats()
		{
			return true;
		}

		static Leaderboard GetBoard(SteamLeaderboard_t handle)
		{
			int index = (int)handle.m_SteamLeaderboard - 1;
			return (index >= 0 && index < _leaderboards.Count) ? _leaderboards[index] : null;
		}

		// Copies the listed places of the board into a new downloaded-entries handle.
		static SteamAPICall_t Download(Leaderboard board, List<int> places)
		{
			List<DownloadedEntry> entries = new List<DownloadedEntry>();
			foreach (int place in places)
			{
				if (board == null || place < 0 || place >= board.scores.Count)
				{
					continue;
				}
				DownloadedEntry downloaded = new DownloadedEntry();
				downloaded.entry.m_steamIDUser = board.scores[place].user;
				downloaded.entry.m_nGlobalRank = place + 1;
				downloaded.entry.m_nScore = board.scores[place].score;
				downloaded.details = (int[])board.scores[place].details.Clone();
				entries.Add(downloaded);
			}
			_downloads.Add(entries);

			LeaderboardScoresDownloaded_t result = new LeaderboardScoresDownloaded_t();
			result.m_hSteamLeaderboardEntries.m_SteamLeaderboardEntries = (ulong)_downloads.Count;
			result.m_cEntryCount = entries.Count;
			return NewCall(result);
		}

		static SteamAPICall_t NewCall<T>(T result)
		{
			SteamAPICall_t call = new SteamAPICall_t();
			call.m_SteamAPICall = ++_lastCall;
			CallResult<T>.results[call.m_SteamAPICall] = result;
			return call;
		}
	}
}
