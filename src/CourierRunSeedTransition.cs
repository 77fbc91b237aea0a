/*
 * Routes the handler to one of three topics by means of a coroutine. It first refreshes server
 * time when required. Offline play goes to offlineTransition. Otherwise it waits on the courier
 * run validity check and then picks alreadyAttemptedTransition or successTransition by whether a
 * run may still be attempted.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class CourierRunSeedTransition : BaseTopicTransition 
{
	public Topic successTransition;
	public Topic offlineTransition;
	public Topic alreadyAttemptedTransition;
	
	public override void Activate(TopicHandler handler)
	{
		base.Activate(handler);
		
		StartCoroutine(_Activate());
	}
	
	public IEnumerator _Activate()
	{
		if(Globals.GetInstance().NeedServerTimeUpdate())
		{
			// The coroutine waits for the server time request before testing online mode, so that
			// test sees the refreshed state.
			yield return Globals.GetInstance().GetTimeFromServer(null);
		}
		
		if(!Globals.GetInstance().IsOnlineMode())
		{
			_handler.SetTopic(offlineTransition);
			yield break;
		}
		
		// Waited on before CanAttemptCourierRun is read, so the answer reflects this check.
		yield return Globals.GetInstance().CheckCourierRunValidity();
		
		if(!Globals.GetInstance().CanAttemptCourierRun())
		{
			_handler.SetTopic(alreadyAttemptedTransition);
			yield break;
		}
		
		_handler.SetTopic(successTransition);
	}
	
	public override bool IsValid(TopicHandler handler)
	{	
		return true;
	}
}
