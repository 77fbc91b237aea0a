/*
 * Stores a reference to one other Collider in a serialized field and has no behavior of its own.
 */
using UnityEngine;

public class ColliderIgnore : MonoBehaviour {
	public Collider otherCollider;
}
