/*
 * Shows, hides or flips the active state of a target object according to mode, then advances the
 * handler immediately.
 */
using UnityEngine;

public class GameObjectToggleNode : BaseTopicNode
{	
	public GameObject target;
	public ToggleMode mode;

	public enum ToggleMode
	{
		Toggle,
		Activate,
		Deactivate
	}

	public override void Activate (TopicHandler handler) 
	{
		base.Activate(handler);

		if(mode == ToggleMode.Toggle)
		{
			// Toggle reads the object's own active flag, so the flip ignores whether its parents
			// are active.
			target.SetActive(!target.activeSelf);
		}
		else if(mode == ToggleMode.Deactivate)
		{
			target.SetActive(false);
		}
		else if(mode == ToggleMode.Activate)
		{
			target.SetActive(true);
		}

		_handler.NextNode();
	}
}
