// Stand-in for HOTween (Holoville.HOTween.Plugins), not the real library: the namespace only, which src/ imports without using a name from it.
namespace Holoville.HOTween.Plugins
{
	internal class PluginsNamespace
	{
	}
}
