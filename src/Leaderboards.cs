/*
 * Shows and uploads Steam leaderboard scores for daily boards, using coroutines that start a Steam
 * async call and then poll _currentCallStatus each frame until the matching CallResult handler
 * sets Success or Failure. _FindLeaderboard must succeed first, because it stores the _leaderboard
 * handle that every later download or upload uses. _GetScores requests one page into _entries, and
 * the download handler draws it through ShowScores, which builds the entry list and the day and
 * display menu. Deactivate hides everything, releases input focus and fires onDeactivate once.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.UI;
using Steamworks;
using System;

/// <summary>
/// One downloaded row; buildNumber and floor come from the two detail ints stored with each score,
/// in the order _UploadScore writes them.
/// </summary>
[Serializable]
public class LeaderboardEntry {
	public int rank;
	public int score;
	public ulong userId;
	public string userName;
	public int floor;
	public int buildNumber;
}

public class Leaderboards : GameInputReceiver {
	public enum CallStatus {
		InProgress = 0,
		Success,
		Failure
	};

	public enum DisplayStatus {
		Global = 0,
		AroundMe,
		Friends
	}

	public Menu leaderboardList;
	public Menu menu;

	public Text header;

	/// <summary>
	/// Size of each requested page; in Global mode page 1 with 20 per page covers ranks 21 to 40.
	/// </summary>
	public int entriesPerPage = 20;
	public Globals.Callback onDeactivate;

	protected SteamLeaderboard_t _leaderboard;
	protected CallResult<LeaderboardFindResult_t> _leaderboardFindResult;
	protected CallResult<LeaderboardScoresDownloaded_t> _leaderboardScoresDownload;
	protected CallResult<LeaderboardScoresDownloaded_t> _checkUserScoreDownload;
	protected CallResult<LeaderboardScoreUploaded_t> _leaderboardScoreUpload;

	/// <summary>
	/// Day offset from the server's today: 0 is today and -1 is yesterday, matching the day
	/// selector's values.
	/// </summary>
	protected int _currentDate = 0;

	/// <summary>
	/// A single status is shared by every request, so each wait loop only sees the outcome of the
	/// most recently issued call.
	/// </summary>
	protected CallStatus _currentCallStatus;

	protected int _scoreCount;
	protected int _currentPage;
	/// <summary>
	/// Stays -1 when the user has no entry on today's board or a lookup failed.
	/// </summary>
	protected int _lastScore = -1;
	protected int _lastShownScore;

	protected DisplayStatus _currentDisplayStatus = DisplayStatus.AroundMe;

	protected List<LeaderboardEntry> _entries;
	protected bool _active;

	protected PopupSelector _daySelector;
	protected PopupSelector _displaySelector;

	/// <summary>
	/// The CallResult objects are created here once, so each later Set call routes the Steam
	/// completion to its handler; the object then hides itself until Activate.
	/// </summary>
	public void Awake() {
		leaderboardList.Initialize();
		menu.Initialize();

		leaderboardList.onSelectionMovedOffBottom += SelectMenu;
		menu.onSelectionMovedOffTop += SelectLeaderboard;
		leaderboardList.onSelectionMoved += Menu.PlayDefaultSelectionMoveSound;
		menu.onSelectionMoved += Menu.PlayDefaultSelectionMoveSound;

		leaderboardList.gameObject.SetActive(false);

		_leaderboardFindResult = CallResult<LeaderboardFindResult_t>.Create(_OnLeaderboundFound);
		_leaderboardScoresDownload = CallResult<LeaderboardScoresDownloaded_t>.Create(_OnLeaderboardScoresDownloaded);
		_checkUserScoreDownload = CallResult<LeaderboardScoresDownloaded_t>.Create(_OnCheckUserScoreDownloaded);
		_leaderboardScoreUpload = CallResult<LeaderboardScoreUploaded_t>.Create(_OnLeaderboardScoreUpload);

		_entries = new List<LeaderboardEntry>();

		gameObject.SetActive(false);
	}

	public int GetLastScore() {
		return _lastScore;
	}

	/// <summary>
	/// Finds today's board, then downloads only the current user's entry, leaving their score in
	/// _lastScore; failure at either step ends early with _lastScore still -1.
	/// </summary>
	public IEnumerator UpdateLastScore() {
		_lastScore = -1;
		_currentCallStatus = CallStatus.InProgress;
		_FindLeaderboard(Globals.GetInstance().GetLeaderboardName(
			Globals.GetInstance().GetServerToday()
		));
		while(_currentCallStatus == CallStatus.InProgress) {
			yield return 0;
		}
		if(_currentCallStatus == CallStatus.Failure) {
			yield break;
		}

		PopupManager pm = Globals.GetInstance().popup;
		pm.BeginPopup("Leaderboard");
		pm.AddWidget<PopupLabel>().SetLabel("Checking eligibility...");
		pm.EndPopup();

		// Reset before the second request so the loop below waits for _OnCheckUserScoreDownloaded
		// rather than reusing the find result.
		_currentCallStatus = CallStatus.InProgress;

		const int maxUsers = 1;
		CSteamID[] users = new CSteamID[maxUsers];
		users[0] = SteamUser.GetSteamID();
		SteamAPICall_t handleLeaderboardUpload = SteamUserStats.DownloadLeaderboardEntriesForUsers(_leaderboard, users, maxUsers);
		_checkUserScoreDownload.Set(handleLeaderboardUpload);

		while(_currentCallStatus == CallStatus.InProgress) {
			yield return 0;
		}
		if(_currentCallStatus == CallStatus.Failure) {
			yield break;
		}
	}

	public void SelectMenu() {
		// The list's selection is cleared before focus moves, so only one menu shows a selected
		// item.
		leaderboardList.SelectItem(null);
		SetInputFocus(menu);

		// With a joystick an item must be selected explicitly to be navigable; mouse input needs
		// no selection.
		if(GameInput.IsJoystick() && menu.selectableWidgets.Count > 0) {
			menu.SelectItem(menu.selectableWidgets[0]);
		}
	}

	public void SelectLeaderboard() {
		// With no entries focus stays on the menu, since the list has nothing to select.
		if(_entries.Count > 0) {
			menu.SelectItem(null);
			SetInputFocus(leaderboardList);

			if(GameInput.IsJoystick() && leaderboardList.selectableWidgets.Count > 0) {
				// The last widget is chosen because the menu sits below the list and is entered by
				// moving off its bottom.
				leaderboardList.SelectItem(leaderboardList.selectableWidgets[leaderboardList.selectableWidgets.Count-1]);
			}
		}
	}

	/// <summary>
	/// Closes the "Retrieving leaderboard" popup, then reports the result; a found flag of 0 is
	/// treated as failure even when the call itself succeeded.
	/// </summary>
	protected void _OnLeaderboundFound (LeaderboardFindResult_t callback, bool failure) {
		Globals.GetInstance().popup.ClosePopup();
		
		if(failure) {	//Required, this call register failure on ANY server problem...
			_currentCallStatus = CallStatus.Failure;
			
			ShowError("Couldn't retrieve leaderboard!");
			return;
		}
		
		if(callback.m_bLeaderboardFound == 0) {
			ShowError("Leaderboard doesn't exist!");
			_currentCallStatus = CallStatus.Failure;

			return;
		}
		
		_leaderboard = callback.m_hSteamLeaderboard;
		_currentCallStatus = CallStatus.Success;
	}

	protected void _OnCheckUserScoreDownloaded (LeaderboardScoresDownloaded_t callback, bool failure) {
		Globals.GetInstance().popup.ClosePopup();

		if(failure) {
			_currentCallStatus = CallStatus.Failure;
			return;
		}

		// Total number of entries on the board, which ShowScores compares against to decide
		// whether "Next Scores" appears.
		_scoreCount = SteamUserStats.GetLeaderboardEntryCount(_leaderboard);
		// Only one user was requested, so at most one entry is read; if none comes back the loop
		// leaves _lastScore at -1.
		for(int i=0; i<callback.m_cEntryCount; i++) {
			LeaderboardEntry_t entry = new LeaderboardEntry_t();
			const int ScoresPerLeaderboardEntry = 2;
			int[] scores = new int[ScoresPerLeaderboardEntry];

			if(SteamUserStats.GetDownloadedLeaderboardEntry(callback.m_hSteamLeaderboardEntries, i, out entry, scores, ScoresPerLeaderboardEntry)) {
				_lastScore = entry.m_nScore;
			} else {
				Debug.Log("Error reading score");
			}
		}

		_currentCallStatus = CallStatus.Success;
	}

	/// <summary>
	/// Appends to _entries, which _GetScores cleared, then redraws; status is set to Success before
	/// the rows are read.
	/// </summary>
	protected void _OnLeaderboardScoresDownloaded (LeaderboardScoresDownloaded_t callback, bool failure) {
		Globals.GetInstance().popup.ClosePopup();

		if(failure) {
			_currentCallStatus = CallStatus.Failure;
			
			ShowError("Couldn't retrieve scores!");
			return;
		}

		_currentCallStatus = CallStatus.Success;
		
		_scoreCount = SteamUserStats.GetLeaderboardEntryCount(_leaderboard);
		Debug.Log("Score count: "+_scoreCount);
		for(int i=0; i<callback.m_cEntryCount; i++) {
			LeaderboardEntry_t entry = new LeaderboardEntry_t();
			const int ScoresPerLeaderboardEntry = 2;
			int[] scores = new int[ScoresPerLeaderboardEntry];

			if(SteamUserStats.GetDownloadedLeaderboardEntry(callback.m_hSteamLeaderboardEntries, i, out entry, scores, ScoresPerLeaderboardEntry)) {
				LeaderboardEntry new_entry = new LeaderboardEntry();
				new_entry.userName = SteamFriends.GetFriendPersonaName(entry.m_steamIDUser);
				new_entry.userId = entry.m_steamIDUser.m_SteamID;
				new_entry.rank = entry.m_nGlobalRank;
				new_entry.score = entry.m_nScore;
				// Detail 0 is the build number and detail 1 the level, as uploaded by
				// _UploadScore.
				new_entry.buildNumber = scores[0];
				new_entry.floor = scores[1];
				_entries.Add(new_entry);
			} else {
				Debug.Log("Error reading score");
			}
		}

		ShowScores();
	}

	/// <summary>
	/// Activates first because a coroutine can only be started on an active GameObject.
	/// </summary>
	public void UploadScore(string leaderboard_name, int score, int level) {
		if(!_active) {
			Activate();
		}

		StartCoroutine(_UploadScore(leaderboard_name, score, level));
	}

	/// <summary>
	/// Finds the board, uploads with keep-best so a lower score does not replace the stored one,
	/// then shows page 0 around the user.
	/// </summary>
	public IEnumerator _UploadScore(string leaderboard_name, int score, int level) {
		_FindLeaderboard(leaderboard_name);

		while(_currentCallStatus == CallStatus.InProgress) {
			yield return 0;
		}

		if(_currentCallStatus == CallStatus.Failure) {
			Deactivate();
			yield break;
		}

		const int ScoreCount = 2;
		int[] details = new int[ScoreCount];
		details[0] = System.Convert.ToInt32(Globals.GetInstance().buildNumber);
		details[1] = System.Convert.ToInt32(level);

		// Reset before issuing the upload so the wait below waits for _OnLeaderboardScoreUpload.
		_currentCallStatus = CallStatus.InProgress;
		SteamAPICall_t handleScoreUpload = SteamUserStats.UploadLeaderboardScore(
			_leaderboard,
			ELeaderboardUploadScoreMethod.k_ELeaderboardUploadScoreMethodKeepBest,
			score,
			details,
			ScoreCount);
		_leaderboardScoreUpload.Set(handleScoreUpload);

		while(_currentCallStatus == CallStatus.InProgress) {
			yield return 0;
		}

		if(_currentCallStatus == CallStatus.Failure) {
			Deactivate();
			yield break;
		}

		SetDisplayStatus(DisplayStatus.AroundMe);
		_GetScores();
	}

	/// <summary>
	/// Offset is +1 or -1 from the paging buttons; each page is downloaded again rather than
	/// cached.
	/// </summary>
	public void ChangePage(int offset) {
		_currentPage += offset;
		_GetScores();
	}

	/// <summary>
	/// Rebuilds the entry list on every download, but builds the selector menu only while it is
	/// inactive, so the selectors keep their state across page and criteria changes.
	/// </summary>
	public void ShowScores() {
		Debug.Log("Showing scores.");

		leaderboardList.Activate();
		leaderboardList.Clear();

		// On page 0 a 24-high spacer takes the place of the "Previous Scores" button.
		if(_currentPage > 0) {
			leaderboardList.AddWidget<PopupButton>().AddCallback(
				(PopupButton button) => {
					ChangePage(-1);
				}
			).SetLabel("Previous Scores");
		} else {
			leaderboardList.AddWidget<PopupSpacer>().SetHeight(24);
		}

		int maxRank = 0;

		foreach(LeaderboardEntry entry in _entries) {
			leaderboardList.AddWidget<PopupLeaderboardEntry>().SetEntry(entry);
			maxRank = Mathf.Max(entry.rank, maxRank);
		}

		// "Next Scores" appears while the highest shown rank is below the total: with 20 per page
		// and 35 scores, page 0 ends at rank 20, so it shows.
		if(maxRank < _scoreCount) {
			leaderboardList.AddWidget<PopupButton>().AddCallback(
				(PopupButton button) => {
					ChangePage(1);
				}
			).SetLabel("Next Scores");
		}

		leaderboardList.FinalizeMenu();

		// Header date is server today plus the offset, so -1 shows yesterday's date.
		System.DateTime date = Globals.GetInstance().GetServerToday().AddDays(_currentDate);
		header.text = "Courier Run: " + date.Month + "/" + date.Day + "/" + date.Year;

		leaderboardList.gameObject.SetActive(true);
		menu.gameObject.SetActive(true);

		// Deactivate deactivates the menu, so reopening the leaderboard rebuilds it with fresh
		// selectors.
		if(!menu.IsActive()) {
			menu.Activate();
			menu.Clear();

			List<PopupSelector.Option> day_options = new List<PopupSelector.Option>();
			day_options.Add(new PopupSelector.Option("Today", 0));
			day_options.Add(new PopupSelector.Option("Yesterday", -1));

			List<PopupSelector.Option> display_options = new List<PopupSelector.Option>();
			display_options.Add(new PopupSelector.Option("Everyone", DisplayStatus.Global));
			display_options.Add(new PopupSelector.Option("Me", DisplayStatus.AroundMe));
			display_options.Add(new PopupSelector.Option("Friends", DisplayStatus.Friends));

			// Selector values are int day offsets and DisplayStatus values; OnCriteriaChanged
			// casts them back.
			_daySelector = menu.AddWidget<PopupSelector>()
				.SetOptions(day_options)
				.SelectOptionByValue(_currentDate)
				.AddCallback(OnCriteriaChanged);
			_displaySelector = menu.AddWidget<PopupSelector>()
				.SetOptions(display_options)
				.SelectOptionByValue(_currentDisplayStatus)
				.AddCallback(OnCriteriaChanged);

			menu.AddWidget<PopupSpacer>();

			menu.AddWidget<PopupButton>()
				.AddCallback(
					(PopupButton button) => {
						Globals.GetInstance().PlayGlobalSound(Globals.GetInstance().closePopupSound, "menu");
	
						Deactivate();
				})
				.SetLabel("Close");

			menu.FinalizeMenu();
		}
		Globals.GetInstance().PlayGlobalSound(Globals.GetInstance().openPopupSound, "menu");

		SetInputFocus(menu);
		menu.SelectIfJoystick();
	}

	/// <summary>
	/// Either selector change reads both selectors, resets the page through SetDisplayStatus and
	/// reloads the board named after the chosen day.
	/// </summary>
	public void OnCriteriaChanged(PopupSelector selector) {
		SetDisplayStatus((DisplayStatus)_displaySelector.GetValue());

		_currentDate = (int)_daySelector.GetValue();
		StartCoroutine(
			_ShowLeaderboards(
				Globals.GetInstance().GetLeaderboardName(
					Globals.GetInstance().GetServerToday().AddDays(_currentDate)
				)
			)
		);
	}

	/// <summary>
	/// Opens a progress popup that the find handler closes, then finds or creates a descending
	/// numeric board; status is set before Set so the wait loops see this call's result.
	/// </summary>
	protected void _FindLeaderboard(string leaderboard_name) {
		PopupManager pm = Globals.GetInstance().popup;
		pm.BeginPopup("Leaderboard");
		pm.AddWidget<PopupLabel>().SetLabel("Retrieving leaderboard...");
		pm.EndPopup();

		SteamAPICall_t handle = SteamUserStats.FindOrCreateLeaderboard(leaderboard_name, ELeaderboardSortMethod.k_ELeaderboardSortMethodDescending, ELeaderboardDisplayType.k_ELeaderboardDisplayTypeNumeric);
		_currentCallStatus = CallStatus.InProgress;
		_leaderboardFindResult.Set(handle);

		_scoreCount = 0;
	}

	/// <summary>
	/// Page resets on every mode change because the same page index means a different range in each
	/// mode.
	/// </summary>
	public void SetDisplayStatus(DisplayStatus new_status) {
		_currentDisplayStatus = new_status;
		_currentPage = 0;
	}

	/// <summary>
	/// Always opens on today's board.
	/// </summary>
	public void ShowLeaderboards(DisplayStatus display_status = DisplayStatus.Global) {
		if(!_active) {
			Activate();
		}

		_currentDate = 0;
		SetDisplayStatus(display_status);
		StartCoroutine(
			_ShowLeaderboards(
				Globals.GetInstance().GetLeaderboardName(Globals.GetInstance().GetServerToday())
			)
		);
	}

	protected IEnumerator _ShowLeaderboards(string leaderboard_name) {
		// The board name comes from the server date, so the time is refreshed first when needed;
		// if the game is still not online the view closes.
		if(Globals.GetInstance().NeedServerTimeUpdate()) {
			yield return Globals.GetInstance().GetTimeFromServer(null);

			if(!Globals.GetInstance().IsOnlineMode()) {
				Deactivate();
				yield break;
			}
		}

		_FindLeaderboard(leaderboard_name);

		while(_currentCallStatus == CallStatus.InProgress) {
			yield return 0;
		}

		if(_currentCallStatus == CallStatus.Failure) {
			Deactivate();
			yield break;
		}

		_GetScores();
	}

	/// <summary>
	/// Repeated calls do nothing while already active.
	/// </summary>
	public void Activate() {
		if(!_active) {
			gameObject.SetActive(true);
			_active = true;
			GameInput.GetInstance().RegisterInputFocusRoot(this);
		}
	}

	public void Deactivate() {
		if(_active) {
			_active = false;
			menu.Deactivate();
			leaderboardList.Deactivate();
			menu.gameObject.SetActive(false);
			leaderboardList.gameObject.SetActive(false);
			GameInput.GetInstance().UnregisterInputFocusRoot(this);
			gameObject.SetActive(false);

			if(onDeactivate != null) {
				onDeactivate();
			}
			
			// Cleared after running so the callback fires for one deactivation only.
			onDeactivate = null;
		}
	}

	public bool IsActive() {
		return _active;
	}

	/// <summary>
	/// Global mode asks for ranks page*n+1 to (page+1)*n, e.g. 1 to 20 for page 0 with n of 20.
	/// </summary>
	protected void _GetScores() {
		_entries.Clear();

		PopupManager pm = Globals.GetInstance().popup;
		pm.BeginPopup("Leaderboard");
		pm.AddWidget<PopupLabel>().SetLabel("Getting scores...");
		pm.EndPopup();

		//Parameters for the request
		ELeaderboardDataRequest dataRequest = ELeaderboardDataRequest.k_ELeaderboardDataRequestGlobal;
		int minRange = _currentPage * entriesPerPage + 1;
		int maxRange = (_currentPage + 1) * entriesPerPage;

		if(_currentDisplayStatus == DisplayStatus.AroundMe) {
			dataRequest = ELeaderboardDataRequest.k_ELeaderboardDataRequestGlobalAroundUser;
			// Around-me offsets are relative to the user: with n of 20 page 0 spans -10 to 9, 20
			// rows, and page 1 spans 10 to 29.
			minRange = -Mathf.CeilToInt((entriesPerPage - 1) / 2f) + (_currentPage * entriesPerPage);
			maxRange = Mathf.FloorToInt((entriesPerPage - 1) / 2f) + (_currentPage * entriesPerPage);
		} else if(_currentDisplayStatus == DisplayStatus.Global) {
			dataRequest = ELeaderboardDataRequest.k_ELeaderboardDataRequestGlobal;
		} else if(_currentDisplayStatus == DisplayStatus.Friends) {
			dataRequest = ELeaderboardDataRequest.k_ELeaderboardDataRequestFriends;
		}
		_lastShownScore = maxRange;

		SteamAPICall_t handleLeaderboardDownload = SteamUserStats.DownloadLeaderboardEntries(
			_leaderboard,
			dataRequest,
			minRange,
			maxRange
		);
		// Zeroed until the download handler reads the real count.
		_scoreCount = 0;
		_currentCallStatus = CallStatus.InProgress;
		_leaderboardScoresDownload.Set(handleLeaderboardDownload);
	}

	/// <summary>
	/// Shows its own error popup with an "Okay" button that closes it, and plays the error sound.
	/// </summary>
	protected void ShowError(string error_message) {
		PopupManager pm = Globals.GetInstance().popup;
		Globals.GetInstance().PlayGlobalSound(Globals.GetInstance().errorSound, "notification");

		pm.BeginPopup("Error");
		pm.AddWidget<PopupLabel>().SetLabel(error_message);
		pm.AddWidget<PopupSpacer>();
		pm.AddWidget<PopupButton>().SetAlignment(TextAnchor.UpperRight).SetLabel("Okay").AddCallback((PopupButton button) => {
			pm.ClosePopup();
		});
		pm.EndPopup();
	}

	protected void _OnLeaderboardScoreUpload (LeaderboardScoreUploaded_t callback, bool failure) {
		Globals.GetInstance().popup.ClosePopup();

		// Fails when the call fails or Steam reports the upload itself unsuccessful.
		if(failure || callback.m_bSuccess == 0) {	//Required, this call register failure on ANY server problem...
			_currentCallStatus = CallStatus.Failure;
			
			ShowError("Couldn't upload score!");
			return;
		}

		_currentCallStatus = CallStatus.Success;
	}
}
