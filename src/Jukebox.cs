/*
 * Plays the cassette items kept in a playlist container as a queue of clips and saves its place.
 * ResetPlaylist collects the cassettes, shuffling them when asked, and LoadCassettes flattens
 * their contents into the clip queue. Update starts the front clip, advances the track time by
 * real time, pops finished clips and refills the queue when it empties. Popup menus change the
 * play mode and volume, and the loot menu edits the container, resetting the playlist when it
 * closes. On load, saved data skips the finished tracks and the time that has passed.
 */
using UnityEngine;
using System.Collections.Generic;

public class Jukebox : Saveable, Interactable {
	public class JukeboxSaveData : SaveableData {
		public Container.InventorySaveData playlistContainer;
		public List<int> playlist;

		public int advancedTracks;
		public float trackTime;
		public double worldTime;

		public bool shuffle;
		public float volume;

		public JukeboxSaveData() : base() {}

		public override void SerializeData(Saveable saveable) {
			base.SerializeData(saveable);
			Jukebox jukebox = saveable as Jukebox;

			// Cassettes are saved as their index in the playlist container, so the current,
			// possibly shuffled, order survives a save; a null list saves as empty.
			playlist = new List<int>();
			if (jukebox._currentCassetteList != null) {
				foreach (CassetteItem item in jukebox._currentCassetteList) {
					playlist.Add(jukebox.playlistContainer.GetIndexOf(item));
				}
			}

			advancedTracks = jukebox._advancedTracks;
			trackTime = jukebox.trackTime;

			// World time at the save is recorded so that loading can add the time that has passed
			// since to the track position.
			worldTime = Globals.GetInstance().GetWorldTime();

			playlistContainer = jukebox.playlistContainer.SerializeData();

			volume = jukebox.source.volume;
			shuffle = jukebox.shuffle;
		}

		public override void DeserializeData(Saveable saveable) {
			base.DeserializeData(saveable);
			// For any other saveable type, only the base data is restored.
			if (!(saveable is Jukebox)) {
				return;
			}
			Jukebox jukebox = saveable as Jukebox;

			jukebox.shuffle = this.shuffle;

			// The container must be restored before the saved indexes are resolved against it
			// below.
			playlistContainer.DeserializeData(jukebox.playlistContainer);

			jukebox.source.volume = this.volume;

			jukebox._currentCassetteList = new List<CassetteItem>();
			foreach (int index in playlist) {
				CassetteItem item = jukebox.playlistContainer.GetItemAt(index) as CassetteItem;
				// Indexes that no longer resolve to a cassette are dropped, so the rebuilt list
				// can be shorter than the saved one.
				if (item != null) {
					jukebox._currentCassetteList.Add(item);
				}
			}
			jukebox.LoadCassettes();

			// Replays the saved number of finished tracks by dropping them from the front, and counts
			// them again so the next save holds them too, stopping early if the queue runs out.
			for (int i = 0; i < advancedTracks; i++) {
				if (jukebox._currentPlaylist.Count == 0) {
					break;
				}
				jukebox._currentPlaylist.RemoveAt(0);
				jukebox._advancedTracks++;
			}

			// Converts the world time elapsed since the save into track seconds; for example, 600
			// world units at a multiplier of 60 adds 10 seconds.
			float virtualTimePassed = (float)(Globals.GetInstance().GetWorldTime() - worldTime)/Globals.GetInstance().worldTimeMultiplier;

			// Clearing the clip makes Update restart the front clip, seeking to the restored time
			// clamped to the clip length.
			jukebox.source.clip = null;
			jukebox.trackTime = trackTime + virtualTimePassed;
		}
	}

	public AudioSource source;
	public bool shuffle;
	public Container playlistContainer;

	/// <summary>
	/// Cassettes in play order. This stays null until the first reset or load, and Update treats
	/// null as not yet set up.
	/// </summary>
	protected List<CassetteItem> _currentCassetteList;
	/// <summary>
	/// Flattened clip queue; element 0 is the playing or next track.
	/// </summary>
	protected List<VoiceClip> _currentPlaylist;

	/// <summary>
	/// Seconds into the front clip, counted in Update rather than read back from the source.
	/// </summary>
	protected float trackTime;
	/// <summary>
	/// Number of clips popped since the last reset, saved so a load can pop the same number again.
	/// </summary>
	protected int _advancedTracks;

	public void Awake() {
		// Keeps the jukebox audible while the audio listener is paused.
		source.ignoreListenerPause = true;
	}

	public override SaveableData CreateSaveableData() {
		return new JukeboxSaveData();
	}

	public string GetInteractText(Player player) {
		return "Interact\nJukebox";
	}

	public bool IsInteractable(Player player) {
		return true;
	}

	public void Update() {
		if (!Globals.GetInstance().GetDungeon().IsLevelStarted()) {
			return;
		}

		if (_currentCassetteList == null) {
			// The first setup waits until the container holds items and no clip is assigned.
			if (playlistContainer.GetActualItemsList().Count > 0 && source.clip == null) {
				ResetPlaylist();
			}
			else {
				return;
			}
		}

		if (source.clip == null && _currentPlaylist.Count > 0) {
			// Resuming seeks to trackTime, clamped so a restored time past the clip's end does not
			// seek beyond it.
			source.clip = _currentPlaylist[0].clip;
			if (source.clip != null) {
				source.time = Mathf.Min(trackTime, source.clip.length);
				source.Play();
			}
		}

		if (source.clip != null) {
			// Real time drives progress; for example, a 180 s clip is popped on the frame
			// trackTime exceeds 180, and the counter resets to 0.
			trackTime += RealTime.deltaTime;
			if (trackTime > source.clip.length) {
				source.clip = null;
				trackTime = 0f;
				_currentPlaylist.RemoveAt(0);
				_advancedTracks++;
			}
		}

		// Once every queued clip has played, the playlist is rebuilt from the container, and it is
		// reshuffled if shuffle is on.
		if (_currentPlaylist.Count == 0 && _currentCassetteList.Count > 0) {
			ResetPlaylist();
		}
	}

	public void OnInteract(Player player) {
		ShowMainMenu(player);
	}

	public void ShowMainMenu(Player player) {
		HUD hud = Globals.GetInstance().GetDungeon().hud;

		PopupManager popup = Globals.GetInstance().popup;

		// Any open popup is closed first so that menus can replace one another.
		if (popup.IsActive()) {
			popup.ClosePopup();
		}

		popup.BeginPopup("Jukebox");
		popup.AddWidget<PopupButton>(string.Empty).SetLabel("Open Playlist").AddCallback(delegate(PopupButton button) {
			OpenPlaylist();
			popup.ClosePopup();
		});
		popup.AddWidget<PopupButton>(string.Empty).SetLabel("Change Playmode").AddCallback(delegate(PopupButton button) {
			popup.ClosePopup();
			OpenPlaymodeMenu(player);
		});
		popup.AddWidget<PopupButton>(string.Empty).SetLabel("Change Volume").AddCallback(delegate(PopupButton button) {
			popup.ClosePopup();
			OpenVolumeMenu(player);
		});
		popup.AddWidget<PopupButton>(string.Empty).SetLabel("Cancel").SetHotkey("Cancel").AddCallback(delegate(PopupButton button) {
			popup.ClosePopup();
		});
		popup.EndPopup();
	}

	public void OpenPlaymodeMenu(Player player) {
		PopupManager popup = Globals.GetInstance().popup;

		if (popup.IsActive()) {
			popup.ClosePopup();
		}

		popup.BeginPopup("Jukebox Playmode");
		popup.AddWidget<PopupButton>(string.Empty).SetLabel("Play In Order").AddCallback(delegate(PopupButton button) {
			Globals.GetInstance().GetDungeon().hud.AddCombatMessage("Jukebox is now playing songs in order.");
			this.shuffle = false;
			// Resetting right away makes the new order start from the first track instead of after
			// the current queue.
			this.ResetPlaylist();
			popup.ClosePopup();
			this.ShowMainMenu(player);
		});
		popup.AddWidget<PopupButton>(string.Empty).SetLabel("Shuffle Order").AddCallback(delegate(PopupButton button) {
			Globals.GetInstance().GetDungeon().hud.AddCombatMessage("Jukebox is now shuffling song order.");
			this.shuffle = true;
			this.ResetPlaylist();
			popup.ClosePopup();
			this.ShowMainMenu(player);
		});
		popup.AddWidget<PopupButton>(string.Empty).SetLabel("Back").SetHotkey("Cancel").AddCallback(delegate(PopupButton button) {
			ShowMainMenu(player);
			popup.ClosePopup();
		});

		popup.EndPopup();
	}

	public void OpenVolumeMenu(Player player) {
		PopupManager popup = Globals.GetInstance().popup;

		if (popup.IsActive()) {
			popup.ClosePopup();
		}

		popup.BeginPopup("Jukebox Volume");
		popup.AddWidget<PopupButton>(string.Empty).SetLabel("100% volume").AddCallback(delegate(PopupButton button) {
			this.source.volume = 1f;
			// ShowMainMenu closes the active popup itself, so volume buttons return to the main
			// menu without an explicit close.
			ShowMainMenu(player);
		});
		popup.AddWidget<PopupButton>(string.Empty).SetLabel("75% volume").AddCallback(delegate(PopupButton button) {
			this.source.volume = 0.75f;
			ShowMainMenu(player);
		});
		popup.AddWidget<PopupButton>(string.Empty).SetLabel("50% volume").AddCallback(delegate(PopupButton button) {
			this.source.volume = 0.5f;
			ShowMainMenu(player);
		});
		popup.AddWidget<PopupButton>(string.Empty).SetLabel("25% volume").AddCallback(delegate(PopupButton button) {
			this.source.volume = 0.25f;
			ShowMainMenu(player);
		});
		popup.AddWidget<PopupButton>(string.Empty).SetLabel("Mute").AddCallback(delegate(PopupButton button) {
			this.source.volume = 0f;
			ShowMainMenu(player);
		});
		popup.AddWidget<PopupButton>(string.Empty).SetLabel("Back").SetHotkey("Cancel").AddCallback(delegate(PopupButton button) {
			ShowMainMenu(player);
			popup.ClosePopup();
		});
		popup.EndPopup();
	}

	/// <summary>
	/// Zeroes progress, then rebuilds the cassette list from the container, skipping non-cassette
	/// items and shuffling if enabled, before reloading the clips.
	/// </summary>
	public void ResetPlaylist() {
		_advancedTracks = 0;
		trackTime = 0;

		if (_currentPlaylist == null) {
			_currentPlaylist = new List<VoiceClip>();
		}
		else {
			_currentPlaylist.Clear();
		}

		List<CassetteItem> cassetteList = new List<CassetteItem>();

		foreach (BaseItem item in playlistContainer.GetActualItemsList()) {
			if (item is CassetteItem) {
				cassetteList.Add(item as CassetteItem);
			}
		}

		if (shuffle) {
			Util.FastShuffle<CassetteItem>(cassetteList);
		}

		_currentCassetteList = cassetteList;

		LoadCassettes();
	}

	public void LoadCassettes() {
		// Builds a fresh queue by concatenating each cassette's contents in list order; clearing
		// the clip makes Update start from the front.
		_currentPlaylist = new List<VoiceClip>();
		foreach (CassetteItem cassetteItem in _currentCassetteList) {
			_currentPlaylist.AddRange(cassetteItem.contents);
		}
		source.clip = null;
	}

	public void OpenPlaylist() {
		Dungeon dungeon = Globals.GetInstance().GetDungeon();
		dungeon.ingameMenu.OpenMenu(dungeon.ingameMenu.lootMenu);

		// The loot menu sorts by index and accepts only items that pass VerifyTransfer, so the
		// container order is the play order.
		dungeon.ingameMenu.lootMenu.verifyItemCallback = this.VerifyTransfer;
		dungeon.ingameMenu.lootMenu.containerList.sortCallbackOverride = dungeon.ingameMenu.lootMenu.containerList.SortByIndex;

		dungeon.ingameMenu.lootMenu.SetOtherContainer(playlistContainer);

		// Subscribes for the close event, which rebuilds the playlist from whatever the player
		// left in the container.
		dungeon.ingameMenu.lootMenu.onClose += OnLootMenuClosed;
	}

	public bool VerifyTransfer(BaseItem item, int count, Container source, Container destination) {
		// Only cassettes may move, whatever the count or direction of the transfer.
		if (item is CassetteItem) {
			return true;
		}
		return false;
	}

	public void OnLootMenuClosed() {
		Dungeon dungeon = Globals.GetInstance().GetDungeon();

		// Unsubscribing here stops the handler from stacking up across repeated openings of the
		// menu.
		dungeon.ingameMenu.lootMenu.onClose -= OnLootMenuClosed;

		ResetPlaylist();
	}

	public void OnTarget(Player player) {}
}
