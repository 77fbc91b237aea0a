/*
 * Posts a fixed message to the HUD combat log whenever the player uses it, playing the error sound
 * first when messageType is Error; it is always interactable and shows interactText.
 */
using UnityEngine;

public class CombatMessageInteractor : MonoBehaviour, Interactable {
	public enum MessageType
	{
		Normal,
		Error
	};
	public MessageType messageType;
	public string interactText = "Use";
	public string message = string.Empty;

	public string GetInteractText( Player player ){
		return interactText;
	}
	public bool IsInteractable( Player player ){
		return true;
	}
	public void OnInteract( Player player ){
		if( messageType == MessageType.Error ){
			Globals.GetInstance().PlayGlobalSound( Globals.GetInstance().errorSound, "notification" );
		}

		Globals.GetInstance().GetDungeon().hud.AddCombatMessage( message );
	}
	public void OnTarget( Player player ){
	}
}
