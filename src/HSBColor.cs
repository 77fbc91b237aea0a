using UnityEngine;

/// <summary>
/// A colour as hue, saturation and brightness, each 0 to 1 (hue wraps round: 0 and 1 are both
/// red), with alpha. Used to shift a colour's hue while keeping its strength.
/// </summary>
[System.Serializable]
public struct HSBColor
{
	public float h;
	public float s;
	public float b;
	public float a;

	public HSBColor(float h, float s, float b, float a = 1f)
	{
		this.h = h;
		this.s = s;
		this.b = b;
		this.a = a;
	}

	public HSBColor(Color color)
	{
		float max = Mathf.Max(color.r, Mathf.Max(color.g, color.b));
		float min = Mathf.Min(color.r, Mathf.Min(color.g, color.b));
		float range = max - min;

		h = 0f;
		if (range > 0f)
		{
			if (max == color.r)
			{
				h = (color.g - color.b) / range;
			}
			else if (max == color.g)
			{
				h = 2f + (color.b - color.r) / range;
			}
			else
			{
				h = 4f + (color.r - color.g) / range;
			}
			h /= 6f;
			if (h < 0f)
			{
				h += 1f;
			}
		}
		s = max > 0f ? range / max : 0f;
		b = max;
		a = color.a;
	}

	public Color ToColor()
	{
		if (s <= 0f)
		{
			return new Color(b, b, b, a);
		}

		float sector = (h - Mathf.Floor(h)) * 6f;
		int i = Mathf.FloorToInt(sector);
		float f = sector - i;
		float p = b * (1f - s);
		float q = b * (1f - s * f);
		float t = b * (1f - s * (1f - f));

		switch (i)
		{
		case 0:
			return new Color(b, t, p, a);
		case 1:
			return new Color(q, b, p, a);
		case 2:
			return new Color(p, b, t, a);
		case 3:
			return new Color(p, q, b, a);
		case 4:
			return new Color(t, p, b, a);
		default:
			return new Color(b, p, q, a);
		}
	}
}
