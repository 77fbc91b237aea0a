/*
 * Interactable that is always usable, labels itself with the quest's name and starts that quest
 * through QuestManager on interaction.
 */
using UnityEngine;

// Script for easy quest testing!

public class TestQuestInteractor : MonoBehaviour, Interactable
{
	public Quest quest;
	
	public string GetInteractText(Player player)
	{
		return "Quest Tester: " + quest.questName;
	}
	
	public bool IsInteractable(Player player)
	{
		return true;
	}
	
	public void OnInteract(Player player)
	{
		QuestManager.GetInstance().StartQuest(quest);
	}

	public void OnTarget(Player player)
	{
	}
}
