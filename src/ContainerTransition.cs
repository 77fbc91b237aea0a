/*
 * Hands a topic off to the in-game loot menu, opened on the assigned container. The transition
 * then waits for the menu to close. Once the close callback has set _finalized, each following
 * Think call switches the handler to the trade topic.
 */
using UnityEngine;

public class ContainerTransition : BaseTopicTransition 
{
	public Topic tradeTopic;
	public Container container;
	protected bool _finalized;
	
	// Overridden from BaseTopicTransition
	// Executes when the transition starts
	public override void Activate(TopicHandler handler)
	{
		base.Activate(handler);

		// Open loot menu
		Dungeon dungeon = Globals.GetInstance().GetDungeon();
		dungeon.ingameMenu.OpenMenu(dungeon.ingameMenu.lootMenu);
		dungeon.ingameMenu.lootMenu.SetOtherContainer(container);
		// Subscribed after the menu opens; the handler removes itself on close, so one activation
		// reacts to one close only.
		dungeon.ingameMenu.lootMenu.onClose += OnLootMenuClosed;
		_finalized = false;
	}
	
	// Delegate
	public override bool IsValid(TopicHandler handler)
	{
		return true;
	}
	
	// Overridden from BaseTopicNode
	public override void Think()
	{
		if(_finalized)
		{
			_handler.SetTopic(tradeTopic);
		}
	}

	public void OnLootMenuClosed()
	{
		Debug.Log ("Loot menu closed.");

		Dungeon dungeon = Globals.GetInstance().GetDungeon();
		// Unsubscribing here stops later loot-menu closes, unrelated to this transition, from
		// finalizing it again.
		dungeon.ingameMenu.lootMenu.onClose -= OnLootMenuClosed;
		_finalized = true;
	}
}
