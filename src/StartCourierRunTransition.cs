/*
 * Transition that starts a courier run and routes its result. Success ends the conversation, and
 * failure switches to failureTransition.
 */
using UnityEngine;

public class StartCourierRunTransition : BaseTopicTransition
{
	public Topic failureTransition;

	public override void Activate(TopicHandler handler)
	{
		base.Activate(handler);
		// Passes the failure callback first and the success callback second.
		Globals.GetInstance().StartCourierRun(OnFailure, OnSuccess, true);
	}

	public void OnSuccess()
	{
		_handler.Deactivate();
	}

	public override void Deactivate()
	{
		base.Deactivate();
	}

	public void OnFailure()
	{
		_handler.SetTopic(failureTransition);
	}

	public override bool IsValid(TopicHandler handler)
	{
		// Always valid, so it is never skipped.
		return true;
	}
}
