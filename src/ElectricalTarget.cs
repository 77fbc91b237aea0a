/*
 * Shock returns the result of onShock, or true when no callback is set, so the chain continues.
 */
using UnityEngine;

public class ElectricalTarget : MonoBehaviour
{
	public delegate bool ShockCallback(ShockData data);
	
	public ShockCallback onShock;
	
	public virtual bool Shock(ShockData data)
	{
		if (onShock == null)
		{
			return true;
		}
		return onShock(data);
	}
}
