// Stand-in for the Unity engine (not Unity): physics materials (only identify the surface; nothing is simulated).
using System;

namespace UnityEngine
{
	public class PhysicMaterial : Object
	{
	}
}
