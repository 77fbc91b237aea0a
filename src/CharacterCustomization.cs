using UnityEngine;
using MoonSharp.Interpreter;

/// <summary>
/// A single character customization that can be applied to a CharacterModel.
/// For example: clothing, a decal, permanant scars, etc.
/// </summary>
[MoonSharpUserData]
public class CharacterCustomization
	: MonoBehaviour
{
	/// <summary>
	/// Represents where in the character's model the customization can be applied.
	/// </summary>
	public enum CustomizationSlot
	{
		Hair,
		Eyes,
		HeadDecal,
		Mouth,
		BodyDecal,
		Nose,
		Max
	}

	public enum UnlockType
	{
		None,
		Unlockable,
		Quest,
		Unlocked = None
	}

	// The name of this customization, which is shown in the character creation menu, among other places.
	public string						customizationName;

	// An optional color that will be applied to this customization.
	public Color						color							= Color.white;

	// The file path to this customization's texture. Can be omitted if explicitly set from the editor instead.
	public string						texturePath						= string.Empty;

	// The texture that will be applied to this customization. Can be omitted if it will be installed later.
	public Texture2D					texture;

	// An optional model to attach to the character.
	public GameObject					model;
	
	// Required context tags required to select this customization.
	// These should be given in the format [context_identifier]type:tag_1:tag_2;type:tag_1;
	public string						requiredTags					= string.Empty;

	// Changes the types of GameObjects that this customization will be attached to.
	public CustomizationSlot			slot;

	public bool							ignored						= false;

	// Determines if this customization's texture will be affected by the character's hair color.
	public bool							useHairColor				= false;

	[HideInInspector]
	public UnlockType					locked						= UnlockType.None;

	public Texture GetTexture()
	{
		return GetTexture (0);
	}

	/// <summary>
	/// Gets the texture associated with this customization. If a texture path is given, but no texture is cached yet, it will load the texture.
	/// </summary>
	/// <returns>The texture.</returns>
	public Texture GetTexture(int index)
	{
        // Loaded from disk only on first use and then cached; a failed load logs and returns null,
        // and loading is tried again next call.
        if (texture == null && texturePath != string.Empty)
        {
            WWW www = new WWW("file://" + texturePath);
            while (!www.isDone) { }
            if (string.IsNullOrEmpty(www.error))
            {
                texture = www.texture;
            }
            else
            {
                Debug.Log("Error loading texture at: " + texturePath);
            }
        }

		return texture;
	}

	/// <summary>
	/// The slot name and object name, for example "Hair_Ponytail".
	/// </summary>
	public string GetSerializedName()
	{
		return slot.ToString () + "_" + gameObject.name;
	}

	/// <summary>
	/// Applies a customization to a character model.
	/// </summary>
	/// <param name="model">CharacterModel.</param>
	public void Apply(CharacterModel model)
	{
		// With useHairColor the decal tint comes from the model's hair colour rather than this
		// customization's own colour.
		Color tex_color = color;
		if (useHairColor)
		{
			tex_color = model.hairColor;
		}

		switch (slot)
		{
		case CustomizationSlot.Eyes:
			model.faceMaterial.SetTexture("_EyesTex", GetTexture());
			break;
		case CustomizationSlot.Mouth:
			model.faceMaterial.SetTexture("_MouthTex", GetTexture());
			break;
		case CustomizationSlot.Hair:
			model.SetHair(this);

			break;
		case CustomizationSlot.HeadDecal:
			if (model.faceMaterial)
			{
				model.faceDecalColor = tex_color;
				model.faceMaterial.SetTexture("_DecalTex", GetTexture());
			}
			break;
		case CustomizationSlot.BodyDecal:
			if (model.bodyMaterials != null)
			{
				for (int i = 0; i < model.bodyMaterials.Count; ++i)
				{
					Material mat = model.bodyMaterials[i];
					// Materials whose name contains "Hands" never get the body decal.
					if (mat.name.Contains("Hands"))
					{
						continue;
					}
					model.bodyDecalColor = tex_color;
					mat.SetTexture("_DecalTex", GetTexture(i));
				}
			}
			break;
		case CustomizationSlot.Nose:
			if (model.faceMaterial)
			{
				model.faceMaterial.SetTexture("_NoseTex", GetTexture());
			}
			break;
		}
		// The model is always refreshed, even for slots that set nothing.
		model.UpdateModel();
	}

	public void Register()
	{
		CustomizationManager.GetInstance ().customizations.Add (this);
	}
}
