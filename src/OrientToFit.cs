/*
 * Rotates this object about Y until a segment of length forward on each side of the offset origin
 * hits nothing on orbitLayerMask, or destroys it if no tried angle fits. The search starts from a
 * random offset of Range(0, 2) times 90 degrees.
 */
using UnityEngine;

public class OrientToFit : MonoBehaviour
{
	public Vector3 offset = Vector3.zero;
	
	public Vector3 forward = Vector3.forward;
	
	public void OnDrawGizmosSelected()
	{
		Gizmos.DrawLine(GetOrigin(), GetOrigin() + GetForward());
		Gizmos.DrawLine(GetOrigin(), GetOrigin() - GetForward());
	}
	
	public Vector3 GetForward()
	{
		return transform.TransformDirection(forward);
	}
	
	public Vector3 GetOrigin()
	{
		return transform.TransformPoint(offset);
	}
	
	void Start ()
	{
		Reorient();
	}
	
	public void Reorient()
	{
		float initial_rotation = (Globals.GetInstance().GetDungeonRandom().Range(0, 2) * 90);
		// Deactivated during the tests so that its own colliders cannot block the linecasts.
		gameObject.SetActive(false);
		
		RaycastHit hit;
		float[] angles = {0, 90, 45, -45};
		for (int i = 0 ; i < angles.Length ; i++)
		{
			transform.localRotation = Quaternion.Euler(0, angles[i] + initial_rotation, 0);
			// Casts in both directions because a linecast misses colliders it starts inside. The
			// first clear angle reactivates the object.
			if (!(Physics.Linecast(GetOrigin() - GetForward(), GetOrigin() + GetForward(), out hit, 
				Globals.GetInstance().orbitLayerMask) ||
				Physics.Linecast(GetOrigin() + GetForward(), GetOrigin() - GetForward(), out hit, 
				Globals.GetInstance().orbitLayerMask)))
			{
				gameObject.SetActive(true);
				return;
			}
		}
		
		Destroy(gameObject);
	}
}
