// Stand-in for the Unity engine (not Unity): meshes, which hold no geometry here.
namespace UnityEngine
{
	public class Mesh : Object
	{
	}

	public class MeshFilter : Component
	{
		public Mesh sharedMesh;

		public Mesh mesh
		{
			get { return sharedMesh; }
			set { sharedMesh = value; }
		}
	}

	public static class StaticBatchingUtility
	{
		// Batching only speeds up drawing, and nothing is drawn.
		public static void Combine(GameObject[] gos, GameObject staticBatchRoot)
		{
		}
	}
}
