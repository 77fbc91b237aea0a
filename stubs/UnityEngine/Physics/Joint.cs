// Stand-in for the Unity engine (not Unity): joints (keep their settings; nothing is simulated).
using System;

namespace UnityEngine
{
	public struct SoftJointLimit
	{
		public float limit;
		public float bounciness;
	}

	public class Joint : Component
	{
		public Rigidbody connectedBody;
		public Vector3 axis = Vector3.right;
		public Vector3 anchor;
	}

	public class FixedJoint : Joint
	{
	}

	public class CharacterJoint : Joint
	{
		public Vector3 swingAxis = Vector3.forward;
		public SoftJointLimit lowTwistLimit;
		public SoftJointLimit highTwistLimit;
		public SoftJointLimit swing1Limit;
		public SoftJointLimit swing2Limit;
	}
}
