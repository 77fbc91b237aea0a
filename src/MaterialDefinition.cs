using UnityEngine;

/// <summary>
/// How shots react to one physic material; Globals.GetMaterialDefinition finds it by material.
/// </summary>
[System.Serializable]
public class MaterialDefinition
{
	public PhysicMaterial material;
	public bool noDecals;
	public bool noWeaponHitImpact;
	/// <summary>
	/// Used instead of the weapon's bullet hole when set.
	/// </summary>
	public GameObject decalOverride;
	/// <summary>
	/// Spawned from the pool at the hit, as well as the weapon's own impact.
	/// </summary>
	public GameObject hitImpact;
}
