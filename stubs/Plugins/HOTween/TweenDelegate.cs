// Stand-in for HOTween (Holoville.HOTween.Core), not the real library: the completion callback type.
namespace Holoville.HOTween.Core
{
	public class TweenDelegate
	{
		public delegate void TweenCallback();
	}
}
