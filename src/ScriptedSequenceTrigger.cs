/*
 * Starts a scripted sequence when the player stays inside this trigger collider while game logic
 * is not paused. OnTriggerStay runs repeatedly, so without triggeredKey the topic is set again on
 * each call. With a key, the first call records it in Globals and the next call finds it and
 * deactivates this object, so the topic isn't started again while that key exists.
 */
using UnityEngine;
using System;

public class ScriptedSequenceTrigger : MonoBehaviour
{
	protected Dungeon _dungeon;
	public Topic topic;
	public string triggeredKey = string.Empty;
	
	public void Awake()
	{
		_dungeon = FindObjectOfType<Dungeon>();
	}
	
	public void OnTriggerStay( Collider other )
	{
		BaseCharacter base_collider = BaseCharacter.GetCharacterFromCollider(other);
		if (base_collider == null)
			return;
		if (Globals.GetInstance().GetLogicPaused(false, false))
			return;
		if (Globals.GetInstance().GetPlayer() != null && Globals.GetInstance().GetPlayer().gameObject == base_collider.gameObject)
		{
			if (!String.IsNullOrEmpty(triggeredKey) && Globals.GetInstance().HasKey(triggeredKey))
			{
				gameObject.SetActive(false);
			}
			else
			{
				Player player = Globals.GetInstance().GetPlayer();
				Globals.GetInstance().GetDungeon().scriptedSequenceTopicHandler.SetTopic( topic, null, player );
				if (!String.IsNullOrEmpty(triggeredKey))
				{
					Globals.GetInstance().AddKey(triggeredKey);
				}
			}
		}
	}
}
