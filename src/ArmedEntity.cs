/*
 * Base for entities that can fire weapons. It declares overridable hooks for targeting, ammo,
 * muzzle, shooting origin and kill reporting, each with a neutral default. It also has helpers
 * that set up weapon audio sources.
 */
using UnityEngine;

[SelectionBase] // Grab root by default
public class ArmedEntity : BaseAttackableEntity, IKillSource
{
    [HideInInspector]
    public AudioSource weaponAudioSource;
    [HideInInspector]
    public AudioSource weaponFireAudioSource;
    public AudioSource distantWeaponFireAudioSource;

    public BaseCharacter.Callback onFire;

    public virtual Animation GetAnimation() { return null; }

    /// <summary>
    /// Adds a fully 3D audio source for distant gunfire on the "World Sounds" mixer group, taking
    /// the first group FindMatchingGroups returns.
    /// </summary>
    public void AddDistantWeaponFireSource()
    {
        distantWeaponFireAudioSource = gameObject.AddComponent<AudioSource>();
        distantWeaponFireAudioSource.outputAudioMixerGroup = Globals.GetInstance().worldSoundMixer.FindMatchingGroups("World Sounds")[0];
        distantWeaponFireAudioSource.playOnAwake = false;
        distantWeaponFireAudioSource.maxDistance = 15;

        // The rolloff curve has keys at 0 and 5 with gain 0 and a key at 15 with gain 1, all with
        // flat tangents. Halfway between 5 and 15, that Hermite segment gives 0.5.
        AnimationCurve falloff = new AnimationCurve();
        falloff.AddKey(new Keyframe(0, 0, 0, 0));
        falloff.AddKey(new Keyframe(5, 0, 0, 0));
        falloff.AddKey(new Keyframe(15, 1, 0, 0));
        distantWeaponFireAudioSource.rolloffMode = AudioRolloffMode.Custom;
        distantWeaponFireAudioSource.SetCustomCurve(AudioSourceCurveType.CustomRolloff, falloff);
        distantWeaponFireAudioSource.spatialBlend = 1;
        // In Unity, 0 is the highest priority and 256 the lowest, so 200 lets this source be
        // dropped before default-priority sources.
        distantWeaponFireAudioSource.priority = 200;
    }

    /// <summary>
    /// The defaults treat the entity as able to attack, equipped and holding ammo, with
    /// GetAmmoCount returning 1. Origin and direction come from the transform.
    /// </summary>
    public virtual bool CanAttack() { return true; }

    public virtual bool IsEnemy(ArmedEntity other_character) { return false; }
    public virtual bool IsFriend(ArmedEntity other_character) { return false; }
    public virtual Faction GetFaction() { return null; }
    public virtual float GetChargeMultiplier() { return 1; }
    public virtual void UpdateMuzzle() { }
    public virtual Vector3 GetWeaponPoint() { return transform.position; }
    public virtual bool IsCulled() { return false; }
    public virtual GameObject GetShellEjectOrigin() { return gameObject; }
    public virtual void MuzzleFlash(float radius, Color muzzle_color) { }
    public virtual void SpendAmmo(BaseItem item_prefab, int amount) { }
    public virtual int GetAmmoCount(BaseItem item_prefab) { return 1; }
    public virtual Vector3 GetShootOrigin() { return transform.position; }
    public virtual Quaternion GetShootDirection() { return transform.rotation; }
    public virtual void AddWeaponModel(GameObject weapon_model) { }
    public virtual void RemoveWeaponModel(GameObject weapon_model) { }
    public virtual bool IsEquipped(BaseItem item) { return true; }
    public virtual void SetOverrideWeapon(Weapon weapon, FireBase fire_base) { }
    public virtual void UnsetOverrideWeapon() { }

    public virtual string GetKillName(IKillSource victim, bool possessive, bool victim_first) { return string.Empty; }

    public virtual void OnDealDamage(BaseCharacter victim, int amount) { }
    public virtual void OnKill(BaseCharacter victim, ContextTagQuery victim_tags) { }
    public virtual void OnHurt(BaseCharacter victim, int damage_amount, ContextTagQuery victim_tags) { }
    public virtual void IgnoreRays(bool ignore) { }

    /// <summary>
    /// Loud weapons use linear rolloff, which reaches silence at 30 units. Other sounds use
    /// logarithmic rolloff with a maxDistance of 500.
    /// </summary>
    public void SetWeaponVolume(AudioSource source, FireBase.WeaponVolume soundVolume)
    {
        if (soundVolume == FireBase.WeaponVolume.Loud)
        {
            source.rolloffMode = AudioRolloffMode.Linear;
            source.maxDistance = 30;
        }
        else
        {
            source.rolloffMode = AudioRolloffMode.Logarithmic;
            source.maxDistance = 500;
        }
    }
}
