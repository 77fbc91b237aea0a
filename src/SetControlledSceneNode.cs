/*
 * Dialogue node that sets the global controlled-scene flag and completes.
 */
using UnityEngine;

public class SetControlledSceneNode : BaseTopicNode
{
	public bool isInControlledScene = true;

	public override void Activate(TopicHandler handler)
	{
		Dungeon.isInControlledScene = isInControlledScene;
		Complete();
	}
}
