/*
 * Plays this object's first child topic through the dungeon's scripted-sequence handler each time
 * the level starts.
 */
using UnityEngine;

public class LevelStartTopicHandler : MonoBehaviour
{
	protected Dungeon _dungeon;

	public void Start()
	{
		_dungeon = FindObjectOfType<Dungeon>();
		// Registered in Start, after the scene's Dungeon can be found.
		_dungeon.AddLevelStartCallback(OnLevelStart);
	}

	public void OnLevelStart()
	{
		// Inactive children are included, so the topic object can stay disabled; index 0 is the
		// first one found.
		_dungeon.scriptedSequenceTopicHandler.QueueOrPlayTopic(GetComponentsInChildren<Topic>(true)[0], null, Globals.GetInstance().GetPlayer());
	}

	public void OnDisable()
	{
		if (_dungeon != null)
		{
			// Guarded because OnDisable can run before Start has set the dungeon.
			_dungeon.onLevelStart -= OnLevelStart;
		}
	}
}
