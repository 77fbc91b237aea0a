/*
 * On each collision, makes the owning rigidbody stop ignoring the previously hit character and
 * start ignoring the one just hit, so at most one character is ignored through this component at a
 * time.
 */
using UnityEngine;
 
public class PreventConsecutiveCollisions : MonoBehaviour {
	protected BaseCharacter _lastHitCharacter;
	
	protected int _lastCollisionTime;
	
	public void OnCollisionEnter(Collision collision) {
		// Only the first collision in a frame is handled; any later ones in that frame are
		// skipped.
		if (_lastCollisionTime == Time.frameCount)
			return;
		
		_lastCollisionTime = Time.frameCount;
		
		BaseCharacter hit_character = BaseCharacter.GetCharacterFromCollider(collision.collider);
		
		OwnableRigidbody ownable_rigidbody = GetComponent<OwnableRigidbody>(); 
		
		if (ownable_rigidbody != null) { 
			if (_lastHitCharacter != null) {
				ownable_rigidbody.IgnoreCollisions(_lastHitCharacter, false); 
			}
			
			_lastHitCharacter = hit_character; 
			
			if (_lastHitCharacter != null) {
				ownable_rigidbody.IgnoreCollisions(_lastHitCharacter, true); 
			}
		}
	}
}
