/*
 * Elevator exit for a dungeon level: on start it places a minimap door marker at its own spot, and
 * on interaction it shows a confirmation popup. If the level's completed flag is not set,
 * accepting increments the global level and loads the next one. Otherwise the popup offers going
 * home instead. Both routes check for the stealth achievement first.
 */
using UnityEngine;
public class CoolerExitInteractor : MonoBehaviour, Interactable {
	public AudioClip activateSound;
	public bool IsInteractable(Player player) {
		return true;
	}

	public MinimapDoor minimapDoor;

	public void Start() {
		// The marker is parented here while Util.InitializeTransform runs, then unparented.
		// Assigning transform.parent keeps the world pose, so the marker stays where it was set
		// but no longer follows this object.
		GameObject go = Instantiate(Resources.Load("Minimap Door")) as GameObject;
		minimapDoor = go.GetComponent<MinimapDoor>();

		minimapDoor.transform.parent = transform;
		Util.InitializeTransform(minimapDoor.gameObject);
		minimapDoor.transform.parent = null;
		minimapDoor.transform.Rotate(new Vector3(0.0f, 90.0f, 0.0f));

		minimapDoor.targetRenderer.material.color = new Color(0.0f, 1.0f, 0.0f, 0.0f);

	}

	public virtual string GetInteractText(Player player) {
		// Names the level after the current one, so dungeon level 3 shows the name for level 4.
		return "Open\nElevator to " + Globals.GetInstance().GetDungeon().GetLevelName(Globals.GetInstance().GetDungeon().GetDungeonLevel() + 1);
	}

	/// <summary>
	/// Awards STEALTH only on procedurally generated levels where enemies spawned and no alerts
	/// were raised.
	/// </summary>
	public void CheckStealth() {
		if (Globals.GetInstance().GetDungeon().GetLevelType().IsProcedurallyGenerated()) {
			if (Globals.GetInstance().GetDungeon().alerts == 0 && Globals.GetInstance().GetDungeon().spawnedEnemies) {
				Globals.GetInstance().SetAchievement("STEALTH");
			}
		}
	}

	public void OnInteract(Player player) {
		if (!Globals.GetInstance().HasKey(Globals.GetInstance().GetDungeon().GetLevelType().completedFlag)) {
			Globals.GetInstance().PlayGlobalSound(Globals.GetInstance().errorSound, "notification");
			PopupManager popup = Globals.GetInstance().popup;
			popup.BeginPopup("Cryochambers");
			popup.AddWidget<PopupLabel>(string.Empty).SetLabel("You've reached the elevator to the Cryochambers.\n\nIf you're not feeling adequately prepared, you should consider drinking some Booze and returning home.\n\nEnter the elevator?");
			popup.AddWidget<PopupSpacer>(string.Empty);
			popup.AddWidget<PopupButton>(string.Empty).SetAlignment(TextAnchor.UpperRight).SetHotkey("Accept").SetLabel("Yes!").AddCallback((PopupButton button) => {
				EnterCryochamber();
			});
			popup.AddWidget<PopupButton>(string.Empty).SetAlignment(TextAnchor.UpperRight).SetHotkey("Cancel").SetLabel("No").AddCallback((PopupButton button) => {
				popup.ClosePopup();
			});
			popup.EndPopup();
		} else {
                Globals.GetInstance().PlayGlobalSound(Globals.GetInstance().errorSound, "notification");
                PopupManager popup = Globals.GetInstance().popup;
                popup.BeginPopup("Cryochambers");
                popup.AddWidget<PopupLabel>(string.Empty).SetLabel("The Cryochambers are no longer accessible. Return home and call it a night?");
                popup.AddWidget<PopupSpacer>(string.Empty);
                popup.AddWidget<PopupButton>(string.Empty).SetAlignment(TextAnchor.UpperRight).SetHotkey("Accept").SetLabel("Yes!").AddCallback((PopupButton button) => {
                    popup.ClosePopup();
                    CheckStealth();
                    Globals.GetInstance().GoHome();
                });
                popup.AddWidget<PopupButton>(string.Empty).SetAlignment(TextAnchor.UpperRight).SetHotkey("Cancel").SetLabel("No").AddCallback((PopupButton button) => {
                    popup.ClosePopup();
                });
                popup.EndPopup();
		}
	}

	public void EnterCryochamber() {
		// Runs before the level counter changes and the load starts, so it checks the level being
		// left.
		CheckStealth();
		Globals.GetInstance().popup.ClosePopup();
		Globals.GetInstance().level++;
		Globals.GetInstance().PlayGlobalSound(activateSound, "important_notification");
            Globals.GetInstance().LoadLevel(Globals.GetInstance().GetLevelName(), null, true);
	}

	public void OnTarget(Player player) {
	}
}
