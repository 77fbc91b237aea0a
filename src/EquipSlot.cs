/// <summary>
/// Where a piece of equipment is worn. Equipping unequips whatever is in the same slot, and Body
/// (a full outfit) also replaces Torso and Legs; Misc items stack (only the same item is replaced).
/// Weapon comes first, so equipment with no slot set is a weapon and never displaces armour.
/// </summary>
public enum EquipSlot
{
	Weapon,
	Head,
	Body,
	Torso,
	Legs,
	FrontPouch,
	SidePouch,
	BackPouch,
	Misc
}
