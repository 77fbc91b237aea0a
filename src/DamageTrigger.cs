/*
 * Damages characters that enter or stay inside a trigger volume, hitting each one once while it is
 * in hitCharacters. A character is hit only if it is not the owner (the BaseCharacter found among
 * the parents at Start), has the required context tags when any are set, and is not already
 * listed. The hit direction runs from the owner's shoot origin, or from the trigger itself when
 * there is no owner. The list is cleared on enable and disable. With onlyOneHitPerActivation off,
 * a character that leaves is removed so it can be hit again. The owner's death deactivates the
 * object.
 */
using UnityEngine;
using System.Collections.Generic;

public class DamageTrigger : MonoBehaviour, IKillSource
{
    public bool onlyOneHitPerActivation = true;
    public List<BaseCharacter> hitCharacters;
    public WeaponClass damageWeaponClass;
    public string damageExpression;
    public string forceExpression;
    public BaseCharacter owner;
    public string killName;

    public string requiredTags = string.Empty;
    public string contextTags = string.Empty;
    protected string[] _requiredTags = null;

    #region KillSource
    /// <summary>
    /// With an owner the kill is credited under the owner's name; otherwise under killName.
    /// </summary>
    public string GetKillName(IKillSource victim, bool possessive, bool victim_first)
    {
        if (owner)
        {
            return owner.GetKillName(victim, possessive, victim_first);
        }
        return killName;
    }
    #endregion

    public void Start()
    {
        owner = GetComponentInParent<BaseCharacter>();

        _requiredTags = null;
        // The tags are split on commas only, so "a,b" gives {"a","b"}. An empty string leaves the
        // array null, which turns off tag filtering.
        if (requiredTags != string.Empty)
        {
            _requiredTags = requiredTags.Split(new char[] { ',' });
        }


        if (owner != null)
        {
            // This subscription is removed again in OnDestroy.
            owner.onDeath += OnOwnerDeath;
        }
    }

    public void OnOwnerDeath()
    {
        gameObject.SetActive(false);
    }

    public void OnDestroy()
    {
        if (owner != null)
        {
            owner.onDeath -= OnOwnerDeath;
        }
    }

    public void OnTriggerEnter(Collider other)
    {
        // Entering reuses the stay logic; hitCharacters stops the enter and stay events of one
        // entry from hitting twice.
        OnTriggerStay(other);
    }


    public void OnTriggerStay(Collider other)
    {
        BaseCharacter character = BaseCharacter.GetCharacterFromCollider(other);

        if (character != null && !hitCharacters.Contains(character) && character != owner)
        {
            if (_requiredTags != null && !character.HasContextTag(_requiredTags))
            {
                return;
            }
            
            hitCharacters.Add(character);
            WeaponHit hit = new WeaponHit();
            Vector3 dir = character.transform.position - transform.position;

            if (owner != null)
            {
                dir = character.transform.position - owner.GetShootOrigin();
            }

            dir.Normalize();
            // The normal points from the character back toward the source of the hit.
            hit.normal = -dir;
            hit.point = character.transform.position;
            hit.collider = character.GetComponent<Collider>();

            IKillSource kill_source = this;
            if (owner != null)
            {
                kill_source = owner;
            }

            BaseAttackableEntity _took_damage_from = null;
            _took_damage_from = Weapon.ProcessHit(null, damageWeaponClass, damageExpression, forceExpression, dir, hit, owner, contextTags, null, kill_source);

            Enemy enemy = character as Enemy;
            // Enemies whose race does not ignore danger are alerted to the trigger's position.
            if (enemy != null && character.characterRace.ignoreDanger == false)
            {
                enemy.OnNoticeDanger(transform.position);
            }

            return;
        }
    }

    public void OnTriggerExit(Collider other)
    {
        if (onlyOneHitPerActivation == false)
        {
            BaseCharacter character = BaseCharacter.GetCharacterFromCollider(other);

            if (character != null && character != owner)
            {
                hitCharacters.Remove(character);
            }
        }
    }
    public void OnEnable()
    {
        hitCharacters.Clear();
    }

    public void OnDisable()
    {
        hitCharacters.Clear();
    }
}
