/*
 * Picks a cutscene when the home level starts, through OnLevelStart, which Start subscribes to the
 * first Dungeon found. Nothing happens if a cutscene is already playing. A first visit plays the
 * find-house cutscene, followed by a tutorial. A visit after passing out plays the wake-up
 * cutscene. In the editor, a skip flag clears the fade and the blur instead.
 */
using System;
using UnityEngine;

public class HomeCutsceneHandler : MonoBehaviour {
    public Cutscene findHouseCutscene;
    public Cutscene wakeupCutscene;

    public void OnLevelStart() {
        if (Globals.GetInstance().cutscene.IsActive()) {
            return;
        }
        // The skip applies only when running in the editor.
        if (Globals.GetInstance().skipHomeCutscenes && Application.isEditor) {
            Globals.GetInstance().fadePanel.color = Color.clear;
            Globals.GetInstance().GetMainCamera().radialBlur.blurStrength = 0f;
        } else if (Globals.GetInstance().GetPlayer().exitIdentifier == string.Empty) {
            if (!Globals.GetInstance().GetPlayer().HasKey("found_house")) {
                // The key is set before playing, so the find-house cutscene plays once per player.
                Globals.GetInstance().GetPlayer().AddKey("found_house");
                if (this.findHouseCutscene != null) {
                    Globals.GetInstance().cutscene.LoadCutscene(this.findHouseCutscene).onComplete += new Cutscene.Callback(this.ShowTutorial);
                    Globals.GetInstance().cutscene.Play();
                }
            } else if (Globals.GetInstance().GetPlayer().HasKey("passed_out")) {
                // Removing the key means the wake-up cutscene plays once for each time the key is
                // set.
                Globals.GetInstance().GetPlayer().RemoveKey("passed_out");
                if (this.wakeupCutscene != null) {
                    Globals.GetInstance().cutscene.LoadCutscene(this.wakeupCutscene);
                    Globals.GetInstance().cutscene.Play();
                }
            }
        }
    }

    public void ShowTutorial() {
        // The tutorial shows only while the global key is absent.
        if (!Globals.GetInstance().HasKey("first_player_death")) {
            Globals.GetInstance().ShowTutorial("first_player_death");
        }
    }

    public void Start() {
        UnityEngine.Object.FindObjectOfType<Dungeon>().onLevelStart += new Dungeon.Callback(this.OnLevelStart);
    }
}
