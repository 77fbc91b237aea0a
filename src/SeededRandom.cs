using UnityEngine;
using System;
using System.Collections.Generic;

//This is a wrapper for System.Random with the ability to re-seed / save the seed to re-create it exactly.
public class SeededRandom
{
	protected System.Random _random;
	protected int _seed;
	
	public SeededRandom( int seed )
	{
		SetSeed(seed);
	}
	
	public SeededRandom()
	{
		// Keeps only the low 16 bits of the clock ticks, so the seed is 0 to 65535.
		SetSeed((int)(DateTime.Now.Ticks & 0x0000FFFF));
	}
	
	public int seed { get { return _seed; } }
	public void Reseed() { SetSeed( Range(0, Int32.MaxValue) ); }
	public void SetSeed(int seed) { _seed = seed; _random = new System.Random(seed); }
	
	//0 to 1
	public float Range( float min, float max ) { if( min > max ) { float tmp = max; max = min; min = tmp; } return Mathf.Lerp( min, max, value ); }
	/// <summary>
	/// Next() stays below Int32.MaxValue, so value lies in [0, 1).
	/// </summary>
	public float value { get { return (float)((double)_random.Next() / Int32.MaxValue); } }
	
	//inclusive of min, exclusive of max
	//if min == max, result will always equal min
	public int Range( int min, int max ) { if( min > max ) { int tmp = max; max = min; min = tmp; } return _random.Next(min, max); }
	
	public T GetRandom<T>(List<T> list)
	{
		if( list == null || list.Count == 0 ) return default(T);
		// Range excludes its max, so a list of 3 yields index 0, 1 or 2.
		return list[Range(0, list.Count)];
	}
}
