/*
 * A component version of ExpressionField, attached to a GameObject. It parses the text once on
 * first use and looks symbols up in the same order. For the length of one Evaluate call it stores
 * the caller's entity and value in _entity and _value. Unlike the field, its tags parameter has no
 * default.
 */
using UnityEngine;
using System.Collections.Generic;

public class ExpressionPrefab : MonoBehaviour, IEvaluateable
{
	[TextArea(3, 10)]
    public string expressionString;

    protected Expression _expression;

    protected IEvaluateable _entity;
    protected float _value;

	public ExpressionPrefab()
	{

	}

	/// <summary>
	/// Order of lookup: VALUE first, then the entity stored during Evaluate, then a global
	/// attribute, and otherwise 0.
	/// </summary>
	public float GetSymbolValue(int symbol_index, ContextTagQuery tags, ParamEvalMode mode, List<BuffAttribute> temporary_buffs)
    {
        if(symbol_index == CharacterAttributeManager.GetInstance().GetAttributeIndex("VALUE")) {
            return _value;
        }
        if(_entity != null)
        {
            return _entity.GetSymbolValue(symbol_index, tags, mode, temporary_buffs);
        }
        else
        {
            CharacterAttribute global_attribute = Globals.GetInstance().GetGlobalAttribute(symbol_index);
            if(global_attribute != null)
            {
                return global_attribute.currentValue;
            }
            else
            {
                return 0.0f;
            }
        }
    }

    protected Expression _GetExpression()
    {
        if(_expression == null)
        {
            _expression = new Expression(expressionString);
        }
        return _expression;
    }

    /// <summary>
    /// Passes itself as the entity, and resets _entity and _value once the result is ready.
    /// </summary>
    public float Evaluate(IEvaluateable entity, ContextTagQuery tags, ParamEvalMode mode = ParamEvalMode.Normal, float value = 0.0f, VariableDefinitions vars = null, List<BuffAttribute> temporary_buffs = null)
    {
        float result = 0.0f;
        _value = value;
        _entity = entity;
        result = _GetExpression().Evaluate(this, tags, mode, vars, temporary_buffs);
        _entity = null;
        _value = -1f;
        return result;
    }
}
