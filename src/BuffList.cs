/*
 * Lists one character's buffs of the current category, followed by the global buffs from Globals
 * that match it. Cocktail buffs are also shown under the Buzz category. GetItems sorts the
 * combined list by buffName. SetCharacter and SetBuffCategory each rebuild the rows through
 * Refresh.
 */
using UnityEngine;
using System.Collections.Generic;
using UnityEngine.UI;
using UnityEngine.EventSystems;

public class BuffList : BaseList<BaseBuff> {
	protected BaseCharacter _character;
	public BaseBuff.BuffType currentCategory = BaseBuff.BuffType.Hangover;

	public override bool HasItems() {
		// With no character, Refresh shows the empty text without calling GetItems.
		return _character != null;
	}

	public override List<BaseBuff> GetItems() {
		List<BaseBuff> list = new List<BaseBuff>();
		if (_character != null) {
			foreach (BaseBuff buff in _character.GetBuffs().Keys) {
				if (buff.buffType == currentCategory) {
					list.Add(buff);
				}
				else if (buff.buffType == BaseBuff.BuffType.Cocktail && currentCategory == BaseBuff.BuffType.Buzz) {
					list.Add(buff);
				}
			}
			foreach (BaseBuff buff in Globals.GetInstance().GetGlobalBuffs()) {
				if (buff.buffType == currentCategory) {
					list.Add(buff);
				}
				else if (buff.buffType == BaseBuff.BuffType.Cocktail && currentCategory == BaseBuff.BuffType.Buzz) {
					list.Add(buff);
				}
			}
			// Ordered here by name; a base itemSortFunction, if set, sorts again afterwards.
			list.Sort(SortByName);
		}
		return list;
	}

	public override string GetListName() {
		if (currentCategory == BaseBuff.BuffType.Hangover) {
			return "Hangovers";
		}
		else if (currentCategory == BaseBuff.BuffType.Buzz) {
			return "Buzzes";
		}
		else if (currentCategory == BaseBuff.BuffType.Bonus) {
			return "Bonuses";
		}
		// Any other category is titled "Buffs".
		return "Buffs";
	}

	public BaseCharacter GetCharacter() {
		return _character;
	}

	public void SetCharacter(BaseCharacter character) {
		_character = character;
		Refresh();
	}

	public int SortByName(BaseBuff a, BaseBuff b) {
		return a.buffName.CompareTo(b.buffName);
	}

	public void SetBuffCategory(BaseBuff.BuffType category) {
		if (scrollView != null) {
			scrollView.normalizedPosition = Vector2.zero;
			scrollView.content.transform.localPosition = Vector3.zero;
		}
		// Returns to the top with index 0, so the joystick selection starts at the first row of
		// the new category.
		_selectedItem = null;
		_selectedIndex = 0;
		currentCategory = category;
		Refresh();
	}
}
