using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// One look for a room's walls: each wall face takes a random material from the matching list.
/// An asset shared by level and floor types (InfiniteLevelType pools them by reference), and a
/// room without one picks one (Room.GetRoomWallSet).
/// </summary>
public class WallTextureDefinition : MonoBehaviour
{
	public List<Material> frontMaterials;
	public List<Material> sideMaterials;
	public List<Material> topMaterials;
	public List<Material> bottomMaterials;
}
