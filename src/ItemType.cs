/// <summary>
/// Item kind reported by BaseItem.GetItemType (visible to mods' scripts).
/// </summary>
public enum ItemType
{
	None
}
