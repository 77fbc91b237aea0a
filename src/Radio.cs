/*
 * Drives the station radio by playing clips from an in-memory playlist, or by loading audio files
 * from disk one at a time. Each time the playlist runs out it refills it, switching between a
 * four-clip news block and a shuffled batch of songs. Awake caches the AudioSource and
 * initializes, Start queues the first clip, and Update watches playback to move on. Whenever a new
 * clip starts, each registered RadioSource is told to update so it can copy the clip and position.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

/// <summary>
/// This represents the radio/jukebox in the station.
/// </summary>
/// 
public class Radio : MonoBehaviour
{

	protected AudioSource _audiosource;

	public SongList songList;

	public bool playNews = true;

	public List<AudioClip> intros;
	public List<AudioClip> segues;
	public List<AudioClip> bodies;
	public List<AudioClip> outros;

	public List<AudioClip> playList;
	public List<RadioSource> registeredSources;

	public List<string> radioFiles;
	public List<string> filePlaylist;

	/// <summary>
	/// Last seen playback position in samples. Update treats a drop back to zero after a positive
	/// value as the end of a clip, and RadioSource starts its own copy from this position.
	/// </summary>
	public int songTime = 0;


	public AudioClip clip = null;
	public WWW www;
	protected AudioClip _loadedClip = null;


	/// <summary>
	/// Duplicate sources are ignored, and a new source is synced to the current clip right away.
	/// </summary>
	public void RegisterSource( RadioSource source ) {
		Initialize();
		if ( registeredSources.IndexOf( source ) != -1 ) {
			return;
		}
		registeredSources.Add( source );
		source.UpdateMusic();
	}
	public void UnregisterSource( RadioSource source ) {
		registeredSources.Remove( source );
	}
	
	protected bool _initialized = false;

	public void Start() {
		NextSong();
	}

	public void Awake() {
		_audiosource = GetComponent<AudioSource>();
		_audiosource.ignoreListenerPause = true;
		_audiosource.priority = 0;
		Initialize();
	}

	public void Update() {

		if ( !UseFilePlaylist() ) {
			if ( _audiosource.timeSamples == 0 && songTime > 0 ) {
				NextSong();
			}
			songTime = _audiosource.timeSamples;
		}
		else if ( www != null ) {
			if ( www.isDone ) {
				if ( !string.IsNullOrEmpty( www.error ) ) {
					www.Dispose();
					www = null;
					NextSong();
					return;
				}
				// The previously loaded clip is destroyed before it is replaced.
				if ( _loadedClip != null ) {
					Destroy( _loadedClip );
				}
				clip = www.GetAudioClip( true, false, AudioType.OGGVORBIS );
				_loadedClip = clip;
				_audiosource.clip = clip;
				_audiosource.timeSamples = 0;
				_audiosource.spatialBlend = 0;
				songTime = 0;
				_audiosource.Play();

				foreach ( RadioSource source in registeredSources ) {
					source.UpdateMusic();
				}
				www.Dispose();
				www = null;
			}
			return;
		}
		else {
			// Also moves on when the source has stopped playing, which covers file mode with no
			// load pending.
			if ( (_audiosource.timeSamples == 0 && songTime > 0) || !_audiosource.isPlaying ) {
				NextSong();
			}
			songTime = _audiosource.timeSamples;
		}
	}

	public void NextSong() {
		_audiosource.clip = null;
		if ( PlaylistIsEmpty() ) {
			if ( playNews ) {
				playList = new List<AudioClip>();
				playList.Add( Util.GetRandom<AudioClip>( intros ) );
				playList.Add( Util.GetRandom<AudioClip>( segues ) );
				playList.Add( Util.GetRandom<AudioClip>( bodies ) );
				playList.Add( Util.GetRandom<AudioClip>( outros ) );
			}
			else if ( UseFilePlaylist() ) {
				filePlaylist = new List<string>( radioFiles );
				Util.FastShuffle<string>( filePlaylist );
				// With integers, Random.Range excludes its upper bound, so 2 to 4 entries are
				// dropped from the shuffled copy, but never below 2 left. For example, 10 files
				// leave 6 to 8, and 3 files lose only 1.
				int times_to_remove = UnityEngine.Random.Range( 2, 5 );
				while ( times_to_remove > 0 && filePlaylist.Count > 2 ) {
					times_to_remove--;
					filePlaylist.RemoveAt( 0 );
				}
			}
			else {
				playList = new List<AudioClip>( songList.songs );
				Util.FastShuffle<AudioClip>( playList );
				int times_to_remove = UnityEngine.Random.Range( 2, 5 );
				while ( times_to_remove > 0 && playList.Count > 2 ) {
					times_to_remove--;
					playList.RemoveAt( 0 );
				}
			}
			// Flips after every refill so news and music batches alternate. While it is true, the
			// news block is built even in file mode.
			playNews = !playNews;
		}

		if ( playList.Count > 0 ) {
			clip = playList[ 0 ];
			_audiosource.clip = clip;
			_audiosource.timeSamples = 0;
			_audiosource.spatialBlend = 0;
			songTime = 0;
			_audiosource.Play();
			playList.RemoveAt( 0 );

			foreach ( RadioSource source in registeredSources ) {
				source.UpdateMusic();
			}
		}
		else if ( UseFilePlaylist() && filePlaylist.Count > 0 ) {
			// The load runs asynchronously, and Update picks up the finished request.
			www = new WWW( "file://" + filePlaylist[0] );
			www.threadPriority = ThreadPriority.Low;
			filePlaylist.RemoveAt( 0 );
		}
	}

	//instantiates the song list if it is still a prefab reference.
	public void Initialize() {
		// Both Awake and RegisterSource call this in either order, so the flag keeps it to one
		// run.
		if ( _initialized ) {
			return;
		}

		if ( Util.IsPrefab( songList.gameObject ) ) {
			songList = GameObject.Instantiate<GameObject>( songList.gameObject ).GetComponent<SongList>();
			songList.transform.parent = transform;
			Util.InitializeTransform( songList.gameObject );
		}

		_initialized = true;
	}


	public bool UseFilePlaylist() {
		return radioFiles.Count > 0;
	}

	public bool PlaylistIsEmpty() {
		//if playing radio files..
		if ( UseFilePlaylist() && filePlaylist.Count > 0 ) {
			return false;
		}

		return playList.Count == 0;
	}
}
