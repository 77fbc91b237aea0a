/*
 * Condition action that spawns a copy of a prefab at a character, or at one of its limbs when the
 * name resolves, offset randomly inside a sphere. The copy faces the granter's look direction,
 * falling back to the condition's character, takes the granter as owner when it has an
 * OwnableRigidbody, and has its blood tinted for the target's race.
 */
using UnityEngine;
using Pathfinding.Serialization.JsonFx;

[MoonSharp.Interpreter.MoonSharpUserDataAttribute]
public class InstantiateAction : ConditionAction
{
	public bool targetSelf;
	public GameObject prefab;
	public string limbName;
	public float randomRadius;
	public bool forceOwnerCollisionOff;
	
	public InstantiateAction()
	{
	}
	
	public override bool Execute(Condition condition, BaseCharacter target, VariableDefinitions vars)
	{
		if(targetSelf == true)
		{
			target = condition.GetCharacter();
		}
		Vector3 origin = target.transform.position;
		GameObject testLimb = target.GetCharacterLimb(limbName);
		if(testLimb != null)
		{
			origin = testLimb.transform.position;
		}
		GameObject instance = GameObject.Instantiate(prefab.gameObject) as GameObject;
		// insideUnitSphere scaled by randomRadius offsets up to that distance; a radius of 0
		// spawns exactly at origin.
		instance.transform.position = origin + Random.insideUnitSphere * randomRadius;
		if(condition.GetGranter() != null)
		{
			instance.transform.rotation = condition.GetGranter().GetLookDirection();
		}
		else
		{
			instance.transform.rotation = condition.GetCharacter().GetLookDirection();
		}
		
		if(instance.GetComponent<OwnableRigidbody>() != null)
		{
			if(forceOwnerCollisionOff == true)
			{
				instance.GetComponent<OwnableRigidbody>().allowOwnerCollision = false;
			}
			instance.GetComponent<OwnableRigidbody>().SetOwner(condition.GetGranter());
		}
		target.characterRace.TintBlood(instance);
		return true;
	}
}
