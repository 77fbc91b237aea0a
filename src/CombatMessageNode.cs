using UnityEngine;

public class CombatMessageNode : BaseTopicNode
{
	public string text;

	// Overridden from BaseTopicNode
	public override void Activate (TopicHandler handler)
	{
		// Does not call base.Activate, so the node posts the message and completes without the
		// base setup.
		Globals.GetInstance().GetDungeon().hud.AddCombatMessage(text);
		Complete();
	}
}
