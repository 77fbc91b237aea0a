using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// This represents a step in a quest. A quest would have a list of these, and these would play as the player moves from one step to the next.
/// </summary>

public class QuestStep : MonoBehaviour
{
	[TextArea( 5, 10 )]
	public string stepDescription = string.Empty;
	public List<Room> questRooms;
	public bool isFloorReplacement;
	public string floorReplacementTags = string.Empty;

	public bool completeQuestOnStepCompletion;
	/// <summary>
	/// Null ends the chain, so the quest stays on this step after its conditions are met.
	/// </summary>
	public QuestStep nextStep;
}
