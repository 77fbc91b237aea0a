using UnityEngine;

public class BaseTopicNode : MonoBehaviour
{
	protected TopicHandler _handler;
	protected bool _complete;

	/// <summary>
	/// Nodes signal they are finished here, and the handler reads this through IsComplete.
	/// </summary>
	public void Complete()
	{
		_complete = true;
	}
	
	public bool IsComplete()
	{
		return _complete;
	}
	
	public virtual void Activate(TopicHandler handler)
	{
		// Resets completion so that reactivating a node waits again.
		_complete = false;
		_handler = handler;
	}
	
	public virtual void Deactivate()
	{
		_handler = null;
	}

	public virtual void Think()
	{
	}
	
	// True if player can end associated topic sequence by killing the actor.
	public virtual bool IsSkippable()
	{
		return true;
	}
}
