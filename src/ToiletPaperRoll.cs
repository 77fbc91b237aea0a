/*
 * Pickup that waits out timeToLive, then becomes kinematic and moves along trackCurve from where
 * it lies to the player, adding amount currency items and a HUD notice on arrival before
 * destroying itself. Nothing advances while game logic is paused.
 */
using UnityEngine;

/// <summary>
/// Mimic currency behavior.
/// </summary>
public class ToiletPaperRoll : MonoBehaviour
{
	public float timeToLive = 2;
	public float trackDuration = 1;
	public AnimationCurve trackCurve;
	public int amount;
	
	protected float _trackPosition;
	protected Vector3 trackStart;
	protected Player trackTarget;
	
	public Vector3 angularVelocity;
	
	public void Awake()
	{
		_trackPosition = 0;
	}
	
	public void Update()
	{
		if(Globals.GetInstance().GetLogicPaused() == true)
		{
			return;
		}

		// If the tracked player dies, this branch is skipped; with timeToLive already spent, the
		// roll restarts tracking the current global player from where it is.
		if(trackTarget != null && trackTarget.IsAlive() == true)
		{
			// Track the player.
			Rigidbody r = GetComponent<Rigidbody>();
			// Progress runs from 0 to 1 over trackDuration seconds; with trackDuration 1 at 60
			// frames a second, each frame adds about 0.017.
			_trackPosition += Time.deltaTime / trackDuration;
			// The end point is read every frame, so the roll follows a moving player.
			transform.position = Vector3.Lerp(trackStart, trackTarget.transform.position, trackCurve.Evaluate(_trackPosition));
			if(_trackPosition >= 1)
			{
				// Disappear.
				SendMessage("Die", SendMessageOptions.DontRequireReceiver);

				// Give the player currency.
				for(int i = 0; i < amount; ++i)
				{
					trackTarget.inventory.AddItem(Globals.GetInstance().currency, false);
				}
				Globals.GetInstance().GetDungeon().hud.NotifyCurrencyAdd(amount);
				Destroy(gameObject);
			}
		}
		else if(timeToLive > 0)
		{
			// Buh-bye.
			timeToLive -= Time.deltaTime;
		}
		else
		{
			// Evoke sensation of chasing after player.
			if(Globals.GetInstance().GetPlayer() != null)
			{
				Rigidbody r = GetComponent<Rigidbody>();
				// Kinematic with zero velocity, physics no longer moves the roll while its
				// position is set each frame.
				r.isKinematic = true;
				r.velocity = Vector2.zero;
				Util.SetLayerRecursively(gameObject, LayerMask.NameToLayer("Ignore Raycast"));
				trackStart = transform.position;
				_trackPosition = 0;
				trackTarget = Globals.GetInstance().GetPlayer();
			}
		}
	}
}
