/*
 * Holds one BaseCharacter reference that other components set and read back.
 */
using UnityEngine;

public class EntityAttackerTracker : MonoBehaviour
{
	protected BaseCharacter _attacker;

	public void SetAttacker(BaseCharacter attacker)
	{
		_attacker = attacker;
	}

	public BaseCharacter GetAttacker()
	{
		return _attacker;
	}
}
