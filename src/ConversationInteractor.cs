/*
 * Lets the player talk to the TopicActor on the actor object, starting the configured topic at
 * index 0 through the dungeon's conversation handler. Interaction is always available.
 */
using UnityEngine;
public class ConversationInteractor : MonoBehaviour, Interactable {
	public GameObject actor;
	protected TopicActor _actor;
	public Topic topic;
	public string interactText = "Talk to";
	public void Awake() {
		_actor = actor.GetComponent<TopicActor>();
	}
	public string GetInteractText(Player player) {
		return interactText + "\n" + (_actor.GetActorName());
	}
	public bool IsInteractable(Player player) {
		return true;
	}
	public void OnInteract(Player player) {
		Globals.GetInstance().GetDungeon().conversationTopicHandler.SetTopic(topic, _actor, player, 0);
	}
	public void OnTarget(Player player) {
	}
}
