using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// One look for a room's walls: each wall face takes a random material from the matching list.
/// </summary>
[System.Serializable]
public class WallTextureDefinition
{
	public List<Material> frontMaterials;
	public List<Material> sideMaterials;
	public List<Material> topMaterials;
	public List<Material> bottomMaterials;
}
