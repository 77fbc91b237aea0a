// Stand-in for HOTween (Holoville.HOTween), not the real library: the chained tween settings.
using System.Collections.Generic;

namespace Holoville.HOTween
{
	public class TweenParms
	{
		internal class PropData
		{
			public string name;
			public object endValue;
		}

		internal List<PropData> props = new List<PropData>();
		// HOTween's default ease.
		internal EaseType easeType = EaseType.EaseOutQuad;
		internal float delay;
		internal Core.TweenDelegate.TweenCallback onComplete;
		internal Holoville.HOTween.UpdateType updateType = Holoville.HOTween.UpdateType.Update;

		public TweenParms Prop(string p_propName, object p_endVal)
		{
			PropData prop = new PropData();
			prop.name = p_propName;
			prop.endValue = p_endVal;
			props.Add(prop);
			return this;
		}

		public TweenParms Ease(EaseType p_easeType)
		{
			easeType = p_easeType;
			return this;
		}

		public TweenParms Delay(float p_delay)
		{
			delay = p_delay;
			return this;
		}

		public TweenParms OnComplete(Core.TweenDelegate.TweenCallback p_function)
		{
			onComplete = p_function;
			return this;
		}

		/// <summary>
		/// Only Update and TimeScaleIndependentUpdate exist in this stub, while HOTween also has
		/// LateUpdate and FixedUpdate.
		/// </summary>
		public TweenParms UpdateType(UpdateType p_updateType)
		{
			updateType = p_updateType;
			return this;
		}
	}
}
