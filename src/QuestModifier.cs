using UnityEngine;

/// <summary>
/// A quest modifier is a behaviour that gets registered/unregistered any time the player's quest step changes. It's a way to tie in custom behaviours to the quest system.
/// </summary>

public class QuestModifier : MonoBehaviour
{
	/// <summary>
	/// Called when the step this component sits on becomes current or stops being current.
	/// </summary>
	public virtual void Register() { }
	public virtual void Unregister() { }
}
