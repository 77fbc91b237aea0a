/*
 * A data-only component describing one limb: its health, damage multiplier, attacker buffs and
 * brokenBuff, whether it can be gibbed or locked on to, and the sounds and impacts used when it is
 * gibbed.
 */
using System.Collections.Generic;

using UnityEngine;

public class LimbDefinition : MonoBehaviour
{
	[SerializeField] public string limbName = string.Empty;
	[SerializeField] public string niceName = string.Empty;
	[SerializeField] public int limbHealth = 100;
	[SerializeField] public List<BuffAttribute> attackerBuffs;
	[SerializeField] public float damageMultiplier = 0.0f;
	[SerializeField] public BaseBuff brokenBuff;
	[SerializeField] public bool canBeGibbed = true;
	[SerializeField] public bool canLockOn = true;
	[SerializeField] public bool canGibWithoutDeath = false;
	[SerializeField] public List<AudioClip> gibSounds;
	[SerializeField] public List<GameObject> gibImpacts;
}
