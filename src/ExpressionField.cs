/*
 * A serializable field that holds formula text and evaluates it. The text is parsed on first use,
 * and the parsed Expression is kept for later calls. During Evaluate the field passes itself as
 * the entity. It keeps the caller's entity and an input value in fields, so GetSymbolValue can
 * answer the VALUE symbol and pass every other symbol on.
 */
using UnityEngine;
using System.Collections.Generic;
using System;

[System.Serializable]
public class ExpressionField : IEvaluateable
{
	[TextArea(3, 10)]
    public string expressionString;

    protected Expression _expression;

    protected IEvaluateable _entity;
    protected float _value;

	public ExpressionField()
	{
	}

	/// <summary>
	/// Looks a symbol up in this order: VALUE returns the value given to Evaluate, then the
	/// caller's entity answers, then a global attribute with that index, and otherwise 0.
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

    /// <summary>
    /// The expression is parsed only once. Changing expressionString after that does not affect the
    /// cached Expression.
    /// </summary>
    protected Expression _GetExpression()
    {
        if(_expression == null)
        {
            _expression = new Expression(expressionString);
        }
        return _expression;
    }

    /// <summary>
    /// The entity and value are stored only for this call and cleared afterwards, with the value
    /// set to -1. These fields are shared state, so evaluations on the same field must not overlap.
    /// </summary>
    public float Evaluate(IEvaluateable entity, ContextTagQuery tags = null, ParamEvalMode mode = ParamEvalMode.Normal, float value = 0.0f, VariableDefinitions vars = null, List<BuffAttribute> temporary_buffs = null)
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
