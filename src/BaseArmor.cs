/*
 * Armor equipment that also serves as clothing. Its world model comes from the base class first,
 * then from legacy models textured by slot, then from the first male addon. Textures come from a
 * serialized list or are loaded from file paths on demand and cached into that list. The addons it
 * reports combine its own gendered list with those of any attached ArmorModification.
 */
using UnityEngine;
using System.Collections.Generic;

using MoonSharp.Interpreter;

[MoonSharpUserData]
public class BaseArmor : BaseEquipment
{
    public enum SortPriority
    {
        Low,
        Medium,
        High,
    }
    public SortPriority sortPriority = SortPriority.Medium; 

    public enum ArmorCoverageMode
    {
        Add,
        Cover,
        Replace,
        CoverTop,
        CoverEars,
        CoverTopEars,
    }
    
    // Visual Effect - to the player
    public List<ModelAddon> maleModelAddons;
    public List<ModelAddon> femaleModelAddons;
    public List<Texture2D> clothesTextures;
    public List<string> texturePaths;
    public ArmorCoverageMode coverageMode; 

    public List<BaseEquipmentAudioEffect> voiceEffects;

    public Texture GetTexture()
    {
        return GetTexture(0);
    }

    /// <summary>
    /// Returns null when no source yields a model: no base model, no textures or paths, and no male
    /// addons.
    /// </summary>
    [MoonSharpHidden]
    public override GameObject SpawnItemModel()
    {
        GameObject part = base.SpawnItemModel();
        if (part != null)
        {
            return part;
        }

        if (part == null)
        {
            // Clothing keyed on texture array length, merely checking
            // for a texture path or existing texture is too slow
            if ((clothesTextures.Count > 0) || (texturePaths.Count > 0))
            {
                // Legacy models
                if (equipSlot == EquipSlot.Torso)
                {
                    part = Instantiate(Resources.Load<GameObject>("Models/Armor_Top")) as GameObject;
                    // Legacy models always use the texture at index 0.
                    part.GetComponent<Renderer>().material.mainTexture = GetTexture();
                }
                else if (equipSlot == EquipSlot.Legs)
                {
                    part = Instantiate(Resources.Load<GameObject>("Models/Armor_Bottom")) as GameObject;
                    part.GetComponent<Renderer>().material.mainTexture = GetTexture();
                }
                else if (equipSlot == EquipSlot.Body)
                {
                    part = Instantiate(Resources.Load<GameObject>("Models/Armor_Body")) as GameObject;
                    part.GetComponent<Renderer>().material.mainTexture = GetTexture();
                }

                if (part != null)
                {
                    return part;
                }
            }

            // Only the first male addon is spawned, whatever the character's gender.
            if (part == null && (maleModelAddons.Count > 0))
            {
                part = Instantiate(maleModelAddons[0].modelPrefab) as GameObject;
                // textureOverride wins over useBodyMaterial; when neither applies, the prefab
                // keeps its own texture. Reading renderer.material makes a per-renderer material
                // copy.
                foreach (Renderer renderer in part.GetComponentsInChildren<Renderer>(true))
                {
                    if (maleModelAddons[0].textureOverride != null)
                    {
                        renderer.material.mainTexture = maleModelAddons[0].textureOverride;
                    }
                    else if (maleModelAddons[0].useBodyMaterial == true)
                    {
                        renderer.material.mainTexture = GetTexture();
                    }
                }
                // Spawned addon models are scaled to three quarters of their size.
                part.transform.localScale = Vector3.one * 0.75f;
                return part;
            }
        }
        return null;
    }

    [MoonSharpHidden]
    public Texture GetTexture(int index)
    {
        string path = string.Empty;
        Texture2D texture = null;
        if (index < clothesTextures.Count)
        {
            texture = clothesTextures[index];
        }

        if (index < texturePaths.Count)
        {
            path = texturePaths[index];
        }

        if (texture == null && path != string.Empty)
        {
            WWW loader = new WWW("file://" + path);
            // The loop spins on the calling thread, so it blocks until the load finishes.
            while (!loader.isDone)
            {
                // Local file loads finish quickly; the texture is only valid once done.
            }
            if (string.IsNullOrEmpty(loader.error))
            {
                texture = loader.texture;
                // Careful with this, while we're capturing the texture to serialize as a game resource
                // we end up modifying our iteration over clothesTextures which you shouldn't really expect
                // to work. Use a for loop with index if you need to replicate this behaviour.
                while (clothesTextures.Count <= index)
                {
                    clothesTextures.Add(null);
                }
                clothesTextures[index] = texture;
            }
            else
            {
                Debug.Log("Error loading texture at: " + path);
            }
        }

        return texture;
    }

    [MoonSharpHidden]
    public override void Equip(BaseCharacter character)
    {
        base.Equip(character);
    }

    [MoonSharpHidden]
    public override void Unequip(BaseCharacter character)
    {
        base.Unequip(character);
    }

    /// <summary>
    /// Picks the same gendered list as ArmorModification, then appends the addons of each
    /// ArmorModification in GetMods order.
    /// </summary>
    [MoonSharpHidden]
    public List<ModelAddon> GetArmorAddons(BaseCharacter character)
    {
        List<ModelAddon> addons = new List<ModelAddon>();
        if (character.female && femaleModelAddons.Count > 0)
        {
            addons.AddRange(femaleModelAddons);
        }
        else
        {
            addons.AddRange(maleModelAddons);
        }

        foreach (EquipmentModification mod in GetMods())
        {
            if (mod is ArmorModification)
            {
                addons.AddRange((mod as ArmorModification).GetArmorAddons(character));
            }
        }

        return addons;
    }
}

/// <summary>
/// Describes one extra model for a character: its prefab, how its texture is chosen, and whether it
/// appears in first person.
/// </summary>
[System.Serializable]
[MoonSharpUserData]
public class ModelAddon
{
    public GameObject modelPrefab;
    public bool useBodyMaterial;
    public Texture textureOverride;

    public bool includeInFirstPerson = true;

    /// <summary>
    /// A factory that sets all four fields; includeInFirstPerson defaults to true.
    /// </summary>
    public static ModelAddon Create(GameObject model, bool use_body_material, Texture texture_override, bool include_in_first_person = true)
    {
        ModelAddon addon = new ModelAddon();
        addon.modelPrefab = model;
        addon.useBodyMaterial = use_body_material;
        addon.textureOverride = texture_override;
        addon.includeInFirstPerson = include_in_first_person;

        return addon;
    }
}
