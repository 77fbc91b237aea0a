using UnityEngine;
using Holoville.HOTween;

/// <summary>
/// Fades its light to zero over one second whenever the dungeon's current space differs from the
/// configured space. It fades back to the light's starting intensity when the two match.
/// </summary>
public class SpaceLight : MonoBehaviour
{
	public string space = string.Empty;

	protected Dungeon _dungeon;
	protected float _intensity;
	
	public void Start()
	{
		_dungeon = GameObject.FindObjectOfType<Dungeon>();
		_dungeon.onSpaceChanged += UpdateLight;
		// The intensity present at Start is kept as the "on" level to return to.
		_intensity = this.GetComponent<Light>().intensity;
		
		UpdateLight();
	}
	
	public void UpdateLight()
	{
        // Any running tween on the light is stopped first so fades do not fight each other.
        HOTween.Kill(this.GetComponent<Light>());
        if (_dungeon.GetSpace() != space)
        	HOTween.To(this.GetComponent<Light>(), 1f, new TweenParms().Prop("intensity", 0f));
        else
        	HOTween.To(this.GetComponent<Light>(), 1f, new TweenParms().Prop("intensity", _intensity));
	}
}
