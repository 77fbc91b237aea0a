using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Bar drawn by the fill of an Image. When the value drops, the trail image keeps showing the old
/// value for trailDelay seconds, then runs down to the new one.
/// </summary>
public class UIFillBar : MonoBehaviour
{
	public Image fill;
	/// <summary>
	/// Optional; a bar without one just shows the fill.
	/// </summary>
	public Image trail;
	public float trailDelay = 0.5f;
	/// <summary>
	/// Fill fraction per second the trail runs down, in real time.
	/// </summary>
	public float trailSpeed = 1f;

	protected float _trailWait;

	public float fillAmount
	{
		get
		{
			return fill.fillAmount;
		}
		set
		{
			if (value < fill.fillAmount)
			{
				_trailWait = trailDelay;
			}
			fill.fillAmount = value;
			// A rise shows at once, with no trail.
			if (trail != null && trail.fillAmount < value)
			{
				trail.fillAmount = value;
			}
		}
	}

	/// <summary>
	/// Drops the trail to the current value, e.g. when the bar starts showing another character.
	/// </summary>
	public void ResetTrail()
	{
		_trailWait = 0f;
		if (trail != null)
		{
			trail.fillAmount = fill.fillAmount;
		}
	}

	public void Update()
	{
		if (trail == null)
		{
			return;
		}
		if (_trailWait > 0f)
		{
			_trailWait -= RealTime.deltaTime;
			return;
		}
		trail.fillAmount = Mathf.MoveTowards(trail.fillAmount, fill.fillAmount, trailSpeed * RealTime.deltaTime);
	}
}
