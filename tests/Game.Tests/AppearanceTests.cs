using System.Collections.Generic;
using UnityEngine;
using Xunit;

public class AppearanceTests : GameTest
{
	/// <summary>
	/// A character of an all-female faction wakes with the race's female body grafted onto its
	/// model's skeleton, skin and hair colours from the faction's lists, and a hair style from the
	/// faction's pool, whose mesh takes the hair colour when the model is rebuilt.
	/// </summary>
	[Fact]
	public void CharacterWakesWithABodyColoursAndHairFromItsRaceAndFaction()
	{
		StartLevel();
		CharacterCustomization style;
		Race race = MakeRace();
		Faction faction = MakeFaction(out style);

		NPC npc = MakeCharacter<NPC>("Clerk", Vector3.zero, race, faction, null);
		EngineHost.RunFrame();

		CharacterModel model = npc.characterModel;
		Assert.True(npc.female);
		Assert.Same(race.femaleBodyPrefab, model.bodyPrefab);
		SkinnedMeshRenderer body = FindRenderer(model, "Female Body");
		Assert.NotNull(body);
		Assert.Null(FindRenderer(model, "Male Body"));
		// The body's bones are the model's own, made where the model lacked them.
		Assert.Equal("Spine", body.bones[1].name);
		Assert.True(body.bones[1].IsChildOf(model.transform));
		Assert.Same(body.bones[0], body.rootBone);

		Assert.Contains(model.skinColor, faction.skinColors);
		Assert.Contains(model.hairColor, faction.hairColors);
		Assert.Equal(model.skinColor, model.bodyMaterials[0].color);
		Assert.Equal(new List<CharacterCustomization> { style }, model.customizations);
		SkinnedMeshRenderer hair = FindRenderer(model, "Hair Upper");
		Assert.NotNull(hair);
		Assert.Equal(model.hairColor, hair.material.color);
		Assert.Equal(model.hairColor, model.faceMaterial.GetColor("_HairColor"));
	}

	/// <summary>
	/// Regenerating the look, as the creator does on a change of gender, swaps the body and keeps
	/// one hair mesh: the old parts and the bones only they used are taken off, the shared bones
	/// stay; the same character rolls the same colours again.
	/// </summary>
	[Fact]
	public void RegeneratingSwapsTheBodyAndLeavesNoStaleParts()
	{
		StartLevel();
		CharacterCustomization style;
		NPC npc = MakeCharacter<NPC>("Clerk", Vector3.zero, MakeRace(), MakeFaction(out style), null);
		EngineHost.RunFrame();
		CharacterModel model = npc.characterModel;
		Color skin = model.skinColor;
		Color hair = model.hairColor;

		npc.female = false;
		npc.GenerateCharacter();
		EngineHost.RunFrame();

		Assert.Null(FindRenderer(model, "Female Body"));
		Assert.NotNull(FindRenderer(model, "Male Body"));
		Assert.Single(Renderers(model, "Hair Upper"));
		Assert.Null(Util.FindChildByName("Breast", model.transform));
		Assert.NotNull(Util.FindChildByName("Chest", model.transform));
		Assert.NotNull(Util.FindChildByName("Spine", model.transform));
		Assert.Equal(skin, model.skinColor);
		Assert.Equal(hair, model.hairColor);
	}

	/// <summary>The player is named at random from the Globals' name lists for its gender.</summary>
	[Fact]
	public void PlayerGetsARandomNameFromTheListsOfItsGender()
	{
		Player player = StartLevel();
		Globals globals = Globals.GetInstance();
		string[] parts = player.characterName.Split(' ');

		Assert.Equal(2, parts.Length);
		Assert.Contains(parts[0], player.female ? globals.firstNamesFemale : globals.firstNames);
		Assert.Contains(parts[1], globals.lastNames);
	}

	/// <summary>
	/// An attachment on a character moves onto the model's bone of its name, or keeps its place on
	/// the model's root when there is none (not snapped to it); a scaled limb keeps its scale each frame while alive.
	/// </summary>
	[Fact]
	public void AttachmentsFollowBonesAndScaledLimbsKeepTheirScale()
	{
		StartLevel();
		CharacterCustomization style;
		NPC npc = MakeCharacter<NPC>("Clerk", new Vector3(5f, 1f, 0f), MakeRace(), MakeFaction(out style), delegate(NPC character)
		{
			ScaleLimb scale = character.gameObject.AddComponent<ScaleLimb>();
			scale.limbName = "head";
			scale.scale = 2f;
		});
		CharacterAttachment hat = MakeChild(npc.gameObject, "Hat").AddComponent<CharacterAttachment>();
		hat.attachmentTarget = "Spine";
		CharacterAttachment badge = MakeChild(npc.gameObject, "Badge").AddComponent<CharacterAttachment>();
		badge.attachmentTarget = "Lapel";
		badge.transform.localPosition = new Vector3(0f, 0.5f, 0f);
		EngineHost.RunFrames(2);

		Transform spine = Util.FindChildByName("Spine", npc.characterModel.transform);
		Assert.Same(spine, hat.transform.parent);
		Assert.Equal(spine.position, hat.transform.position);
		Assert.Same(npc.characterModel.transform, badge.transform.parent);
		Assert.NotEqual(Vector3.zero, badge.transform.localPosition);
		Assert.Equal(Vector3.one * 2f, npc.GetCharacterLimb("head").transform.localScale);
	}

	/// <summary>
	/// A race whose model has a skeleton root and a head limb and combines parts onto itself,
	/// with male and female bodies that share the Hips and Spine bones.
	/// </summary>
	private static Race MakeRace()
	{
		GameObject model = MakeAsset("Model");
		MakeChild(model, "Hips");
		GameObject head = MakeChild(model, "Head");
		head.AddComponent<SphereCollider>();
		head.AddComponent<CharacterLimb>().limbName = "head";
		model.AddComponent<Animation>().AddClip(MakeAnimationClip("Idle"), "Idle");
		CharacterModel character_model = model.AddComponent<CharacterModel>();
		character_model.head = head;
		model.AddComponent<ModelCombiner>().baseModel = model;

		Race race = new GameObject("Race").AddComponent<Race>();
		race.gameObject.SetActive(false);
		race.characterModelPrefab = character_model;
		race.footstepEffect = MakeChild(race.gameObject, "Footstep");
		race.femaleBodyPrefab = MakePart("Female Body", "Female Body", "Breast");
		race.maleBodyPrefab = MakePart("Male Body", "Male Body", "Chest");
		Race.MoveAnimSet standing = new Race.MoveAnimSet();
		standing.referenceSpeed = 0f;
		standing.forward = standing.back = standing.left = standing.right = "Idle";
		Race.MoveAnimClassSet moves = new Race.MoveAnimClassSet();
		moves.moveAnimSets = new List<Race.MoveAnimSet> { standing };
		race.moveAnimations = new List<Race.MoveAnimClassSet> { moves };
		return race;
	}

	/// <summary>An all-female faction with two skin and hair colours and one hair style in its pool.</summary>
	private static Faction MakeFaction(out CharacterCustomization style)
	{
		Faction faction = new GameObject("Clerks").AddComponent<Faction>();
		faction.factionGender = Faction.FactionGender.Female;
		faction.skinColors = new List<Color> { new Color(1f, 0.8f, 0.7f, 1f), new Color(0.5f, 0.4f, 0.3f, 1f) };
		faction.hairColors = new List<Color> { new Color(0.1f, 0.1f, 0.1f, 1f), new Color(0.9f, 0.3f, 0.1f, 1f) };
		style = new GameObject("Ponytail").AddComponent<CharacterCustomization>();
		style.customizationName = "Ponytail";
		style.slot = CharacterCustomization.CustomizationSlot.Hair;
		style.model = MakePart("Ponytail Part", "Hair Upper", "Ponytail");
		faction.customizationPool = new List<CharacterCustomization> { style };
		return faction;
	}

	/// <summary>
	/// A part prefab: a skinned mesh with its material, bound to Hips, Spine and a bone of its own
	/// under Spine; a body part also has a "Head" mesh for the face.
	/// </summary>
	private static GameObject MakePart(string name, string mesh_name, string own_bone)
	{
		GameObject part = MakeAsset(name);
		Transform hips = MakeChild(part, "Hips").transform;
		Transform spine = MakeChild(hips.gameObject, "Spine").transform;
		spine.localPosition = new Vector3(0f, 0.4f, 0f);
		Transform bone = MakeChild(spine.gameObject, own_bone).transform;
		SkinnedMeshRenderer mesh = MakeChild(part, mesh_name).AddComponent<SkinnedMeshRenderer>();
		mesh.bones = new Transform[] { hips, spine, bone };
		mesh.rootBone = hips;
		mesh.sharedMaterials = new Material[] { new Material(Shader.Find("Skin")) };
		if (name.EndsWith("Body"))
		{
			SkinnedMeshRenderer face = MakeChild(part, "Head").AddComponent<SkinnedMeshRenderer>();
			face.bones = new Transform[] { hips };
			face.rootBone = hips;
			face.sharedMaterials = new Material[] { new Material(Shader.Find("Face")) };
		}
		return part;
	}

	/// <summary>An active object kept out of the scene under an inactive holder, as a prefab is.</summary>
	private static GameObject MakeAsset(string name)
	{
		GameObject holder = new GameObject(name + " Asset");
		holder.SetActive(false);
		return MakeChild(holder, name);
	}

	private static SkinnedMeshRenderer FindRenderer(CharacterModel model, string name)
	{
		List<SkinnedMeshRenderer> found = Renderers(model, name);
		return found.Count > 0 ? found[0] : null;
	}

	private static List<SkinnedMeshRenderer> Renderers(CharacterModel model, string name)
	{
		List<SkinnedMeshRenderer> found = new List<SkinnedMeshRenderer>();
		foreach (SkinnedMeshRenderer renderer in model.GetComponentsInChildren<SkinnedMeshRenderer>(true))
		{
			if (renderer.name == name)
			{
				found.Add(renderer);
			}
		}
		return found;
	}
}
