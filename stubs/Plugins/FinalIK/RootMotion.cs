// Stand-in for Final IK (RootMotion), not the real library: the namespaces only, which src/ imports without using a name from them.
namespace RootMotion.FinalIK
{
	internal class FinalIKNamespace
	{
	}
}

namespace RootMotion.Demos
{
	internal class DemosNamespace
	{
	}
}
