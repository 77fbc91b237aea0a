/*
 * Checks how equipping on a live player settles slot clashes, and that mod scripts can read the
 * game's slot and item-type enums; the Wear helper builds a bare armor piece for one slot and
 * equips it at once.
 */
using System.IO;
using UnityEngine;
using Xunit;

public class EquipmentTests : GameTest
{
	[Fact]
	public void EquippingReplacesWhatIsInTheSameSlot()
	{
		Player player = StartLevel();
		BaseArmor shirt = Wear(player, "Shirt", EquipSlot.Torso);
		BaseArmor pants = Wear(player, "Pants", EquipSlot.Legs);
		BaseArmor hat = Wear(player, "Hat", EquipSlot.Head);
		Assert.Same(shirt, player.GetEquipmentInSlot(EquipSlot.Torso));
		Assert.Same(pants, player.GetEquipmentInSlot(EquipSlot.Legs));

		// A full outfit takes the place of both torso and legs, and leaves the hat on.
		BaseArmor suit = Wear(player, "Suit", EquipSlot.Body);
		Assert.Null(player.GetEquipmentInSlot(EquipSlot.Torso));
		Assert.Null(player.GetEquipmentInSlot(EquipSlot.Legs));
		Assert.Same(hat, player.GetEquipmentInSlot(EquipSlot.Head));
		Assert.Same(suit, player.GetEquipmentInSlot(EquipSlot.Body));

		// A shirt again takes the outfit off; a second hat replaces the first.
		Wear(player, "Shirt", EquipSlot.Torso);
		Assert.False(player.IsEquipped(EquipSlot.Body));
		BaseArmor cap = Wear(player, "Cap", EquipSlot.Head);
		Assert.Same(cap, player.GetEquipmentInSlot(EquipSlot.Head));
		Assert.DoesNotContain(hat, player.GetEquippedItems());

		// Misc pieces are worn side by side.
		BaseArmor charm = Wear(player, "Charm", EquipSlot.Misc);
		BaseArmor badge = Wear(player, "Badge", EquipSlot.Misc);
		Assert.Contains(charm, player.GetEquippedItems());
		Assert.Contains(badge, player.GetEquippedItems());
	}

	[Fact]
	public void ModScriptsSeeEquipSlotsAndItemTypes()
	{
		BaseArmor vest = new GameObject("Test Vest").AddComponent<BaseArmor>();
		vest.equipSlot = EquipSlot.Misc;
		Globals.GetInstance().items.Add(vest);
		// The relative path lands in the test's own temporary folder, which the base class makes
		// the working directory.
		Directory.CreateDirectory("Mods/test");
		// The script changes the slot only if ItemType.None exists, so the Torso check passes only
		// when the script ran and could see both enums.
		File.WriteAllText("Mods/test/vest.wmd",
			"local vest = GetItem(\"Test Vest\")\n" +
			"if ItemType.None ~= nil then vest.equipSlot = EquipSlot.Torso end\n");

		// Getting the manager runs the mod script, and the vest must already be changed when this
		// call returns.
		ModManager.GetInstance();

		Assert.Equal(EquipSlot.Torso, vest.equipSlot);
	}

	private BaseArmor Wear(Player player, string name, EquipSlot slot)
	{
		BaseArmor armor = new GameObject(name).AddComponent<BaseArmor>();
		armor.equipSlot = slot;
		player.Equip(armor);
		return armor;
	}
}
