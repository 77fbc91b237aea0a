/*
 * Moves the main camera from its pose at activation to the target's position, rotation and field
 * of view. The move takes duration seconds of unpaused time and is shaped by curve.
 */
using UnityEngine;

public class CA_TweenCamera : CameraCutsceneAction
{
	public GameObject target;
	protected float _age = 0f;
	public float duration;
	protected Vector3 _startPosition;
	protected Quaternion _startRotation;
	protected float _startFOV;
	protected float _targetFOV;
	public AnimationCurve curve;

	public override void Activate()
	{
		// Base activation completes any other camera action, so a new camera move replaces one
		// that is running.
		base.Activate();
		_age = 0f;
		_startPosition = Camera.main.transform.position;
		_startRotation = Camera.main.transform.rotation;
		_startFOV = Camera.main.fieldOfView;
		// The field of view defaults to the starting value, so it stays unchanged when the target
		// has no helper.
		_targetFOV = _startFOV;
		CutsceneCameraPositionHelper helper = target.GetComponent<CutsceneCameraPositionHelper>();
		if (helper != null)
		{
			_targetFOV = helper.fieldOfView;
		}
	}

	public override void Update()
	{
		// don't animate if world is paused
		if (Globals.GetInstance().GetWorldPaused())
		{
			return;
		}
		_age += RealTime.deltaTime;
		// A zero duration snaps on the first unpaused frame and avoids dividing by zero.
		if (duration == 0 || _age >= duration)
		{
			Camera.main.transform.position = target.transform.position;
			Camera.main.transform.rotation = target.transform.rotation;
			Camera.main.fieldOfView = _targetFOV;
			Complete();
		}
		else
		{
			// The target is read every frame, so a moving target is followed. One curve value
			// drives position, rotation and field of view together.
			Camera.main.transform.position = Vector3.Lerp(_startPosition, target.transform.position, curve.Evaluate(_age / duration));
			Camera.main.transform.rotation = Quaternion.Lerp(_startRotation, target.transform.rotation, curve.Evaluate(_age / duration));
			Camera.main.fieldOfView = Mathf.Lerp(_startFOV, _targetFOV, curve.Evaluate(_age / duration));
		}
	}
}
