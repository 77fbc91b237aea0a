/*
 * Levels the player's gaze over time seconds, shaped by curve. It interpolates from the current
 * look rotation to the same rotation with its pitch removed.
 */
using UnityEngine;

public class CA_LookStraight : CutsceneAction
{
	protected Player _player;
	protected Quaternion _startAngle;
	protected Quaternion _desiredAngle;
	public AnimationCurve curve;
	protected float _age = 0f;
	public float time = 1f;

	public override void Activate()
	{
		_player = Globals.GetInstance().GetPlayer();
		_startAngle = _player.GetLookDirection();
		Vector3 lookDir = _player.GetLookDirection().eulerAngles;
		// Zeroing the Euler x removes pitch and keeps yaw and roll: (30, 90, 0) becomes (0, 90,
		// 0).
		lookDir.x = 0;
		_desiredAngle = Quaternion.Euler(lookDir);
		_age = 0f;
	}

	public override void Update()
	{
		// don't animate if world is paused
		if (Globals.GetInstance().GetWorldPaused())
		{
			return;
		}
		_age += RealTime.deltaTime;
		if (_age >= time || time == 0)
		{
			_player.SetLookDirection(_desiredAngle, false);
			Complete();
		}
		else
		{
			Quaternion cur = Quaternion.Lerp(_startAngle, _desiredAngle, curve.Evaluate(_age / time));
			_player.SetLookDirection(cur, false);
		}
	}

	public override void Skip()
	{
		// Skip goes straight to the level rotation without the curve and completes.
		_player.SetLookDirection(_desiredAngle, true);
		Complete();
	}
}
