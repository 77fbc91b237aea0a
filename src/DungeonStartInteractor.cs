/*
 * Shows a travel menu when the player interacts. OnInteract builds a popup with one button per
 * destination, and AddLevelButton leaves out the scene that is already loaded. Each button runs
 * GoToLevel, which closes the popup, saves, resets the level counter to startLevel, plays
 * activateSound and loads the chosen scene. Which destinations are listed depends on keys checked
 * in Globals.
 */
using UnityEngine;

public class DungeonStartInteractor : MonoBehaviour, Interactable
{
	public AudioClip activateSound;
	public int startLevel = 1;

	public virtual string GetInteractText(Player player)
	{
		return "Drive\nCar";
	}
	
	public bool IsInteractable(Player player)
	{
		return true;
	}
	
	public void OnInteract(Player player)
	{
		// While the disable_car key is set, the menu never opens; the player gets the error sound
		// and a combat message instead.
		if (Globals.GetInstance().HasKey("disable_car"))
		{
			Globals.GetInstance().PlayGlobalSound(Globals.GetInstance().errorSound, "notification");
			Globals.GetInstance().GetDungeon().hud.AddCombatMessage("You can't use your car now.");
			return;
		}

		PopupManager popup = Globals.GetInstance().popup;
		
		popup.BeginPopup("Drive");
		
		popup.AddWidget<PopupLabel>(string.Empty).SetLabel("Where do you want to go?");
		popup.AddWidget<PopupSpacer>(string.Empty);
		
		// Home and Cooler CA-1 need no key, so they are listed unless they are the current scene.
		// Buttons appear in the order they are added here.
		AddLevelButton("Home", "Home");
		if (Globals.GetInstance().HasKey("can_visit_ony_express"))
		{
			AddLevelButton("Ony Express Terminal", "OnyExpress");
		}
		AddLevelButton("Cooler CA-1", "Cooler 1 Exterior");
		if (Globals.GetInstance().HasKey("can_visit_cooler_2"))
		{
			AddLevelButton("Cooler CA-2", "Cooler 2 Exterior");
		}
		if (Globals.GetInstance().HasKey("can_visit_cooler_3"))
		{
			AddLevelButton("Cooler CA-3", "Cooler 3 Exterior");
		}
		if (Globals.GetInstance().HasKey("can_visit_cooler_4"))
		{
			AddLevelButton("Cooler CA-4", "Cooler 4 Exterior");
		}
		if (Globals.GetInstance().HasKey("can_visit_cooler_5"))
		{
			AddLevelButton("Cooler CA-5", "Cooler 5 Exterior");
		}
		if (Globals.GetInstance().HasKey("can_visit_cooler_0"))
		{
			AddLevelButton("Cooler CA-0", "Cooler 0 Exterior");
		}
		
		popup.AddWidget<PopupButton>(string.Empty)
		.SetLabel("Cancel")
		.AddCallback(
			delegate(PopupButton button)
			{
				popup.ClosePopup();
			}).SetHotkey("Cancel");
		
		popup.EndPopup();
	}
	
	public void AddLevelButton(string label, string level_name)
	{
		PopupManager popup = Globals.GetInstance().popup;
		
		// For example, while Cooler 1 Exterior is loaded, the Cooler CA-1 button is skipped.
		if (Application.loadedLevelName != level_name)
		{
			popup.AddWidget<PopupButton>(string.Empty)
				.SetLabel(label)
				.AddCallback(
					delegate(PopupButton button)
					{
						GoToLevel(level_name);
					});
		}
	}

	public void GoToLevel(string level_name)
	{
		Globals.GetInstance().popup.ClosePopup();
		
		// The game is saved before level is overwritten and before the new scene starts loading.
		Globals.GetInstance().SaveGame();
		
		Globals.GetInstance().level = startLevel;
		
		Globals.GetInstance().PlayGlobalSound(activateSound, "important_notification");
		
		Globals.GetInstance().LoadLevel(level_name, null, true);
	}
	
	public void OnTarget(Player player)
	{

	}
}
