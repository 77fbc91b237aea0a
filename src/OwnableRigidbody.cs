/*
 * Tracks which ArmedEntity owns this physics object and keeps their colliders from touching while
 * owned. SetOwner swaps the ignore pairs and the onMorph subscription, so a morph moves ownership
 * to the new form. The first contact with anything other than the owner restores collisions with
 * the owner when allowOwnerCollision is set.
 */
using UnityEngine;

public class OwnableRigidbody : MonoBehaviour
{
	protected ArmedEntity _owner;
	
	public bool allowOwnerCollision = true;
	
	public virtual void IgnoreCollisions(ArmedEntity character, bool ignore)
	{
		foreach (var my_col in gameObject.GetComponentsInChildren<Collider>())
		{
			foreach (var col in character.gameObject.GetComponentsInChildren<Collider>())
			{
				// Only enabled collider pairs are changed, so colliders disabled at this moment
				// keep their previous setting.
				if (my_col != col && col.enabled && my_col.enabled)
					Physics.IgnoreCollision(col, my_col, ignore);
			}
		}
	}
	
	public virtual void SetOwner(ArmedEntity owner)
	{
		if (_owner != null)
		{
			IgnoreCollisions(_owner, false);
			if (_owner is BaseCharacter)
			{
				(_owner as BaseCharacter).onMorph -= UpdateOwner;
			}
		}
		
		this._owner = owner;
		if (_owner != null)
		{
			IgnoreCollisions(_owner, true);
			if (_owner is BaseCharacter)
			{
				(_owner as BaseCharacter).onMorph += UpdateOwner;
			}
		}
	}
	
	public ArmedEntity GetOwner()
	{
		return _owner;
	}
	
	public virtual void OnCollisionEnter(Collision collision)
	{
		// Collisions are restored on contact with a non-owner collider, including ones that belong
		// to no character.
		if (allowOwnerCollision && BaseCharacter.GetCharacterFromCollider(collision.collider) != _owner && _owner != null)
		{
			IgnoreCollisions(_owner, false);
		}
	}
	
	public void Die()
	{
		GameObject.Destroy(gameObject);
		if (_owner is BaseCharacter)
		{
			(_owner as BaseCharacter).onMorph -= UpdateOwner;
		}
	}
	
	public void UpdateOwner(BaseCharacter target)
	{
		SetOwner(target);
	}
}
