/*
 * Models an equipment item that toggles between equipped and unequipped when used. It adds
 * attribute buffs and condition effects to its wearer and carries a sorted list of modifications.
 * Mods extend the item's name, description, context tags and attribute effects. Context tags from
 * the item and its mods are merged into a lowercased set, rebuilt lazily whenever
 * _contextTagsDirty is set, and AddMod and RemoveMod both set it. Mods are saved by object name
 * and reloaded from the "Equipment Mods/" resources folder on deserialization.
 */
using UnityEngine;
using System.Collections.Generic;

[MoonSharp.Interpreter.MoonSharpUserDataAttribute]
public class BaseEquipment : BaseItem
{
  public EquipSlot equipSlot;
  public List<BuffAttribute> attributeEffects;
  public List<ConditionEffect> conditionEffects;
  [MoonSharp.Interpreter.MoonSharpHidden]
  public BaseCharacter user;
  /// <summary>
  /// Kept sorted by modificationName after every AddMod and RemoveMod. GetMods creates it on
  /// demand.
  /// </summary>
  protected List<EquipmentModification> _mods;
  [Header( "Equipment Settings" )]
  public string contextTags = string.Empty;
  [System.NonSerialized]
  protected HashSet<string> _contextTags;
  [System.NonSerialized]
  protected bool _contextTagsDirty = true;
  /// <summary>
  /// Per-index memo of whether the item's own attributeEffects touch an attribute. Mods are checked
  /// on every call and are not memoized.
  /// </summary>
  [System.NonSerialized]
  protected Dictionary<int, bool> _affectsAttribute;

  [MoonSharp.Interpreter.MoonSharpHidden]
  public bool HasContextTag( string[] tags )
  {
    // Every tag must pass, so an empty array returns true.
    foreach ( string tag in tags )
    {
      if ( !HasContextTag( tag ) )
      {
        return false;
      }
    }

    return true;
  }

  [MoonSharp.Interpreter.MoonSharpHidden]
  public bool HasContextTag( string tag )
  {
    if ( _contextTagsDirty )
    {
      UpdateContextTags();
    }

    // The query is trimmed and lowercased to match the stored tags. A leading '!' inverts the
    // test, so "!wet" is true only when "wet" is absent. Whitespace after the '!' is not trimmed
    // away.
    tag = tag.Trim().ToLower();
    bool needs_presence = true;

    if ( tag.Length > 0 && tag[0] == '!' )
    {
      needs_presence = false;
      tag = tag.Remove( 0, 1 );
    }

    // Stored tags are lowercased, and so is the query tag before matching. Splitting an empty
    // tag string stores "", so an empty query tag counts as present.
    return ( _contextTags.Contains( tag ) == needs_presence );
  }

  [MoonSharp.Interpreter.MoonSharpHidden]
  public virtual EquipSlot GetEquipSlot()
  {
    return equipSlot;
  }

  public override void OnUse( BaseCharacter user )
  {
    // Using the item equips it when it is not worn and unequips it when it is. The use sound plays
    // in both cases.
    if ( !user.IsEquipped( this ) )
    {
      user.Equip( this );
    }
    else
    {
      user.Unequip( this );
    }

    PlayUseSound( user );
    base.OnUse( user );
  }

  [MoonSharp.Interpreter.MoonSharpHidden]
  public virtual bool AffectsAttribute( int attribute_index )
  {
    // Any mod that affects the attribute settles the answer at once, before the memo is consulted.
    List<EquipmentModification> mods = GetMods();

    for ( int i = 0; i < mods.Count; i++ )
    {
      EquipmentModification mod = mods[i];

      if ( mod.AffectsAttribute( attribute_index ) )
      {
        return true;
      }
    }

    if ( _affectsAttribute == null )
    {
      _affectsAttribute = new Dictionary<int, bool>();
    }

    bool does_affect;

    // Only the item's own attributeEffects are memoized per index, and this class never resets the
    // memo.
    if ( !_affectsAttribute.TryGetValue( attribute_index, out does_affect ) )
    {
      does_affect = false;

      foreach ( BuffAttribute attribute in attributeEffects )
      {
        if ( attribute.GetAttributeIndex() == attribute_index )
        {
          does_affect = true;
          break;
        }
      }

      _affectsAttribute[attribute_index] = does_affect;
    }

    return does_affect;
  }

  [MoonSharp.Interpreter.MoonSharpHidden]
  public virtual void GetAttributeEffects( BuffCalculation calculation, ContextTagQuery tags )
  {
    // With no query, one is built from the item's own contextTags, split on commas but not trimmed
    // or lowercased, and handed to the mods. The item's own buffs are added to the calculation
    // regardless of tags.
    if ( tags == null )
    {
      tags = new ContextTagQuery();
      tags.Add( new List<string>( contextTags.Split( new char[] { ',' } ) ) );
    }

    foreach ( BuffAttribute attribute in attributeEffects )
    {
      calculation.AddBuffAttribute( attribute );
    }

    foreach ( EquipmentModification mod in GetMods() )
    {
      mod.GetAttributeEffects( calculation, tags );
    }
  }

  public override string GetItemName()
  {
    string name = base.GetItemName();

    foreach ( EquipmentModification mod in GetMods() )
    {
      // Each mod rewrites the name in sorted mod order, so a later mod works on the result of the
      // earlier ones.
      name = mod.GetModifiedName( name );
    }

    return name;
  }

  protected int _SortMods( EquipmentModification a, EquipmentModification b )
  {
    // Orders mods by modificationName using string.CompareTo, which compares by the current
    // culture.
    return a.modificationName.CompareTo( b.modificationName );
  }

  [MoonSharp.Interpreter.MoonSharpHidden]
  public virtual HashSet<string> GetContextTags()
  {
    if ( _contextTagsDirty )
    {
      UpdateContextTags();
    }

    return _contextTags;
  }

  [MoonSharp.Interpreter.MoonSharpHidden]
  public virtual void UpdateContextTags()
  {
    // The flag is cleared and the set is rebuilt from scratch, so tags from removed mods
    // disappear.
    _contextTagsDirty = false;
    _contextTags = new HashSet<string>();

    foreach ( string tag in contextTags.Split( new char[] { ',' } ) )
    {
      _contextTags.Add( tag.Trim().ToLower() );
    }

    foreach ( EquipmentModification mod in GetMods() )
    {
      foreach ( string tag in mod.contextTags.Split( new char[] { ',' } ) )
      {
        _contextTags.Add( tag.Trim().ToLower() );
      }
    }
  }

  [MoonSharp.Interpreter.MoonSharpHidden]
  public virtual void Equip( BaseCharacter character )
  {
    // If someone already wears the item, that user unequips it first, and then character becomes
    // the user.
    if ( user != null )
    {
      user.Unequip( this );
      user = null;
    }

    user = character;

    // Condition effects are not added while the character is deserializing.
    if ( !character.IsDeserializing() )
    {
      foreach ( ConditionEffect condition in conditionEffects )
      {
        character.AddConditionEffect( condition, character );
      }
    }

    // The container, when there is one, is told this item changed.
    if ( GetContainer() )
    {
      GetContainer().MarkItemDirty( this );
    }
  }

  [MoonSharp.Interpreter.MoonSharpHidden]
  public bool HasMod( EquipmentModification mod )
  {
    return GetMods().Contains( mod );
  }

  [MoonSharp.Interpreter.MoonSharpHidden]
  public virtual void RemoveMod( EquipmentModification mod )
  {
    // Removing a mod that is not present leaves the list unchanged, but the item is still
    // re-sorted, marked dirty and flagged for a tag rebuild.
    GetMods().Remove( mod );
    _mods.Sort( _SortMods );

    if ( GetContainer() )
    {
      GetContainer().MarkItemDirty( this );
    }

    _contextTagsDirty = true;
  }

  [MoonSharp.Interpreter.MoonSharpHidden]
  public virtual void AddMod( EquipmentModification mod )
  {
    // Duplicates are not checked, so adding the same mod twice lists it twice.
    GetMods().Add( mod );
    _mods.Sort( _SortMods );

    if ( GetContainer() )
    {
      GetContainer().MarkItemDirty( this );
    }

    _contextTagsDirty = true;
  }

  public override string GetDescription()
  {
    string desc = base.GetDescription();

    foreach ( EquipmentModification mod in GetMods() )
    {
      if ( string.IsNullOrEmpty( mod.effectDescription ) == false )
      {
        // Each non-empty mod description goes on its own line. Trim drops the leading newline when
        // the base description is empty.
        desc += "\n" + mod.effectDescription;
      }
    }

    return desc.Trim();
  }

  [MoonSharp.Interpreter.MoonSharpHidden]
  public virtual void Unequip( BaseCharacter character )
  {
    // Conditions are removed from the character passed in, and unlike Equip there is no
    // deserializing check.
    user = null;

    foreach ( ConditionEffect condition in conditionEffects )
    {
      character.RemoveConditionEffect( condition );
    }

    if ( GetContainer() )
    {
      GetContainer().MarkItemDirty( this );
    }
  }

  public override BaseItem.ItemSaveData SerializeData()
  {
    EquipmentSaveData data = new EquipmentSaveData( this );
    return data;
  }

  [MoonSharp.Interpreter.MoonSharpHidden]
  public List<EquipmentModification> GetMods()
  {
    if ( _mods == null )
    {
      _mods = new List<EquipmentModification>();
    }

    return _mods;
  }

  public class EquipmentSaveData : BaseItem.ItemSaveData
  {
    public List<string> mods;

    public EquipmentSaveData()
    {
      mods = new List<string>();
    }

    public EquipmentSaveData( BaseEquipment equipment ) : base( equipment )
    {
      mods = new List<string>();

      // Reads _mods directly, so saving never creates the list. It stores each mod's object name,
      // which DeserializeData uses as the resource path under "Equipment Mods/".
      if ( equipment._mods != null )
      {
        foreach ( EquipmentModification mod in equipment._mods )
        {
          mods.Add( mod.name );
        }
      }
    }

    public override string itemType
    {
      get
      {
        return "Equipment";
      }
    }

    public override void DeserializeData( BaseItem item )
    {
      BaseEquipment equipment = item as BaseEquipment;

      if ( equipment != null )
      {
        foreach ( string name in mods )
        {
          // Names that fail to load, or load without an EquipmentModification component, are
          // skipped. Each AddMod re-sorts the list, so the saved order does not matter.
          GameObject mod_obj = Resources.Load( "Equipment Mods/" + name ) as GameObject;

          if ( mod_obj != null )
          {
            EquipmentModification mod = mod_obj.GetComponent<EquipmentModification>();

            if ( mod != null )
            {
              equipment.AddMod( mod );
            }
          }
        }
      }

      // The base item data is restored only after the mods are attached.
      base.DeserializeData( item );
    }
  }
}
