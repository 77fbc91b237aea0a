/*
 * Collects buff entries and computes a buffed value as (start + sum of additive terms) × product
 * of (1 + multiplicative term). Entries whose source buff or attribute lacks a required tag in the
 * query are filtered out. The filtered lists are cached until entries change or the tag query
 * reports itself dirty. SetTemporaryBuffs replaces all temporary entries at once, so one
 * calculation can be reused with different per-call buffs.
 */
using System.Collections.Generic;
using UnityEngine;

public class BuffCalculation
{
  public class BuffCalculationEntry
  {
    public BuffAttribute attribute;
    public BaseBuff sourceBuff;
    /// <summary>
    /// Multiplies the entry's evaluated expression.
    /// </summary>
    public int level = 1;
    /// <summary>
    /// Marks entries owned by SetTemporaryBuffs, which removes them on each call.
    /// </summary>
    public bool temporary = false;

    public BuffCalculationEntry( BuffAttribute attribute, BaseBuff source_buff = null, int level = 1, bool temporary = false )
    {
      this.attribute = attribute;
      this.sourceBuff = source_buff;
      this.level = level;
      this.temporary = temporary;
    }
  }

  public List<BuffCalculationEntry> additiveAttributes;
  public List<BuffCalculationEntry> multiplicativeAttributes;
  /// <summary>
  /// Entries that passed the tag filter. Null means the list is rebuilt on the next GetValue.
  /// </summary>
  protected List<BuffCalculationEntry> _appliedAdditiveAttributes;
  protected List<BuffCalculationEntry> _appliedMultiplicativeAttributes;

  public BuffCalculation()
  {
    additiveAttributes = new List<BuffCalculationEntry>();
    multiplicativeAttributes = new List<BuffCalculationEntry>();
  }

  /// <summary>
  /// Resets the calculation totals to 0.
  /// </summary>
  public void Clear()
  {
    additiveAttributes.Clear();
    multiplicativeAttributes.Clear();
    _appliedAdditiveAttributes = null;
    _appliedMultiplicativeAttributes = null;
  }

  public float GetValue( IEvaluateable entity, int attribute_index, ContextTagQuery tags, ParamEvalMode mode, float start_value = 0f )
  {
    // A dirty tag query invalidates both filtered lists before tags.Flush is called.
    if ( tags != null && tags.IsDirty() )
    {
      _appliedAdditiveAttributes = null;
      _appliedMultiplicativeAttributes = null;
      tags.Flush();
    }

    // If the cache has been wiped at some point, find all attributes that apply and put them in the cache.
    if ( _appliedAdditiveAttributes == null )
    {
      _appliedAdditiveAttributes = new List<BuffCalculationEntry>();

      for ( int i = 0; i < additiveAttributes.Count; i++ )
      {
        bool apply = true;
        BuffCalculationEntry entry = additiveAttributes[i];

        // Entries are kept only if every required tag of the source buff and of the attribute is
        // present in the query.
        if ( entry.sourceBuff != null && entry.sourceBuff.GetRequiredTags().Count > 0 )
        {
          foreach ( string required_tag in entry.sourceBuff.GetRequiredTags() )
          {
            if ( tags.HasContextTag( required_tag ) == false )
            {
              apply = false;
              break;
            }
          }
        }

        // A BuffAttribute's required-tag list always has at least one entry, so this check runs
        // for every entry and tags must be non-null whenever a list is rebuilt over a non-empty
        // list.
        if ( apply == true && entry.attribute.GetRequiredTags().Count > 0 )
        {
          foreach ( string required_tag in entry.attribute.GetRequiredTags() )
          {
            if ( tags.HasContextTag( required_tag ) == false )
            {
              apply = false;
              break;
            }
          }
        }

        if ( apply == true )
        {
          _appliedAdditiveAttributes.Add( entry );
        }
      }
    }

    // Same filtering as for the additive entries.
    if ( _appliedMultiplicativeAttributes == null )
    {
      _appliedMultiplicativeAttributes = new List<BuffCalculationEntry>();

      for ( int i = 0; i < multiplicativeAttributes.Count; i++ )
      {
        bool apply = true;
        BuffCalculationEntry entry = multiplicativeAttributes[i];

        if ( entry.sourceBuff != null && entry.sourceBuff.GetRequiredTags().Count > 0 )
        {
          foreach ( string required_tag in entry.sourceBuff.GetRequiredTags() )
          {
            if ( tags.HasContextTag( required_tag ) == false )
            {
              apply = false;
              break;
            }
          }
        }

        if ( apply == true && entry.attribute.GetRequiredTags().Count > 0 )
        {
          foreach ( string required_tag in entry.attribute.GetRequiredTags() )
          {
            if ( tags.HasContextTag( required_tag ) == false )
            {
              apply = false;
              break;
            }
          }
        }

        if ( apply == true )
        {
          _appliedMultiplicativeAttributes.Add( entry );
        }
      }
    }

    // Example: start 10, additive +2 and +3, and multiplicative 0.5 at level 1 and 0.1 at level 2
    // give (10 + 5) × 1.5 × 1.2 = 27.
    float additive = start_value;

    foreach ( BuffCalculationEntry entry in _appliedAdditiveAttributes )
    {
      // The filtered lists hold entries for every attribute, so only those matching
      // attribute_index count. Expressions are evaluated again on each call.
      if ( entry.attribute.GetAttributeIndex() == attribute_index )
      {
        additive += entry.attribute.GetExpression().Evaluate( entity, tags, mode ) * entry.level;
      }
    }

    float multiplicative = 1;

    foreach ( BuffCalculationEntry entry in _appliedMultiplicativeAttributes )
    {
      if ( entry.attribute.GetAttributeIndex() == attribute_index )
      {
        // A multiplicative term is a fractional increase, so 0.25 means ×1.25. The level scales
        // the fraction, not the whole factor.
        multiplicative *= 1 + entry.attribute.GetExpression().Evaluate( entity, tags, mode ) * entry.level;
      }
    }

    return additive * multiplicative;
  }

  /// <summary>
  /// Adds a BuffAttribute to the additive or multiplicative collection.
  /// </summary>
  public void AddBuffAttribute( BuffAttribute attribute, BaseBuff source_buff = null, int level = 1, bool temporary = false )
  {
    // Adding an entry invalidates only the filtered list of the kind it joins.
    if ( attribute.isMultiplicative )
    {
      _appliedMultiplicativeAttributes = null;
      multiplicativeAttributes.Add( new BuffCalculationEntry( attribute, source_buff, level, temporary ) );
    }
    else
    {
      _appliedAdditiveAttributes = null;
      additiveAttributes.Add( new BuffCalculationEntry( attribute, source_buff, level, temporary ) );
    }
  }

  public void SetTemporaryBuffs( ContextTagQuery tags, List<BuffAttribute> temporary_buffs )
  {
    // Walks forward and steps back after each RemoveAt, so the entry that shifts into place is not
    // skipped. A filtered list is cleared only if something was removed from its source list.
    for ( int i = 0; i < multiplicativeAttributes.Count; i++ )
    {
      if ( multiplicativeAttributes[i].temporary == true )
      {
        _appliedMultiplicativeAttributes = null;
        multiplicativeAttributes.RemoveAt( i );
        i--;
      }
    }

    for ( int i = 0; i < additiveAttributes.Count; i++ )
    {
      if ( additiveAttributes[i].temporary == true )
      {
        _appliedAdditiveAttributes = null;
        additiveAttributes.RemoveAt( i );
        i--;
      }
    }

    // A null list only clears the old temporary entries. New ones are added at level 1 without a
    // source buff, so only their own required tags filter them.
    if ( temporary_buffs != null )
    {
      foreach ( BuffAttribute buff in temporary_buffs )
      {
        AddBuffAttribute( buff, null, 1, true );
      }
    }
  }
}
