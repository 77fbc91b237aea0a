/*
 * Holds the per-type settings that Explosive.CreateExplosion reads for visuals, damage weapon
 * class, noise, vibration and tags.
 */
using UnityEngine;
using System.Collections.Generic;

public class ExplosionClass : MonoBehaviour
{
	public List<ConditionEffect> conditionEffects;

	public GameObject explosionPrefab;
	public GameObject explosionDecal;

	public WeaponClass weaponClass;

	public float noiseRadius = 20;

	public VibrationTemplate vibration;

	public string contextTags = string.Empty;
}
