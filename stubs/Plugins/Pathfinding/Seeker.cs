// Stand-in for the A* Pathfinding Project (Seeker, global namespace), not the real library: a path request finishes at once, straight from start to end.
using Pathfinding;
using UnityEngine;

public class Seeker : MonoBehaviour
{
	public enum ModifierPass
	{
		PreProcess,
		PostProcess
	}

	public StartEndModifier startEndModifier = new StartEndModifier();
	public int traversableTags = -1;
	public int[] tagPenalties = new int[32];

	protected Path _path;

	public Path StartPath(Vector3 start, Vector3 end)
	{
		Path p = GetNewPath(start, end);
		p.enabledTags = traversableTags;
		p.tagPenalties = tagPenalties;
		_path = p;
		AstarPath.StartPath(p);
		return p;
	}

	public Path GetCurrentPath()
	{
		return _path;
	}

	public Path GetNewPath(Vector3 start, Vector3 end)
	{
		return new Path(start, end);
	}

	// A straight path already starts and ends at the exact points, so the modifiers change nothing.
	public void RunModifiers(ModifierPass pass, Path p)
	{
	}

	// Paths are not pooled.
	public void ReleaseClaimedPath()
	{
	}
}
