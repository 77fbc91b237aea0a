/*
 * Component with no members of its own; it also runs in edit mode.
 */
using UnityEngine;

[ExecuteInEditMode]
public class RoomPlacementHelper : MonoBehaviour
{

}
