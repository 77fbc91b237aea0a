/*
 * Turns its GameObject on only while some in-progress quest's current step equals requiredStep.
 * The check runs on each level initialization through a Dungeon callback, which OnDestroy removes.
 */
using UnityEngine;

public class EnableOnQuestStep : MonoBehaviour
{
	public QuestStep requiredStep;

	protected Dungeon _dungeon;

	public void Start()
	{
		_dungeon = Object.FindObjectOfType<Dungeon>();
		_dungeon.AddLevelInitializeCallback(CheckStep);
	}

	public void OnDestroy()
	{
		if (_dungeon != null)
		{
			_dungeon.onLevelInitialize -= CheckStep;
		}
	}

	public void CheckStep()
	{
		foreach (Quest quest in QuestManager.GetInstance().GetInProgressQuests())
		{
			if (QuestManager.GetInstance().GetQuestState(quest).GetCurrentStep() == requiredStep)
			{
				gameObject.SetActive(true);
				return;
			}
		}
		
		gameObject.SetActive(false);
	}
}
