/*
 * Lets a player start a scripted sequence by interacting. It is always interactable, shows
 * interactText, and passes topic to the current dungeon's topic handler.
 */
using UnityEngine;

public class ScriptedSequenceInteractor : MonoBehaviour, Interactable
{
	public Topic topic;
	public string interactText = "Use";
	
	public string GetInteractText( Player player ) { return interactText; }
	public bool IsInteractable( Player player ) { return true; }
	public void OnInteract( Player player ) { Globals.GetInstance().GetDungeon().scriptedSequenceTopicHandler.SetTopic( topic, null, player ); }
	public void OnTarget( Player player ) { }
}
