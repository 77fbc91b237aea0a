/*
 * Topic node that raises aggro when reached, in one of three modes chosen by which fields are set:
 * a faction toward the initiator's faction, the assigned enemy toward the initiator, or the
 * current Enemy actor toward the initiator. It then moves straight to the next node rather than
 * marking itself complete.
 */
using UnityEngine;

public class AggroNode : BaseTopicNode
{
	public Enemy character;
	public Faction faction;
	public float modificationAmount;

	public override void Activate(TopicHandler handler)
	{
		base.Activate(handler);
		
		// A set faction takes priority over a set character; when neither is set, the handler's
		// actor is used.
		if(faction != null)
		{
			// Faction mode.
			if(handler.GetInitiator() != null && handler.GetInitiator().GetFaction() != null)
			{
				Globals.GetInstance().ModifyFactionAggro(faction, handler.GetInitiator().GetFaction(), modificationAmount, true);
			}
		}
		else if(character != null)
		{
			// Character to character aggro mode.
			character.AddAggro(handler.GetInitiator(), modificationAmount, true);
			character.SetInCombat(true);
		}
		else
		{
			// Aggro to the person that initiated the conversation.
			if(handler.GetInitiator() != null && handler.GetActor() is Enemy)
			{
				(handler.GetActor() as Enemy).AddAggro(handler.GetInitiator(), modificationAmount, true);
				(handler.GetActor() as Enemy).SetInCombat(true);
			}
		}
		// _handler is assigned in base.Activate, so the base call above must run first.
		_handler.NextNode();
	}
}
