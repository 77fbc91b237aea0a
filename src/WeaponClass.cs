/*
 * Holds data shared by a category of weapons: impact and hole prefabs, hit and whiz sounds,
 * tracer, context tags, damage expressions and buff lists. Precache loads its audio and precaches
 * every active HitImpact in the impact prefab. AffectsAttribute answers from a per-index cache
 * built by scanning attributeEffects, and GetAttributeEffects feeds those buffs into a buff
 * calculation.
 */
using System.Collections.Generic;
using UnityEngine;
using MoonSharp.Interpreter;

[MoonSharpUserData]
public class WeaponClass : MonoBehaviour
{
    [MoonSharpHidden]
	public GameObject hitImpact;
    [MoonSharpHidden]
	public List<AudioClip> characterHitSounds;
    [MoonSharpHidden]
	public Tracer tracer;
    [MoonSharpHidden]
	public List<AudioClip> bulletWhizzes;
    [MoonSharpHidden]
	public GameObject bulletHole;
    /// <summary>
    /// FireBase.Fire adds these tags to the firer's tags before evaluating spread, shot count and
    /// noise.
    /// </summary>
    [MoonSharpHidden]
	public List<string> contextTags;
    [MoonSharpHidden]
    public ExpressionPrefab damageExpressionPrefab;
    [MoonSharpHidden]
	public ExpressionPrefab victimDamageModifierExpressionPrefab;
    [MoonSharpHidden]
    public VictimDamageModificationMode victimDamageModificationMode = VictimDamageModificationMode.Normal;
    [MoonSharpHidden]
	public List<BuffAttribute> attributeEffects;     
    [MoonSharpHidden]
	public List<BuffAttribute> victimTemporaryAttributeEffects;
    [MoonSharpHidden]
    public List<string> killStrings;

    /// <summary>
    /// Cache from attribute index to result; each entry is filled on first query, false included,
    /// and Unity does not serialize the field.
    /// </summary>
    [System.NonSerialized]
    [MoonSharpHidden]
    protected Dictionary<int, bool> _affectsAttribute;	

    public enum VictimDamageModificationMode
    {
        Normal,
        PreDamageHealResolution,
        PreArmor,
    }

    /// <summary>
    /// Named null value for passing "no weapon class".
    /// </summary>
    public const WeaponClass NONE = null;

    [MoonSharpHidden]
	public virtual void Precache()
	{
	    // bulletWhizzes and characterHitSounds must be non-null lists.
	    foreach(AudioClip clip in bulletWhizzes)
	    {
		clip.LoadAudioData();
	    }
	    foreach(AudioClip clip in characterHitSounds)
	    {
		clip.LoadAudioData();
	    }

	    if(hitImpact != null)
	    {
		// GetComponentsInChildren includes the prefab root itself along with its active
		// descendants.
		foreach(HitImpact impact in hitImpact.GetComponentsInChildren<HitImpact>())
		{
			impact.Precache();
		}
	    }
	}

    [MoonSharpHidden]
    public virtual bool AffectsAttribute(int attribute_index) {
        if(_affectsAttribute == null)
        {
            _affectsAttribute = new Dictionary<int, bool>();
        }

        bool contains = false;
        if (_affectsAttribute.TryGetValue(attribute_index, out contains) == false)
        {
            contains = false;
            foreach(BuffAttribute buff in attributeEffects)
            {
                if (buff.GetAttributeIndex() == attribute_index)
                {
                    contains = true;
                    break;
                }
            }
            _affectsAttribute[attribute_index] = contains;
        }

        return contains;
    }

    [MoonSharpHidden]
    public virtual void GetAttributeEffects(BuffCalculation calculation, ContextTagQuery tags)
    {
        foreach(BuffAttribute attribute in attributeEffects)
        {
            calculation.AddBuffAttribute(attribute);
        }
    }

}
