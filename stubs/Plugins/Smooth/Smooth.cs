// Stand-in for the Smooth library, not the real library: the namespace only, which src/ imports without using a name from it.
namespace Smooth
{
	internal class SmoothNamespace
	{
	}
}
