using UnityEngine;

/// <summary>
/// A reply the player can pick once the topic's nodes are done. Picking it plays choiceTopic; a
/// choice with no topic ends the conversation. Subclasses offer it only under a condition.
/// </summary>
public class TopicChoice : MonoBehaviour
{
	public string choiceText = string.Empty;
	public Topic choiceTopic;

	/// <summary>
	/// Whether the choice is offered to this initiator. A plain choice always is.
	/// </summary>
	public virtual bool IsValid(BaseCharacter initiator)
	{
		return true;
	}
}
