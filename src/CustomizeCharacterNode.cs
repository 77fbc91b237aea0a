/*
 * Opens the character creator for the player and leaves the node incomplete until the creator
 * deactivates. The callback unsubscribes itself, so the node completes once per activation.
 */
using UnityEngine;

public class CustomizeCharacterNode : BaseTopicNode
{	
	public override void Activate (TopicHandler handler)
	{
		base.Activate(handler);
		
		Dungeon d = Globals.GetInstance().GetDungeon();
		
		d.characterCreator.Activate(Globals.GetInstance().GetPlayer());
		d.characterCreator.onDeactivated += OnDeactivated;
	}
	
	public void OnDeactivated()
	{
		Globals.GetInstance().GetDungeon().characterCreator.onDeactivated -= OnDeactivated;
		Complete();
	}
}
