/*
 * Keeps a status effect attached to a character and drives the ConditionEvent components placed
 * under it. Register parents the object to the character, collects the child events, copies the
 * variables, registers each event and then fires onAdded. Events hook onThink, onAdded and
 * onRemoved during their own Register. Think relays onThink only while active, and Expire fires
 * onRemoved once. SerializeData records the prefab name, the primary timer's remaining time and
 * whether another character granted it. DeserializeToInstance finds the prefab, first among
 * registered mod conditions and then under Resources "Conditions/", and clones it with that time
 * restored.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

/// Conditions are things your character already has such as being cursed.
/// Conditions can only be applied by items worn, effects, or abilities
[MoonSharp.Interpreter.MoonSharpUserData]
public class Condition : MonoBehaviour, IEvaluateable
{
    public enum StackType
    {
        Stack,
        Replace,
        None,
        Extend,
    }

    public StackType stackType;
	/// <summary>
	/// Raised by Think while the condition is active; TimerConditionEvent counts down from here.
	/// </summary>
	[MoonSharp.Interpreter.MoonSharpHidden]
	public ConditionCallback onThink;
	[MoonSharp.Interpreter.MoonSharpHidden]
	public ConditionCallback onAdded;
	[MoonSharp.Interpreter.MoonSharpHidden]
	public ConditionCallback onRemoved;
	/// <summary>
	/// SerializeData reads this prefab's name, so it must be set before saving;
	/// DeserializeToInstance sets it on the clone.
	/// </summary>
	[MoonSharp.Interpreter.MoonSharpHidden]
	public Condition conditionPrefab;
	public string conditionName;
	/// <summary>
	/// Filled by Register from this object's child components and rebuilt on every Register.
	/// </summary>
	[NonSerialized]
	[MoonSharp.Interpreter.MoonSharpHidden]
	public List<ConditionEvent> conditionEvents;
	protected BaseCharacter _character;
	protected BaseCharacter _granter;
	protected bool _active;
	public bool nonSerialized;
	public bool hidden;
	/// <summary>
	/// The one timer whose remaining time is saved and restored.
	/// </summary>
	public TimerConditionEvent primaryTimerCondition;

	protected List<BuffAttribute> _variables;

	/// Set what character granted the cond
	///     granter - The BaseCharacter that granted the condition.
	[MoonSharp.Interpreter.MoonSharpHidden]
	public void SetGranter(BaseCharacter granter)
	{
		_granter = granter;
	}
	
	/// <summary>
	/// Forwards to the owning character, so it needs Register to have set _character first.
	/// </summary>
	[MoonSharp.Interpreter.MoonSharpHidden]
	public float GetSymbolValue(int symbol_index, ContextTagQuery tags, ParamEvalMode mode, List<BuffAttribute> temporary_buffs)
	{
		return _character.GetSymbolValue(symbol_index, tags, mode, temporary_buffs);
	}

	[MoonSharp.Interpreter.MoonSharpHidden]
	public List<BuffAttribute> GetVariables()
	{
		return _variables;
	}

	/// <summary>
	/// Adds this prefab to the global mod list at most once; GetCondition searches that list by
	/// GameObject name before falling back to Resources.
	/// </summary>
	public void Register()
	{
		if (!Globals.GetInstance().modConditions.Contains(this))
			Globals.GetInstance().modConditions.Add(this);
	}

	/// <summary>
	/// Each event is registered before onAdded is raised, so ConditionAdded and DieEvent handlers
	/// are already subscribed when it fires. Variables are copied into a new list, and a null list
	/// becomes an empty one.
	/// </summary>
	[MoonSharp.Interpreter.MoonSharpHidden]
	public void Register(BaseCharacter character, BaseCharacter granter, List<BuffAttribute> variables)
	{
		_character = character;
		_granter = granter;
		_active = true;

		transform.parent = _character.transform;
		Util.InitializeTransform(gameObject);

		conditionEvents = new List<ConditionEvent>(GetComponentsInChildren<ConditionEvent>());

		if (variables != null)
			_variables = new List<BuffAttribute>(variables);
		else
			_variables = new List<BuffAttribute>();

		foreach (ConditionEvent cond_event in conditionEvents)
		{
			cond_event.Register(this);
		}

		if (onAdded != null)
		{
			onAdded(this);
		}
	}

	/// <summary>
	/// Does not raise onRemoved and leaves Expire unable to fire it, because _active is already
	/// false. Call Expire first when removal actions must run.
	/// </summary>
	[MoonSharp.Interpreter.MoonSharpHidden]
	public void Unregister()
	{
		_active = false;
		foreach (ConditionEvent cond_event in conditionEvents)
			cond_event.Unregister();
	}

	[MoonSharp.Interpreter.MoonSharpHidden]
	public void Think()
	{
		if (!_active)
			return;

		if (onThink != null)
		{
			onThink(this);
		}
	}

	[MoonSharp.Interpreter.MoonSharpHidden]
	public bool IsExpired()
	{
		return !_active; //Are we active?
	}

	/// <summary>
	/// The _active guard makes onRemoved fire at most once per Register.
	/// </summary>
	[MoonSharp.Interpreter.MoonSharpHidden]
	public void Expire()
	{
		if (_active)
		{
			if (onRemoved != null)
			{
				onRemoved(this);
			}
			_active = false;
		}
	}

	[MoonSharp.Interpreter.MoonSharpHidden]
	public BaseCharacter GetCharacter()
	{
		return _character;
	}

	[MoonSharp.Interpreter.MoonSharpHidden]
	public BaseCharacter GetGranter()
	{
		return _granter;
	}

	[MoonSharp.Interpreter.MoonSharpHidden]
	public bool IsActive()
	{
		return _active;
	}

	[MoonSharp.Interpreter.MoonSharpHidden]
	public ConditionSaveData SerializeData()
	{
		ConditionSaveData data = new ConditionSaveData(this);
		return data;
	}
	
	/// <summary>
	/// Built from a live condition, timeLeft stays 0 when there is no primary timer. The
	/// parameterless constructor uses -1 instead.
	/// </summary>
	public class ConditionSaveData
	{
		public string conditionName;
		public float timeLeft;
		public bool notSelfGranted;

		public ConditionSaveData(Condition condition)
		{
			conditionName = condition.conditionPrefab.name;

			if (condition.primaryTimerCondition != null)
				timeLeft = condition.primaryTimerCondition.GetTimeLeft();
			
			// Also true when the granter is null but the character is not.
			if (condition.GetGranter() != condition.GetCharacter())
				notSelfGranted = true;
		}
		
		public ConditionSaveData()
		{
			conditionName = string.Empty;
			timeLeft = -1;
			notSelfGranted = false;
		}
	}
	
	/// <summary>
	/// Returns the prefab component itself and never a clone, or null when neither source has the
	/// name.
	/// </summary>
	[MoonSharp.Interpreter.MoonSharpHidden]
	public static Condition GetCondition(string condition_name)
	{
		for (int i = 0; i < Globals.GetInstance().modConditions.Count; ++i)
		{
			if (Globals.GetInstance().modConditions[i].name == condition_name)
				return Globals.GetInstance().modConditions[i];
		}

		GameObject cond_obj = Resources.Load("Conditions/" + condition_name) as GameObject;
		if (cond_obj == null)
			return null;
		return cond_obj.GetComponent<Condition>();
	}
	
	/// <summary>
	/// The time is set before the clone is registered. TimerConditionEvent.Register keeps a
	/// non-negative value unless fireAtStart is set, so a saved 3.5 seconds carries over. The clone
	/// comes back unregistered and inactive.
	/// </summary>
	[MoonSharp.Interpreter.MoonSharpHidden]
	public static Condition DeserializeToInstance(ConditionSaveData data)
	{
		string cond_name = data.conditionName;

		Condition condition_prefab = GetCondition(cond_name);
		GameObject condition_obj = condition_prefab != null ? condition_prefab.gameObject : null;
		if (condition_obj == null)
		{
			Debug.LogError("Error deserializing: " + cond_name);
			return null;
		}

		GameObject cond_obj = Instantiate(condition_obj) as GameObject;
		Condition cond = cond_obj.GetComponent<Condition>();
		if (cond == null)
		{
			Debug.LogError("Error deserializing: " + cond_name);
			return null;
		}

		cond.conditionPrefab = condition_obj.GetComponent<Condition>();
		if (cond.primaryTimerCondition != null)
			cond.primaryTimerCondition.SetTimeLeft(data.timeLeft);

		return cond;
	}

	public delegate void ConditionCallback(Condition condition);
}
