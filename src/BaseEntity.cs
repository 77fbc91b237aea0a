/*
 * Evaluates expression parameters and attribute values for entities, and alerts nearby characters
 * to danger and noise. EvaluateParam builds an Expression from the string on each call. Symbols
 * resolve through an entity's GetSymbolValue, or through global attributes when no entity is
 * given. An entity's attribute value combines its base attribute with the result of a
 * BuffCalculation and is clamped by any global cap. GetSymbolValue keeps one BuffCalculation in
 * _buffCalculation across calls and only swaps its temporary buffs each time.
 */
using UnityEngine;
using System.Collections.Generic;

public class BaseEntity : MonoBehaviour, IEvaluateable
{
  public enum SoundClass
  {
    Default,
    Footstep,
    Combat
  }

  /// <summary>
  /// Created on the first GetSymbolValue call and reused afterwards, so entries added to it outside
  /// SetTemporaryBuffs persist between calls.
  /// </summary>
  protected BuffCalculation _buffCalculation = null;

  public static float EvaluateParam( string param_string, IEvaluateable entity, ContextTagQuery tags = null, ParamEvalMode mode = ParamEvalMode.Normal, VariableDefinitions vars = null, List<BuffAttribute> temporary_buffs = null )
  {
    // A new Expression is built from the string on every call. Unlike BuffAttribute.GetExpression,
    // nothing here is cached.
    Expression expression = new Expression( param_string );
    float val = expression.Evaluate( entity, tags, mode, vars, temporary_buffs );
    return val;
  }

  public static float GetSymbolValue( int symbol_index, IEvaluateable entity, ContextTagQuery tags, ParamEvalMode mode, List<BuffAttribute> temporary_buffs )
  {
    // A null query is replaced by an empty one, so the entity's lookup always receives a tag
    // query.
    if ( tags == null )
    {
      tags = new ContextTagQuery();
    }

    if ( entity != null )
    {
      return entity.GetSymbolValue( symbol_index, tags, mode, temporary_buffs );
    }
    else
    {
      // With no entity, the index is looked up as a global attribute, and an index with no global
      // attribute yields 0.
      CharacterAttribute global_symbol = Globals.GetInstance().GetGlobalAttribute( symbol_index );

      if ( global_symbol != null )
      {
        return global_symbol.currentValue;
      }
    }

    return 0f;
  }

  public virtual CharacterAttribute GetAttribute( int attribute_index )
  {
    return Globals.GetInstance().GetGlobalAttribute( attribute_index );
  }

  public virtual float GetAttributeValue( int attribute_index, ContextTagQuery tags, ParamEvalMode mode, float default_value = 0, List<BuffAttribute> temporary_buffs = null, BuffCalculation calculation = null )
  {
    // When the caller passes no calculation, a fresh one is built from the tags and temporary
    // buffs.
    if ( calculation == null )
    {
      calculation = GetBuffCalculation( tags, temporary_buffs );
    }

    CharacterAttribute attribute = GetAttribute( attribute_index );
    float total_value = default_value;

    if ( attribute != null )
    {
      total_value += attribute.currentValue;
    }

    total_value += calculation.GetValue( this, attribute_index, tags, mode, total_value );

    // When a cap is registered for this index, the result is clamped to its min and max; otherwise
    // it is returned unbounded.
    AttributeCap cap = Globals.GetInstance().GetAttributeCap(attribute_index);
    if (cap != null)
      return Mathf.Clamp(total_value, cap.min, cap.max);

    return total_value;
  }

  public virtual BuffCalculation GetBuffCalculation( ContextTagQuery tags, List<BuffAttribute> temporary_buffs = null, BuffCalculation calculation = null )
  {
    if ( calculation == null )
    {
      calculation = new BuffCalculation();
      calculation.SetTemporaryBuffs( tags, temporary_buffs );
    }

    return calculation;
  }

  public virtual float GetSymbolValue( int symbol_index, ContextTagQuery tags, ParamEvalMode mode, List<BuffAttribute> temporary_buffs = null )
  {
    // The first call builds the cached calculation. Later calls only replace its temporary entries
    // with temporary_buffs, so any non-temporary entries a subclass added stay in place.
    if ( _buffCalculation == null )
    {
      _buffCalculation = GetBuffCalculation( tags, temporary_buffs );
    }
    else
    {
      _buffCalculation.SetTemporaryBuffs( tags, temporary_buffs );
    }

    return GetAttributeValue( symbol_index, tags, mode, 0f, temporary_buffs, _buffCalculation );
  }

  public static void NoticeDanger( Vector3 origin, float radius )
  {
    // Only colliders on the sound layer mask are found. Each character whose race does not ignore
    // danger receives the origin.
    Collider[] colliders = Physics.OverlapSphere( origin, radius, (int)Globals.GetInstance().soundLayerMask );

    foreach ( Collider collider in colliders )
    {
      BaseCharacter noticer = collider.GetComponent<BaseCharacter>();

      if ( noticer != null && noticer.characterRace.ignoreDanger == false )
      {
        noticer.OnNoticeDanger( origin );
      }
    }
  }

  public static void MakeNoise( Vector3 origin, float radius, ArmedEntity source_character = null, SoundClass sound_class = SoundClass.Default )
  {
    // Outdoor levels have 50% propagation level for footsteps.
    if ( Globals.GetInstance().GetDungeon() != null && Globals.GetInstance().GetDungeon() is OutdoorDungeon && sound_class == SoundClass.Footstep )
    {
      radius *= 0.5f;
    }
    Collider[] hearers = Physics.OverlapSphere( origin, radius, (int)Globals.GetInstance().soundLayerMask );

    foreach ( Collider collider in hearers )
    {
      BaseCharacter hearer = collider.GetComponent<BaseCharacter>();

      // With no source, every character in range hears the sound anonymously. With a source, only
      // its enemies other than itself hear it, and they are told who made it.
      if ( hearer != null && source_character == null )
      {
        hearer.OnHear( origin, null, sound_class );
      }
      else if ( hearer != null && hearer != source_character && source_character.IsEnemy( hearer ) )
      {
        hearer.OnHear( origin, source_character, sound_class );
      }
    }
  }

  /// <summary>
  /// Base entities have no model and never play a scripted animation; subclasses may override both
  /// defaults.
  /// </summary>
  public virtual GameObject GetModel()
  {
    return null;
  }

  public virtual bool IsPlayingScriptedAnimation()
  {
    return false;
  }
}
