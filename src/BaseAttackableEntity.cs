/*
 * Keeps an entity's context tags as a reference-counted multiset. Each tag maps to how many times
 * it was added, and it is dropped only when removals bring that count to zero. Awake builds the
 * dictionary, calls Initialize, then loads the comma-separated defaultTags. GetContextTagQuery
 * returns a cached query that is rebuilt only after a tag change marks it dirty.
 */
using UnityEngine;
using System.Collections.Generic;

public class BaseAttackableEntity : BaseEntity
{

	protected	bool								_initialized;

	protected	Dungeon								_dungeon;

	public		string								defaultTags;

	protected	Dictionary<string, int>		_contextTags;

	private ContextTagQuery _contextTagQuery = null;
	protected bool _tagsDirty = false;
	
	public virtual void Awake(){
		_dungeon = Globals.GetInstance().GetDungeon();
		// The dictionary must exist before ResetContextTags runs, because that method clears it
		// first.
		_contextTags = new Dictionary<string, int>();
		
		Initialize();
		ResetContextTags();
	}
	public virtual void ResetContextTags()
	{
		_contextTags.Clear();
		// AddContextTag trims each piece, so "fire, wet" yields the keys "fire" and "wet".
		foreach(string tag in defaultTags.Split(','))
		{
			AddContextTag(tag);
		}
	}

	public void AddContextTags(HashSet<string> context_tags)
	{
		foreach(string tag in context_tags)
		{
			AddContextTag(tag);
		}
	}
	public void AddContextTags(List<string> context_tags)
	{
		foreach(string tag in context_tags)
		{
			AddContextTag(tag);
		}
	}
	public virtual void AddContextTag(string context_tag)
	{
		// Keys are trimmed here, and RemoveContextTag trims its argument the same way before
		// looking up the stored key.
		context_tag = context_tag.Trim();
		if (!HasContextTag(context_tag))
		{
			_contextTags[context_tag] = 0;
		}

		_contextTags[context_tag] += 1;
		_tagsDirty = true;
	}

	public virtual List<string> GetTags()
	{
		return new List<string>(_contextTags.Keys);
	}

	public virtual void RemoveContextTag(string context_tag)
	{
		context_tag = context_tag.Trim();
		if (!HasContextTag(context_tag))
		{
			return;
		}
		// A tag added twice needs two removals before it is dropped; only that drop marks the
		// cached query stale.
		_contextTags[context_tag] -= 1;
		if (_contextTags[context_tag] == 0)
		{
			_contextTags.Remove(context_tag);
			_tagsDirty = true;
		}
	}

	/// <summary>
	/// Every listed check must pass, and an empty array returns true.
	/// </summary>
	public bool HasContextTag(string[] context_tags)
	{
		foreach(string tag in context_tags)
		{
			if (!HasContextTag(tag))
			{
				return false;
			}
		}
		return true;
	}

	public virtual bool HasContextTag(string context_tag)
	{
		bool inverse_check = false;
		if (context_tag.Length > 0)	
		{
			context_tag = context_tag.Trim();
			// A leading '!' flips the result, so "!burning" is true when no "burning" tag is held.
			if (context_tag[0] == '!')
			{
				inverse_check = true;
				context_tag = context_tag.Substring(1);
			}
		}
		return _contextTags.ContainsKey(context_tag) != inverse_check;
	}

	
	public virtual void Initialize(){
		_initialized = true;
	}


	public virtual void ApplyForce(Vector3 force, ContextTagQuery tags, ArmedEntity source){
		
	}


	public ContextTagQuery GetContextTagQuery()
	{
		// The same instance is returned until a tag change sets _tagsDirty, so all callers share
		// one query object.
		if (_tagsDirty || _contextTagQuery == null)
		{
			_contextTagQuery = new ContextTagQuery();
			_contextTagQuery.Add(GetTags());
			_tagsDirty = false;
		}
		return _contextTagQuery;
	}

	public virtual int ModifyHealth(float amount, ArmedEntity source, ContextTagQuery tags = null, ContextTagQuery damage_tags = null, CharacterLimb limb = null, Vector3? hit_point = null, WeaponClass damage_weapon_class = null, IKillSource kill_source = null, VariableDefinitions vars = null)
	{
		// The default applies nothing and returns the amount truncated toward zero, so 7.9 becomes
		// 7 and -2.5 becomes -2.
		return (int)amount;	
	}

}
