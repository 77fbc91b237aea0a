/*
 * A faction component that holds its relations to other factions, voice and weapon overrides per
 * race, appearance pools and members. IsEnemy and IsFriend store the answer for each faction they
 * are asked about, in dictionaries created on first use. Set the enemies and friends lists before
 * the first query, because later edits are not seen for factions already asked about.
 */
using UnityEngine;
using System.Collections.Generic;
using System;

public class Faction : MonoBehaviour
{
	/// <summary>
	/// Any is another name for Both, and both equal 0, so GetVoice treats them the same.
	/// </summary>
	public enum FactionGender
	{
		Both = 0,
		Male,
		Female,
		Any = Both
	}
	[Serializable]
	public class VoiceReplacement
	{
		public Race race;
		public FactionGender gender;
		public VoiceSet voiceSet;
	}
	[Serializable]
	public class WeaponReplacement
	{
		public Race race;
		public Weapon weapon;
	}

	public string factionName = string.Empty;

	public List<Faction> enemies;
	public List<Faction> friends;

	[NonSerialized]
	public int factionIndex;
	[NonSerialized]
	public Dictionary<Faction, float> factionAggro;

	[NonSerialized]
	protected Dictionary<Faction, bool> _enemyLookup;

	[NonSerialized]
	protected Dictionary<Faction, bool> _friendLookup;

	public List<Faction.VoiceReplacement> voiceReplacements;
	public List<Faction.WeaponReplacement> defaultWeaponReplacements;

	public List<BaseCharacter> members;

	public List<Color> hairColors;
	public List<Color> skinColors;
	public List<string> contextTags;

	public bool allowInfighting = true;
	public float infightAggro = 1f;
	public Faction.FactionGender factionGender;

	public List<CharacterCustomization> customizationPool;
	public bool trackFactionAggro;
	public Texture2D maleBodyOverride;
	public Texture2D femaleBodyOverride;

	public Faction()
	{
	}

	/// <summary>
	/// The first replacement whose race has the same prefab wins. Returns null when none matches.
	/// </summary>
	public Weapon GetDefaultWeapon(Race race)
	{
		foreach(Faction.WeaponReplacement replacement in this.defaultWeaponReplacements)
		{
			if(replacement.race.GetPrefab() == race.GetPrefab())
			{
				return replacement.weapon;
			}
		}
		return null;
	}
	/// <summary>
	/// Returns the first entry for the race whose gender is the one asked for or Both. An entry of
	/// the other gender is skipped and the search goes on.
	/// </summary>
	public VoiceSet GetVoice(Race race, bool female)
	{
		foreach(Faction.VoiceReplacement replacement in this.voiceReplacements)
		{
			if(replacement.race.GetPrefab() == race.GetPrefab())
			{
				if(female)
				{
					if(replacement.gender == Faction.FactionGender.Female || replacement.gender == Faction.FactionGender.Both)
					{
						return replacement.voiceSet;
					}
				}
				else
				{
					if(replacement.gender == Faction.FactionGender.Male || replacement.gender == Faction.FactionGender.Both)
					{
						return replacement.voiceSet;
					}
				}
			}
		}
		return null;
	}

	/// <summary>
	/// Unlike IsFriend, this has no self check, so a faction counts as its own enemy only if its
	/// enemies list contains it.
	/// </summary>
	public bool IsEnemy(Faction faction)
	{
		if(_enemyLookup == null)
		{
			_enemyLookup = new Dictionary<Faction, bool>();
		}
		bool enemy = false;
		if(!_enemyLookup.TryGetValue(faction, out enemy))
		{
			enemy = this.enemies.Contains(faction);
			_enemyLookup[faction] = enemy;
		}
		return enemy;
	}

	public bool IsFriend(Faction faction)
	{
		// A faction always counts as its own friend, and this check does not touch the cache.
		if(faction == this)
		{
			return true;
		}
		if(_friendLookup == null)
		{
			_friendLookup = new Dictionary<Faction, bool>();
		}
		bool friendly = false;
		if(!_friendLookup.TryGetValue(faction, out friendly))
		{
			friendly = this.friends.Contains(faction);
			_friendLookup[faction] = friendly;
		}
		return friendly;
	}
}
