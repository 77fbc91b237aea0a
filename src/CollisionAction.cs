/*
 * Base for collision responses: it registers itself with the sibling GameRigidbody on Awake,
 * registers again on each collision, and reads the collision threshold from that rigidbody.
 */
using UnityEngine;

public class CollisionAction : MonoBehaviour {
	protected GameRigidbody _gameRigidbody;

	public void OnLevelWasLoaded(int level) {
	}
	public virtual void Awake() {
		_gameRigidbody = GetComponent<GameRigidbody>();
		_gameRigidbody.RegisterCollisionAction(this);
	}
	public float GetCollisionThreshhold() {
		return _gameRigidbody.collisionThreshhold;
	}
	public virtual void OnCollision(Collision collision) {
		_gameRigidbody.RegisterCollisionAction(this);
	}
}
