/*
 * Makes an NPC speak a topic on its own. In Start mode it barks whenever no topic is playing; in
 * Interval mode, every interval seconds; in Proximity mode, when the player is close and in view.
 * Update skips everything before level start, while the NPC is unconscious, and in combat, where
 * it also deactivates any running bark. It suppresses barks while a conversation or computer topic
 * handler is active. It counts down only while logic is unpaused.
 */
using UnityEngine;
using HutongGames.PlayMaker;

public class NPCBarker : TopicHandler {
	public enum BarkMode {
		Start,
		Interval,
		Proximity,
	}
	protected NPC _npc;
	protected Dungeon _dungeon;

	public Topic topic;
	public BarkMode barkMode = BarkMode.Start;

	public float interval = 30;
    public float trackDistance = 10.0f;

	protected float _nextBark = 0;

	public override void Awake() {
		base.Awake();
		this._npc = this.GetComponentInParent<NPC>();
		this._dungeon = FindObjectOfType<Dungeon>();

        if(topic != null) {
            // A topic with no scene name is treated as a prefab asset and copied under this
            // barker, so each barker works on its own instance.
            if(string.IsNullOrEmpty(topic.gameObject.scene.name)) {
                topic = Instantiate(topic.gameObject).GetComponent<Topic>();
                topic.transform.parent = this.transform;
                Util.InitializeTransform(topic.gameObject);
            }
        }
	}

    public void Update() {
        if(Globals.GetInstance().GetDungeon() == null || !Globals.GetInstance().GetDungeon().IsLevelStarted()) {
            return;
        }
        if(this._npc == null || !this._npc.IsConscious()) {
            return;
        }
        if(this._npc.IsInCombat()) {
            if(IsActive()) {
                Deactivate();
            }
            return;
        }
        if(this._npc.IsInCombat()) {
            return;
        }
        if(IsActive()) {
            Think();
        }

        if(Globals.GetInstance().GetDungeon().conversationTopicHandler != null && Globals.GetInstance().GetDungeon().conversationTopicHandler.IsActive() || Globals.GetInstance().GetDungeon().computerTopicHandler != null && Globals.GetInstance().GetDungeon().computerTopicHandler.IsActive() || this._npc.IsInCombat()) {
            if(IsActive()) {
                Deactivate();
            }
        } else {
            if(!Globals.GetInstance().GetLogicPaused()) {
                // The countdown stops just below zero, and Bark resets it to interval: with 30,
                // the next bark comes 30 s later.
                if(this._nextBark >= 0) {
                    this._nextBark -= Time.deltaTime;
                }
                if(this._currentTopic != null) {
                    return;
                }
                // Start mode barks on any frame with no current topic.
                if(this.barkMode == BarkMode.Start) {
                    Bark();
                }
                if(this.barkMode == BarkMode.Interval) {
                    if(this._nextBark <= 0) {
                        Bark();
                    }
                } else if(this.barkMode == BarkMode.Proximity) {
                    // Proximity also waits for the countdown, so it barks at most once per
                    // interval while the player is within trackDistance (10 by default) and the
                    // NPC faces them.
                    if (Globals.GetInstance().GetPlayer() != null && this._npc.IsFacing(Globals.GetInstance().GetPlayer()) && this._nextBark <= 0) {
                        if((Globals.GetInstance().GetPlayer().transform.position - this.transform.position).magnitude < this.trackDistance) {
                            this.Bark();
                        }
                    }
                }
            }
        }
    }

	public void Bark() {
		SetTopic(this.topic, this._npc);
		this._nextBark = this.interval;
	}

	public override void ShowText(string text, AudioClip clip) {
		// Captions show for 4 s, only for non-empty text within 50 units of the audio listener.
		if((Globals.GetInstance().GetAudioListener().transform.position - this._npc.transform.position).magnitude < 50 && text != string.Empty) {
			Globals.GetInstance().captions.ShowCaptions(text, 4.0f);
		}
		base.ShowText(text, clip);
	}

	public override void Deactivate() {
		if(_actor != null) _actor.PlayTopicSound(null);
		base.Deactivate();
	}
}
