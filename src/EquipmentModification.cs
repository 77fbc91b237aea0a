/*
 * Describes an equipment modification, exposed as MoonSharp user data, that can rewrite an item's
 * name, decides from context tags whether a piece of equipment accepts it, and feeds its buff
 * attributes into a BuffCalculation.
 */
using UnityEngine;
using System.Collections.Generic;
using MoonSharp.Interpreter;

[MoonSharpUserDataAttribute]
public class EquipmentModification : MonoBehaviour
{
	public string modificationName = string.Empty;
	public string effectDescription;

	public string nameModification = string.Empty;
	public List<BuffAttribute> attributeEffects;
	public string requiredTags = string.Empty;
	public string contextTags = string.Empty;

	[MoonSharpHidden]
	public string GetModifiedName(string mod_name)
	{
		// An empty template keeps the name; otherwise each [ITEM] is replaced, so "Sharp [ITEM]"
		// on "Sword" gives "Sharp Sword".
		if (nameModification == string.Empty)
			return mod_name;

		return nameModification.Replace("[ITEM]", mod_name);
	}

	[MoonSharpHidden]
	public virtual bool CanModEquipment(BaseEquipment equipment)
	{
		if (equipment.HasMod(this))
			return false;

		if (equipment.HasContextTag("unmoddable"))
			return false;

		// Checked after the duplicate and "unmoddable" tests; the comma-separated required tags
		// are passed to HasContextTag together as one array.
		if (!equipment.HasContextTag(requiredTags.Split(',')))
			return false;

		return true;
	}

	[MoonSharpHidden]
	public virtual bool AffectsAttribute(int attribute_index)
	{
		foreach (BuffAttribute buff_attribute in attributeEffects)
		{
			if (buff_attribute.GetAttributeIndex() == attribute_index)
				return true;
		}
		return false;
	}

	[MoonSharpHidden]
	public virtual void GetAttributeEffects(BuffCalculation calculation, ContextTagQuery tags)
	{
		foreach (BuffAttribute attribute in attributeEffects)
		{
			// The tag query is not consulted, so every listed effect is added, each with a null
			// second argument.
			calculation.AddBuffAttribute(attribute, null);
		}
	}
}
