/*
 * Recruits characters who come near the owning character as its companions. Start adds a sphere
 * trigger of the given radius and keeps it disabled until the dungeon's level-start callback, so
 * nothing is recruited before the level begins.
 */
using UnityEngine;

public class CompanionTrigger : MonoBehaviour {
	protected BaseCharacter _character;
	public float radius = 5f;
	public string requiredTags = string.Empty;

	protected SphereCollider _trigger;
	protected int _characterLayer;
	
	public void Start () {
		Initialize( GetComponentInParent<BaseCharacter>() );
		_trigger.enabled = false;
		Globals.GetInstance().GetDungeon().AddLevelStartCallback( OnLevelStart );
	}
	public void OnLevelStart(){
		_trigger.enabled = true;
	}
	public void Initialize( BaseCharacter character ){
		_character = character;
		_trigger = gameObject.AddComponent<SphereCollider>();
		_trigger.radius = radius;
		_trigger.isTrigger = true;
		gameObject.layer = LayerMask.NameToLayer( "Trigger" );
		_characterLayer = LayerMask.NameToLayer( "Character Containers" );
	}
	public void OnTriggerEnter( Collider other ){
		//Only characters are allowed to be in this layer
		if( other.gameObject.layer != _characterLayer ){
			return;
		}

		BaseCharacter character = BaseCharacter.GetCharacterFromCollider( other );
		if( character != null ){
			if( character == _character ){
				return;
			}

			// Only characters that are not yet companions and carry a context tag from the
			// comma-separated requiredTags qualify; NPCs are never recruited.
			if( !_character.companions.Contains( character ) && character.HasContextTag( requiredTags.Split(',') ) ){
				if( character is NPC ){
					return;
				}

				// An enemy drops its target, aggro and combat state before joining, so it stops
				// fighting.
				if( character is Enemy ){
					(character as Enemy).SetTarget( null );
					(character as Enemy).ResetAggro();
					(character as Enemy).SetInCombat( false );
				}

				_character.AddCompanion( character );
			}
		}
	}
}
