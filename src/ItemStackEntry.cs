/*
 * A serializable pairing of an item prefab with a stack count that defaults to one.
 */
using UnityEngine;

[System.Serializable]
public class ItemStackEntry : System.Object {
	public BaseItem itemPrefab;
	public int count = 1;

	public ItemStackEntry() {}
}
