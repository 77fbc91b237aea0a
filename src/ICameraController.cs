/// <summary>
/// An owner of the main camera (the player, photo mode, a conversation), told when the camera is
/// handed to it and when it is taken away.
/// </summary>
public interface ICameraController
{
	void OnCameraAttached(MainCamera camera);
	void OnCameraDeattached(MainCamera camera);
}
