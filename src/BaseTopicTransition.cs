/*
 * Base for topic transitions that holds the handler while active; IsValid returns false unless
 * overridden, so it never fires by default.
 */
using UnityEngine;

public class BaseTopicTransition : MonoBehaviour
{
	protected TopicHandler _handler;
	
	public virtual void Activate(TopicHandler handler)
	{
		_handler = handler;
	}
	
	public virtual void Deactivate()
	{
		_handler = null;
	}
	
	public virtual bool IsValid(TopicHandler handler)
	{
		return false;
	}

	public virtual void Think()
	{
	}
}
