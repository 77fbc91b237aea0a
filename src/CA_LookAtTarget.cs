/*
 * Turns a character's look direction toward a target object over time seconds, shaped by curve,
 * and then completes. Skip snaps the look there instantly.
 */
using UnityEngine;

public class CA_LookAtTarget : CutsceneAction
{
	public BaseCharacter character;
	protected Quaternion _startAngle;
	public GameObject target;
	public AnimationCurve curve;
	protected float _age = 0f;
	public float time = 1f;

	public override void Activate()
	{
		_age = 0f;
		// When the assigned character is a Player, the current player from Globals replaces the
		// serialized reference.
		if (character is Player)
		{
			character = Globals.GetInstance().GetPlayer();
		}
		_startAngle = character.GetLookDirection();
	}

	public override void Update()
	{
		// don't animate if world is paused
		if (Globals.GetInstance().GetWorldPaused())
		{
			return;
		}
		// update age
		_age += Time.deltaTime;
		// get target
		GameObject t = Globals.GetInstance().GetGameObject(target);
		// lookat direction
		Quaternion desired = Quaternion.LookRotation((t.transform.position - character.transform.position), Vector3.up);
		// The desired rotation is recomputed every frame, so a moving target is tracked. A zero
		// time snaps on the first unpaused frame.
		if (_age >= time || time == 0)
		{
			character.SetLookDirection(desired, false);
			Complete();
		}
		else
		{
			// The curve maps age/time to the blend: with a linear 0-to-1 curve, age 0.5 of a 1
			// second time gives a half-way rotation.
			Quaternion cur = Quaternion.Lerp(_startAngle, desired, curve.Evaluate(_age / time));
			character.SetLookDirection(cur, false);
		}
	}

	public override void Skip()
	{
		GameObject t = Globals.GetInstance().GetGameObject(target);
		Quaternion desired;
		// Skip aims from the character's eyes, not from its transform position as Update does. For
		// an enemy it also sets the desired direction.
		desired = Quaternion.LookRotation((t.transform.position - character.eyes.transform.position), Vector3.up);
		character.SetLookDirection(desired, true);
		if (character is Enemy)
		{
			(character as Enemy).SetDesiredDirection(desired);
		}
		Complete();
	}
}
