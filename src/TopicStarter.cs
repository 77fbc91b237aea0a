/// <summary>
/// Marks an interactable that starts a topic of its own when used (Computer). Nothing asks it for
/// any member: the topic is started through TopicActor.StartTopic.
/// </summary>
public interface TopicStarter
{
}
