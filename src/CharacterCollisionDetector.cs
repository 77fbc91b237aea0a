/*
 * Forwards each character-controller collision to the sibling BaseCharacter's onColliderHit
 * callback whenever one is assigned.
 */
using UnityEngine;

public class CharacterCollisionDetector 
	: MonoBehaviour
{
	protected BaseCharacter		_character;


	public void Awake()
	{
		_character = GetComponent<BaseCharacter> ();
	}

	public virtual void OnControllerColliderHit(ControllerColliderHit hit)
	{
		if (_character.onColliderHit != null)
		{
			_character.onColliderHit.Invoke(hit);
		}
	}
}
