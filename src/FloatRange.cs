/*
 * Holds a serializable float interval and picks a random value in it, from the given SeededRandom
 * or else Unity's global generator.
 */
using UnityEngine;

[System.Serializable]
public class FloatRange
{
	public float min;
	public float max;

	public FloatRange(float minimum, float maximum)
	{
		min = minimum;
		max = maximum;
	}

	public float GetRandom(SeededRandom seed=null)
	{
		if (seed == null)
			return UnityEngine.Random.Range(min, max);
		return seed.Range(min, max);
	}
}
