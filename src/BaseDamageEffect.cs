/*
 * Holds the settings of a damage effect: weapon class, added conditions, attribute buffs, damage
 * and force expression strings, and tags. It also supplies a name for itself as a kill source.
 */
using UnityEngine;
using System.Collections.Generic;

[System.Serializable]
public class LimbState
{
  public CharacterLimb limbRoot;
  public LimbDefinition limbDefinition;
  public int currentHP;
  public bool broken;
}

public class BaseDamageEffect : MonoBehaviour, IKillSource
{
  public WeaponClass weaponClass;
  public List<ConditionEffect> addedConditionEffects;
  public List<BuffAttribute> attributeEffects;
  public string damageExpression = "0";
  public string forceExpression = "0";
  public string contextTags = string.Empty;

  public virtual string GetKillName( IKillSource victim, bool possessive, bool victim_first )
  {
    GameRigidbody grb = GetComponent<GameRigidbody>();

    // Uses the body name of an attached GameRigidbody when there is one, and otherwise the
    // GameObject's name.
    if ( grb != null )
    {
      return grb.bodyName;
    }

    return gameObject.name;
  }
}
