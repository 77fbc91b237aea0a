/*
 * Runs one AI-controlled character. Each Think call updates the activity count, timers, target
 * validity, sight, firing, pathing, interaction points and facing, and a PlayMaker state machine
 * on a child "Logic" object reacts to the named events this code sends (hearing, attacks, path
 * results, target changes). Targets come from nearbyCharacters, filtered by sight checks and
 * scored by an aggro model that adds per-character, faction and global aggro; any positive aggro
 * also overrides IsFriend and IsEnemy. Entering or leaving combat swaps between the default and
 * combat FSM templates, and SetFSMTemplate carries same-named variables across the swap.
 * Initialize has to run before the other methods, because it creates the FSM, aggro table,
 * cullable and sight trigger that almost every other method dereferences.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using HutongGames.PlayMaker;
using Pathfinding;
using UnityEngine;

using Random = UnityEngine.Random;


/// <summary>
/// GetWeight fulfils IWeightedItem by asking the current level type for this enemy's spawn weight
/// modifier. The base-class hooks overridden below turn damage, sounds, path results and
/// interaction changes into FSM events.
/// </summary>
public class Enemy : BaseCharacter, IWeightedItem
{
    public enum AIDistanceMode
    {
        None,
        Close,
        Medium,
        Far
    }

    /// <summary>
    /// UpdateSight reads this mode. With Disabled no new sight target is picked, so any current
    /// sight target is dropped at the next check. Enabled scans nearbyCharacters, and
    /// SpotTargetOnly only confirms that the current _target is still visible.
    /// </summary>
    public enum AISightMode
    {
        Disabled,
        Enabled,
        SpotTargetOnly
    }

    /// <summary>
    /// UpdateFire shoots only in Enabled. StopShots acts once: on the next UpdateFire that gets
    /// past the special-attack and charge early returns, it clears aiming, stops the weapon's shots
    /// and switches to Disabled.
    /// </summary>
    public enum AIFireMode
    {
        Disabled,
        Enabled,
        StopShots
    }

    public float spawnWeight = 1f;
    /// <summary>
    /// UpdateFire squares this value: the chance of stopping to aim is 1 - ferocity², and the
    /// random part of the gap between shots is divided by ferocity. At 1 the enemy never stops to
    /// aim; at 0.5 it stops to aim 75% of the time and waits twice as long between shots.
    /// </summary>
    public float ferocity = 1f;
    /// <summary>
    /// GetAggroTarget gives a proximity bonus that falls linearly from 1 at zero distance to 0 at
    /// this radius, so at 50 a character 10 units away earns 0.8.
    /// </summary>
    public float noticeRadius = 50.0f;

    /// <summary>
    /// Invoked on both entering and leaving combat, after OnEnterCombat or OnExitCombat has run.
    /// </summary>
    public AICallback onCombatStateChange;
    /// <summary>
    /// Invoked once per Think, after UpdateFire and before HandlePathing.
    /// </summary>
    public AICallback onThink;

    /// <summary>
    /// Holds the attacker only while ModifyHealth sends On Attacked and On New Attacker, and is
    /// cleared right after, so GetEventTarget returns the attacker during that window.
    /// </summary>
    protected BaseCharacter _eventTarget;
    /// <summary>
    /// Change this only through SetTarget, which moves the onMorph subscription and calls
    /// OnUntargeted/OnTargeted on the old and new characters.
    /// </summary>
    protected BaseCharacter _target;
    /// <summary>
    /// Result of the latest UpdateSight check. It may differ from _target, and UpdateFire lets a
    /// melee weapon start the aim decision when this is set even with fire disabled.
    /// </summary>
    protected BaseCharacter _sightTarget;
    /// <summary>
    /// First entry of companions, set by OnCompanionsUpdated and followed by the Companion
    /// direction mode.
    /// </summary>
    protected BaseCharacter _companion;

    [Header("Enemy Settings")]
    public float difficultyRank;
    public float difficultyWeightBonus;

    /// <summary>
    /// GetDifficultyRank scans these in order and the first entry whose tags all match wins, so
    /// order matters.
    /// </summary>
    public List<DungeonSpawnWeight> dungeonSpawnWeights = null;

    /// <summary>
    /// Set while a target is assigned. Think uses it to notice that _target turned null or
    /// unconscious behind SetTarget's back, then sends an event and clears the target.
    /// </summary>
    protected bool _targetSet;
    protected BaseCullable _cullable;
    /// <summary>
    /// Seconds until UpdateSight scans again; SetTarget zeroes it to force a scan on the next call.
    /// </summary>
    protected float _sightRecheckTime;

    /// <summary>
    /// Seconds until UpdateFire may fire again; SetTarget also sets it to 0.5–1 s so a newly
    /// alerted enemy does not shoot at once.
    /// </summary>
    protected float _nextFireTime;
    /// <summary>
    /// While positive, UpdateFire holds the weapon's secondary fire down (aiming) and counts this
    /// down.
    /// </summary>
    protected float _aimTime;
    /// <summary>
    /// Seconds until UpdateFire next decides whether to stop and aim.
    /// </summary>
    protected float _nextAimTime;

    /// <summary>
    /// Frame number of the latest OnHear call; several sounds heard in one frame are merged into
    /// the closest one.
    /// </summary>
    protected int _heardFrame;
    protected Vector3 _heardPosition;
    /// <summary>
    /// Written by OnNoticeDanger just before its FSM event so the FSM can read it through
    /// GetDangerPosition.
    /// </summary>
    protected Vector3 _dangerPosition;
    protected bool _inCombat;
    /// <summary>
    /// Accumulated in Think. SetTarget plays the alert bark for a non-player target only after 0.25
    /// s alive.
    /// </summary>
    public float aliveTime;
    
    [NonSerialized]
    public FsmTemplate aiTemplate;
    /// <summary>
    /// Lives on the child "Logic" object made in Initialize; every named event in this class is
    /// sent here.
    /// </summary>
    protected PlayMakerFSM _fsm;

    public AIDistanceMode distanceMode;
    public AISightMode sightMode;
    public AIFireMode fireMode;
    /// <summary>
    /// Seconds left on a charged shot. While positive, UpdateFire does nothing else and calls
    /// OnTriggerUp when it reaches zero; FinalizeWeaponEquip clears it.
    /// </summary>
    public float chargeTime;

    /// <summary>
    /// True while this enemy is counted in the dungeon's activeAI; every place that flips it
    /// adjusts that count by one, so they must stay paired.
    /// </summary>
    protected bool _active;

    /// <summary>
    /// Cooldown that blocks SetTarget's alert bark while positive; OnKill and Think set it to 1 s
    /// after a target dies.
    /// </summary>
    protected float _nextAlertSound;
    /// <summary>
    /// Personal aggro per character, raised by AddAggro and cleared by ResetAggro; GetAggroValue
    /// adds it to faction and global aggro.
    /// </summary>
    protected Dictionary<BaseCharacter, float> _aggroValues;

    /// <summary>
    /// ModifyHealth sets this pair on every call, heals included: known with the point when a hit
    /// point is given, otherwise unknown.
    /// </summary>
    public bool lastHitPointKnown;
    public Vector3 lastHitPoint;

    /// <summary>
    /// Seconds until the next "combatBark" line; UpdateFire rearms it to 5–10 s.
    /// </summary>
    protected float _nextCombatBark;
    
    /// <summary>
    /// Previous aim point, used by _UpdateDirection to estimate target velocity for leading.
    /// </summary>
    protected Vector3 _lastTargetPosition;

    /// <summary>
    /// When allowed, Think counts targetExpirationTime down and clears the target at zero; the
    /// timer stays at zero until something sets it again.
    /// </summary>
    public bool allowTargetExpire;
    public float targetExpirationTime;

    /// <summary>
    /// OnCompanionsUpdated compares this with defaultFSM and companionFSM to decide whether to
    /// switch templates.
    /// </summary>
    protected FsmTemplate _currentFSMTemplate;

    /// <summary>
    /// SetInCombat swaps templates only when both defaultFSM and combatFSM are set.
    /// </summary>
    public FsmTemplate defaultFSM = null;
    public FsmTemplate combatFSM = null;
    public FsmTemplate companionFSM;

    /// <summary>
    /// Random 10–30 s set by UseInteractable. CharacterInteractThink counts it down only when
    /// _allowInteractTimeout is true.
    /// </summary>
    protected float _interactionDuration;
    /// <summary>
    /// Cooldown that UseInteractable sets to 30 s and Think counts down; no new interactable is
    /// chosen while it is positive.
    /// </summary>
    protected float _nextInteractTime;
    protected bool _allowInteractTimeout;

    protected SightTrigger _sightTrigger;

    /// <summary>
    /// Candidate list for target searches, aggro scoring and witness propagation. Null entries are
    /// removed lazily by whichever scan meets them.
    /// </summary>
    public List<BaseCharacter> nearbyCharacters;

    /// <summary>
    /// In Movement mode the desired direction is made equal to the forced look direction, so both
    /// agree after the call.
    /// </summary>
    public override void SetLookDirection(Quaternion direction, bool clear_turn_state = false)
    {
        base.SetLookDirection(direction, clear_turn_state);
        
        if (directionMode == AIDirectionMode.Movement)
        {
            _desiredDirection = _lookDirection;
        }
    }

    #region Pathfinding

    /// <summary>
    /// Forwards pathing results to the FSM as events; the FSM decides what follows.
    /// </summary>
    public override void _OnPathTimeout()
    {
        _fsm.SendEvent("On Path Timeout");
    }

    protected override void _OnPathComplete()
    {
        _fsm.SendEvent("On Path Complete");
    }

    #endregion
    
    /// <summary>
    /// Adds "is_enemy" for every enemy and "is_unique" only when isUnique is set.
    /// </summary>
    public override void _AddAdditionalTags()
    {
        if (isUnique)
        {
            AddContextTag("is_unique");
        }
        AddContextTag("is_enemy");
    }

    /// <summary>
    /// Picks a random nearby free interaction point, reserves it and paths to it. Returns true only
    /// when a path was started; the call proceeds past the dice roll about a quarter of the time.
    /// </summary>
    public bool UseInteractable()
    {
        // Still on the 30 s cooldown set by the last successful call.
        if (_nextInteractTime > 0)
        {
            return false;
        }

        if (_dungeon.GetCharacterInteractPoints().Count == 0)
        {
            return false;
        }

        // Random.value lies in [0, 1], so values up to 0.75 return false and roughly 25% of calls
        // continue.
        if (Random.value <= 0.75f)
        {
            return false;
        }
        
        // Works on a copy so that pruning candidates leaves the dungeon's own list untouched.
        var interact_points = new List<CharacterInteractPoint>(_dungeon.GetCharacterInteractPoints());
        
        for (int i = 0; i < interact_points.Count; i++)
        {
            var point_pos = interact_points[i].transform.position;
            
            // Keeps points within a 10-unit square on x and z around this enemy; height is
            // ignored.
            if (Mathf.Abs(point_pos.x - transform.position.x) > 10f || Mathf.Abs(point_pos.z - transform.position.z) > 10f)
            {
                // Decrementing i after RemoveAt keeps the loop on the element that moved into this
                // slot.
                interact_points.RemoveAt(i);
                i--;
                continue;
            }

            if (!interact_points[i].IsAvailable())
            {
                interact_points.RemoveAt(i);
                i--;
                continue;
            }
        }

        if (interact_points.Count == 0)
        {
            return false;
        }
        
        var point = Util.GetRandom(interact_points);
        
        // StartPath followed by WaitForPath computes the path synchronously, so vectorPath can be
        // measured right away.
        var path = _seeker.GetNewPath(transform.position, point.transform.position);
        path.tagPenalties = _seeker.tagPenalties;
        path.enabledTags = _seeker.traversableTags;
        
        _seeker.RunModifiers(Seeker.ModifierPass.PreProcess, path);
        
        AstarPath.StartPath(path);
        AstarPath.WaitForPath(path);

        // Sums horizontal segment lengths only; a step from (0,0,0) to (3,5,4) adds 5, not about
        // 7.1.
        var dist = 0f;
        var pos = transform.position;
        foreach (var p in path.vectorPath)
        {
            var diff = p - pos;
            diff.y = 0f;
            dist += diff.magnitude;
            pos = p;
        }

        // Rejects walks of 20 units or more and points that became unavailable while the path was
        // computed.
        if (point == null || dist >= 20.0f || !point.IsAvailable())
        {
            return false;
        }
        else
        {
            // Reserving first makes the point report this enemy as its user, which Think and
            // DoControllerCollision check before calling Use on arrival.
            point.Reserve(this);

            PathTo(point.transform.position, null, false, 3f);

            // The use lasts 10–30 s, and the next attempt waits 30 s.
            _interactionDuration = Random.Range(10f, 30f);
            _nextInteractTime = 30f;

            return true;
        }
    }
    
    #region Template
    
    /// <summary>
    /// Swaps the FSM's template and copies over the values of variables that share a name and a
    /// type with variables in the previous template. The FSM's enabled state is the same on return
    /// as on entry.
    /// </summary>
    public void SetFSMTemplate(FsmTemplate template)
    {
        _currentFSMTemplate = template;

        // Captures the enabled flag and the outgoing template's variable collection before the
        // swap replaces them.
        bool enabled = _fsm.enabled;
        var variables = _fsm.Fsm.Variables;
        
        // Exits the active state first so its actions finish before their template is replaced.
        if (_fsm.Fsm.Initialized && _fsm.Fsm.ActiveState != null)
        {
            _fsm.Fsm.ActiveState.OnExit();
        }

        // The FSM stays disabled while the template changes, then is enabled for the copy and set
        // back to the captured state at the end.
        _fsm.enabled = false;
        _fsm.SetFsmTemplate(template);

        if (_fsm != null)
        {
            _fsm.enabled = true;

            foreach (var prev_var in variables.GetAllNamedVariables())
            {
                NamedVariable new_var;

                // GetVariable may throw NullReferenceException here; that case counts as "no
                // variable of this name".
                try
                {
                    new_var = _fsm.Fsm.Variables.GetVariable(prev_var.Name);
                }
                catch (NullReferenceException)
                {

                    new_var = null;
                }

                if (new_var != null)
                {
                    var prev_type = new_var.GetType();
                    var cur_type = prev_var.GetType();
                    
                    // Variables with the same name but different types, such as FsmInt in one
                    // template and FsmFloat in the other, are skipped instead of converted.
                    if (prev_type != cur_type)
                    {
                        continue;
                    }
                    
                    if (new_var is FsmInt)
                    {
                        (new_var as FsmInt).Value = (prev_var as FsmInt).Value;
                    }
                    else if (new_var is FsmBool)
                    {
                        (new_var as FsmBool).Value = (prev_var as FsmBool).Value;
                    }
                    else if (new_var is FsmColor)
                    {
                        (new_var as FsmColor).Value = (prev_var as FsmColor).Value;
                    }
                    else if (new_var is FsmFloat)
                    {
                        (new_var as FsmFloat).Value = (prev_var as FsmFloat).Value;
                    }
                    else if (new_var is FsmGameObject)
                    {
                        (new_var as FsmGameObject).Value = (prev_var as FsmGameObject).Value;
                    }
                    else if (new_var is FsmMaterial)
                    {
                        (new_var as FsmMaterial).Value = (prev_var as FsmMaterial).Value;
                    }
                    else if (new_var is FsmObject)
                    {
                        (new_var as FsmObject).Value = (prev_var as FsmObject).Value;
                    }
                    else if (new_var is FsmRect)
                    {
                        (new_var as FsmRect).Value = (prev_var as FsmRect).Value;
                    }
                    else if (new_var is FsmQuaternion)
                    {
                        (new_var as FsmQuaternion).Value = (prev_var as FsmQuaternion).Value;
                    }
                    else if (new_var is FsmString)
                    {
                        (new_var as FsmString).Value = (prev_var as FsmString).Value;
                    }
                    else if (new_var is FsmTexture)
                    {
                        (new_var as FsmTexture).Value = (prev_var as FsmTexture).Value;
                    }
                    else if (new_var is FsmVector2)
                    {
                        (new_var as FsmVector2).Value = (prev_var as FsmVector2).Value;
                    }
                    else if (new_var is FsmVector3)
                    {
                        (new_var as FsmVector3).Value = (prev_var as FsmVector3).Value;
                    }
                }
            }

            // Keeps later re-enables, such as a pause toggle, from restarting the new template at
            // its start state.
            _fsm.Fsm.RestartOnEnable = false;
        }

        // Restores the captured flag, so a swap made while disabled, as in Initialize, leaves the
        // FSM disabled.
        _fsm.enabled = enabled;
    }

    #endregion
    
    #region Dungeon

    /// <summary>
    /// Clears combat, nearby characters and all three target references. Each onMorph handler is
    /// removed before its reference is nulled so a morph cannot reassign a cleared field.
    /// </summary>
    public override void ResetDungeon()
    {
        base.ResetDungeon();

        SetInCombat(false);
        
        nearbyCharacters.Clear();

        _targetSet = false;

        if (_eventTarget != null)
        {
            _eventTarget.onMorph -= UpdateEventTarget;
        }
        _eventTarget = null;

        if (_sightTarget != null)
        {
            _sightTarget.onMorph -= UpdateSightTarget;
        }
        _sightTarget = null;
        
        if (_target != null)
        {
            _target.onMorph -= UpdateTarget;
        }
        _target = null;
        
        // Puts this enemy back into the dungeon's activeAI count if it was active.
        if (_active)
        {
            _dungeon.activeAI++;
        }
    }

    /// <summary>
    /// onMorph handler: when the sighted character morphs, the replacement becomes the sight
    /// target.
    /// </summary>
    public void UpdateSightTarget(BaseCharacter target)
    {
        _sightTarget = target;
    }

    /// <summary>
    /// Collision callback registered in Initialize. Touching any part of the reserved interaction
    /// point starts using it at once, ending the path first; bumping into a door while pathing
    /// opens it.
    /// </summary>
    public void DoControllerCollision(ControllerColliderHit hit)
    {
        if (_currentInteractionPoint != null && hit.transform.IsChildOf(_currentInteractionPoint.transform))
        {
            if (!_currentInteractionPoint.IsBeingUsed())
            {
                if (IsPathing())
                {
                    EndPath();
                }

                _currentInteractionPoint.Use(this);
            }
        }

        if (IsPathing() && hit.collider.attachedRigidbody != null && hit.collider.attachedRigidbody.gameObject.layer == LayerMask.NameToLayer("Door"))
        {
            var door = hit.collider.attachedRigidbody.GetComponentInChildren<Door>();

            // Only unlocked, openable doors that are not room doors are opened.
            if (door != null && door.IsOpenable() && !door.IsLocked() && !door.IsRoomDoor())
            {
                door.Open(true);
            }
        }
    }

    public override bool IsCulled()
    {
        return _cullable.IsCulled();
    }

    /// <summary>
    /// Adds Companion and Target facing on top of the base direction update.
    /// </summary>
    protected override void _UpdateDirection()
    {
        // Changes to directionMode inside this method only apply to this call's base update; the
        // saved mode is restored at the end.
        var prev_mode = directionMode;

        switch (directionMode)
        {
            case AIDirectionMode.Companion:
            {
                if (_companion != null)
                {
                    // Mirrors the companion's gaze only within 6 units and in sight; otherwise
                    // falls back to Movement facing for this update.
                    if ((_companion.transform.position - transform.position).magnitude < 6f)
                    {
                        if (CheckSight(_companion, false))
                        {
                            Vector3 target_pos = transform.position;
                            
                            RaycastHit hit_info;
                            // Casts 20 units along the companion's look direction and faces the
                            // hit point, or the point 20 units out if nothing is hit.
                            if (Physics.Raycast(_companion.eyes.transform.position, _companion.GetLookDirection() * Vector3.forward, out hit_info, 20f, (int) Globals.GetInstance().sightLayerMask))
                            {
                                target_pos = hit_info.point;
                            }
                            else
                            {
                                target_pos = _companion.eyes.transform.position + _companion.GetLookDirection() * Vector3.forward * 20f;
                            }
                            
                            var direction = target_pos - eyes.transform.position;

                            // Skips LookRotation for a zero vector, which happens when the gaze
                            // point coincides with the eyes.
                            if (direction.magnitude > 0)
                            {
                                _desiredDirection = Quaternion.LookRotation(direction, Vector3.up);
                            }
                        }
                        else
                        {
                            directionMode = AIDirectionMode.Movement;
                        }
                    }
                    else
                    {
                        directionMode = AIDirectionMode.Movement;
                    }
                }
                else
                {
                    directionMode = AIDirectionMode.Movement;
                }

                break;
            }
        }

        base._UpdateDirection();
        
        // Always face target
        if (directionMode == AIDirectionMode.Target && _target != null)
        {
            // Starts from the target's controller centre.
            var position = _target.transform.position + _target.GetController().center;
            
            // Don't target the player's feet
            var offsets = new[] {0.125f, 0.25f, 0f, -0.125f, -0.25f};
            
            // Tries points above and below the centre in this order and takes the first with a
            // clear line from the eyes. For a 2-unit controller the offsets are +0.25, +0.5, 0,
            // -0.25 and -0.5; if none is clear, the centre is kept.
            for (int i = 0; i < offsets.Length; i++)
            {
                var test_point = position + Vector3.up * (_target.GetController().height * offsets[i]);
                
                if (!Physics.Linecast(eyes.transform.position, test_point, (int) Globals.GetInstance().orbitLayerMask))
                {
                    position = test_point;
                    break;
                }
            }

            // Velocity comes from the aim point's movement since the last update; a zero
            // deltaTime, as when paused, gives zero velocity.
            var velocity = Vector3.zero;

            if (Time.deltaTime > 0f)
            {
                velocity = (position - _lastTargetPosition) / Time.deltaTime;
            }
            
            _lastTargetPosition = position;

            // Leads the target by 0.075–0.125 s of its velocity: at 4 units per second the aim
            // moves 0.3–0.5 units ahead.
            var diff = position - GetShootOrigin() + (velocity * Random.Range(0.075f, 0.125f));

            if (diff.magnitude > 0)
            {
                _desiredDirection = Quaternion.LookRotation(diff, Vector3.up);
            }
        }
        
        directionMode = prev_mode;
    }
    
    /// <summary>
    /// Sets _inCombat to true first so SetInCombat(false) sees a change and runs the full exit
    /// path: default template, OnExitCombat, callback and On Lose Target.
    /// </summary>
    public override void OnLoadNewLevel()
    {
        base.OnLoadNewLevel();

        _inCombat = true;
        SetInCombat(false);
    }

    /// <summary>
    /// Pausing disables the FSM of a conscious enemy. RestartOnEnable false makes resuming continue
    /// from the current state.
    /// </summary>
    public override void OnToggleLogic(bool paused)
    {
        if (IsConscious())
        {
            _fsm.enabled = !paused;
            _fsm.Fsm.RestartOnEnable = false;
        }
    }

    /// <summary>
    /// The HUD message is skipped while dead, while deserializing, while logic is paused, and for
    /// limbs without a broken buff.
    /// </summary>
    public override void OnLimbBroken(LimbState limb_state)
    {
        if (IsAlive() && !_isDeserializing && limb_state.limbDefinition.brokenBuff != null && !Globals.GetInstance().GetLogicPaused())
        {
            Globals.GetInstance().GetDungeon().hud.AddCombatMessage(characterName + "'s " + limb_state.limbDefinition.niceName + " is broken.");
        }

        base.OnLimbBroken(limb_state);
    }

    public override void OnLimbHealed(LimbState limb_state)
    {
        if (IsAlive() && !_isDeserializing && !Globals.GetInstance().GetLogicPaused())
        {
            Globals.GetInstance().GetDungeon().hud.AddCombatMessage(characterName + "'s " + limb_state.limbDefinition.niceName + " is no longer broken.");
        }

        base.OnLimbHealed(limb_state);
    }

    /// <summary>
    /// Stores the position before sending the event so FSM actions can read it through
    /// GetDangerPosition.
    /// </summary>
    public override void OnNoticeDanger(Vector3 position)
    {
        _dangerPosition = position;
        
        _fsm.SendEvent("On Notice Danger");
    }

    #endregion

    #region Equip

    /// <summary>
    /// An unconscious enemy keeps its gear when its inventory changes; a conscious one re-picks
    /// weapon and armour.
    /// </summary>
    public override void OnInventoryChanged()
    {
        base.OnInventoryChanged();

        if (IsConscious())
        {
            EquipBestWeapon();
            EquipAvailableArmor();
        }
    }

    #endregion

    #region AI

    /// <summary>
    /// Scores every usable weapon by how well its effective range fits the target distance, plus
    /// its maximum DPS, and equips the best. For a weapon with range 2–10: a target at 15 scores
    /// -50, a target at 4 scores +20 (|4 - 6| × 10), and no target scores +60.
    /// </summary>
    public void EquipBestWeapon()
    {
        if (!useWeapons)
        {
            return;
        }
        
        var item_list = new List<Weapon>();

        foreach (var item in inventory.GetItems(true))
        {
            // Weapons tagged "never_best" are never chosen here.
            if (item is Weapon && item.CanUse(this) && !item.HasItemTag("never_best"))
            {
                item_list.Add(item as Weapon);
            }
        }

        var best_dps = float.NegativeInfinity;
        Weapon best_weapon = null;
        
        float target_distance = 0f;
        if (_target != null)
        {
            target_distance = (_target.transform.position - transform.position).magnitude;
        }

        foreach (var weapon in item_list)
        {
            float dps = 0f;
            
            // Each unit outside the effective range costs 10 points.
            float distance_penalty = 10f;
            
            if (_target != null)
            {
                if (target_distance > weapon.maxEffectiveDistance)
                {
                    dps -= (target_distance - weapon.maxEffectiveDistance) * distance_penalty;
                }
                else if (target_distance < weapon.minEffectiveDistance)
                {
                    dps -= (weapon.minEffectiveDistance - target_distance) * distance_penalty;
                }
                else
                {
                    dps += (Mathf.Abs(target_distance - (weapon.minEffectiveDistance + weapon.maxEffectiveDistance) / 2.0f)) * distance_penalty;
                }
            }
            else
            {
                dps += ((weapon.minEffectiveDistance + weapon.maxEffectiveDistance) / 2.0f) * distance_penalty;
            }

            if (weapon == _defaultWeapon)
            {
                // The default weapon gets a 100-point penalty, so any other usable weapon with
                // similar DPS beats it.
                dps -= 100f;
            }

            dps += weapon.GetDPS(ParamEvalMode.Max);
            
            if (dps > best_dps)
            {
                best_dps = dps;
                best_weapon = weapon;
            }
        }

        // Equip is called only when the choice differs from the weapon in hand.
        if (best_weapon != _equippedWeapon)
        {
            Equip(best_weapon);
        }
    }

    /// <summary>
    /// Clearing the charge countdown keeps UpdateFire from skipping turns or calling OnTriggerUp on
    /// the newly equipped weapon for a charge started with the previous one.
    /// </summary>
    public override void FinalizeWeaponEquip(Weapon weapon)
    {
        base.FinalizeWeaponEquip(weapon);

        chargeTime = 0f;
    }
    
    #endregion

    #region Logic
    
    /// <summary>
    /// Order matters: the sight trigger, aggro table, cullable and FSM must exist before the
    /// default template is applied and PostInitialize runs.
    /// </summary>
    public override void Initialize()
    {
        base.Initialize();

        RegisterColliderHitCallback(DoControllerCollision);

        var sight_trigger_obj = new GameObject("Sight Radius Trigger");
        sight_trigger_obj.transform.parent = transform;
        
        Util.InitializeTransform(sight_trigger_obj);

        _sightTrigger = sight_trigger_obj.AddComponent<SightTrigger>();
        _sightTrigger.Initialize(this);
        
        // Fixes the controller's step height at 0.25 for every enemy.
        _controller.stepOffset = 0.25f;

        _aggroValues = new Dictionary<BaseCharacter, float>();

        _cullable = GetComponent<BaseCullable>();

        if (_cullable == null)
        {
            _cullable = gameObject.AddComponent<BaseCullable>();
        }

        var logic_obj = new GameObject("Logic");
        logic_obj.transform.parent = transform;
        Util.InitializeTransform(logic_obj);
        
        // The "Logic" object was just created, so normally this finds nothing and a PlayMakerFSM
        // is added.
        _fsm = logic_obj.GetComponent<PlayMakerFSM>();

        if (_fsm == null)
        {
            _fsm = logic_obj.AddComponent<PlayMakerFSM>();
        }

        // Starts disabled and without restart-on-enable; SetFSMTemplate then keeps it disabled
        // until something enables it.
        _fsm.enabled = false;
        _fsm.Fsm.RestartOnEnable = false;

        if (defaultFSM != null)
        {
            SetFSMTemplate(defaultFSM);
        }

        PostInitialize();
        
        // Cull callbacks are registered last, once the model and FSM exist.
        _cullable.RegisterCallbacks(OnBecomeCulled, OnBecomeUnculled);
    }
    
    /// <summary>
    /// Gives a random starting yaw between 0 and 360 degrees, drawn from the dungeon's random
    /// generator instead of UnityEngine.Random.
    /// </summary>
    public virtual void PostInitialize()
    {
        _desiredDirection = Quaternion.Euler(new Vector3(0, Globals.GetInstance().GetDungeonRandom().Range(0.0f, 360.0f), 0f));
    }
    
    /// <summary>
    /// Hides the model, each non-null renderer and its Animation component while culled;
    /// OnBecomeUnculled reverses each step.
    /// </summary>
    public void OnBecomeCulled()
    {
        if (characterModel != null)
        {
            characterModel.enabled = false;

            if (characterModel.modelRenderers != null)
            {
                for (var i = 0; i < characterModel.modelRenderers.Count; i++)
                {
                    if (characterModel.modelRenderers[i] != null)
                    {
                        characterModel.modelRenderers[i].enabled = false;
                    }
                }
            }

            if (characterModel.GetComponent<Animation>() != null)
            {
                characterModel.GetComponent<Animation>().enabled = false;
            }
        }
    }
    
    public void OnBecomeUnculled()
    {
        if (characterModel != null)
        {
            characterModel.enabled = true;

            if (characterModel.modelRenderers != null)
            {
                for (int i = 0; i < characterModel.modelRenderers.Count; i++)
                {
                    if (characterModel.modelRenderers[i] != null)
                    {
                        characterModel.modelRenderers[i].enabled = true;
                    }
                }
            }

            if (characterModel.GetComponent<Animation>() != null)
            {
                characterModel.GetComponent<Animation>().enabled = true;
            }
        }

        // A conscious enemy's weapon animation is reset on becoming visible again.
        if (IsConscious() && _equippedWeapon != null)
        {
            _equippedWeapon.ResetAnimation();
        }
    }

    #region Combat

    public bool IsInCombat()
    {
        return _inCombat;
    }

    /// <summary>
    /// Does nothing unless the state actually changes. A dead enemy loses its template entirely; a
    /// living one with both default and combat templates swaps between them.
    /// </summary>
    public void SetInCombat(bool in_combat)
    {
        if (_inCombat != in_combat)
        {
            _inCombat = in_combat;

            if (!IsAlive())
            {
                SetFSMTemplate(null);
            }

            if (_inCombat)
            {
                if (IsAlive() && combatFSM != null && defaultFSM != null)
                {
                    SetFSMTemplate(combatFSM);
                }

                // Entering combat ends any interaction at once.
                StopCharacterInteraction(true);

                OnEnterCombat();

                if (onCombatStateChange != null)
                {
                    onCombatStateChange(this);
                }
            }
            else
            {
                var target_lost = false;

                // target_lost is only true when the template swap happened, so On Lose Target is
                // sent after the swap and reaches the default template.
                if (IsAlive() && combatFSM != null && defaultFSM != null)
                {
                    SetFSMTemplate(defaultFSM);

                    target_lost = true;
                }

                OnExitCombat();

                if (onCombatStateChange != null)
                {
                    onCombatStateChange(this);
                }

                if (target_lost)
                {
                    _fsm.SendEvent("On Lose Target");
                }
            }
        }
    }

    public virtual void OnEnterCombat()
    {
        
    }

    public virtual void OnExitCombat()
    {
        
    }

    #endregion

    /// <summary>
    /// Tries ten random directions for a point whose line to the threat is blocked and whose path
    /// stays on this side of the threat. The shortest such path up to 20 units wins; otherwise the
    /// enemy backs off 3–5 units, unless advancing_cover is set, which returns false. It returns
    /// true whenever it starts a path.
    /// </summary>
    public virtual bool TakeCover(Vector3 threat_position, AICallback path_complete_callback = null, bool advancing_cover = false)
    {
        var has_cover = false;
        RaycastHit hit_info;
        
        var cover_point = Vector3.zero;
        
        var angle_start = Random.Range(0f, 360f);

        var best_distance = 100.0f;
        
        // Casts start from half the controller height above the feet.
        var raycast_offset = Vector3.up * (_controllerHeight * 0.5f);
        
        for (var i = 0f; i < 10f; i++)
        {
            var cover_distance_target = 10.0f;
            var dir = Quaternion.Euler(0, Random.Range(0f, 360f), 0) * Vector3.forward;
            
            Vector3 test_point;

            // The probe reaches 10 units; on a wall hit it bounces off horizontally for the
            // remaining distance, so a wall 4 units away leaves a 6-unit second leg.
            if (Physics.Raycast(transform.position + raycast_offset, dir, out hit_info, cover_distance_target, (int) Globals.GetInstance().orbitLayerMask))
            {
                var cover_start = hit_info.point;
                cover_distance_target -= hit_info.distance;

                dir = Vector3.Reflect(dir, hit_info.normal);
                dir.y = 0f;
                dir.Normalize();
                
                if (Physics.Raycast(cover_start, dir, out hit_info, cover_distance_target, (int) Globals.GetInstance().orbitLayerMask))
                {
                    test_point = hit_info.point;
                }
                else
                {
                    test_point = cover_start + dir * cover_distance_target;
                }
            }
            else
            {
                test_point = transform.position + raycast_offset + dir * cover_distance_target;
            }

            // The probe point, lowered by twice the offset, is tested against the threat; when the
            // line is blocked, the blocking hit point is the cover candidate.
            if (Physics.Linecast(test_point - raycast_offset * 2.0f, threat_position, out hit_info, (int) Globals.GetInstance().orbitLayerMask))
            {
                // Computed synchronously so its length and waypoints can be checked within this
                // call.
                var path_to_hit_point = _seeker.GetNewPath(transform.position, hit_info.point);
                path_to_hit_point.tagPenalties = _seeker.tagPenalties;
                path_to_hit_point.enabledTags = _seeker.traversableTags;
                
                _seeker.RunModifiers(Seeker.ModifierPass.PreProcess, path_to_hit_point);
                AstarPath.StartPath(path_to_hit_point);
        
                AstarPath.WaitForPath(path_to_hit_point);

                float dist = 0f;
                var pos = transform.position;
                
                var too_close = false;
                foreach (var p in path_to_hit_point.vectorPath)
                {
                    // A waypoint whose offset from this enemy has a non-negative dot product with
                    // the threat direction lies toward the threat. With a threat due north, a
                    // north-east waypoint rejects the candidate unless advancing_cover is set.
                    if (!advancing_cover && Vector3.Dot(p - transform.position, threat_position - transform.position) >= 0.0f)
                    {
                        too_close = true;
                        break;
                    }
                    
                    var diff = p - pos;
                    diff.y = 0f;
                    dist += diff.magnitude;
                    pos = p;
                }

                if (too_close)
                {
                    continue;
                }
                
                // Paths longer than 20 units are rejected.
                if (dist > 20.0f)
                {
                    continue;
                }

                if (dist < best_distance)
                {
                    best_distance = dist;
                    has_cover = true;
                    cover_point = hit_info.point;
                }
            }
        }
        
        
        if (!has_cover)
        {
            if (advancing_cover)
            {
                return false;
            }
            
            // Fallback: retreats 3–5 units straight away from the threat, stopping at the first
            // wall hit on the way.
            var dir = threat_position - transform.position;
            dir.y = 0f;
            dir.Normalize();
            
            var retreat_distance = Random.Range(3f, 5f);
            var retreat_point = transform.position - dir * retreat_distance;
            
            if (Physics.Linecast(transform.position, retreat_point, out hit_info, (int) Globals.GetInstance().orbitLayerMask))
            {
                retreat_point = hit_info.point;
            }
            
            cover_point = retreat_point;
        }

        PathTo(cover_point, path_complete_callback, false, -1f);

        return true;
    }

    /// <summary>
    /// Scales AI update intervals: 1 normally, 2 when the dungeon asks for throttling, and 8 when
    /// logic-culled, which overrides the throttle value.
    /// </summary>
    public override float GetAIThrottleMultiplier()
    {
        var mult = 1f;
        
        if (_dungeon.DoesAINeedsThrottle())
        {
            mult = 2f;
        }

        if (IsLogicCulled())
        {
            mult = 8f;
        }

        return mult;
    }

    /// <summary>
    /// The dungeon's hunter instance is never logic-culled; other enemies are culled when they have
    /// a cull room and that room is not visible.
    /// </summary>
    public virtual bool IsLogicCulled()
    {
        if (Globals.GetInstance().GetDungeon().GetHunterInstance() == this)
        {
            return false;
        }
        
        if (_cullable.GetCullRoom() != null && !_cullable.GetCullRoom().visible)
        {
            return true;
        }

        return false;
    }

    /// <summary>
    /// Records the hit point, then on damage to a conscious enemy stops any interaction and, for a
    /// non-friendly or infighting attacker, adds aggro and sends attack events before base
    /// processing.
    /// </summary>
    public override int ModifyHealth(float amount, ArmedEntity source, ContextTagQuery tags = null, ContextTagQuery damage_tags = null, CharacterLimb limb = null, Vector3? hit_point = null, WeaponClass damage_weapon_class = null, IKillSource kill_source = null, VariableDefinitions vars = null)
    {
        if (hit_point == null)
        {
            lastHitPointKnown = false;
        }
        else
        {
            lastHitPointKnown = true;
            lastHitPoint = hit_point.Value;
        }
        
        // A negative amount is damage; heals only update the hit-point fields.
        if (amount < 0 && IsConscious())
        {
            StopCharacterInteraction(true);
            
            // Blind enemies and self-damage do not generate aggro.
            if (source != null && source != this && source is BaseCharacter && !_blind)
            {
                if (!IsFriend(source as BaseCharacter) || faction.allowInfighting)
                {
                    _eventTarget = source as BaseCharacter;

                    if (_eventTarget != null)
                    {
                        _eventTarget.onMorph += UpdateEventTarget;
                    }

                    if (!_aggroValues.ContainsKey(_eventTarget))
                    {
                        _aggroValues[_eventTarget] = 0f;
                    }

                    // Aggro is a tenth of the damage, times the faction's infightAggro when the
                    // attacker shares the faction; 30 damage from an outsider adds 3.
                    var aggro_mult = 1f;

                    if (_eventTarget.GetFaction() == GetFaction())
                    {
                        aggro_mult *= GetFaction().infightAggro;
                    }
                    
                    AddAggro(_eventTarget, Mathf.Abs(amount / 10f) * aggro_mult);
                    
                    _fsm.SendEvent("On Attacked");

                    // On New Attacker fires only when the attacker is not the current target.
                    if (_target != _eventTarget)
                    {
                        _fsm.SendEvent("On New Attacker");
                    }

                    if (_eventTarget != null)
                    {
                        _eventTarget.onMorph -= UpdateEventTarget;
                    }
                    _eventTarget = null;
                }
            }
        }
        return base.ModifyHealth(amount, source, tags, damage_tags, limb, hit_point, damage_weapon_class, kill_source, vars);
    }

    public void UpdateEventTarget(BaseCharacter target)
    {
        _eventTarget = target;
    }

    /// <summary>
    /// Adds personal aggro. When the target is a Player, visible friendly enemies that track
    /// faction aggro witness it: each witnessed faction's aggro toward the player rises once, and
    /// each witness gets the same personal aggro.
    /// </summary>
    public virtual void AddAggro(BaseCharacter target, float aggro, bool check_for_witnesses = true)
    {
        if (!_aggroValues.ContainsKey(target))
        {
            _aggroValues[target] = 0f;
        }
        
        _aggroValues[target] += aggro;

        if (check_for_witnesses && target is Player)
        {
            var factions_checked = new List<Faction>();
            
            for (var i = 0; i < nearbyCharacters.Count; i++)
            {
                var character = nearbyCharacters[i];
                
                // Destroyed entries are pruned in place; i-- keeps the loop on the shifted
                // element.
                if (character == null)
                {
                    nearbyCharacters.RemoveAt(i);
                    i--;
                    continue;
                }

                if (!character.gameObject.activeInHierarchy)
                {
                    continue;
                }
                
                if (!(character is Enemy))
                {
                    continue;
                }
                
                if (character.GetFaction().IsFriend(GetFaction()) && character.GetFaction().trackFactionAggro)
                {
                    // The recursive AddAggro passes false, so witnesses do not start a further
                    // witness cascade.
                    if ((character as Enemy).CheckSight(target, true))
                    {
                        if (!factions_checked.Contains(character.faction))
                        {
                            // The faction counts as newly angered only if its aggro was not above
                            // zero and it was not already an enemy faction; in that case the
                            // hunted sound and HUD message play once the aggro turns positive.
                            var just_angered = Globals.GetInstance().GetFactionAggro(character.GetFaction(), target.GetFaction()) <= 0f;
                            
                            if (character.GetFaction().IsEnemy(target.GetFaction()))
                            {
                                just_angered = false;
                            }
                            
                            Globals.GetInstance().ModifyFactionAggro(character.GetFaction(), target.GetFaction(), aggro);

                            if (Globals.GetInstance().GetFactionAggro(character.GetFaction(), target.GetFaction()) > 0f && just_angered)
                            {
                                Globals.GetInstance().PlayGlobalSound(_dungeon.hud.huntedSound, "important_notification");
                                _dungeon.hud.AddCombatMessage(character.GetFaction().factionName + " consider you a threat!");
                            }
                            
                            factions_checked.Add(character.faction);
                        }
                        
                        (character as Enemy).AddAggro(target, aggro, false);
                    }
                }
            }
        }
    }

    /// <summary>
    /// Releases the target, which removes the onMorph handler, and removes this enemy from the
    /// activeAI count if it was active.
    /// </summary>
    public virtual void OnDestroy()
    {
        if (_target != null)
        {
            SetTarget(null);
        }
        
        if (_active && _dungeon != null)
        {
            _dungeon.activeAI--;
        }
    }

    public override void OnDeath(float amount, ArmedEntity source, ContextTagQuery tags = null, CharacterLimb limb = null, Vector3? hit_point = null, WeaponClass damage_weapon_class = null, IKillSource kill_source = null)
    {
        base.OnDeath(amount, source, tags, limb, hit_point, damage_weapon_class, kill_source);
    }

    /// <summary>
    /// Moves targeting from the old character to the new one, playing barks and sending FSM events
    /// on acquire or loss, and moves the onMorph subscription so a morphing target is replaced
    /// through UpdateTarget.
    /// </summary>
    public void SetTarget(BaseCharacter target)
    {
        if (_target != null)
        {
            _target.OnUntargeted();
        }

        if (_target == null && target != null)
        {
            // Alert only when gaining a target from none, and only for a player target or after
            // 0.25 s alive, with the alert cooldown expired.
            if (aliveTime > 0.25f || target is Player)
            {
                if (_nextAlertSound <= 0f)
                {
                    _nextFireTime = Random.Range(0.5f, 1f);

                    if (IsConscious())
                    {
                        Say("alert", Random.Range(0f, 0.1f));
                    }

                    _nextCombatBark = Random.Range(5f, 15f);
                }
            }
        }
        else if (_target != null && target == null)
        {
            // Losing a living target sends On Lose Target; losing a dead one sends On Target
            // Killed.
            if (_target.IsAlive())
            {
                if (IsConscious())
                {
                    Say("loseTarget", Random.Range(0.2f, 0.5f));
                }

                _fsm.SendEvent("On Lose Target");
            }
            else
            {
                _fsm.SendEvent("On Target Killed");
            }
        }

        if (_target != null)
        {
            _target.onMorph -= UpdateTarget;
        }
        
        _target = target;

        // Aiming history starts at the new target's position, and a zero recheck time makes
        // UpdateSight scan on its next call.
        if (_target != null)
        {
            _lastTargetPosition = _target.transform.position;
            _targetSet = true;

            _target.OnTargeted();
            _sightRecheckTime = 0f;
        }
        else
        {
            _targetSet = false;
        }

        if (_target != null)
        {
            _target.onMorph += UpdateTarget;
        }
    }

    public void UpdateTarget(BaseCharacter target)
    {
        SetTarget(target);
    }

    /// <summary>
    /// Returns every conscious, active, visible enemy in nearbyCharacters, pruning destroyed
    /// entries along the way.
    /// </summary>
    public List<BaseCharacter> FindNearbyTargets(bool use_view_cone = true)
    {
        var target_list = new List<BaseCharacter>();
        
        for (var i = 0; i < nearbyCharacters.Count; i++)
        {
            var nearby_character = nearbyCharacters[i];
                
            if (nearby_character == null)
            {
                nearbyCharacters.RemoveAt(i);
                i--;
                continue;
            }

            if (!nearby_character.gameObject.activeInHierarchy)
            {
                continue;
            }
            
            if (nearby_character != null && nearby_character.IsConscious() && IsEnemy(nearby_character))
            {
                if (CheckSight(nearby_character, use_view_cone))
                {
                    target_list.Add(nearby_character);
                }
            }
        }

        return target_list;
    }

    /// <summary>
    /// Returns the first conscious, active, visible enemy and moves it to the front of
    /// nearbyCharacters, so the next scan checks it first.
    /// </summary>
    public BaseCharacter FindNearbyTarget(bool use_view_cone = true)
    {
        for (var i = 0; i < nearbyCharacters.Count; i++)
        {
            var nearby_character = nearbyCharacters[i];
                
            if (nearby_character == null)
            {
                nearbyCharacters.RemoveAt(i);
                i--;
                continue;
            }

            if (!nearby_character.gameObject.activeInHierarchy)
            {
                continue;
            }
            
            if (nearby_character != null && nearby_character.IsConscious() && IsEnemy(nearby_character))
            {
                if (CheckSight(nearby_character, use_view_cone))
                {
                    nearbyCharacters.RemoveAt(i);
                    nearbyCharacters.Insert(0, nearby_character);
                    return nearby_character;
                }
            }
        }

        return null;
    }

    public virtual bool EngageEnemy()
    {
        return false;
    }

    public BaseCharacter GetCompanion()
    {
        return _companion;
    }

    /// <summary>
    /// The kill bark and 1 s alert cooldown apply only when the victim was the current target;
    /// LoseTarget ignores other victims.
    /// </summary>
    public override void OnKill(BaseCharacter victim, ContextTagQuery victim_tags)
    {
        if (_target == victim)
        {
            Say("threatNeutralized", Random.Range(0.25f, 1f));
            _nextAlertSound = 1f;
        }
        LoseTarget(victim);

        base.OnKill(victim, victim_tags);
    }

    public override void OnDrawGizmos()
    {
        base.OnDrawGizmos();
        
        Gizmos.color = Color.yellow;
        // Draws a one-unit yellow line along the transform's forward axis.
        Gizmos.DrawLine(transform.position, transform.position + transform.rotation * Vector3.forward);
    }

    /// <summary>
    /// Besides clearing the target, stops all movement, holds the current look direction and scans
    /// for 1–2 s.
    /// </summary>
    public virtual void LoseTarget(BaseCharacter victim)
    {
        if (_target == victim)
        {
            SetTarget(null);

            _movingTowardsPosition = false;
            
            _desiredMovement = Vector3.zero;
            _facingOrientedMovement = false;

            _desiredDirection = _lookDirection;
            
            _scanTime = Random.Range(1f, 2f);
        }
    }

    /// <summary>
    /// Leaves the activeAI count and combat before base handling, and disables the FSM after it.
    /// </summary>
    public override void LoseConsciousness()
    {
        if (_active)
        {
            _active = false;

            _dungeon.activeAI--;
        }

        SetTarget(null);
        SetInCombat(false);

        base.LoseConsciousness();

        _fsm.enabled = false;
    }

    /// <summary>
    /// Unless a cutscene is running, spills the currency stack as physics pickups before base death
    /// handling.
    /// </summary>
    public override void Die(CharacterLimb hit_limb)
    {
        SetSpecialAttack(null);
        SetTarget(null);
        
        // Drop all toilet paper in a weird branching way
        if (!Globals.GetInstance().cutscene.IsActive())
        {
            var toilet_paper = inventory.GetItemByPrefab(Globals.GetInstance().currency);
            
            if (toilet_paper != null)
            {
                var pooled_count = toilet_paper.pooledCount;

                var split_num = 10;
                
                var i = 0;

                // Splits the count digit by digit in base 10. For 234: four sheets worth 1, then
                // three rolls worth 10, then two rolls worth 100, for 234 in total.
                while (pooled_count > 0)
                {
                    while (pooled_count % split_num > 0)
                    {
                        GameObject obj;
                        
                        if (i == 0)
                        {
                            obj = Instantiate(Resources.Load<GameObject>("TP Sheet"));
                        }
                        else
                        {
                            obj = Instantiate(Resources.Load<GameObject>("TP Roll"));
                            // Each higher digit uses a larger roll: 1.25× scale for tens, 1.5× for
                            // hundreds.
                            obj.transform.localScale = Vector3.one + Vector3.one * 0.25f * i;
                        }

                        obj.transform.position = transform.position;
                        obj.transform.rotation = Quaternion.Euler(Random.Range(0f, 360f), Random.Range(0f, 360f), Random.Range(0f, 360f));

                        var item = obj.GetComponent<ToiletPaperRoll>();
                        item.amount = (int) Mathf.Pow(split_num, i);

                        // Random spin and a 20-unit impulse in a random direction scatter the
                        // pickups.
                        obj.GetComponent<Rigidbody>().angularVelocity = new Vector3(Random.Range(-30f, 30f), Random.Range(-30f, 30f), Random.Range(-30f, 30f));
                        obj.GetComponent<Rigidbody>().AddForce(Random.onUnitSphere * 20f, ForceMode.Impulse);
                        
                        pooled_count--;
                    }

                    pooled_count /= split_num;
                    i++;
                }
                
                // The full original stack is removed once every pickup has spawned.
                inventory.RemoveItemsByPrefab(Globals.GetInstance().currency, toilet_paper.pooledCount);
            }
        }
        
        base.Die(hit_limb);
    }

    public override void ApplyForce(Vector3 force, ContextTagQuery tags, ArmedEntity source)
    {
        base.ApplyForce(force, tags, source);
    }

    /// <summary>
    /// Makes a weighted random choice among usable special attacks. Stops desired movement first,
    /// which also ends any path, even when no attack ends up chosen.
    /// </summary>
    public bool UseBestSpecialAttack()
    {
        if (!CanAttack())
        {
            return false;
        }
        
        // No special attack while an external force is acting.
        if (_force != Vector3.zero)
        {
            return false;
        }

        SetDesiredMovement(Vector3.zero);

        var attack_list = new List<SpecialAttack>();
        
        var total_weights = 0f;
        
        foreach (var attack in specialAttacks)
        {
            // Logic-culled enemies skip attacks marked cullable.
            if (IsLogicCulled() && attack.cullable)
            {
                continue;
            }
            
            if (attack.CanUse(this))
            {
                total_weights += attack.weight;
                attack_list.Add(attack);
            }
        }
        
        // Weights below 1 in total leave a chance of choosing nothing. Weights 0.3 and 0.2 give a
        // roll in [0, 1]: the first attack up to 0.3, the second up to 0.5, and none above.
        if (total_weights < 1f) total_weights = 1f;
        
        var value = Random.Range(0f, total_weights);
        
        while (attack_list.Count > 0 && value >= 0)
        {
            var attack = attack_list[0];
            attack_list.RemoveAt(0);
            
            value -= attack.weight;
            
            if (value <= 0)
            {
                SetSpecialAttack(attack);
                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// Sends On Interactable Finished when an existing interaction point is cleared to none.
    /// </summary>
    public override void SetInteractPoint(CharacterInteractPoint point)
    {
        var was_in_use = false;
        if (_currentInteractionPoint != null)
        {
            was_in_use = true;
        }

        base.SetInteractPoint(point);

        if (_currentInteractionPoint == null && was_in_use)
        {
            _fsm.SendEvent("On Interactable Finished");
        }
    }

    /// <summary>
    /// The interaction ends early once the timed duration runs out, if timeouts are allowed.
    /// </summary>
    public override void CharacterInteractThink()
    {
        if (_allowInteractTimeout)
        {
            _interactionDuration -= GetDeltaTime();
        }
        
        if (_allowInteractTimeout && _interactionDuration <= 0f)
        {
            _currentInteractionPoint.StopUsing(true);
        }
        else
        {
            base.CharacterInteractThink();
        }
    }

    /// <summary>
    /// Per-tick update. It keeps the activeAI count in step with culling, counts timers down, kills
    /// the enemy below the level floor, validates the target, then runs a special attack or sight,
    /// firing, the onThink callback, pathing, interaction arrival and facing, in that order.
    /// </summary>
    public override void Think()
    {
        if (!_active)
        {
            if (!IsLogicCulled())
            {
                _active = true;
                _dungeon.activeAI++;
            }
        }
        else
        {
            if (IsLogicCulled())
            {
                _active = false;
                _dungeon.activeAI--;
            }
        }
        
        aliveTime += GetDeltaTime();

        if (_nextInteractTime > 0)
        {
            _nextInteractTime -= GetDeltaTime();
        }

        // Falling below the level's bottom kills the enemy and ends the tick.
        if (transform.position.y < _dungeon.GetLevelBottom())
        {
            Die(null);
            return;
        }

        if (_target != null && !_target.IsAlive())
        {
            LoseTarget(_target);
        }

        if (_nextAlertSound > 0f)
        {
            _nextAlertSound -= GetDeltaTime();
            
            if (_nextAlertSound < 0f)
            {
                _nextAlertSound = 0f;
            }
        }

        if (_nextCombatBark > 0f)
        {
            _nextCombatBark -= GetDeltaTime();
        }

        if (allowTargetExpire && targetExpirationTime > 0f)
        {
            targetExpirationTime -= GetDeltaTime();
            
            if (targetExpirationTime <= 0f)
            {
                targetExpirationTime = 0f;
                
                SetTarget(null);
            }
        }

        // Catches a target destroyed or knocked out without going through SetTarget.
        if (_targetSet)
        {
            if (_target == null || !_target.IsConscious())
            {
                if (_target != null && !_target.IsConscious())
                {
                    _fsm.SendEvent("On Target Killed");
                    _nextAlertSound = 1f;
                }
                else
                {
                    _fsm.SendEvent("On Lose Target");
                }

                SetTarget(null);
            }
        }

        // While a special attack runs, it replaces the sight update.
        if (_currentSpecialAttack != null && CanAttack())
        {
            _currentSpecialAttack.Think();
        }
        else
        {
            UpdateSight();
        }
        
        UpdateFire();
        
        if (onThink != null)
        {
            onThink(this);
        }

        HandlePathing();

        // Starts using the reserved point once this enemy has arrived, stopped pathing, or come
        // within 2 units horizontally, and the line toward it is clear or blocked only by the
        // point's own colliders.
        if (_currentInteractionPoint != null && _currentInteractionPoint.GetUser() == this && !_currentInteractionPoint.IsBeingUsed())
        {
            if ((IsAtDestination(_currentInteractionPoint.transform.position) && IsPathing()) || (!IsPathing() || Util.Get2DDistance(_currentInteractionPoint.transform.position, transform.position) < 2f))
            {
                RaycastHit hit_info;

                // The line stops at 99% of the way so the point's own collider at the end is not
                // counted as an obstacle.
                if (!Physics.Linecast(transform.position, Vector3.Lerp(transform.position, _currentInteractionPoint.transform.position, 0.99f), out hit_info, (int) Globals.GetInstance().orbitLayerMask) || (hit_info.collider != null && Util.IsChildOf(hit_info.collider.transform, _currentInteractionPoint.transform)))
                {
                    if (IsPathing())
                    {
                        EndPath();
                    }

                    _currentInteractionPoint.Use(this);
                }
            }
        }

        UpdateDirection();
    }
    
    public override void RecalculateStats()
    {
        base.RecalculateStats();
    }

    public void SetFireMode(AIFireMode new_mode)
    {
        fireMode = new_mode;
    }

    /// <summary>
    /// With no companions, leaves the companion template for the default one. Otherwise follows the
    /// first companion, switching default to companion template only when that companion is a
    /// Player or has a higher base max HP.
    /// </summary>
    public override void OnCompanionsUpdated()
    {
        if (companions.Count == 0)
        {
            _companion = null;

            if (_currentFSMTemplate == companionFSM)
            {
                SetFSMTemplate(defaultFSM);
            }
        }
        else if (companions.Count > 0)
        {
            _companion = companions[0];

            if (_companion is Player || _companion.baseMaxHP > baseMaxHP)
            {
                if (_currentFSMTemplate == defaultFSM)
                {
                    SetFSMTemplate(companionFSM);
                }
            }
        }
    }

    /// <summary>
    /// Personal aggro is cleared before base handling, so an enemy wakes up without grudges of its
    /// own.
    /// </summary>
    public override void RegainConsciousness()
    {
        ResetAggro();
        
        base.RegainConsciousness();
    }

    /// <summary>
    /// Each tick: decides whether to stop and aim, holds or releases secondary fire accordingly,
    /// counts down charge and fire timers, and in Enabled mode fires or starts a weighted charge
    /// shot once range, line of fire and friendly-fire checks pass.
    /// </summary>
    public void UpdateFire()
    {
        if (!CanAttack())
        {
            return;
        }

        if (_nextAimTime <= 0f)
        {
            if (fireMode == AIFireMode.Enabled || (_equippedWeapon != null && _equippedWeapon.HasContextTag("melee") && _sightTarget != null))
            {
                var ferocity_factor = ferocity*ferocity;

                // Within a melee weapon's reach the aim chance drops to zero, so the enemy attacks
                // without pausing.
                if (_equippedWeapon != null && _target != null && _equippedWeapon.HasContextTag("melee"))
                {
                    var target_vector = _target.transform.position - transform.position;

                    var distance = target_vector.magnitude;

                    if (distance < _equippedWeapon.maxEffectiveDistance)
                    {
                        ferocity_factor = 1f;
                    }
                }

                // Aiming lasts 1–2 s, delays the next shot by at least 0.5 s up to the aim time,
                // and the next decision waits the aim time plus 3 s; without aiming it waits 1 s.
                if (Random.Range(0f, 1f) < 1f - ferocity_factor)
                {
                    _aimTime = Random.Range(1f, 2f);
                    _nextFireTime = Mathf.Max(Random.Range(0.5f, _aimTime), _nextFireTime);
                    _nextAimTime = _aimTime + 3f + 0f;
                }
                else
                {
                    _aimTime = 0f;
                    _nextAimTime = _aimTime + 1f;
                }
            }
        }

        if (_aimTime <= 0f)
        {
            if (_equippedWeapon != null)
            {
                _equippedWeapon.OnSecondaryUp();
            }
            
            _aimTime = 0f;
        }
        else
        {
            if (_equippedWeapon != null)
            {
                _equippedWeapon.OnSecondaryDown();
            }
        }

        // Special attacks handle their own firing, so timers are not advanced while one is
        // running.
        if (_currentSpecialAttack != null)
        {
            return;
        }

        if (chargeTime > 0)
        {
            chargeTime -= GetDeltaTime();

            if (chargeTime <= 0)
            {
                chargeTime = 0f;
                
                if (_equippedWeapon != null)
                {
                    _equippedWeapon.OnTriggerUp();
                }
            }

            return;
        }

        if (_nextFireTime > 0f)
        {
            _nextFireTime -= GetDeltaTime();
        }

        if (_nextAimTime > 0f)
        {
            _nextAimTime -= GetDeltaTime();
        }

        if (_aimTime > 0f)
        {
            _aimTime -= GetDeltaTime();
        }

        if (fireMode == AIFireMode.Enabled)
        {
            if (_equippedWeapon != null && _nextFireTime <= 0f)
            {
                // An aim mode that blocks primary fire is released before shooting.
                if (_equippedWeapon.GetSecondaryFire() is AimSecondaryFire)
                {
                    var aim_sec = _equippedWeapon.GetSecondaryFire() as AimSecondaryFire;

                    if (aim_sec.preventPrimary)
                    {
                        _equippedWeapon.OnSecondaryUp();

                        _aimTime = 0f;
                    }
                }

                if (_force == Vector3.zero)
                {
                    Weapon.ChargeShot charge_shot = null;

                    if (_equippedWeapon.chargeShots.Count > 0)
                    {
                        var total_weights = 0.0f;

                        foreach (var shot in _equippedWeapon.chargeShots)
                        {   
                            total_weights += shot.weight;
                        }

                        // Example: with weights 1 and 3, a roll of 2.5 leaves 1.5 after the first
                        // shot and -1.5 after the second, so the second is chosen.
                        var random_value = Random.Range(0f, total_weights);

                        // This loop breaks at the first shot where random_value reaches zero or
                        // below, so each shot is chosen in proportion to its weight.
                        foreach (var shot in _equippedWeapon.chargeShots)
                        {
                            var weight = shot.weight;
                            random_value -= weight;

                            if (random_value <= 0f)
                            {
                                charge_shot = shot;
                                break;
                            }
                        }
                    }

                    if (_nextCombatBark <= 0f)
                    {
                        Say("combatBark", Random.Range(0f, 0.1f));
                        _nextCombatBark = Random.Range(5f, 10f);
                    }

                    if (_target == null)
                    {
                        return;
                    }

                    var target_vector = _target.transform.position - transform.position;

                    var distance = target_vector.magnitude;

                    // Subtracting both controller radii gives the gap between the two capsules'
                    // surfaces.
                    distance -= _target.GetController().radius + GetController().radius;

                    if (_target != null && _equippedWeapon.onlyFireInRange)
                    {
                        // Check against the effective weapon distance
                        
                        if (_equippedWeapon.HasContextTag("melee") && charge_shot != null)
                        {
                            // A melee charge shot stretches the allowed range by the distance
                            // covered while charging; 1 s of charge at multiplier 1, speed 4 and
                            // speed multiplier 1.5 adds 6 units.
                            var charge_distance = (charge_shot.chargeTime / _chargeMultiplier) * _baseMoveSpeed * _chargeSpeedMultiplier;
                            
                            if (distance > _equippedWeapon.maxEffectiveDistance + charge_distance) return;
                        }
                        else if (distance < _equippedWeapon.minEffectiveDistance || distance > _equippedWeapon.maxEffectiveDistance) return;
                    }
                    
                    RaycastHit hit_info;                
                    
                    // Any bullet-layer hit other than a character model blocks the shot, and the
                    // check is retried after 0.1 s.
                    if (Physics.Linecast(GetShootOrigin(), _target.transform.position, out hit_info, (int) Globals.GetInstance().bulletLayerMask) && hit_info.collider != null && 
                        hit_info.collider.gameObject.layer != LayerMask.NameToLayer("Character Model") &&
                        hit_info.collider.gameObject.layer != LayerMask.NameToLayer("Third Person Model"))
                    {
                        _nextFireTime = 0.1f;
                        return;
                    }
                    else
                    {
                        // A friendly character between shooter and target also defers the shot by
                        // 0.1 s.
                        if (Physics.Linecast(GetShootOrigin(), _target.transform.position, out hit_info, (int) Globals.GetInstance().soundLayerMask))
                        {
                            var character = BaseCharacter.GetCharacterFromCollider(hit_info.collider);
                            if (character != null && IsFriend(character))
                            {
                                _nextFireTime = 0.1f;
                                return;
                            }
                        }

                        if (charge_shot == null)
                        {
                            _equippedWeapon.Fire();
                        }
                        else
                        {
                            // Charged shots hold the trigger for the charge time plus 0.25 s; the
                            // countdown at the top of this method releases it.
                            chargeTime = (charge_shot.chargeTime / _chargeMultiplier) + 0.25f;
                            _equippedWeapon.OnTriggerDown();
                        }
                    }
                }

                // Int Random.Range(1, 3) returns 1 or 2. With ferocity 1 and a 0.2 s fire rate,
                // the next shot comes 0.7–1.4 s later.
                _nextFireTime = Random.Range(0.5f, 1f) * (1f / ferocity) + _equippedWeapon.GetFireRate() * Random.Range(1, 3);
            }
        }
        else if (fireMode == AIFireMode.StopShots)
        {
            _aimTime = 0f;
            _nextAimTime = 0f;
            if (_equippedWeapon != null)
            {
                _equippedWeapon.OnSecondaryUp();
                _equippedWeapon.StopShots();
            }
            fireMode = AIFireMode.Disabled;
        }
        
    }

    /// <summary>
    /// Total aggro toward a character: its global aggro, plus this faction's aggro toward its
    /// faction when tracked, plus personal aggro. Itself and null score 0.
    /// </summary>
    public float GetAggroValue(BaseCharacter character)
    {
        if (character == this)
        {
            return 0f;
        }

        if (character == null)
        {
            return 0f;
        }

        var total_aggro = 0f;
        var faction_aggro = 0f;
        var character_aggro = 0f;

        total_aggro += character.GetGlobalAggro();

        if (GetFaction().trackFactionAggro)
        {
            faction_aggro = Globals.GetInstance().GetFactionAggro(GetFaction(), character.GetFaction());
            total_aggro += faction_aggro;
        }

        if (_aggroValues.TryGetValue(character, out character_aggro))
        {
            total_aggro += character_aggro;
        }

        return total_aggro;
    }

    /// <summary>
    /// Scans for a sight target every 0.25 s times the throttle multiplier (0.25, 0.5 or 2 s) and
    /// reports changes to the FSM. Returns true only on ticks where a scan ran.
    /// </summary>
    public bool UpdateSight()
    {
        if (_sightRecheckTime <= 0f)
        {
            // A global veto returns before the timer is rearmed, so the scan is retried on the
            // next call.
            if (!Globals.GetInstance().ShouldCheckSight())
            {
                return false;
            }
            
            BaseCharacter new_target = null;
            
            if (sightMode == AISightMode.Enabled)
            {
                new_target = FindNearbyTarget();
            }
            else if (sightMode == AISightMode.SpotTargetOnly)
            {
                if (CheckSight(_target))
                {
                    new_target = _target;
                }
            }

            if (new_target != _sightTarget)
            {
                if (_sightTarget != null)
                {
                    _sightTarget.onMorph -= UpdateSightTarget;
                }
                
                _sightTarget = new_target;

                if (_sightTarget != null)
                {
                    _sightTarget.onMorph += UpdateSightTarget;
                }

                if (_sightTarget != null)
                {
                    OnNewTargetSighted();
                    _fsm.SendEvent("On New Sight Target");
                }
                else
                {
                    OnLostTarget();
                    _fsm.SendEvent("On Lost Sight Target");
                }
            }
            else if (new_target != null)
            {
                _fsm.SendEvent("On Sighted Target");
            }

            _sightRecheckTime = 0.25f * GetAIThrottleMultiplier();

            return true;
        }

        _sightRecheckTime -= GetDeltaTime();

        return false;
    }

    public virtual void OnNewTargetSighted()
    {
        
    }

    public virtual void OnLostTarget()
    {
        
    }

    /// <summary>
    /// Scores candidates and returns the highest, keeping the current target unless another scores
    /// above zero. Example: a visible enemy at 25 units with noticeRadius 50 and no aggro scores 1
    /// + 0.25 + 0.5 = 1.75.
    /// </summary>
    public BaseCharacter GetAggroTarget()
    {
        var target_scores = new Dictionary<BaseCharacter, float>();

        foreach (var aggro_target in _aggroValues.Keys)
        {
            if (aggro_target == null || !aggro_target.IsConscious())
            {
                continue;

            }
            // Aggro-table entries contribute their total aggro clamped to 0–1, even if they are
            // not nearby.
            target_scores[aggro_target] = Mathf.Clamp(GetAggroValue(aggro_target), 0f, 1f);
        }
        
        for (var i = 0; i < nearbyCharacters.Count; i++)
        {
            var nearby_character = nearbyCharacters[i];
                
            if (nearby_character == null)
            {
                nearbyCharacters.RemoveAt(i);
                i--;
                continue;
            }

            if (!nearby_character.gameObject.activeInHierarchy)
            {
                continue;
            }
            
            if (nearby_character != null && nearby_character.IsConscious())
            {
                if (!target_scores.ContainsKey(nearby_character))
                {
                    target_scores[nearby_character] = 0f;
                }
                
                // Hostiles get +1; neutral characters with some aggro get +0.5; characters still
                // at zero are skipped.
                if (IsEnemy(nearby_character))
                {
                    target_scores[nearby_character]++;
                }
                else if (target_scores[nearby_character] > 0f && !IsFriend(nearby_character))
                {
                    target_scores[nearby_character] += 0.5f;
                }

                if (target_scores[nearby_character] == 0)
                {
                    continue;
                }

                if (CheckSight(nearby_character))
                {
                    target_scores[nearby_character] += 0.25f;
                }
                
                var diff = nearby_character.transform.position - transform.position;
                diff.y = 0f;
                
                target_scores[nearby_character] += 1.0f - Mathf.Clamp(diff.magnitude / noticeRadius, 0f, 1f);
            }
        }
        
        // Only a strictly higher score replaces the choice, so among tied scores the first one
        // enumerated wins.
        var target = _target;
        var high_score = 0f;

        foreach (var key in target_scores.Keys)
        {
            if (target_scores[key] > high_score)
            {
                target = key;
                high_score = target_scores[key];
            }
        }

        return target;
    }

    public void ResetAggro()
    {
        _aggroValues.Clear();
    }

    #endregion

    #region Sensory
    
    /// <summary>
    /// Records where sounds come from and sends On Hear. Trap sounds and this enemy's own sounds
    /// are ignored. Footsteps count only from an enemy player while untargeted, or only from the
    /// current target once one is set.
    /// </summary>
    public override void OnHear(Vector3 position, ArmedEntity sound_source, BaseEntity.SoundClass sound_class)
    {
        if (sound_source is WeaponTrap)
        {
            return;
        }
        
        if (sound_class == BaseEntity.SoundClass.Footstep)
        {
            if (_target == null)
            {
                if (!(sound_source is Player))
                {
                    return;
                }
                
                if (sound_source is BaseCharacter && !IsEnemy(sound_source as BaseCharacter))
                {
                    return;
                }
            }
            else if (_target != sound_source)
            {
                return;
            }
        }
        
        if (sound_source == this)
        {
            return;
        }

        // The first sound in a frame replaces the stored position; later sounds in the same frame
        // replace it only if closer.
        if (_heardFrame < Time.frameCount)
        {
            _heardPosition = position;
        }
        else
        {
            if ((transform.position - position).magnitude < (transform.position - _heardPosition).magnitude)
            {
                _heardPosition = position;
            }
        }
        _heardFrame = Time.frameCount;
        
        _fsm.SendEvent("On Hear");

        base.OnHear(position, sound_source, sound_class);
    }

    #endregion

    public Vector3 GetHeardPosition()
    {
        return _heardPosition;
    }

    public Vector3 GetDangerPosition()
    {
        return _dangerPosition;
    }

    public BaseCharacter GetSightTarget()
    {
        return _sightTarget;
    }

    public BaseCharacter GetTarget()
    {
        return _target;
    }

    public BaseCharacter GetEventTarget()
    {
        return _eventTarget;
    }

    /// <summary>
    /// Any positive aggro makes a character non-friendly before faction rules apply; enemies tagged
    /// "friend" treat players as friends.
    /// </summary>
    public override bool IsFriend(ArmedEntity other_character)
    {
        if (other_character is BaseCharacter)
        {
            var character = other_character as BaseCharacter;

            if (GetAggroValue(character) > 0f)
            {
                return false;
            }
        }
        
        if (other_character is Player && HasContextTag("friend"))
        {
            return true;
        }

        return base.IsFriend(other_character);
    }

    public override bool IsEnemy(ArmedEntity other_character)
    {
        if (other_character is BaseCharacter)
        {
            var character = other_character as BaseCharacter;

            if (GetAggroValue(character) > 0f)
            {
                return true;
            }
        }
            
        // Same-faction characters are not enemies unless positive aggro has already made them one.
        if (other_character.GetFaction() != null && other_character.GetFaction() == GetFaction())
        {
            return false;
        }
        
        if (other_character is Player && HasContextTag("friend"))
        {
            return false;
        }

        return base.IsEnemy(other_character);
    }

    /// <summary>
    /// Returns the item level of the first spawn weight whose comma-separated tags all appear in
    /// the current dungeon's tags, compared in lower case.
    /// </summary>
    public float GetDifficultyRank()
    {
        foreach (var spawn_weight in dungeonSpawnWeights)
        {
            var found_all_tags = true;

            var tags = spawn_weight.requiredDungeonTagSets.Split(',');

            foreach (var tag in tags)
            {
                if (!Globals.GetInstance().GetDungeon().GetLevelType().GetDungeonTags().Contains(tag.ToLower()))
                {
                    found_all_tags = false;
                    break;
                }
            }

            if (found_all_tags)
            {
                return spawn_weight.itemLevel;
            }
        }

        return difficultyRank;
    }
    
    public float GetWeight(bool apply_modifiers = true)
    {
        return Globals.GetInstance().GetDungeon().GetLevelType().GetEnemySpawnWeightModifier(this);
    }
    
    /// <summary>
    /// Changing faction drops the current target, since friend and enemy rules change with it.
    /// </summary>
    public override void SetTemporaryFaction(Faction new_faction)
    {
        if (_temporaryFaction != new_faction)
        {
            SetTarget(null);
        }
        base.SetTemporaryFaction(new_faction);
    }

    /// <summary>
    /// Manual movement cancels any path or move-to-position in progress before the base class
    /// applies it.
    /// </summary>
    public override void SetDesiredMovement(Vector3 new_movement, bool snap_movement = false, bool facing_oriented = false)
    {
        if (IsPathing())
        {
            EndPath();
        }
        else if (_movingTowardsPosition)
        {
            _movingTowardsPosition = false;
        }
        
        base.SetDesiredMovement(new_movement, snap_movement, facing_oriented);
    }

    public Quaternion GetDesiredDirection()
    {
        return _desiredDirection;
    }

    /// <summary>
    /// The FSM null check lets this run even before Initialize has created the FSM.
    /// </summary>
    public override void OnSpecialAttackComplete()
    {
        base.OnSpecialAttackComplete();

        if (_fsm != null)
        {
            _fsm.SendEvent("Special Attack Complete");
        }
    }
}
