// Stand-in for the A* Pathfinding Project (Pathfinding namespace), not the real library: graphs, nodes and graph updates, with no navmesh behind them.
using UnityEngine;

namespace Pathfinding
{
	public abstract class GraphNode
	{
	}

	public class TriangleMeshNode : GraphNode
	{
	}

	public struct NNInfo
	{
		public GraphNode node;
	}

	public abstract class NavGraph
	{
		// No graph holds nodes, so there is never a nearest one.
		public virtual NNInfo GetNearest(Vector3 position)
		{
			return new NNInfo();
		}
	}

	public class RecastGraph : NavGraph
	{
		public Vector3 ClosestPointOnNode(TriangleMeshNode node, Vector3 pos)
		{
			return pos;
		}
	}

	public class GraphUpdateObject
	{
		public Bounds bounds;
		public bool updatePhysics = true;
		public bool modifyTag;
		public int setTag;
		public int addPenalty;

		public GraphUpdateObject(Bounds b)
		{
			bounds = b;
		}
	}

	public class StartEndModifier
	{
		public enum Exactness
		{
			Original,
			ClosestOnNode
		}

		public Exactness exactEndPoint = Exactness.ClosestOnNode;
	}
}

namespace Pathfinding.Serialization.JsonFx
{
	// The namespace only: src/ imports it without using a name from it.
	internal class JsonFxNamespace
	{
	}
}
