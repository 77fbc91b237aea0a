// Stand-in for SECTR (sector culling), not the real library: a sector keeps the settings it is given; nothing culls, so it stays visible.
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

	// Set by the culling camera in SECTR; there is none here.
	public bool isVisible = true;

	// Bounds are not computed: the game always gives them through BoundsOverride.
	public void ForceUpdate(bool updateChildren)
	{
	}
}

public class SECTR_Sector : SECTR_Member
{
}
