using UnityEngine;

/// <summary>
/// Shows a spawn location in the editor as a blue sphere with a short line along its forward axis.
/// </summary>
public class SpawnPoint : MonoBehaviour
{
	public void OnDrawGizmos()
	{
		Gizmos.color = Color.blue;
		// The sphere has a radius of 0.5, and the line extends 1.75 units forward to show facing.
		Gizmos.DrawSphere(this.transform.position, .5f);
		Gizmos.DrawLine(this.transform.position, this.transform.position+this.transform.forward*1.75f);
	}
}
