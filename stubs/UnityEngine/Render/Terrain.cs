// Stand-in for the Unity engine (not Unity): terrains, which keep their settings and draw nothing.
namespace UnityEngine
{
	public class TerrainData : Object
	{
		public float wavingGrassAmount = 0.5f;
	}

	public class Terrain : Behaviour
	{
		public TerrainData terrainData;
	}
}
