/*
 * Covers small helpers: random picks from lists, baking a prefab under a PrefabInstance holder,
 * copying bone positions from a mod model onto a rig, angle clamping that wraps round zero, and
 * packing a colour into an int for saves.
 */
using System.Collections.Generic;
using UnityEngine;
using Xunit;

public class UtilTests : GameTest
{
	[Fact]
	public void GetRandomCanDrawEveryEntry()
	{
		List<string> list = new List<string> { "a", "b", "c" };
		HashSet<string> seeded = new HashSet<string>();
		HashSet<string> unseeded = new HashSet<string>();
		SeededRandom random = new SeededRandom(3);
		// Sixty draws are expected to hit all three entries, with the seeded and with the unseeded
		// pick.
		for (int i = 0; i < 60; i++)
		{
			seeded.Add(Util.GetRandom(list, random));
			unseeded.Add(list.GetRandom());
		}
		Assert.Equal(3, seeded.Count);
		Assert.Equal(3, unseeded.Count);
		// An empty or null list gives null instead of throwing.
		Assert.Null(Util.GetRandom(new List<string>()));
		Assert.Null(Util.GetRandom<string>(null));
	}

	[Fact]
	public void BakedPrefabTakesTheHolderLayerAndTagOnlyWhereItHasNone()
	{
		GameObject prefab = new GameObject("Lamp");
		prefab.SetActive(false);
		GameObject bulb = new GameObject("Bulb");
		bulb.transform.parent = prefab.transform;
		GameObject glass = new GameObject("Glass");
		glass.transform.parent = prefab.transform;
		glass.layer = LayerMask.NameToLayer("Ignore Raycast");
		glass.tag = "Player";

		GameObject holder = new GameObject("Holder");
		holder.SetActive(false);
		holder.layer = LayerMask.NameToLayer("Water");
		holder.tag = "EditorOnly";
		holder.AddComponent<PrefabInstance>().prefab = prefab;
		// Activating the holder bakes the prefab in as a child, named the way Instantiate names
		// clones.
		holder.SetActive(true);

		Transform baked = holder.transform.Find("Lamp(Clone)");
		Assert.NotNull(baked);
		Assert.Equal(LayerMask.NameToLayer("Water"), baked.gameObject.layer);
		Assert.Equal(LayerMask.NameToLayer("Water"), baked.Find("Bulb").gameObject.layer);
		Assert.Equal("EditorOnly", baked.Find("Bulb").tag);
		// Glass already had its own layer and tag, so it keeps them.
		Assert.Equal(LayerMask.NameToLayer("Ignore Raycast"), baked.Find("Glass").gameObject.layer);
		Assert.Equal("Player", baked.Find("Glass").tag);
	}

	[Fact]
	public void ModelPartsMoveTheSameNamedBonesOfTheRig()
	{
		GameObject mod = new GameObject("Mod");
		GameObject mod_arm = new GameObject("Arm");
		mod_arm.transform.parent = mod.transform;
		GameObject mod_hand = new GameObject("Hand");
		mod_hand.transform.parent = mod_arm.transform;
		mod_hand.transform.localPosition = new Vector3(0f, 2f, 0f);
		GameObject mod_extra = new GameObject("Extra");
		mod_extra.transform.parent = mod.transform;
		mod_extra.transform.localPosition = new Vector3(7f, 0f, 0f);

		GameObject rig = new GameObject("Rig");
		GameObject rig_hand_root = new GameObject("Hand");
		rig_hand_root.transform.parent = rig.transform;
		GameObject rig_arm = new GameObject("Arm");
		rig_arm.transform.parent = rig.transform;
		GameObject rig_hand = new GameObject("Hand");
		rig_hand.transform.parent = rig_arm.transform;

		// Each mod part sets the local position of the rig bone at the same path, so Arm/Hand
		// takes the hand's (0,2,0).
		rig.AddComponent<FirstPersonRig>()._ApplyModPositions(mod.transform, mod.transform, rig.transform);

		Assert.Equal(new Vector3(0f, 2f, 0f), rig_hand.transform.localPosition);
		// Only the part at the same path moves; a bone of the same name elsewhere stays.
		Assert.Equal(Vector3.zero, rig_hand_root.transform.localPosition);
	}

	[Fact]
	public void LookClampWrapsRoundZero()
	{
		// Worked examples: 350 is -10 inside [-20, 20], and 90 clamps to 20. 5 is read as 365
		// inside [330, 390], while 300 clamps to 330. The gap from 350 to 10 is 20 degrees across
		// zero.
		Assert.Equal(-10f, Util.ClampAngle(350f, -20f, 20f), 3);
		Assert.Equal(20f, Util.ClampAngle(90f, -20f, 20f), 3);
		Assert.Equal(330f, Util.ClampAngle(300f, 330f, 390f), 3);
		Assert.Equal(365f, Util.ClampAngle(5f, 330f, 390f), 3);
		Assert.Equal(20f, Util.AngleBetween(350f, 10f), 3);
	}

	[Fact]
	public void CharacterColoursSurviveTheSavePacking()
	{
		Color color = new Color(1f, 0.2f, 0f, 0.6f);
		Color back = Util.IntToColor(Util.ColorToInt(color));
		// Each channel must come back within two decimals after packing.
		Assert.Equal(color.r, back.r, 2);
		Assert.Equal(color.g, back.g, 2);
		Assert.Equal(color.b, back.b, 2);
		Assert.Equal(color.a, back.a, 2);
	}
}
