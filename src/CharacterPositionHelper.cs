/*
 * Draws editor gizmos that mark a position: a capsule-like stack of spheres or a small cube,
 * depending on helperType, and then always the coloured orientation rays.
 */
using UnityEngine;

public class CharacterPositionHelper : MonoBehaviour {
	public enum HelperType
	{
		Controller,
		Axis,
		Cube
	};
	public HelperType helperType;

	public void OnDrawGizmos(){
		Gizmos.color = Color.red;
		if( helperType == HelperType.Controller ){
			float height = 2f;
			float diameter = 0.5f;

			Gizmos.DrawSphere( transform.position + Vector3.zero, diameter );
			// Half the height minus 0.5 puts the upper and lower spheres 0.5 above and below the
			// centre, each drawn with radius 0.5.
			Gizmos.DrawSphere( transform.position + Vector3.zero + Vector3.up * (height/2f - diameter), diameter );
			Gizmos.DrawSphere( transform.position + Vector3.zero - Vector3.up * (height/2f - diameter), diameter );
		}else if( helperType == HelperType.Cube ){
			Gizmos.DrawCube( transform.position, Vector3.one * 0.5f );
		}
		
		Gizmos.color = Color.red;
		// The red right and green up rays are 0.25 long and the blue forward ray is twice that, so
		// the facing stands out; Axis draws only these rays.
		Gizmos.DrawRay(transform.position, transform.right * 0.25f);

		Gizmos.color = Color.green;
		Gizmos.DrawRay(transform.position, transform.up * 0.25f);

		Gizmos.color = Color.blue;
		Gizmos.DrawRay(transform.position, transform.forward * 0.5f);
	}
}
