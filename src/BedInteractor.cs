/*
 * A bed that opens a popup to sleep for 0 to 12 hours, and refuses while the player has the rested
 * buff. Sleeping and resting both save the game, mark the player passed out, advance time and send
 * the player home; only Sleep grants the rested buff.
 */
using UnityEngine;

public class BedInteractor : MonoBehaviour, Interactable {
  public BaseBuff restedBuff;

	public BedInteractor() {
	}

  public string GetInteractText(Player player) {
    return "Sleep";
  }

  public bool IsInteractable(Player player) {
    return true;
  }

  public void OnInteract(Player player) {
    // Any nonzero level of the rested buff blocks sleeping.
    if (player.GetBuffLevel(restedBuff) != 0) {
      // You are too rested to sleep!
      Globals.GetInstance().PlayGlobalSound(Globals.GetInstance().errorSound, "notification");
      Globals.GetInstance().GetDungeon().hud.AddCombatMessage("You are are too rested to sleep!");
      return;
    }

    PopupManager popup = Globals.GetInstance().popup;
    popup.BeginPopup("Sleep");

    popup.AddWidget<PopupLabel>()
        .SetLabel("Sleep for how long?");

    popup.AddWidget<PopupSpacer>();

    PopupLabel duration_label = popup.AddWidget<PopupLabel>()
        .SetLabel(string.Empty);
    PopupSlider duration_length = popup.AddWidget<PopupSlider>()
        .SetRange(0, 12)
        .AddCallback((PopupSlider slider, int value) => {
          // Shows, for example, '1 hour' or '5 hours'.
          duration_label.SetLabel(value + " hour" + ((value != 1) ? "s" : string.Empty));
        })
        .SetValue(0);

    popup.AddWidget<PopupSpacer>();

    popup.AddWidget<PopupButton>()
        .SetLabel("Sleep")
        .AddCallback((PopupButton button) => {
            popup.ClosePopup();
            // The popup is closed before Sleep runs, so choosing 0 hours just closes it.
            Sleep(player, (int)duration_length.GetValue());
        })
        .SetHotkey("Accept");
    popup.AddWidget<PopupButton>()
        .SetLabel("Cancel")
        .AddCallback((PopupButton button) => {
            popup.ClosePopup();
        })
        .SetHotkey("Cancel");
    popup.EndPopup();
  }

  public void Sleep(Player player, float hours) {
    if (hours == 0) {
      return;
    }
    Globals.GetInstance().SaveGame();
    Globals.GetInstance().GetPlayer().AddKey("passed_out");
    Globals.GetInstance().popup.ClosePopup();
    // Hours are converted to seconds, so 8 hours advances 28,800.
    Globals.GetInstance().AdvanceTime(hours * 60 * 60);
    Globals.GetInstance().GoHome();
    player.AddBuff(restedBuff);
  }

  /// <summary>
  /// Adds a button to the popup manager's current popup that rests until the given time of day.
  /// </summary>
  public void AddRestButton(string label, double time_of_day) {
    PopupManager popup = Globals.GetInstance().popup;
    popup.AddWidget<PopupButton>()
        .SetLabel(label)
        .AddCallback((PopupButton button) => {
            RestUntil(time_of_day);
        });
  }

  public void RestUntil(double time_of_day) {
    Globals.GetInstance().SaveGame();
    Globals.GetInstance().GetPlayer().AddKey("passed_out");
    Globals.GetInstance().popup.ClosePopup();
    // Advances by the time remaining until that time of day; unlike Sleep, no rested buff is
    // given.
    Globals.GetInstance().AdvanceTime(Globals.GetInstance().GetTimeUntilTimeOfDay(time_of_day));
    Globals.GetInstance().GoHome();
  }

  public void OnTarget(Player player) {
  }
}
