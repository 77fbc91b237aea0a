using MoonSharp.Interpreter;

/// <summary>
/// An inventory item standing for an equipment modification, e.g. one the converter smashes out of
/// a modded item, or one rolled onto enemy gear.
/// </summary>
[MoonSharpUserData]
public class ModItem : BaseItem
{
	public EquipmentModification mod;
}
