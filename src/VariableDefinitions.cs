/*
 * A set of variable values stored by attribute index, with names turned into indices through
 * CharacterAttributeManager. VariableToken checks it before asking the entity.
 */
using UnityEngine;
using System.Collections.Generic;

public class VariableDefinitions
{
	protected Dictionary<int, float> _vars;

	public VariableDefinitions()
	{
		_vars = new Dictionary<int, float>();
	}

	/// <summary>
	/// Entries from vars overwrite any existing entry with the same index.
	/// </summary>
	public void AddVars(VariableDefinitions vars)
	{
		foreach(int key in vars._vars.Keys)
		{
			_vars[key] = vars._vars[key];
		}
	}

	public void AddVar(string variable, float value)
	{
		_vars[CharacterAttributeManager.GetInstance().GetAttributeIndex(variable)] = value;
	}

	public bool HasVariable(int var_index)
	{
		return _vars.ContainsKey(var_index);
	}

	/// <summary>
	/// Throws for an index that is not present, so callers should check HasVariable first.
	/// </summary>
	public float GetValue(int var_index)
	{
		return _vars[var_index];
	}

	public VariableDefinitions Clone()
	{
		VariableDefinitions _new = new VariableDefinitions();
		foreach(int key in _vars.Keys)
		{
			_new._vars[key] = _vars[key];
		}
		return _new;
	}
}
