/*
 * Holds an int interval; GetRandom passes max+1 as the exclusive upper bound so max is included,
 * e.g. 1..3 yields 1, 2 or 3.
 */
using UnityEngine;

[System.Serializable]
public class IntRange
{
	public int min;
	public int max;

	public IntRange(int minimum, int maximum)
	{
		min = minimum;
		max = maximum;
	}

	public int GetRandom(SeededRandom seed=null)
	{
		if (seed == null)
			return UnityEngine.Random.Range(min, max+1);
		return seed.Range(min, max+1);
	}
}
