/*
 * Defines a buff that is exposed to MoonSharp Lua scripts, with most of its members hidden from
 * scripts. GetBuff first searches the global buff list, which Register adds to once per instance,
 * and then falls back to a prefab under Resources/Buffs. On add and remove, a buff applies and
 * withdraws its condition effects on a character. It also feeds its attribute effects into a
 * BuffCalculation and scores its weight for a given level.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

[MoonSharp.Interpreter.MoonSharpUserDataAttribute]
public class BaseBuff : MonoBehaviour {
	public string					buffName = string.Empty;

	[TextArea(3, 10)]
	public string					buffFlavorText = string.Empty;
	[TextArea(3, 10)]
	public string					buffDescription = string.Empty;
	public int						maxStacks = 1;
	
	public float					levelClass = 1;
	public string					contextTags = string.Empty;
	public string					requiredTags;

	public List<BuffAttribute>			attributeEffects;
	public List<ConditionEffect>			conditionEffects;

	public BuffType					buffType;

	public BuffPriority				buffPriority;

	public bool						hideInConditionsList;
	
	/// <summary>
	/// GetRequiredTags fills this list lazily, and the attribute keeps it out of Unity
	/// serialization.
	/// </summary>
	[NonSerialized][MoonSharp.Interpreter.MoonSharpHidden()] protected List<string>	_requiredTags;
	
	public enum BuffType
	{
		Normal,
		Hangover,
		Buzz,
		Cocktail,
		Bonus
	}
	public enum BuffPriority
	{
		Normal,
		Low,
		Count,
	}

	[MoonSharp.Interpreter.MoonSharpHiddenAttribute]
	public static BaseBuff GetBuff(string buff_name)
	{
		for(int i=0; i<Globals.GetInstance ().gameBuffs.Count; i++)
		{
			// The match uses the Unity object's name, not buffName.
			if (Globals.GetInstance ().gameBuffs[i].name == buff_name)
			{
				return Globals.GetInstance ().gameBuffs[i];		
			}
		}

		// Resources.Load returns null for a missing prefab, and GetComponent returns null if the
		// prefab has no BaseBuff.
		GameObject buff_object = Resources.Load("Buffs/" + buff_name) as GameObject;
		if (buff_object != null)
		{
			return buff_object.GetComponent<BaseBuff>();
		}
		return null;
	}

	
	[MoonSharp.Interpreter.MoonSharpHiddenAttribute]
	public bool AffectsAttribute(int attribute_index)
	{
		foreach(BuffAttribute effect in attributeEffects)
		{
			if (effect.GetAttributeIndex () == attribute_index)
			{
				return true;
			}
		}
		return false;
	}

	[MoonSharp.Interpreter.MoonSharpHiddenAttribute]
	public virtual List<string> GetContextTags()
	{
		List<string> context_tags = new List<string>();

		// Entries are not trimmed here, unlike in BaseAttackableEntity.AddContextTag.
		foreach(string tag in contextTags.Split(',')){
			context_tags.Add(tag);
		}

		return context_tags;
	}


	[MoonSharp.Interpreter.MoonSharpHiddenAttribute]
	public void GetAttributeEffects(BuffCalculation calculation, ContextTagQuery tags, int level = 1)
	{
		foreach(BuffAttribute attrEffect in attributeEffects)
		{
			calculation.AddBuffAttribute(attrEffect, this, level, false);
		}
	}

	[MoonSharp.Interpreter.MoonSharpHiddenAttribute]
	public string GetFullName(int level)
	{
		string full_name = buffName;
		// With a non-positive maxStacks the result reads "Rage (3)", with a maxStacks above one it
		// reads "Rage (2/5)", and with exactly one it is the bare name.
		if (maxStacks <= 0)
		{
			full_name += " (" + level + ")";
		}
		else if (maxStacks > 1)
		{
			full_name += " (" + level + "/" + maxStacks + ")";
		}
		return full_name;
	}

	[MoonSharp.Interpreter.MoonSharpHiddenAttribute]
	public float GetWeightForLevel(float level)
	{
	
		// A negative levelClass gives weight 0. Otherwise IsInfiniteCooler gives weight 1, and a
		// level below levelClass gives 0. In all other cases the weight drops by a factor of 0.75
		// per level above levelClass, so levelClass 1 at level 3 gives 0.75^2 = 0.5625.
		if (levelClass < 0.0f)
		{
			return 0.0f;
		}
		if (Globals.GetInstance().IsInfiniteCooler())
		{
			return 1.0f;
		}
		float diff = levelClass - level;
		if (diff > 0)
		{
			return 0.0f;
		}

		
		return Mathf.Pow(.75f, Mathf.Abs(diff)) * 1f;
	}
	
	[MoonSharp.Interpreter.MoonSharpHiddenAttribute]
	public void OnAdd(BaseCharacter character)
	{
		// The effects are skipped while the character is deserializing, but OnRemove removes them
		// unconditionally.
		if (!character.IsDeserializing())
		{
			foreach(ConditionEffect effect in conditionEffects)
			{
				character.AddConditionEffect(effect, character, null);
			}
		}
	}

	[MoonSharp.Interpreter.MoonSharpHiddenAttribute]
	public void OnRemove(BaseCharacter character)
	{

		foreach(ConditionEffect effect in conditionEffects)
		{
			character.RemoveConditionEffect(effect);
		}
	}
	
	public void Register()
	{
		if (!Globals.GetInstance().gameBuffs.Contains(this))
		{
			Globals.GetInstance().gameBuffs.Add(this);
		}
	}
	
	[MoonSharp.Interpreter.MoonSharpHiddenAttribute]
	public List<string> GetRequiredTags()
	{
		// The list is built once from requiredTags, so later edits to requiredTags are not seen by
		// this instance.
		if (_requiredTags == null)
		{
			_requiredTags = new List<string>();
			foreach(string tag in requiredTags.Split(','))
			{
				_requiredTags.Add(tag);
			}
		}
		return _requiredTags;
	}

	
	public bool nonSerialized = false;
}
