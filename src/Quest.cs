/*
 * Holds a quest's steps, found on its own object and on its descendants including inactive ones,
 * and looks them up by object name.
 */
using UnityEngine;
using System.Collections.Generic;

public class Quest : MonoBehaviour
{
	public string questName = string.Empty;
	/// <summary>
	/// Filled on the first GetQuestSteps call and kept out of serialization; steps added after that
	/// are not picked up.
	/// </summary>
	[System.NonSerialized]
	protected List<QuestStep> _questSteps;
	
	public List<QuestStep> GetQuestSteps()
	{
		if (this._questSteps == null)
			this._questSteps = new List<QuestStep>(this.GetComponentsInChildren<QuestStep>(true));
		return this._questSteps;
	}
	
	/// <summary>
	/// Depth-first walk that adds the step on each object before those on its children.
	/// </summary>
	protected static void _GetSteps(GameObject game_object, List<QuestStep> steps_list)
	{
		QuestStep step = game_object.GetComponent<QuestStep>();
		if (step != null)
			steps_list.Add(step);
		foreach (Transform child in game_object.transform)
			Quest._GetSteps(child.gameObject, steps_list);
	}
	
	public QuestStep GetQuestStepByName(string quest_step_name)
	{
		foreach (QuestStep step in this.GetQuestSteps())
			if (step.gameObject.name == quest_step_name)
				return step;
		return null;
	}
}
