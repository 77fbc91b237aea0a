// Stand-in for the A* Pathfinding Project (AstarPath, global namespace), not the real library: no navmesh is built; paths run straight from start to end.
using Pathfinding;
using UnityEngine;

public class AstarPath : MonoBehaviour
{
	public static AstarPath active;

	// One graph, as the game's levels have; it holds no nodes.
	public NavGraph[] graphs = new NavGraph[] { new RecastGraph() };

	void Awake()
	{
		active = this;
	}

	void OnDestroy()
	{
		if (active == this)
		{
			active = null;
		}
	}

	// Tags and penalties have nothing to act on without a navmesh.
	public void UpdateGraphs(GraphUpdateObject ob)
	{
	}

	// Paths are found at once, so WaitForPath has nothing to wait for.
	public static void StartPath(Path p)
	{
		p.Calculate();
	}

	public static void WaitForPath(Path p)
	{
	}
}
