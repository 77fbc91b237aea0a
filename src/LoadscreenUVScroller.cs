/*
 * Scrolls a RawImage's texture horizontally using unscaled real time.
 */
using UnityEngine;
using UnityEngine.UI;

public class LoadscreenUVScroller : MonoBehaviour {
	protected RawImage _rawImage;
	public float multiplier = 1.0f;
	
	public void OnEnable()
	{
		Update();
	}

	void Update () {
		if (_rawImage == null)
		{
			_rawImage = GetComponent<RawImage>();
		}
		Rect rect = _rawImage.uvRect;
		// Wraps with % 1, so at 2.5 s with multiplier 1, x is 0.5.
		rect.x = Time.realtimeSinceStartup * multiplier% (1.0f);
		_rawImage.uvRect = rect;
	}
}
