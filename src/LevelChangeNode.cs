/*
 * Dialogue node that loads a level and ends the conversation.
 */
using UnityEngine;

public class LevelChangeNode : BaseTopicNode
{
	public string levelName = string.Empty;
	/// <summary>
	/// The default of -1 leaves the global level number unchanged.
	/// </summary>
	public int level = -1;

	public override void Activate(TopicHandler handler)
	{
		base.Activate(handler);
		if (level >= 0)
		{
			Globals.GetInstance().level = level;
		}
		Globals.GetInstance().LoadLevel(levelName, null, true);
		// Ends the handler instead of calling Complete, so no later node runs.
		handler.Deactivate();
	}
}
