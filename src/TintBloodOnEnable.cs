using UnityEngine;

/// <summary>
/// Tints blood on spawn.
/// </summary>
public class TintBloodOnEnable : MonoBehaviour
{
	public BaseCharacter character;
	
	public void OnEnable()
	{
		// Requires character to be assigned before the object is enabled.
		character.characterRace.TintBlood(gameObject);
	}
}
