/*
 * Drives an NPC through a timed schedule of move nodes while it is idle and out of combat, and
 * lets it act in conversation topics. On level start, HandleElapsedTime records the world time
 * passed since the NPC last thought, and InterpolatePosition computes a path from the previous
 * schedule node to the current one. Update then places the character along that path according to
 * how long ago the current node began. PostInterpolation marks the schedule initialized and hands
 * control to HandleSchedule, which Think calls every tick while the default FSM sits in its start
 * state. The nested save type keeps whether the player is a companion and the last-seen time.
 */
using UnityEngine;
using System.Collections.Generic;
using Newtonsoft.Json;
using JsonDotNet.Extras.CustomConverters;
using HutongGames.PlayMaker;
using Pathfinding;

public class NPC : Enemy, TopicActor {
	/// <summary>
	/// Extends the character save data with companion status and the world time of the NPC's last
	/// Think; a lastSeenTime of -1 means the NPC has never thought.
	/// </summary>
	public class NPCSaveData : BaseCharacter.CharacterSaveData {
		public bool isFollowingPlayer;
		public double lastSeenTime = -1;

		public NPCSaveData() : base() { }
		public NPCSaveData(NPC npc) : base(npc) {
			this.isFollowingPlayer = npc.companions.Contains(Globals.GetInstance().GetPlayer());
			this.lastSeenTime = npc._lastSeenTime;
		}

		public override void DeserializeData(BaseCharacter character) {
			base.DeserializeData(character);
			// A non-NPC character gets only the base data applied.
			if(!(character is NPC)) return;
			NPC npc = character as NPC;
			// The flag is set only around the restore, so it is true only while saved companion
			// state is being re-added.
			npc._isDeserializing = true;
			if(this.isFollowingPlayer) {
				npc.AddCompanion(Globals.GetInstance().GetPlayer());
			}
			npc._lastSeenTime = this.lastSeenTime;
			npc._isDeserializing = false;
		}
	}

	public NPCSchedule schedule;
    /// <summary>
    /// Added to world time by GetScheduleTime, so NPCs sharing one schedule can run at different
    /// points in it: an offset of 3600 at world time 1000 gives schedule time 4600.
    /// </summary>
    public float scheduleTimeOffset = 0;

	public float playerTrackDistance = 6;

	/// <summary>
	/// The node HandleSchedule last chose. Think clears it when the FSM leaves its start state, so
	/// the next pass sees a node change and walks to the node again.
	/// </summary>
	protected NPC_MoveNode _currentNode;

    /// <summary>
    /// The path from the previous node to the current one is built in InterpolatePosition and
    /// consumed by Update. _interpolationComplete is false only while that path is pending.
    /// </summary>
    protected Path _interpolationPath;
    protected NPC_MoveNode _interpolatedNode;
    protected bool _interpolationComplete;

	protected double _lastSeenTime = -1;

	protected GameObject _hiddenScheduleHandler;
    protected double _elapsedTime = 0;
    /// <summary>
    /// HandleSchedule does nothing until this is set by PostInterpolation, or by
    /// InterpolatePosition when the schedule has no current node.
    /// </summary>
    protected bool _scheduleInitialized = false;

    protected bool _shouldHandleSchedule = true;

    public List<Quest> dependentQuests;

	protected bool _acting = false;

    /// <summary>
    /// Set once the NPC has reached the current node or started its animation there. While false,
    /// HandleSchedule retries the path to the same node if the NPC stopped short of it.
    /// </summary>
    protected bool _handledCurrentNode = false;

	public override BaseCharacter.CharacterSaveData SerializeData() {
        NPC.NPCSaveData npcSaveData = new NPC.NPCSaveData(this);
		return npcSaveData;
	}

	public NPC_MoveNode GetCurrentNode() {
		return _currentNode;
	}

	public override void Start() {
		base.Start();
		if(this._dungeon != null) {
			this._dungeon.AddLevelInitializeCallback(this.HandleElapsedTime);
		}
	}

	public override void Initialize() {
		base.Initialize();
		this.onCombatStateChange += this.OnCombatStateChange;
	}

	public void OnCombatStateChange(BaseCharacter character) {
		this.OnCompanionsUpdated();
	}

	public void HandleElapsedTime() {
		// A fresh NPC still has -1 here, so no elapsed time is recorded for it.
		if(this._lastSeenTime > 0) {
			double elapsed_time = Globals.GetInstance().worldTime - this._lastSeenTime;
            this._elapsedTime = elapsed_time;
		}
	}

	public override void Think() {
		base.Think();

		// The schedule only runs while the default FSM template is in its start state. Any other
		// state drops the scripted animation and forgets the node.
		if(this._fsm.FsmTemplate == this.defaultFSM && this._fsm.Fsm.ActiveStateName == this._fsm.Fsm.StartState) {
			this._shouldHandleSchedule = true;
		} else {
			if(_currentNode != null) {
				PlayScriptedAnimation(null, 0.25f);
                _currentNode = null;
            }
			this._shouldHandleSchedule = false;
		}

		if(!IsInCombat() && this._shouldHandleSchedule) {
			HandleSchedule();
			Player player = Globals.GetInstance().GetPlayer();
			if(player != null) {
				// The NPC looks at the player's eyes when facing the player within
				// playerTrackDistance (6 by default). Otherwise it stops looking only if those
				// eyes are the current target, so other look targets are left alone.
				if(IsFacing(player) && (player.transform.position - this.transform.position).magnitude <= playerTrackDistance) {
					this.characterModel.StartLooking(player.eyes, 3);
				} else if(this.characterModel.GetLookTarget() == player.eyes) {
					this.characterModel.StopLooking();
				}
			}
		}

		// This is updated every tick, in combat or not, so saves and HandleElapsedTime measure
		// from the latest Think.
		this._lastSeenTime = Globals.GetInstance().worldTime;
	}

	public override void CharacterInteractThink() {
        this._allowInteractTimeout = true;
        // The interaction timeout is disabled when the point in use is the one the schedule node
        // owns, so the NPC stays at its scheduled station.
        if(this.GetCurrentNode() != null && this.GetCurrentNode().interactPoint == this._currentInteractionPoint) {
            this._allowInteractTimeout = false;
        }
		base.CharacterInteractThink();
		if(_currentInteractionPoint.allowFacingTarget) {
			Player player = Globals.GetInstance().GetPlayer();
			if(player != null) {
				if(IsFacing(player) && (player.transform.position - this.transform.position).magnitude <= playerTrackDistance) {
					this.characterModel.StartLooking(player.eyes, 3);
				} else if(this.characterModel.GetLookTarget() == player.eyes) {
					this.characterModel.StopLooking();
				}
			}
		}
	}

	/// <summary>
	/// Returns the real playback length scaled by pitch: a 2 s clip at voicePitch 2 gives 1 s. A
	/// null clip still goes to Say and returns 0. Menu-based handlers make the voice non-spatial.
	/// </summary>
	public float PlayTopicSound(AudioClip clip, TopicHandler handler = null) {
		this.Say(clip, 0, string.Empty);
		if(handler is MenuBasedTopicHandler) {
			this.voiceAudioSource.spatialBlend = 0;
		}
		if(clip == null) return 0;
		return clip.length * (1 / this.voicePitch);
	}

	public override void PostInitialize() {
		// The first ScheduleSetter that accepts this NPC wins, and inactive children are included.
		foreach(ScheduleSetter setter in GetComponentsInChildren<ScheduleSetter>(true)) {
			if(setter.ShouldApply(this)) {
				SetSchedule(setter.schedule);
				break;
			}
		}

		if(this._dungeon != null) {
			this._dungeon.AddLevelInitializeCallback(this.InterpolatePosition);
		}
	}

    public void SetSchedule(NPCSchedule new_schedule) {
		// The schedule is refreshed only when it actually changes.
		if(schedule != new_schedule) {
			schedule = new_schedule;
			this.RefreshSchedule();
		}
	}

    public override void RegainConsciousness() {
        base.RegainConsciousness();
        this.RefreshSchedule();
    }

	/// <summary>
	/// With no schedule, this finishes at once. Otherwise it builds the path synchronously:
	/// WaitForPath blocks until the path is computed. The path uses the seeker's tag penalties and
	/// traversable tags, and Update applies the result on the next frame.
	/// </summary>
	public void InterpolatePosition() {
		this._interpolationComplete = true;
        if (schedule != null) {
            this._interpolationComplete = false;
            this._interpolatedNode = schedule.GetCurrentScheduleNode(this.GetScheduleTime());
            if(_interpolatedNode != null) {
                // This is never null here, because GetPreviousScheduleNode returns null only when
                // there is no current node. With a single node, the previous node is that same
                // node.
                NPC_MoveNode prev_node = schedule.GetPreviousScheduleNode(this.GetScheduleTime());
                Path path = _seeker.GetNewPath(prev_node.transform.position, _interpolatedNode.GetPosition());
                path.tagPenalties = this._seeker.tagPenalties;
                path.enabledTags = this._seeker.traversableTags;
                _seeker.RunModifiers(Seeker.ModifierPass.PreProcess, path);
                this._interpolationPath = path;
                AstarPath.StartPath(this._interpolationPath);
                AstarPath.WaitForPath(this._interpolationPath);
            } else {
                this._scheduleInitialized = true;
                this._interpolationComplete = true;
            }
        }
	}

    public bool IsInterpolationComplete() {
        return this._interpolationComplete;
    }

	public override void Update() {
        if(this._interpolationPath != null) {
            // A Complete or Partial path places the NPC along it. An Error skips placement and
            // keeps the current position. Any state other than NotCalculated then clears the path,
            // so this runs once.
            if(_interpolationPath.CompleteState == PathCompleteState.Complete || _interpolationPath.CompleteState == PathCompleteState.Partial) {
                this.ProcessInterpolation();
            } else if(_interpolationPath.CompleteState == PathCompleteState.Error) {
                this.PostInterpolation();
            }
            if(_interpolationPath.CompleteState != PathCompleteState.NotCalculated) {
                this._interpolationComplete = true;
                this._interpolationPath = null;
                this._interpolatedNode = null;
            }
        }

        // While acting in a topic with logic paused, the NPC keeps turning toward its desired
        // rotation, unless an interaction point in use is holding its pose.
        if(_acting && _logicPaused) {
			if(this._currentInteractionPoint == null || !this._currentInteractionPoint.IsBeingUsed()) {
				this._RotateTowardsDesiredRotation();
			}
        }
		base.Update();
	}

    /// <summary>
    /// Converts the time since the current node began into a distance along the path. Example:
    /// duration 86400, node at 80000, schedule time 1000. Since 1000 &lt; 80000, the time wraps to
    /// 87400, which is 7400 world seconds. With worldTimeMultiplier 60, that is about 123.3 s, and
    /// at speed 2 it gives about 246.7 units. The loop then walks the path segments until that
    /// distance runs out.
    /// </summary>
    public void ProcessInterpolation() {
        _seeker.RunModifiers(Seeker.ModifierPass.PreProcess, _interpolationPath);
        _seeker.RunModifiers(Seeker.ModifierPass.PostProcess, _interpolationPath);
        float time_of_day = (float)(this.GetScheduleTime() % schedule.duration);
        if(time_of_day < _interpolatedNode.timeOfDay) time_of_day += schedule.duration;
        float elapsed_time = time_of_day - _interpolatedNode.timeOfDay;
        elapsed_time /= Globals.GetInstance().worldTimeMultiplier;

        float distance = elapsed_time * this.GetMoveSpeed();
        Vector3 prev = _interpolationPath.vectorPath[0];
        foreach (Vector3 vector in _interpolationPath.vectorPath) {
            Vector3 diff = vector - prev;
            // Height is ignored when measuring segments, so slopes do not shorten the distance
            // covered. The lerp still moves along the segment's full position, height included.
            diff.y = 0;
            float current_distance = diff.magnitude;
            if (distance <= current_distance) {
                Vector3 destination;
                if (current_distance == 0) destination = prev;
                else destination = Vector3.Lerp(prev, vector, distance / current_distance);
                this.transform.position = destination;
                this.PostInterpolation();
                return;
            }
            distance -= current_distance;
            prev = vector;
        }

        // If the distance is longer than the whole path, the NPC stands at the node itself.
        this.transform.position = _interpolatedNode.transform.position;
        this.PostInterpolation();
    }

    public void PostInterpolation() {
		characterModel.GetComponent<Animation>().enabled = false;
		characterModel.GetComponent<Animation>().enabled = true;
        // This must be set before RefreshSchedule, or HandleSchedule would return at once.
        this._scheduleInitialized = true;
        this.SnapToFloor();
        this.RefreshSchedule();
		this._lookDirection = this._desiredDirection;
		FaceNodeDirection(this);
        this._interpolationComplete = true;
    }

    public void RefreshSchedule() {
		_currentNode = null;
        this.HandleSchedule();
    }

	public void HandleSchedule() {
		// HandleSchedule does nothing without a schedule, before interpolation has finished, or
		// while in combat.
		if(schedule == null || !_scheduleInitialized) return;
		if(IsInCombat()) return;

		this.sightMode = AISightMode.Enabled;

		NPC_MoveNode node = schedule.GetCurrentScheduleNode(GetScheduleTime());
		// It re-runs when the node changed, or when the same unreached node has an NPC that is
		// neither pathing nor at the destination, such as after an interrupted path.
		if(_currentNode != node || (!_handledCurrentNode && !this.IsPathing() && _currentNode != null && !this.IsAtDestination(_currentNode.transform.position))) {
			SetHidden(false);
			TryUncrouch();
			if(_currentNode != node) {
                _handledCurrentNode = false;
            }
			_currentNode = node;

			directionMode = AIDirectionMode.Movement;

			if(_currentNode != null) {
				// Nodes with ignorePosition count as reached wherever the NPC stands.
				if(IsAtDestination(_currentNode.transform.position) || _currentNode.ignorePosition) {
					if(_scriptedAnimation == null || _scriptedAnimation != _currentNode.scriptedAnimation) {
						PlayScriptedAnimation(_currentNode.scriptedAnimation, 0.25f);
					}
                    _handledCurrentNode = true;
                } else {
                    PlayScriptedAnimation(null, 0.25f);
                }
			} else {
				PlayScriptedAnimation(null, 0.25f);
			}

			if(_currentNode == null) return;
			if(_currentNode.interactPoint != null) {
				// Another user is forced off the node's interact point before this NPC reserves
				// it.
				if(_currentNode.interactPoint.IsBeingUsed() && _currentNode.interactPoint.GetUser() != this) {
					_currentNode.interactPoint.StopUsing(true);
				}
				_currentNode.interactPoint.Reserve(this);
				// FaceNodeDirection runs as the arrival callback, which is why it takes a
				// BaseCharacter.
				this.PathTo(_currentNode.GetPosition(), this.FaceNodeDirection);
			} else if(!_currentNode.ignorePosition) {
				this.PathTo(_currentNode.GetPosition(), this.FaceNodeDirection);
			} else {
				this.FaceNodeDirection(this);
			}
		}
	}

	public void SetHidden(bool hidden) {
		// Acts only when the active state differs from the request. Unity does not update inactive
		// objects, so a separate HiddenScheduleHandler object points back at this NPC while it is
		// hidden, and is destroyed when it is shown again.
		if(this.gameObject.activeSelf == hidden) {
			this.gameObject.SetActive(!hidden);
			if(hidden) {
				_hiddenScheduleHandler = new GameObject("Hidden Schedule Handler: " + this.gameObject);
				HiddenScheduleHandler handler = _hiddenScheduleHandler.AddComponent<HiddenScheduleHandler>();
				handler.target = this;
			} else if(_hiddenScheduleHandler != null) {
				Destroy(_hiddenScheduleHandler.gameObject);
			}
		}
	}

	/// <summary>
	/// Stops movement and turns toward the node's rotation. Before level start it also sets the
	/// look direction, so the NPC starts out already facing that way. It then applies the node's
	/// animation, interact point, hiding and crouching.
	/// </summary>
	public void FaceNodeDirection(BaseCharacter character) {
		_desiredMovement = Vector3.zero;
		_movement = Vector3.zero;
		if(_currentNode != null) {
			directionMode = AIDirectionMode.None;

			_desiredDirection = _currentNode.transform.rotation;
			if(!_dungeon.IsLevelStarted()) {
				_lookDirection = _desiredDirection;
			}

			if(_currentNode.scriptedAnimation != null) {
				if(_scriptedAnimation == null || _scriptedAnimation != _currentNode.scriptedAnimation) {
					PlayScriptedAnimation(_currentNode.scriptedAnimation, 0.25f);
				}
			}

			if(_currentNode.interactPoint != null) {
				if(_currentNode.interactPoint.IsBeingUsed() && _currentNode.interactPoint.GetUser() != this) {
					_currentNode.interactPoint.StopUsing(true);
				}
				_currentNode.interactPoint.Reserve(this);
				_currentNode.interactPoint.Use(this);
			}

			if(_currentNode.hideOnArrival) {
				SetHidden(true);
			}

			if(_currentNode.crouched) {
				this.TryCrouch();
			}
		}
	}

    public override float GetMoveSpeed() {
        float speed = base.GetMoveSpeed();
        // Outside combat, the current node sets the walking speed.
        if(!IsInCombat() && _currentNode != null) {
            return _currentNode.moveSpeed;
        }
        return speed;
    }

    public override void OnEnable() {
        Collider col = this.GetComponent<Collider>();
        if(col != null) {
            // Only objects tagged "NPC Passthrough" that exist at enable time are ignored by this
            // collider.
            GameObject[] passthroughs = GameObject.FindGameObjectsWithTag("NPC Passthrough");
            foreach(GameObject passthrough in passthroughs) {
                if(passthrough.GetComponent<Collider>() != null) {
                    Physics.IgnoreCollision(col, passthrough.GetComponent<Collider>());
                }
            }
        }
        base.OnEnable();
    }

    public double GetScheduleTime() {
        return Globals.GetInstance().worldTime + this.scheduleTimeOffset;
    }

	public override void OnEnterCombat() {
		PlayScriptedAnimation(null, 0.25f);
		base.OnEnterCombat();
	}

	public override void _AddAdditionalTags() {
		if(this.isUnique) {
			this.AddContextTag("is_unique");
		}
		this.AddContextTag("is_npc");
	}

	public override int ModifyHealth(float amount, ArmedEntity source, ContextTagQuery tags, ContextTagQuery damage_tags, CharacterLimb limb = null, Vector3? hit_point = null, WeaponClass damage_weapon_class = WeaponClass.NONE, IKillSource kill_source = null, VariableDefinitions vars = null) {
		int result = base.ModifyHealth(amount, source, tags, damage_tags, limb, hit_point, damage_weapon_class, kill_source, vars);
		return result;
	}

    public override void OnNewTargetSighted() {
        base.OnNewTargetSighted();
    }

	public override void OnHear(Vector3 position, ArmedEntity sound_source, SoundClass sound_class) {
		// With no onHear subscribers, player sounds are ignored below the Sneaking level. Other
		// characters that are not enemies are never heard.
		if(this.onHear == null && sound_source is Player) {
			if((sound_source as Player).GetSneakLevel() < Player.SneakLevel.Sneaking) {
				return;
			}
		} else if(sound_source is BaseCharacter && !this.IsEnemy(sound_source as BaseCharacter)) {
			return;
		}
		base.OnHear(position, sound_source, sound_class);
	}

	public override void Die(CharacterLimb hit_limb = null) {
		base.Die(hit_limb);
	}

	public override void OnDeath(float amount, ArmedEntity source, ContextTagQuery tags, CharacterLimb limb = null, Vector3? hit_point = null, WeaponClass damage_weapon_class = WeaponClass.NONE, IKillSource kill_source = null) {
		base.OnDeath(amount, source, tags, limb, hit_point, damage_weapon_class, kill_source);
		// Every quest listed as depending on this NPC fails when it dies.
		foreach(Quest quest in this.dependentQuests) {
			QuestManager.GetInstance().FailQuest(quest);
		}
	}

	public string GetActorName() {
		return this.characterName;
	}

	public void OnBecomeActor(TopicHandler handler) {
		// Barks do not mark the NPC as acting; only other topic handlers do.
		if(handler is NPCBarker) return;
		this._acting = true;
	}

	public void OnBecomeNonActor(TopicHandler handler) {
		if(handler is NPCBarker) return;
		this._acting = false;
	}

	public void StartTopic(Topic topic, BaseCharacter initiator) {
		Globals.GetInstance().GetDungeon().conversationTopicHandler.SetTopic(topic, this, initiator);
	}
}
