using UnityEngine;

/// <summary>
/// The game's main camera. Whoever the camera sits under controls it: when that changes, the old
/// ICameraController is told it lost the camera and the new one that it got it.
/// </summary>
public class MainCamera : MonoBehaviour
{
	public RadialBlur radialBlur;
	/// <summary>
	/// Camera the first-person weapon is drawn with; the player sets its field of view.
	/// </summary>
	public Camera weaponViewReferenceCamera;
	/// <summary>
	/// Clear colour of the level (LevelType.GetBlackColor); SpaceOverride tweens it.
	/// </summary>
	public Color blackColor = Color.black;

	protected ICameraController _controller;

	/// <summary>
	/// Callers run this right after reparenting the camera; LateUpdate also runs it, so a
	/// reparent without the call is noticed by the end of the frame.
	/// </summary>
	public void CheckParentChange()
	{
		ICameraController controller = GetComponentInParent(typeof(ICameraController)) as ICameraController;
		if (controller == _controller)
		{
			return;
		}
		// Set before the callbacks, so a callback that moves the camera again sees the new owner.
		ICameraController old_controller = _controller;
		_controller = controller;
		// A destroyed owner, such as a closed photo mode, is not told.
		if ((old_controller as Object) != null)
		{
			old_controller.OnCameraDeattached(this);
		}
		if (_controller != null)
		{
			_controller.OnCameraAttached(this);
		}
	}

	public void LateUpdate()
	{
		CheckParentChange();
		GetComponent<Camera>().backgroundColor = blackColor;
	}
}
