using UnityEngine;

/// <summary>
/// Something a topic can be played with: it is named as the speaker, says the lines, and is told
/// when a handler takes it on and lets it go (NPC, NonCharacterNPC, Computer).
/// </summary>
public interface TopicActor
{
	string GetActorName();

	/// <summary>
	/// Plays the topic in the handler this actor belongs with.
	/// </summary>
	void StartTopic(Topic topic, BaseCharacter initiator);

	void OnBecomeActor(TopicHandler handler);

	void OnBecomeNonActor(TopicHandler handler);

	/// <summary>
	/// Says the clip (a null clip stops the current line) and returns how long it takes, in
	/// seconds.
	/// </summary>
	float PlayTopicSound(AudioClip clip, TopicHandler handler = null);
}
