using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// Maintains an enemy's list of nearby characters with a trigger sphere sized to its notice radius.
/// Initialize must run before any trigger events. It stores the enemy, adds the sphere collider,
/// and resolves the layers that the event handlers compare against.
/// </summary>
public class SightTrigger : MonoBehaviour
{
	protected Enemy _character;
	protected SphereCollider _trigger;
	protected int _characterLayer;

	
	public void Initialize(Enemy character)
	{
		this._character = character;
		
		// The radius is read once here, so later changes to noticeRadius do not resize the sphere.
		this._trigger = this.gameObject.AddComponent<SphereCollider>();
		this._trigger.radius = this._character.noticeRadius;
		this._trigger.isTrigger = true; 
		
		this.gameObject.layer = LayerMask.NameToLayer("Trigger");
		_characterLayer = LayerMask.NameToLayer("Character Containers");
	}
	
     public void OnTriggerEnter(Collider other)
     {
     	// Only colliders on the character-container layer count, so other objects in the sphere
     	// are ignored cheaply.
     	if (other.gameObject.layer != _characterLayer)
     		return;
     		
        BaseCharacter other_character = BaseCharacter.GetCharacterFromCollider(other);
        if (other_character != null)
        {
         	// The enemy never lists itself as nearby.
         	if (other_character == this._character)
         		return;
            
            // The Contains check keeps the list free of duplicates when several colliders of one
            // character enter.
            if (!this._character.nearbyCharacters.Contains(other_character))
    	        this._character.nearbyCharacters.Add(other_character);
        }
     }
     
     public void OnTriggerExit(Collider other)
     {
     	if (other.gameObject.layer != _characterLayer)
     		return;
     	 
        BaseCharacter other_character = BaseCharacter.GetCharacterFromCollider(other);
        // Leaving removes the character, even if another of its colliders is still inside the
        // sphere.
        if (other_character != null)
	        this._character.nearbyCharacters.Remove(other_character);
     }
}
