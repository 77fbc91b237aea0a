/*
 * When a collider for which BaseCharacter.GetCharacterFromCollider returns non-null enters this
 * trigger, flips, enables or disables target according to mode; any other collider is ignored.
 */
using UnityEngine;

public class GameObjectToggleTrigger : MonoBehaviour 
{
	public enum ToggleMode {
		Toggle,
		Activate,
		Deactivate
	}
	
	public GameObject target;
	public GameObjectToggleTrigger.ToggleMode mode = ToggleMode.Toggle;
	
	public void OnTriggerEnter(Collider other) 
	{
		BaseCharacter c = BaseCharacter.GetCharacterFromCollider(other);
		if(c == null)
			return;
		if(mode == ToggleMode.Toggle)
			target.SetActive(!target.activeSelf);
		else if(mode == ToggleMode.Deactivate)
			target.SetActive(false);
		else if(mode == ToggleMode.Activate)
			target.SetActive(true);
	}
	
}
