/*
 * Starts a conversation while the player stays inside this trigger. It does nothing while logic is
 * paused, while the speaker is inactive, or while an enemy speaker has aggro on the player. A
 * nonempty triggeredKey makes it one-shot: the key is added when the topic starts, and once the
 * key exists the trigger disables itself.
 */
using UnityEngine;

public class ConversationTrigger : MonoBehaviour {
	public Topic topic;
	public NPC speaker;
	public GameObject speakerGameObject;
	public string triggeredKey = string.Empty;
	protected Dungeon _dungeon;
	public void Awake() {
		_dungeon = FindObjectOfType<Dungeon>();
	}
	public void OnTriggerStay(Collider other) {
		BaseCharacter character = BaseCharacter.GetCharacterFromCollider(other);
		if (character == null) {
			return;
		}
		if (Globals.GetInstance().GetLogicPaused(false, false)) {
			return;
		}
		if (triggeredKey != string.Empty && Globals.GetInstance().HasKey(triggeredKey)) {
			gameObject.SetActive(false);
			return;
		}
		// speaker takes precedence; otherwise the first TopicActor under speakerGameObject is
		// used.
		TopicActor actor = speaker;
		if (actor == null) {
			actor = speakerGameObject.GetComponentInChildren<TopicActor>();
		}
		if (actor == null) {
			return;
		}
		MonoBehaviour go = actor as MonoBehaviour;
		if (go != null && !go.gameObject.activeInHierarchy) {
			return;
		}
		Player p = Globals.GetInstance().GetPlayer();
		if (Globals.GetInstance().GetPlayer() != null && Globals.GetInstance().GetPlayer().gameObject == other.gameObject) {

			Enemy enemy_actor = actor as Enemy;
			if (enemy_actor != null && enemy_actor.GetAggroValue(p) > 0.0f) {
				return;
			}
			Globals.GetInstance().GetDungeon().conversationTopicHandler.SetTopic(topic, actor, p, 0);
			// An empty triggeredKey leaves no record, so the topic is set again on each stay
			// callback while the player remains inside.
			if (triggeredKey != string.Empty) {
				Globals.GetInstance().AddKey(triggeredKey);
			}
		}
	}
}
