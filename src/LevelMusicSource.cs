/*
 * Loops the dungeon's level music while its level is started and stops it otherwise, re-checking
 * on each scene load and on every level start through a callback registered with the Dungeon.
 */
using UnityEngine;

public class LevelMusicSource : MusicSource {
    protected Dungeon _dungeon;

    public override void OnLevelWasLoaded(int level) {
        if (dungeon != null) {
            dungeon.AddLevelStartCallback(OnLevelStarted);
        }

        UpdateMusic();
    }

    public void OnLevelStarted() {
        UpdateMusic();
    }

	/// <summary>
	/// Looks the Dungeon up lazily and caches it; the search repeats while none is found.
	/// </summary>
	public Dungeon dungeon {
		get {
			if (_dungeon == null) {
				_dungeon = FindObjectOfType<Dungeon>();
			}
			
			return _dungeon;
		}
	}

	protected override void _UpdateMusic() {
		if (dungeon != null) {
			if (dungeon.IsLevelStarted()) {
				// The clip is swapped only when the dungeon's music differs.
				if (GetComponent<AudioSource>().clip != dungeon.GetMusic()) {
					GetComponent<AudioSource>().clip = dungeon.GetMusic();
					GetComponent<AudioSource>().loop = true;
				}
				
				GetComponent<AudioSource>().Play();
			} else {
				GetComponent<AudioSource>().Stop();
			}
		}
	}

	public void Start() {
		OnLevelWasLoaded(Application.loadedLevel);
	}

	public void OnDisable() {
		
	}

	public void OnEnable() {
		
	}
}
