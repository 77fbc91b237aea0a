// Stand-in for SECTR (sector culling), not the real library: a sector keeps the settings it is given, and its culling is plain:
// it is visible while the main camera is inside its bounds (no portals; without a camera or bounds it stays visible).
using UnityEngine;

public class SECTR_Member : MonoBehaviour
{
	public enum BoundsUpdateModes
	{
		Static
	}

	public enum ChildCullModes
	{
		Group
	}

	public BoundsUpdateModes BoundsUpdateMode;
	public ChildCullModes ChildCulling;
	public bool OverrideBounds;
	public Bounds BoundsOverride;

	public bool isVisible
	{
		get { return Camera.main == null || !OverrideBounds || BoundsOverride.Contains(Camera.main.transform.position); }
	}

	// Bounds are not computed: the game always gives them through BoundsOverride.
	public void ForceUpdate(bool updateChildren)
	{
	}
}

public class SECTR_Sector : SECTR_Member
{
}
