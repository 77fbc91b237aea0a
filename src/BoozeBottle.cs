/*
 * Interactable bottle that offers the player a buff as a drink. Start takes the buff from the
 * level when none is assigned and removes the bottle if there is still none. OnInteract stores the
 * player in _drinkTarget and either opens a confirmation popup or reports that the buff is at its
 * cap. The popup's Yes button calls Drink and its No button calls ClosePopup, and both clear
 * _drinkTarget. Drink applies the buff, removes the bottle, plays the drink cutscene and hooks
 * OnAnimationEnd, which either reloads the scene at the next level or calls GoHome.
 */
using UnityEngine;

public class BoozeBottle : MonoBehaviour, Interactable {
    public BaseBuff buff;
    protected Player _drinkTarget;
    public Cutscene drinkCutscene;

    public bool IsInteractable(Player player) {
        return true;
    }

    public void Start() {
        if (buff == null) {
            // currentRoom is set to this bottle's room only while GetLevelBooze runs, then set
            // back to null.
            Globals.GetInstance().GetDungeon().currentRoom = Util.FindInParent<Room>(transform);
            buff = Globals.GetInstance().GetDungeon().GetLevelBooze();
            Globals.GetInstance().GetDungeon().currentRoom = null;
        }
        // A bottle without a buff is destroyed here because GetInteractText and OnInteract use
        // buff without a null check.
        if (buff == null) {
            Destroy(gameObject);
        }
    }

    public virtual string GetInteractText(Player player) {
        return "Drink\n" + buff.buffName;
    }

    public void OnInteract(Player player) {
        _drinkTarget = player;
        int existing_level = _drinkTarget.GetBuffLevel(buff);
        // A maxStacks of zero or less means no cap, so the popup always opens; at level 3 of 3,
        // for example, the error sound and message play instead.
        if (existing_level < buff.maxStacks || buff.maxStacks <= 0) {
            PopupManager popup = Globals.GetInstance().popup;
            popup.BeginPopup("Drink?");
            popup.AddWidget<PopupLabel>().SetLabel("Are you sure you want to drink:");
            popup.AddWidget<PopupSpacer>();
            popup.AddWidget<PopupLabel>().SetLabel(buff.buffName);
            if (buff.buffFlavorText != string.Empty) {
                popup.AddWidget<PopupSpacer>();
                popup.AddWidget<PopupLabel>().SetLabel("\"<i>" + buff.buffFlavorText + "</i>\"");
                popup.AddWidget<PopupSpacer>();
            }
            popup.AddWidget<PopupLabel>().SetLabel(buff.buffDescription);
            popup.AddWidget<PopupSpacer>();
            if (existing_level >= buff.maxStacks && buff.maxStacks > 0) {
                popup.AddWidget<PopupLabel>().SetLabel("You've reached the max level for this drink.\nDrinking this will have no effect on you.");
            } else if(existing_level > 0) {
                if (buff.maxStacks > 0) {
                    popup.AddWidget<PopupLabel>().SetLabel("You are at level " + existing_level + " of " + buff.maxStacks + " for this drink.");
                } else {
                    popup.AddWidget<PopupLabel>().SetLabel("You are at level " + existing_level + " for this drink.");
                }
            } else {
                popup.AddWidget<PopupLabel>().SetLabel("You have not had this drink. (Max level: " + buff.maxStacks + ")");
            }
            popup.AddWidget<PopupSpacer>();
            popup.AddWidget<PopupButton>().SetAlignment(TextAnchor.MiddleCenter).SetHotkey("Accept").SetLabel("Yes!").AddCallback(delegate(PopupButton button) {
                Drink();
            });
            popup.AddWidget<PopupButton>().SetAlignment(TextAnchor.MiddleCenter).SetHotkey("Cancel").SetLabel("No").AddCallback(delegate(PopupButton button) {
                ClosePopup();
            });
            popup.EndPopup();
        } else {
            Globals.GetInstance().PlayGlobalSound(Globals.GetInstance().errorSound, "notification");
            Globals.GetInstance().GetDungeon().hud.AddCombatMessage("You can't drink any more " + buff.buffName + "!");
        }
    }
    
    public void Drink() {
        Globals.GetInstance().SetAchievement("WASTED_2");
        _drinkTarget.AddBuff(buff);
        _drinkTarget = null;
        // Unity defers Destroy to the end of the frame, so the popup, cutscene and callback steps
        // below still run.
        Destroy(gameObject);

        PopupManager popup = Globals.GetInstance().popup;
        popup.ClosePopup();
        Cutscene drink_cutscene = Globals.GetInstance().cutscene.LoadCutscene(drinkCutscene);
        Globals.GetInstance().GetPlayer().AddKey("passed_out");
        Globals.GetInstance().cutscene.Play();
        drink_cutscene.onComplete += OnAnimationEnd;
    }
    
    public void OnAnimationEnd() {
        // In infinite cooler mode, each drink lowers MAX_HP by 5, raises the level by one and
        // reloads the current scene; otherwise GoHome is called.
        if (Globals.GetInstance().IsInfiniteCooler()) {
            CharacterAttribute attribute = Globals.GetInstance().GetPlayer().GetAttribute(CharacterAttributeManager.GetInstance().GetAttributeIndex("MAX_HP"));
            attribute.currentValue -= 5;
            Globals.GetInstance().level += 1;
            Globals.GetInstance().LoadLevel(Application.loadedLevelName, null, true);
        } else {
            Globals.GetInstance().GoHome();
        }
    }

    public void ClosePopup() {
        // Cancelling leaves the bottle in place, so it can be interacted with again.
        _drinkTarget = null;

        PopupManager popup = Globals.GetInstance().popup;
        popup.ClosePopup();
    }

    public void OnTarget(Player player) {

    }
}
