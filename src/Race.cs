using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// This allows us to see races assigned to factions/NPCs in the world.
/// </summary>

public class Race : MonoBehaviour
{
	public string raceName = string.Empty;
	public bool useFactionCustomizations = true;
	public bool useFactionSkinColor = true;
	public bool useFactionHairColor = true;

	public GameObject footstepEffect;

	public List<AudioClip> footstepSounds;
	public List<AudioClip> jumpSounds;
	public List<AudioClip> landSounds;


	/// <summary>
	/// Filled lazily per movement class by GetMoveAnimSets.
	/// </summary>
	protected Dictionary<string, MoveAnimClassSet> _moveAnimSets;
	/// <summary>
	/// Rebuilt from this object's LimbDefinition components on first use.
	/// </summary>
	[System.NonSerialized]
	protected List<LimbDefinition> _limbDefinitions;

	public Race racePrefab;

	public GameObject headPrefab;

	public List<string> contextTags;

	[System.Serializable]
	public class MoveAnimClassSet
	{
		public string movementClass = string.Empty;
		public List<MoveAnimSet> moveAnimSets;
	}

	[System.Serializable]
	public class MoveAnimSet
	{
		public float referenceSpeed = 1.0f;
		public string forward = string.Empty;
		public string left = string.Empty;
		public string right = string.Empty;
		public string back = string.Empty;
	}

	public List<MoveAnimClassSet> moveAnimations;
	public bool ignoreDanger = false;

	public CharacterModel characterModelPrefab;

	/// <summary>
	/// Models to instantiate as the race's body.
	/// </summary>
	public GameObject maleBodyPrefab;
	/// <summary>
	/// Models to instantiate as the race's body.
	/// </summary>
	public GameObject femaleBodyPrefab;
	public Texture2D maleBodyTexture;
	public Texture2D femaleBodyTexture;
	public VoiceSet maleVoice;
	public VoiceSet femaleVoice;

	public Weapon defaultWeapon;

	/// <summary>
	/// What color does this race's blood come out as?
	/// </summary>
	public Color bloodColor;
	public GameObject hitImpact;
	public GameObject bloodDecal;

	public List<BaseBuff> raceBuffs;
	public List<Condition> raceConditions;

	public List<GameObject> specialAttackPrefabs;

	public Weapon GetDefaultWeapon() {
		return defaultWeapon;
	}

	/// <summary>
	/// Given a game object heirarchy, recursively go through its children, looking for blood emitters, to which the tint color is applied.
	/// </summary>
	/// <param name="target"></param>
	public void TintBlood( GameObject target ) {
		// Recurses to any depth, handling children before the object itself.
		foreach ( Transform child in target.transform ) {
			TintBlood( child.gameObject );
		}

		// An object with this tag must have a ParticleSystem. The tint multiplies, so (1,1,1)
		// times (0.6,0,0) gives (0.6,0,0), and tinting again darkens further.
		if ( target.tag == "Blood Emitter" ) {
			ParticleSystem p = target.GetComponent<ParticleSystem>();
			p.startColor *= bloodColor;
		}
	}

	/// <summary>
	/// returns a prefab to create this race's character from.
	/// </summary>
	/// <returns></returns>
	public Race GetPrefab() {
		// Falls back to this race when no separate prefab is set.
		if ( racePrefab == null ) {
			return this;
		}
		return racePrefab;
	}

	/// <summary>
	/// Returns a VoiceSet prefab for the specified gendered voice..
	/// </summary>
	/// <param name="female"></param>
	/// <returns></returns>
	public VoiceSet GetVoice( bool female ) {
		if ( female ) {
			return femaleVoice;
		}

		return maleVoice;
	}

	/// <summary>
	/// Get the move animation sets assigned to this race, for the specified movement class.
	/// </summary>
	/// <returns></returns>
	public List<MoveAnimSet> GetMoveAnimSets( string movement_class ) {
		if ( _moveAnimSets == null ) {
			_moveAnimSets = new Dictionary<string, MoveAnimClassSet>();
		}
		
		MoveAnimClassSet result = null;
		if ( !_moveAnimSets.TryGetValue( movement_class, out result ) ) {
			for ( int i = 0; i < moveAnimations.Count; i++ ) {
				//use the first class where move class is undefined as a fallback.
				MoveAnimClassSet class_set =  moveAnimations[ i ];
				// The first entry with an empty class is kept as the fallback. An exact match
				// replaces it and ends the search.
				if ( result == null && class_set.movementClass == string.Empty ) {
					result = class_set;
				}
				//until we find the actually right class.
				if ( movement_class == class_set.movementClass ) {
					result = class_set;
					break;
				}
			}
			// The result is cached, fallback included, so later edits to moveAnimations are not
			// seen for this class.
			_moveAnimSets[ movement_class ] = result;
		}

		// Requires an exact or empty-class entry, since otherwise result is null here.
		return result.moveAnimSets;
	}

	/// <summary>
	/// Returns a definition of the specified character limb, on this race.
	/// </summary>
	/// <param name="limb_name"></param>
	/// <returns></returns>
	public LimbDefinition GetLimbDefinition( string limb_name ) {
		foreach ( LimbDefinition element in GetLimbDefinitions() ) {
			if ( element.limbName == limb_name ) {
				return element;
			}
		}

		return null;
	}

	/// <summary>
	/// Returns the list of limb definitions for the current race..
	/// </summary>
	/// <returns></returns>
	public List<LimbDefinition> GetLimbDefinitions() {
		// Built once, so LimbDefinition components added later are not included.
		if ( _limbDefinitions == null ) {
			_limbDefinitions = new List<LimbDefinition>();
			_limbDefinitions.AddRange( GetComponents<LimbDefinition>() );
		}
		return _limbDefinitions;
	}
}
