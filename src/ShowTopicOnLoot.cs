using UnityEngine;

/// <summary>
/// Starts one topic when looting of this character's inventory begins and another when it finishes.
/// The handlers are attached in OnEnable and removed in OnDisable. Because of this pairing,
/// disabling and re-enabling the component never leaves duplicate subscriptions.
/// </summary>
public class ShowTopicOnLoot : MonoBehaviour
{
	public GameObject target;
	public Topic onLootingStart;
	public Topic onLootingFinished;
	
	public void OnEnable()
	{
		GetComponent<BaseCharacter>().GetInventory().onLootingStarted += ShowStartTopic;
		GetComponent<BaseCharacter>().GetInventory().onLootingFinished += ShowFinishTopic;
	}
	
	public void ShowStartTopic(Container container)
	{
		Globals.GetInstance().StartTopic(target, onLootingStart, Globals.GetInstance().GetPlayer());
	}
	
	public void ShowFinishTopic(Container container)
	{
		Globals.GetInstance().StartTopic(target, onLootingFinished, Globals.GetInstance().GetPlayer());
	}
	
	public void OnDisable()
	{
		GetComponent<BaseCharacter>().GetInventory().onLootingStarted -= ShowStartTopic;
		GetComponent<BaseCharacter>().GetInventory().onLootingFinished -= ShowFinishTopic;
	}
}
