/*
 * Caches its capsule collider and the character among its children on Awake, then, while another
 * character stays in the trigger, measures how far their horizontal footprints overlap.
 */
using UnityEngine;

public class CharacterPusher : MonoBehaviour {
	protected CapsuleCollider _collider;
	protected BaseCharacter _character;

	public void Awake(){
		_collider = GetComponent<CapsuleCollider>();
		_character = GetComponentInChildren<BaseCharacter>();
	}
	public CapsuleCollider GetCollider(){
		return _collider;
	}
	public void OnTriggerStay( Collider other ){
		BaseCharacter character = BaseCharacter.GetCharacterFromCollider( other );
		if( character != null && _character != character ){
			Vector3 displacement = other.transform.position - transform.position;
			displacement.y = 0;
			// With both radii 0.5 and the two characters 0.8 apart, this gives 0.5 - (0.8 - 0.5) =
			// 0.2.
			float forceMagnitude = character.GetController().radius - (displacement.magnitude - _collider.radius);
			if( forceMagnitude > 0){
			}
		}
	}
}
