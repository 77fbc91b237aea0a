/*
 * Marks one grid cell that a room leaves out of its occupied spaces.
 */
using UnityEngine;

public class RoomExclusionArea : MonoBehaviour
{
    public void OnDrawGizmos()
    {
        Gizmos.DrawWireCube(this.transform.position, Dungeon.gridUnit * Vector3.one);
    }
}
