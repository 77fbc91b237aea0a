/*
 * Records floats while compare is false; once true, checks each value against the oldest recorded
 * one in order, logging "Mismatch" and dropping it.
 */
using System.Collections.Generic;
using UnityEngine;

public class RandomMismatchFinder : MonoBehaviour
{
	public List<float> randomTest;
	public bool compare;
	
	public void Add(float a)
	{
		if (!compare)
			randomTest.Add(a);
		else
		{
			if (randomTest.Count > 0)
			{
				if (a != randomTest[0]) Debug.Log("Mismatch");
				randomTest.RemoveAt(0);
			}
		}
	}
}
