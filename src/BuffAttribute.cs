/*
 * Describes one buff: a named attribute changed by an expression, either additive or
 * multiplicative, and limited to contexts that carry all of its comma-separated required tags. The
 * attribute index, the built Expression and the tag list are derived from the serialized strings
 * on first use. They are cached in non-serialized fields.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

[MoonSharp.Interpreter.MoonSharpUserDataAttribute]
[Serializable]
public class BuffAttribute
{
  public bool isMultiplicative = false;
  [NonSerialized]
  private int _attributeIndex = -1;
  [NonSerialized]
  private Expression _expression;
  [NonSerialized]
  [MoonSharp.Interpreter.MoonSharpHidden]
  protected List<string> _requiredTags;
  public string attributeName = string.Empty;
  public string attributeExpression = "0";
  public string requiredTags = string.Empty;

  public static BuffAttribute Create( string name, string expression, bool is_multiplicative = false, string required_tags = "" )
  {
    BuffAttribute attribute = new BuffAttribute();
    attribute.attributeName = name;
    attribute.attributeExpression = expression;
    attribute.isMultiplicative = is_multiplicative;
    attribute.requiredTags = required_tags;

    return attribute;
  }

  [MoonSharp.Interpreter.MoonSharpHidden]
  public void SetExpression( string expression )
  {
    attributeExpression = expression;
    // Dropping the cached Expression makes GetExpression rebuild it from the new string.
    _expression = null;
  }

  [MoonSharp.Interpreter.MoonSharpHidden]
  public Expression GetExpression()
  {
    if ( _expression == null )
    {
      _expression = new Expression( attributeExpression );
    }

    return _expression;
  }

  [MoonSharp.Interpreter.MoonSharpHidden]
  public int GetAttributeIndex()
  {
    // A lookup that returns a negative index is repeated on the next call. A valid index stays
    // cached even if attributeName later changes.
    if ( _attributeIndex < 0 )
    {
      _attributeIndex = CharacterAttributeManager.GetInstance().GetAttributeIndex( attributeName );
    }

    return _attributeIndex;
  }

  [MoonSharp.Interpreter.MoonSharpHidden]
  public List<string> GetRequiredTags()
  {
    if ( _requiredTags == null )
    {
      _requiredTags = new List<string>();

      // Tags are split on commas but not trimmed or lowercased. An empty requiredTags string
      // yields one empty entry, so Count is 1, not 0.
      foreach ( string tag in requiredTags.Split( new char[] { ',' } ) )
      {
        _requiredTags.Add( tag );
      }
    }

    return _requiredTags;
  }
}
