/*
 * Sends away every player companion that has an NPCSaver and reports it once.
 */
using UnityEngine;
using System.Collections.Generic;

public class SendCompanionsHomeNode : BaseTopicNode
{
	public override void Activate(TopicHandler handler)
	{
		base.Activate(handler);
		bool sentHome = false;
		// Iterates a copy because RemoveCompanion changes the companions list, and a List cannot
		// be modified during a foreach over it.
		List<BaseCharacter> copy = new List<BaseCharacter>(Globals.GetInstance().GetPlayer().companions);
		foreach (BaseCharacter companion in copy)
		{
			NPCSaver saver = companion.GetComponent<NPCSaver>();
			if (saver == null)
			{
				// Companions without an NPCSaver stay with the player.
				continue;
			}
			Globals.GetInstance().GetPlayer().RemoveCompanion(companion);
			saver.StartGhosting();
			saver.Initialize(Globals.GetInstance().GetDungeon());
			// Each one is ghosted, reinitialized with the current dungeon and moved to the limbo
			// area.
			saver.SetArea("limbo");
			sentHome = true;
		}
		// The message appears only when at least one companion left.
		if (sentHome)
		{
			Globals.GetInstance().GetDungeon().hud.AddCombatMessage("Your companions were sent home.");
		}
		Complete();
	}
}
