/*
 * Enemy that, once 10 seconds elapse and it has no target, paths toward the player; it defers to
 * Enemy.Think each call.
 */
using UnityEngine;

public class Hunter : Enemy
{
	protected float _timeToTrack;

	public override void Think()
	{
		if (_timeToTrack > 0f)
		{
			_timeToTrack -= Time.deltaTime;
		}
		else
		{
			if (_target == null)
			{
				Player player = Globals.GetInstance().GetPlayer();
				if (player != null)
				{
					PathTo(player.transform.position, null, false, -1f);
				}
			}
			// Resets even when a target exists, so the next check comes 10 seconds later.
			_timeToTrack = 10f;
		}
		base.Think();
	}

	public override void Initialize()
	{
		base.Initialize();
	}
}
