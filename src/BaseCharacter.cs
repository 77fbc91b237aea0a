using UnityEngine;
using System.Collections.Generic;
using Pathfinding;
using MoonSharp.Interpreter;
using Holoville.HOTween;
using JsonDotNet.Extras.CustomConverters;
using Newtonsoft.Json;

[MoonSharpUserData]
public class BaseCharacter : ArmedEntity
{
	public delegate void ColliderHitCallback(ControllerColliderHit hit);
	[MoonSharpHidden]
	public ColliderHitCallback onColliderHit;

	public string characterName;
	public bool isUnique = false;
	[Header("Character Settings")]
	public bool essential = false;
	public bool essentialRevive = false;
	protected float _essentialReviveTime = 0f;
	[Header("Character Health")]
	public int currentHP = 100; //Current Hit Points
	protected int _maxHP = 100;
	public int baseMaxHP = 100;
	public Race characterRace;
	public Faction faction;
	protected Faction _temporaryFaction = null;
	public VoiceSet voiceSet;
	public float voicePitch = 1f; //How high or low the pitch of the character's voice is
	public bool useWeapons = true; //If the character should use weapons
	public bool useArmor = true; //If the character should use armor
	[Space(10)]
	public bool female; //If the character is female or not
	public bool ignoreLimbDamage = false;
	public bool isActingInCutscene = false;

	[Header("Character Attributes")]
	public List<CharacterAttribute> attributes; //List of all attributes the character has

	public List<BaseBuff> startingBuffs = new List<BaseBuff>();
	protected Dictionary<BaseBuff, int> _buffs; //Dictionary that associates a buff with the amount of times the buff has been received
	public List<Condition> startingConditions = new List<Condition>();
	protected List<Condition> _conditions; //A list of conditions currently affecting the character
	protected List<BaseEquipment> _equippedItems; //List of items currently equipped by the character

	protected float _baseMoveSpeed; //Base speed in units traveled per second without any modifiers
	protected Vector3 _gravity;
	protected bool _grounded; //If the character is grounded is stored every frame during the physics step
	public List<BaseCharacter> companions;//A list of companions currently assigned to this character
	protected Vector3 _desiredMovement;//Vector that represents the desired movement of the character
	protected bool _facingOrientedMovement = false;
	protected Vector3 _facingOrientedDesiredMovement;
	protected Vector3 _movement;//Vector that represents how the character is moving, can also be thought of as the velocity of the character
	protected float _modifiedAcceleration;//Acceleration based on attributes and race
	protected float _modifiedDeceleration;//Deceleration based on attributes and race
	protected bool _moving;

	[Header("Movement")]
	public float acceleration = 100f;
	public float deceleration = 100f;

	[Header("Randomization")]
	public bool randomlyGenerated = true;
	public bool randomizeGender = true;
	public bool randomizeVoicePitch = true;
	[Header("Misc. Character Settings")]
	public string flagOnTarget = string.Empty;
	public GameObject characterBodyOverride = null;//If the race's character model prefab is overriden, this variable represents the model it was overriden with
	public CharacterModel characterModelOverrideInstance = null;
	public GameObject characterModelContainer;//Container object for the character model
	public GameObject characterModelAttachment;//Use this to attach objects to the character's body, if none is present a new attachment object will be created
	protected float _globalAggro;
	public GameObject eyes; //The view reference object
	protected Quaternion _lookDirection = Quaternion.identity;
	protected AnimationClip _scriptedAnimation;//The currently cached scripted animation
	protected AnimationState _scriptedAnimationState;//The current state object of the cached animation

	protected string _clipCaptions = string.Empty;

	protected CharacterController _controller;//The current controller object

	protected Weapon _equippedWeapon;//The current weapon equipped by the character

	protected Dictionary<SpecialAttack, SpecialAttack> _specialAttackLookup;
	protected SpecialAttack _currentSpecialAttack;
	public List<GameObject> specialAttackPrefabs;
	[HideInInspector]
	public List<SpecialAttack> specialAttacks;

	//Model related
	[HideInInspector]
	public CharacterModel characterModel;//The character's model in the scene
	[HideInInspector]
	public GameObject muzzle; //The character's muzzle where firebase bullets and muzzle flashes originate from

	protected Vector3 _force;//Accumulated body force

	//Audio related
	[HideInInspector]
	public AudioSource movementAudioSource;//Audio source that plays movement sounds such as footsteps
	[HideInInspector]
	public AudioSource voiceAudioSource;//Audio source that plays character speeches
	[HideInInspector]
	public AudioSource conditionAudioSource;//Condition Audio Source
	[HideInInspector]
	public AudioSource gibAudioSource;//Audio source for playing gibbing sounds
	protected float _nextFootstep = 0f;//The timer until the next footstep plays
	protected AudioClip _clipToSay;//Currently queued voice clip
	protected float _sayDelay;//Delay until next clip is played

	protected string _movementAnimationPrefix = string.Empty;
	protected float _chargeMultiplier = 1f;

	//Initialization related
	protected bool _sneaking = false;//If the character is currently crouched or not
	public float crouchHeight = 0.8f;//The character's body is multiplied by this amount when the character is crouched
	public Container inventory;//The character's inventory
	protected Weapon _defaultWeapon;//The character's default weapon
	protected float _footstepSoundRadius;

	protected Light _muzzleLight;//The character's light for muzzle flashes. This is a child of the character's hand bone object
	protected GameObject _shellEjectOrigin;//The shell eject origin
	protected float _muzzleLife = 0f;
	protected float _muzzleAge = 0f;
	protected float _muzzleRange = 0f;
	protected string _muzzleName = string.Empty;
	protected string _ejectName = string.Empty;
	protected bool _shouldOverrideWeapon = false;
	protected Weapon _overrideWeapon = null;

	protected bool _animationHack;

	//Serialization
	protected bool _isDeserializing;

	//Generator related
	protected int _characterGenSeed;

	protected bool _logicPaused;

	protected List<Component> _appliedEquipmentAudioEffects;

	protected bool _frozen = false;
	protected bool _stunned = false;
	protected bool _attackLocked = false;
	protected bool _blind = false;
	protected bool _viewLocked = false;
	protected bool _infiniteAmmo = false;

	public bool sleeping = false;//If the character is sleeping or not

	protected bool mouthOpen = false;//If the mouth is open as a result of the character talking
	protected float mouthOpenThreshhold = 0;
	public float characterScale = 1f;//The scale of the character

	//Cache Values
	protected float _crouchRatio;
	protected float _controllerHeight;
	protected float _eyeHeight;
	protected ElectricalTarget _electricalTarget;
	protected VoiceSet _voice;

	public Dictionary<int, int> _additionalItemStacks = new Dictionary<int, int>();

	[HideInInspector]
	public List<LimbState> limbStates = new List<LimbState>();

	protected BaseCharacter _lastAttacker = null;
	protected float _attackerCooldown = 0f;

	protected PhysicMaterial _groundMaterial = null;

	protected Vector3 _modelContainerPosition;

	//Pathfinding
	public AICallback onPathComplete; //Callback invoked when the character reaches their last destination
	protected Vector3 eyePosition;
	protected Vector3 _lastPosition;
	protected List<Vector3> _cachedVelocities;
	protected Vector3 _velocity;

	public delegate void HearCallback(Vector3 position, ArmedEntity sound_source, BaseEntity.SoundClass sound_class);
	public HearCallback onHear;
	protected float _chargeSpeedMultiplier;
	protected CharacterInteractPoint _currentInteractionPoint;

	protected List<GameObject> _weaponModels;

	protected Tweener _scriptedFadeOut;
	protected bool _scriptedAnimationIsTorsoAnimation = false;
	protected AnimationState _jumpAnimationState;
	protected AnimationState _knockbackAnimationState;
	protected bool _animatingKnockback = false;
	protected AnimationState _unragdollAnimationState;
	protected AnimationState _incapacitatedAnimationState;
	protected AnimationState _idleOverrideAnimationState;
	protected Animation _characterAnimation;
	protected AICallback _pathToTargetCompleteCallback;
	protected BaseCharacter _pathTarget = null;
	protected Seeker _seeker;//Reference to the current seeker
	protected bool _pathToExactPosition = false;
	public float nextPathRefresh = 0f;
	protected Vector3 _desiredPosition;//The desired position we are currently pathing towards
	protected bool _nodeProcessed = false;//Flag indicating that we've processed the current node
	protected bool _movingTowardsPosition = false;//If the character is moving towards the desired position or not
	public float movementTimeout = 5f;
	protected Vector3 movementTimeoutPosition;
	protected float _scanTime = 0f;//The scan timer

	//Look/Turn angle adjustment
	protected float _baseRotationSpeed;
	protected List<float> _cachedTurnVelocities;
	protected Quaternion _turnDirection;
	protected float _turnTimeout;

	//Animation related
	protected bool _inThink = false;
	protected float _deltaTime;
	protected float _thinkTime;

	protected bool _collisionMaskCalculated = false;
	protected int _collisionMask;

	public enum AIDirectionMode
	{
		None,
		Movement,
		Target,
		Scan,
		DirectionTarget,
		RoomScan,
		Companion
	}

	public enum DamageArmorState
	{
		None,
		Blocked,
		Partial,
		Penetrated,
		NoDefense = None
	}

	public AIDirectionMode directionMode = AIDirectionMode.None;
	protected CharacterCollisionDetector _collisionDetector;//Reference to the rigidbody collider
	[MoonSharpHidden]
	protected Vector3 _directionTarget;

	[HideInInspector]
	public DamageArmorState lastDamageArmorState = DamageArmorState.None;//The armor state that the last attack penetrated through during damage modification

	[MoonSharpHidden]
	public void UpdateCollisionDetector()
	{
		if (onColliderHit == null || onColliderHit.GetInvocationList().Length == 0)
		{
			_collisionDetector.enabled = false;
		}
		else
		{
			_collisionDetector.enabled = true;
		}
	}

	[MoonSharpHidden]
	public virtual void RegisterColliderHitCallback(ColliderHitCallback callback)
	{
		onColliderHit += callback;
	}

	[MoonSharpHidden]
	public virtual void UnregisterColliderHitCallback(ColliderHitCallback callback)
	{
		onColliderHit -= callback;
	}

	[MoonSharpHidden]
	public bool IsActingInCutscene()
	{
		return isActingInCutscene ||
			characterCutsceneActions.Count > 0;
	}

	//This method stops the character from using their current interaction point
	[MoonSharpHidden]
	public virtual void StopCharacterInteraction(bool animate = true)
	{
		if (_currentInteractionPoint != null)
		{
			if (_currentInteractionPoint.IsBeingUsed ())
			{
				_currentInteractionPoint.StopUsing (animate);
			}
			SetInteractPoint (null);
		}
	}

	//This method updates the character's desired direction and rotates them towards it
	[MoonSharpHidden]
	public virtual void UpdateDirection()
	{
		// Facing is frozen while knockback is active.
		if (_force != Vector3.zero)
		{
			return;
		}
		_UpdateDirection ();
		if (!_viewLocked)
		{
			_RotateTowardsDesiredRotation ();
		}
	}

	[MoonSharpHidden]
	protected void _RotateTowardsDesiredRotation()
	{
		// rotationSpeed is in degrees per second, so a rotationSpeed of 180 at dt 0.02 turns
		// at most 3.6 degrees each call.
		_lookDirection = Quaternion.RotateTowards (_lookDirection, _desiredDirection, rotationSpeed * GetDeltaTime ());
	}

	//This method calculates the desired direction based on the current direction mode
	[MoonSharpHidden]
	protected virtual void _UpdateDirection()
	{
		if (_scanTime > 0f)
		{
			_scanTime -= GetDeltaTime ();
		}
		AIDirectionMode mode = directionMode;
		if (mode == AIDirectionMode.DirectionTarget)
		{
			Vector3 toTarget = _directionTarget - eyes.transform.position;
			if (toTarget.magnitude > 0f)
			{
				_desiredDirection = Quaternion.LookRotation (toTarget, Vector3.up);
			}
		}
		else if (mode == AIDirectionMode.Movement)
		{
			Vector3 lookVector = _desiredMovement;
			if (IsPathing ())
			{
				//Look towards the first visible node ahead of us on the path
				bool found = false;
				// Looks at the first upcoming path node that is visible at one or two controller
				// heights above the floor. Nodes already reached are skipped, so the character
				// faces where it is headed around corners.
				for (int i = _pathIndex; i < _seeker.GetCurrentPath ().vectorPath.Count; i++)
				{
					if (IsAtDestination (_seeker.GetCurrentPath ().vectorPath [i]))
					{
						continue;
					}
					for (int j = 1; j <= 2; j++)
					{
						Vector3 point = _seeker.GetCurrentPath ().vectorPath [i] + _controllerHeight * j * Vector3.up;
						if (!Physics.Linecast (eyes.transform.position, point, (int)Globals.GetInstance ().sightLayerMask))
						{
							Vector3 toPoint = point - transform.position;
							toPoint.y = 0f;
							if (toPoint.magnitude > 0f)
							{
								lookVector = toPoint.normalized;
							}
							found = true;
							break;
						}
					}
					if (found)
					{
						break;
					}
				}
			}
			lookVector.y = 0f;
			if (lookVector.magnitude > 0f)
			{
				lookVector.Normalize ();
				_desiredDirection = Quaternion.LookRotation (lookVector, Vector3.up);
			}
		}
		else if (mode == AIDirectionMode.Scan)
		{
			if (_scanTime <= 0f)
			{
				// Scanning picks a new heading every 0.25 to 0.5 s, turning by -30, 0 or +30
				// degrees.
				_scanTime = Random.Range (0.25f, 0.5f);
				AdjustDirection (30f);
			}
		}
		else if (mode == AIDirectionMode.RoomScan && _scanTime <= 0f)
		{
			_scanTime = Random.Range (0.25f, 0.5f);
			//Cast rays around us to find the most open direction
			Vector3 openSpace = Vector3.zero;
			// Eight rays 45 degrees apart are weighted by their free distance and summed. The
			// result, divided by 10, points toward the most open side.
			int rayCount = 8;
			RaycastHit hit;
			float rayLength = 10f;
			for (int i = 0; i < rayCount; i++)
			{
				Vector3 rayDirection = GetLookDirection () * Quaternion.Euler (0f, 360f / rayCount * i, 0f) * Vector3.forward;
				if (Physics.Raycast (transform.position, rayDirection, out hit, rayLength, (int)Globals.GetInstance ().orbitLayerMask))
				{
					openSpace += rayDirection * hit.distance;
				}
				else
				{
					openSpace += rayDirection * rayLength;
				}
			}
			openSpace /= rayLength;
			if (openSpace.magnitude > 0.1f)
			{
				Vector3 forward = GetLookDirection () * Vector3.forward;
				Vector3 right = GetLookDirection () * Vector3.right;
				// If the open side is more to the right or left than ahead, the character turns 30
				// degrees toward it. If it is ahead, it scans. If it is behind, it turns 90
				// degrees to a random side.
				if (Vector3.Dot (openSpace, forward) < Vector3.Dot (openSpace, right))
				{
					if (Vector3.Dot (openSpace, right) >= 0f)
					{
						_desiredDirection = Quaternion.Euler (_desiredDirection.eulerAngles + new Vector3 (0f, 30f, 0f));
					}
					else
					{
						_desiredDirection = Quaternion.Euler (_desiredDirection.eulerAngles + new Vector3 (0f, -30f, 0f));
					}
				}
				else if (Vector3.Dot (openSpace, forward) >= 0f)
				{
					AdjustDirection (30f);
				}
				else
				{
					// Random.Range(0, 2) over integers yields 0 or 1, so this term is -1 or +1,
					// giving a turn of ±90 degrees.
					_desiredDirection = Quaternion.Euler (_desiredDirection.eulerAngles + new Vector3 (0f, 90f * (-1 + Random.Range (0, 2) * 2), 0f));
				}
			}
			else
			{
				AdjustDirection (30f);
			}
		}
	}

	[MoonSharpHidden]
	public void SetDirectionTarget(Vector3 target)
	{
		_directionTarget = target;
	}

	//This method randomly turns the desired direction left, right or not at all by the seek angle
	[MoonSharpHidden]
	public virtual void AdjustDirection(float seek_angle)
	{
		// The integer Random.Range(-1, 2) yields -1, 0 or 1, so the heading turns left, turns
		// right or stays, with equal chance.
		_desiredDirection = Quaternion.Euler (_desiredDirection.eulerAngles + new Vector3 (0f, Random.Range (-1, 2) * seek_angle, 0f));
	}

	public delegate void AICallback(BaseCharacter actor);
	public delegate void CharacterCallback(BaseCharacter character);
	public delegate void ItemCallback(BaseItem item);
	public delegate void BuffCallback(BaseBuff buff);
	public delegate void ConditionCallback(Condition condition);
	public delegate void TakeDamageCallback(ArmedEntity attacker, int amount, ContextTagQuery attacker_tags, ContextTagQuery damage_tags);
	public delegate void HurtCallback(BaseCharacter victim, int amount, ContextTagQuery victim_tags);
	public delegate void KillCallback(BaseCharacter victim, ContextTagQuery victim_tags);
	public delegate void Callback();

	[MoonSharpHidden]
	public List<BaseCharacterCutsceneAction> characterCutsceneActions;

	[MoonSharpHidden]
	public KillCallback onKill;
	[MoonSharpHidden]
	public HurtCallback onHurt;
	[MoonSharpHidden]
	public TakeDamageCallback onTakeDamage;
	[MoonSharpHidden]
	public TakeDamageCallback onHealDamage;
	[MoonSharpHidden]
	public ItemCallback onItemUsed;
	[MoonSharpHidden]
	public Callback onDeath;
	[MoonSharpHidden]
	public Callback onLoseConsciousness;
	[MoonSharpHidden]
	public Callback onStatusChanged;
	[MoonSharpHidden]
	public Callback onContextTagsReset;
	[MoonSharpHidden]
	public Callback onInitialized;
	[MoonSharpHidden]
	public Callback onTrapTriggered;
	[MoonSharpHidden]
	public CharacterCallback onFootstep;
	[MoonSharpHidden]
	public ConditionCallback onConditionAdded;
	[MoonSharpHidden]
	public CharacterCallback onNameChanged;
	[MoonSharpHidden]
	public BuffCallback onBuffAdded;
	[MoonSharpHidden]
	public BuffCallback onBuffRemoved;
	[MoonSharpHidden]
	public CharacterCallback onMorph;

	protected Quaternion _desiredDirection = Quaternion.identity;//The direction that the character wants to go in, NOTE: This is the angle and not a vector, this means that forcing a North West direction would be as simple as applying Quaternion(0f, -45f, 0f)
	public float fieldOfVision = 60f;//The character's field of vision used for sight checks
	public float rotationSpeed = 180f;//How fast can the character rotate

	[MoonSharpHidden]
	public void SetDesiredDirection(Quaternion desired_direction)
	{
		_desiredDirection = desired_direction;
	}

	[MoonSharpHidden]
	public float GetChargeSpeedMultiplier()
	{
		return _chargeSpeedMultiplier;
	}

	[MoonSharpHidden]
	public void OnDisable()
	{
		if(_logicPaused == false)
		{
			_logicPaused = true;
			OnToggleLogic(_logicPaused);
		}
		if(Globals.isQuitting == false)
		{
			Globals.GetInstance ().onLoadNewLevel -= OnLoadNewLevel;
			Globals.GetInstance ().onGlobalBuffsChanged -= ResetContextTags;
		}
	}

	[MoonSharpHidden]
	public virtual void OnLoadNewLevel()
	{
		StopCharacterInteraction(false);
	}

	//This method is called when the character's name changes
	// new_name: The character's new name
	[MoonSharpHidden]
	public void SetName(string new_name)
	{
		characterName = new_name.Trim();
		if(onNameChanged != null)
		{
			onNameChanged.Invoke(this);
		}
		inventory.containerName = characterName;
	}

	//This method gets a list of all of the equipment currently equipped by the character
	[MoonSharpHidden]
	public virtual List<BaseEquipment> GetEquippedItems()
	{
		return _equippedItems;
	}

	[MoonSharpHidden]
	public virtual void Precache()
	{
		if(GetVoice () != null)
		{
			GetVoice ().Precache ();
		}
		foreach(BaseEquipment equipment in _equippedItems)
		{
			equipment.Precache ();
		}
	}

	[MoonSharpHidden]
	public override string GetKillName(IKillSource victim, bool possessive, bool victim_first)
	{
		// Self-kills read "himself" or "herself", and "his own" or "her own" when possessive.
		if(victim == (IKillSource)this && victim_first == true)
		{
			if(possessive == true)
			{
				if (female == true)
				{
					return "her own";
				}
				else
				{
					return "his own";
				}
			}
			else
			{
				if (female == true)
				{
					return "herself";
				}
				else
				{
					return "himself";
				}
			}
		}
		else if(isUnique == false)
		{
			// Indexes the first character, so characterName must not be empty. Only lowercase
			// vowels select "an".
			char c = characterName[0];
			if (c == 'a' || c == 'e' || c == 'i' || c == 'o' || c == 'u')
			{
				if (possessive == true)
				{
					return "an " + characterName + "'s";
				}
				else
				{
					return "an " + characterName;
				}
			}
			else
			{
				if (possessive == true)
				{
					return "a " + characterName + "'s";
				}
				else
				{
					return "a " + characterName;
				}
			}
		}
		else
		{
			if(possessive == true)
			{
				return characterName + "'s";
			}
			else
			{
				return characterName;
			}
		}
	}

	[MoonSharpHidden]
	public float GetCharacterHeight()
	{
		return _controllerHeight;
	}

	[MoonSharpHidden]
	public float crouchRatio
	{
		get
		{
			return _crouchRatio;
		}
		set
		{
			_crouchRatio = value;

			// The crouch offset is negative. For example, a height of 2 with crouchHeight 0.8
			// gives 1.6 - 2 = -0.4, so the eyes drop by 0.4 at ratio 1 and proportionally as the
			// ratio is tweened.
			float scaledHeight = _controllerHeight * crouchHeight;
			float offset = scaledHeight - _controllerHeight;

			Vector3 newEyesPosition = eyePosition;
			newEyesPosition.y = _eyeHeight + (offset * _crouchRatio);
			eyePosition = newEyesPosition;
			UpdateEyePosition();
		}
	}

	[MoonSharpHidden]
	public void UpdatePathToTarget()
	{
		if (_pathTarget != null)
		{
			nextPathRefresh -= GetDeltaTime();//Update the next path refresh time with the AI throttle being applied

			if (nextPathRefresh <= 0f)
			{
				Vector3 adjusted_position = _pathTarget.transform.position;
				_PathTo(adjusted_position, _pathToTargetCompleteCallback);
				// Re-paths toward a moving target every 0.25 s, multiplied by the AI throttle.
				nextPathRefresh = 0.25f * GetAIThrottleMultiplier();
			}
		}
	}

	//This method returns the AI throttle multiplier used for enemy pathing and LOS checks, supposed to be overriden by enemies
	[MoonSharpHidden]
	public virtual float GetAIThrottleMultiplier()
	{
		return 1f;
	}

	//This method attempts to path to an exact world position, it also takes in a callback for when it completes successfully
	// destination: The world position to pathto
	// path_complete_callback: The callback that is invoked when the path is completed
	// exact_position: A flag that indicates if we are pathing to the exact position or not
	[MoonSharpHidden]
	public virtual void PathTo(Vector3 destination, AICallback path_complete_callback = null, bool exact_position = false, float speed_override = -1f)
	{
		// Exact mode keeps the requested end point. Otherwise the path ends at the closest point
		// on the nav node.
		if (exact_position == true)
		{
			_seeker.startEndModifier.exactEndPoint = StartEndModifier.Exactness.Original;
		}
		else
		{
			_seeker.startEndModifier.exactEndPoint = StartEndModifier.Exactness.ClosestOnNode;
		}

		_pathToExactPosition = exact_position;

		// The morph subscription keeps a followed target valid when it turns into a new character.
		if (_pathTarget != null)
		{
			_pathTarget.onMorph -= UpdatePathTarget;
		}
		_pathTarget = null;
		_pathToTargetCompleteCallback = null;
		_PathTo(destination, path_complete_callback, speed_override);
	}

	[MoonSharpHidden]
	public virtual void PathTo(BaseCharacter target, AICallback path_complete_callback = null, float speed_override = -1f)
	{
		_pathTarget = target;
		if (_pathTarget != null)
		{
			_pathTarget.onMorph += UpdatePathTarget;
		}
		_pathSpeedOverride = speed_override;
		_pathToTargetCompleteCallback = path_complete_callback;
		nextPathRefresh = 0f;
		UpdatePathToTarget();
	}

	protected int _pathIndex = -1;
	protected float _pathSpeedOverride = -1f;

	[MoonSharpHidden]
	protected virtual void _PathTo(Vector3 destination, AICallback path_complete_callback = null, float speed_override = -1f)
	{
		_pathSpeedOverride = speed_override;
		if(onPathComplete != null)
		{
			// Starting a new path always discards the previous completion callback, even when no
			// new one is given.
			onPathComplete = null;
		}
		if(path_complete_callback != null)
		{
			onPathComplete = path_complete_callback;
		}

		_seeker.StartPath(transform.position, destination);
		//Set the path index to 0 to indicate that we are starting at the beginning of the path
		_pathIndex = 0;
		//Reset node processed flag
		_nodeProcessed = false;
	}

	[MoonSharpHidden]
	public bool IsPathing()
	{
		return _pathIndex >= 0;
	}

	[MoonSharpHidden]
	public void StopMovingTowardsPosition()
	{
		_desiredMovement = Vector3.zero;
		_facingOrientedMovement = false;
		_movingTowardsPosition = false;
	}

	[MoonSharpHidden]
	public void EndPath(bool incomplete_path = false)
	{
		// An incomplete end, such as a timeout, clears state without invoking the callback. The
		// callback is cleared before it is invoked, so it can safely start a new path.
		if (IsPathing() || incomplete_path)
		{
			_pathIndex = -1;
			_pathTarget = null;
			StopMovingTowardsPosition();
			_pathToTargetCompleteCallback = null;
			AICallback callback = onPathComplete;
			onPathComplete = null;
			if (incomplete_path == false)
			{
				if(callback != null)
				{
					callback(this);
				}
				_OnPathComplete();
			}
		}
	}

	[MoonSharpHidden]
	protected virtual void _OnPathComplete(){}

	[MoonSharpHidden]
	public void HandlePathing()
	{
		if (IsPathing() == true)
		{
			UpdatePathToTarget();
			//Check if the path is complete yet
			if (_seeker.GetCurrentPath().IsDone())
			{
				//Error check this path
				if (_seeker.GetCurrentPath().CompleteState == PathCompleteState.Complete && _seeker.GetCurrentPath().vectorPath.Count > 0 && _pathIndex < _seeker.GetCurrentPath().vectorPath.Count)
				{
					//Check if we need to process the node yet
					if (_nodeProcessed == false)
					{
						// movementTimeout is saved and restored because MoveTowards resets it to
						// 5. Progressing through nodes should not renew the stall timer.
						float oldTimeout = movementTimeout;
						//Copy our current node's position into our temporary position storage
						Vector3 targetPosition = ProcessNode(_seeker.GetCurrentPath().vectorPath[_pathIndex]);
						//Traverse the path any distance that we should ignore
						while (_pathIndex < _seeker.GetCurrentPath().vectorPath.Count - 1 && IsAtDestination(targetPosition))
						{
							AdvancePath();
							targetPosition = ProcessNode(_seeker.GetCurrentPath().vectorPath[_pathIndex]);
						}

						RaycastHit hit;
						// Non-room doors that are unlocked within reach on the way to the next
						// node are opened automatically.
						if (Physics.Raycast(transform.position, (targetPosition - transform.position).normalized, out hit, _controller.radius + 0.5f, 1 << LayerMask.NameToLayer("Door")) && hit.collider.attachedRigidbody != null)
						{
							Door possible_door = hit.collider.attachedRigidbody.GetComponentInChildren<Door>();
							if (possible_door != null && possible_door.IsOpenable() == true && possible_door.IsLocked() == false && possible_door.IsRoomDoor() == false)
							{
								possible_door.Open(true);
							}
						}

						//Plot a direct course to the position
						MoveTowards(targetPosition);

						//Set the node processed flag
						_nodeProcessed = true;
						movementTimeout = oldTimeout;
					}
				}
				else
				{
					EndPath();
				}
			}
		}

		if (_movingTowardsPosition == true)
		{
			bool shouldEnd = false;
			//Check if we've hit our last destination yet
			if(IsAtDestination(_desiredPosition))
			{
				shouldEnd = true;
			}
			//Check if we can see and walk straight to the next node while pathing
			else if(IsPathing() && (_pathIndex + 1) < _seeker.GetCurrentPath().vectorPath.Count)
			{
				// This is the feet position. The two linecasts, from the eyes and from just above
				// the feet, must both be clear before the current node is skipped in favour of the
				// next one. This smooths corners.
				Vector3 myPosition = transform.position + Vector3.down * (_controller.height * 0.5f) + (Vector3.up * _controller.skinWidth);
				Vector3 offset = Vector3.up * (eyes.transform.position.y - myPosition.y);
				Vector3 nextPosition = _seeker.GetCurrentPath().vectorPath[_pathIndex + 1];
				if(Physics.Linecast(eyes.transform.position, nextPosition + offset, (int)Globals.GetInstance().sightLayerMask & ~(1 << LayerMask.NameToLayer("See Through")) | (1 << LayerMask.NameToLayer("Nav Graph Obstacle"))) == false && Physics.Linecast(myPosition + Vector3.up * 0.1f, nextPosition + Vector3.up * 0.1f, (int)Globals.GetInstance().orbitLayerMask | (1 << LayerMask.NameToLayer("Nav Graph Obstacle"))) == false)
				{
					shouldEnd = true;
				}
			}

			if(shouldEnd == true)
			{
				//We've reached our destination, lets stop moving towards it
				_desiredMovement = Vector3.zero;
				_facingOrientedMovement = false;
				_movingTowardsPosition = false;
				//Check if we're pathing and progress our current path
				if (IsPathing())
				{
					AdvancePath();
				}
			}
			else
			{
				//Calculate the movement between our current position and the destination
				Vector3 movement = _desiredPosition - transform.position;
				//Our movement shouldn't change the Y axis so we wipe out that axis
				_desiredMovement.y = 0f;
				//Apply our movement direction multiplied by our setMoveSpeed
				if(_pathSpeedOverride >= 0f)
				{
					_desiredMovement = movement.normalized * _pathSpeedOverride;
				}
				else
				{
					_desiredMovement = movement.normalized * GetMoveSpeed();
				}
			}

			if (IsPathing())
			{
				// The stall timer restarts whenever the character moves 0.1 units or more. Five
				// seconds without that much progress aborts the path as incomplete.
				if ((movementTimeoutPosition - transform.position).magnitude >= 0.1)
				{
					movementTimeoutPosition = transform.position;
					movementTimeout = 5f;
				}
				else if (movementTimeout > 0f)
				{
					movementTimeout -= GetDeltaTime();
					if (movementTimeout <= 0f)
					{
						_OnPathTimeout();
						_movingTowardsPosition = false;
						EndPath(true);

					}
				}
			}
		}
	}

	[MoonSharpHidden]
	public virtual void _OnPathTimeout()
	{

	}

	[MoonSharpHidden]
	public virtual void MoveTowards(Vector3 position, bool exact_position, float speed_override = -1f)
	{
		_movingTowardsPosition = true;
		_desiredPosition = position;
		_facingOrientedMovement = false;
		_pathToExactPosition = exact_position;
		_pathSpeedOverride = speed_override;
		movementTimeout = 5f;
	}

	[MoonSharpHidden]
	public virtual void MoveTowards(Vector3 position)
	{
		MoveTowards(position, _pathToExactPosition, _pathSpeedOverride);
	}

	[MoonSharpHidden]
	public void OnItemUsed(BaseItem item)
	{
		if(onItemUsed != null)
		{
			onItemUsed(item);
		}
	}

	[MoonSharpHidden]
	public override float GetChargeMultiplier(){ return _chargeMultiplier; }

	//This method is automatically called when the game's paused state changes
	[MoonSharpHidden]
	public virtual void OnToggleLogic(bool paused)
	{
	}

	//This method is called when the level is changed
	[MoonSharpHidden]
	public virtual void OnLevelWasLoaded(int level)
	{
		characterCutsceneActions.Clear();
		if (IsAlive() == false)
		{
			Destroy (gameObject);
			return;
		}
	}

	[MoonSharpHidden]
	public bool HasCompanion(BaseCharacter companion)
	{
		return companions.Contains (companion);
	}

	[MoonSharpHidden]
	public virtual void AddCompanion(BaseCharacter companion)
	{
		// Companion links are kept symmetric. The Contains guard stops the mutual AddCompanion
		// call from recursing.
		if(companion != null && companions.Contains(companion) == false)
		{
			companions.Add (companion);
			companion.onDeath += PruneCompanions;
			companion.AddCompanion (this);
			OnCompanionsUpdated ();
		}
	}

	[MoonSharpHidden]
	public virtual void RemoveCompanion(BaseCharacter companion)
	{
		if(companion != null && companions.Contains(companion) == true)
		{
			companions.Remove (companion);
			companion.onDeath -= PruneCompanions;
			companion.RemoveCompanion (this);
			OnCompanionsUpdated ();
		}
	}

	[MoonSharpHidden]
	public void PruneCompanions()
	{
		bool hasRemoved = false;
		// Removing while iterating steps i back, so the element that shifts into the slot is not
		// skipped.
		for(int i = 0; i < companions.Count; i++)
		{
			BaseCharacter checkCharacter = companions [i];
			if (checkCharacter == null)
			{
				companions.RemoveAt (i);
				hasRemoved = true;
				i--;
				continue;
			}
			if(checkCharacter.IsAlive() == false)
			{
				checkCharacter.onDeath -= PruneCompanions;
				companions.RemoveAt (i);
				i--;
				hasRemoved = true;
				continue;
			}
		}

		if(hasRemoved == true)
		{
			OnCompanionsUpdated ();
		}
	}

	[MoonSharpHidden]
	public virtual void OnCompanionsUpdated(){}

	[MoonSharpHidden]
	public void RegisterSpecialAttack(SpecialAttack special_attack)
	{
		// The lookup is keyed by the source component. Registering the same prefab twice does
		// nothing.
		if(_specialAttackLookup.ContainsKey(special_attack) == true)
		{
			return;
		}
		//See if this special attack has already been made a child of the base character
		SpecialAttack instancedAttack = special_attack;
		// Attacks that are not already under this character are cloned, so the prefab and the race
		// asset are never modified.
		if(Util.IsChildOf(special_attack.transform, transform) == false)
		{
			instancedAttack = UnityEngine.Object.Instantiate(special_attack.gameObject).GetComponent<SpecialAttack> ();
			instancedAttack.transform.parent = transform;
			Util.InitializeTransform (instancedAttack.gameObject);
		}

		_specialAttackLookup [special_attack] = instancedAttack;
		specialAttacks.Add (instancedAttack);
	}

	[MoonSharpHidden]
	public void UnregisterSpecialAttack(SpecialAttack special_attack)
	{
		if(_specialAttackLookup.ContainsKey(special_attack) == false)
		{
			return;
		}
		SpecialAttack instancedAttack = _specialAttackLookup [special_attack];

		if (_currentSpecialAttack == instancedAttack)
		{
			_currentSpecialAttack.Skip ();
			SetSpecialAttack (null);
		}

		specialAttacks.Remove (instancedAttack);

		Destroy (instancedAttack.gameObject);

		_specialAttackLookup.Remove (special_attack);
	}

	[MoonSharpHidden]
	public override void Initialize ()
	{
		_specialAttackLookup = new Dictionary<SpecialAttack, SpecialAttack> ();
		specialAttacks = new List<SpecialAttack> ();

		//Grap the seeker reference
		_seeker = GetComponent<Seeker>();
		//Initialize our cached velocities
		_cachedVelocities = new List<Vector3>();

		//Initialize collections
		_cachedTurnVelocities = new List<float>();
		limbStates = new List<LimbState> ();
		//Initialize a list for our voice's audio sample storage
		voiceSamples = new float[4096];

		_controllerHeight = _controller.height;

		eyePosition = eyes.transform.localPosition;
		UpdateEyePosition ();
		_eyeHeight = eyePosition.y;

		// Child attacks are collected before the clones are added, so the attacks this method
		// creates are not registered twice.
		SpecialAttack[] predefinedAttacks = GetComponentsInChildren<SpecialAttack> ();

		foreach(GameObject specialAttackPrefab in characterRace.specialAttackPrefabs)
		{
			GameObject temp = UnityEngine.Object.Instantiate (specialAttackPrefab);
			temp.transform.parent = transform;

			Util.InitializeTransform (temp);

			SpecialAttack[] tempAttacks = temp.GetComponentsInChildren<SpecialAttack> ();

			foreach(SpecialAttack tempAttack in tempAttacks)
			{			
				RegisterSpecialAttack (tempAttack);
			}
		}

		SpecialAttack[] prebuilt = characterRace.GetComponentsInChildren<SpecialAttack> (true);
		foreach(SpecialAttack attack in prebuilt)
		{
			RegisterSpecialAttack (attack);
		}

		foreach(GameObject specialAttackPrefab in specialAttackPrefabs)
		{
			GameObject temp = UnityEngine.Object.Instantiate (specialAttackPrefab);
			temp.transform.parent = transform;

			Util.InitializeTransform (temp);

			SpecialAttack[] tempAttacks = temp.GetComponentsInChildren<SpecialAttack> ();

			foreach(SpecialAttack tempAttack in tempAttacks)
			{			
				RegisterSpecialAttack (tempAttack);
			}
		}

		foreach(SpecialAttack predefinedAttack in predefinedAttacks)
		{
			RegisterSpecialAttack (predefinedAttack);
		}

		_electricalTarget = GetComponent<ElectricalTarget> ();
		if (_electricalTarget == null)
		{
			_electricalTarget = gameObject.AddComponent<ElectricalTarget>();
		}
		_electricalTarget.onShock += OnShock;

		base.Initialize ();

		List<LimbDefinition> limbDefinitions = characterRace.GetLimbDefinitions ();
		foreach(LimbDefinition limbDefinition in limbDefinitions)
		{
			LimbState temp = new LimbState ();
			temp.limbDefinition = limbDefinition;
			// Each limb definition binds to the first model limb with the same name and starts at
			// full limb health.
			CharacterLimb[] limbs = GetModel ().GetComponentsInChildren<CharacterLimb> ();
			foreach(CharacterLimb limb in limbs)
			{
				if(limb.limbName == limbDefinition.limbName && temp.limbRoot == null)
				{
					temp.limbRoot = limb;
					break;
				}
			}
			temp.currentHP = temp.limbDefinition.limbHealth;
			limbStates.Add (temp);
		}

		_baseRotationSpeed = rotationSpeed;
	}

	[MoonSharpHidden]
	public void SetRotationSpeed(float new_speed = -1f)
	{
		if(new_speed < 0f)
		{
			rotationSpeed = _baseRotationSpeed;
		}
		else
		{
			rotationSpeed = new_speed;
		}
	}

	[MoonSharpHidden]
	public bool OnShock(ShockData data)
	{
		// Shock data carries a health change. It is negated and passed as text to the shared hit
		// path, which expects damage in that form.
		Weapon.ProcessHit (null, data.weaponClass, -data.healthModification + string.Empty, "0", Vector3.zero, null, data.sourceCharacter, string.Empty, null, data, null, false, null, this, false);
		return true;
	}

	[MoonSharpHidden]
	public void SetRace(Race race)
	{
		characterRace = race;
	}

	[MoonSharpHidden]
	public bool IsGrounded()
	{
		return _grounded;
	}

	[MoonSharpHidden]
	public void UpdateLimb(LimbState limb_state)
	{
		if(limb_state == null)
		{
			return;
		}
		//Check if the limb can gib
		if(limb_state.limbRoot != null && limb_state.broken == true && limb_state.limbDefinition.canBeGibbed == true && limb_state.limbDefinition != null)
		{
			//Check if the limb can gib without a player death
			if(IsAlive() == false || limb_state.limbDefinition.canGibWithoutDeath == true)
			{
				if(limb_state.limbRoot.IsBroken() == false)
				{
					if(_isDeserializing == false && limb_state.limbDefinition.gibImpacts.Count > 0)
					{
						foreach(GameObject impact in limb_state.limbDefinition.gibImpacts)
						{
							GameObject temp = PoolManager.GetInstance().InstantiateFromPool(impact);

							AudioClip gibSound = Util.GetRandom<AudioClip>(limb_state.limbDefinition.gibSounds);
							gibAudioSource.clip = gibSound;
							gibAudioSource.Play();
							characterRace.TintBlood(temp);
							temp.transform.parent = limb_state.limbRoot.transform.parent;
							temp.transform.localPosition = limb_state.limbRoot.transform.localPosition;
							temp.transform.rotation = limb_state.limbRoot.GetGibDirection();
						}
					}
					limb_state.limbRoot.Break();
					ResetContextTags();
				}
			}
		}
	}

	[MoonSharpHidden]
	public virtual void OnLimbBroken(LimbState limb_state)
	{
		if(limb_state.limbDefinition != null)
		{
			AddBuff (limb_state.limbDefinition.brokenBuff);
		}
	}

	[MoonSharpHidden]
	public virtual void OnLimbHealed(LimbState limb_state)
	{
		if(limb_state.limbDefinition != null)
		{
			RemoveBuff (limb_state.limbDefinition.brokenBuff);
		}
	}

	//This method is called automatically when the character's inventory changes
	[MoonSharpHidden]
	public virtual void OnInventoryChanged()
	{
		List<BaseEquipment> equippedItems = new List<BaseEquipment> (_equippedItems);
		foreach (BaseEquipment item in equippedItems)
		{
			if (inventory.Contains (item) == false)
			{
				Unequip (item);
			}
		}

		if (onStatusChanged != null)
		{
			onStatusChanged.Invoke ();
		}
		characterModel.UpdateModel ();
	}

	[MoonSharpHidden]
	public override void MuzzleFlash(float radius, Color muzzle_color)
	{
		//Enable the muzzle light
		if(IsAlive () == true)
		{
			_muzzleLight.enabled = true;
			_muzzleLight.intensity = muzzle_color.a * 8f;
			muzzle_color.a = 1f;
			_muzzleLight.color = muzzle_color;
			_muzzleLight.range = radius;
			_muzzleRange = radius;
			_muzzleLife = 0.25f;
			_muzzleAge = 0f;
		}
	}

	//This method is called whenever this character is targetted by the player's crosshair
	[MoonSharpHidden]
	public virtual void OnTargeted(){}

	//This method is called whenever this character is no longer targetted by the player's crosshair
	[MoonSharpHidden]
	public virtual void OnUntargeted(){}

	//This method is called when this character has spotted a threat or target
	[MoonSharpHidden]
	public virtual void OnSpotted(){}

	//This method returns the character's global aggro
	[MoonSharpHidden]
	public float GetGlobalAggro()
	{
		return _globalAggro;
	}

	[MoonSharpHidden]
	public bool IsFrozen()
	{
		return _frozen;
	}

	[MoonSharpHidden]
	public virtual void RecalculateStats()
	{
		if(Globals.isQuitting == true)
		{
			return;
		}

		//Update the buffs to use only the context tag query
		_buffCalculation = GetBuffCalculation(GetContextTagQuery());
		//Calculate the new move speed
		_baseMoveSpeed = Mathf.Max (Globals.GetInstance ().moveSpeedExpression.Evaluate (this, GetContextTagQuery (), ParamEvalMode.Normal, 0f), 1f);
		_modifiedAcceleration = acceleration * (1f + GetAttributeValue(CharacterAttributeManager.GetInstance().GetAttributeIndex("ACCEL_MULTIPLIER"), GetContextTagQuery(), ParamEvalMode.Normal, 0f, null, _buffCalculation));
		_modifiedDeceleration = deceleration * (1f + GetAttributeValue(CharacterAttributeManager.GetInstance().GetAttributeIndex("DECEL_MULTIPLIER"), GetContextTagQuery(), ParamEvalMode.Normal, 0f, null, _buffCalculation));
		_chargeSpeedMultiplier = GetAttributeValue (CharacterAttributeManager.GetInstance ().GetAttributeIndex ("CHARGE_SPEED_MULTIPLIER"), GetContextTagQuery (), ParamEvalMode.Normal, 0f, null, _buffCalculation);
		_globalAggro = GetAttributeValue (CharacterAttributeManager.GetInstance ().GetAttributeIndex ("GLOBAL_AGGRO"), GetContextTagQuery (), ParamEvalMode.Normal, 0f, null, _buffCalculation);
		_chargeMultiplier = GetAttributeValue (CharacterAttributeManager.GetInstance ().GetAttributeIndex ("CHARGE_MULTIPLIER"), GetContextTagQuery (), ParamEvalMode.Normal, 1f, null, _buffCalculation);
		// Footstep noise radius falls from 50 to 1 as the expression rises from 0 to 1. Lerp
		// clamps the value, so 0.5 gives 25.5.
		_footstepSoundRadius = Mathf.Lerp (50f, 1f, Mathf.Min(Globals.GetInstance().footstepRadiusExpression.Evaluate(this, GetContextTagQuery (), ParamEvalMode.Normal, 1f)));

		inventory.slotLimit = -1;
		// Max HP is at least 1, and current HP is clamped down whenever max HP drops.
		_maxHP = Mathf.Max (1, (int)GetAttributeValue (CharacterAttributeManager.GetInstance ().GetAttributeIndex ("MAX_HP"), GetContextTagQuery (), ParamEvalMode.Normal, 0f, null, _buffCalculation));
		currentHP = Mathf.Min (currentHP, _maxHP);

		_blind = HasContextTag ("blind");
		_stunned = HasContextTag("stunned");
		_attackLocked = HasContextTag ("attack_locked");
		_viewLocked = HasContextTag ("view_locked");
		_infiniteAmmo = HasContextTag ("infinite_ammo") & HasContextTag ("!infinite_ammo_disabled");
		_frozen = HasContextTag("frozen");
		// Frozen implies stunned, attack-locked and view-locked, and silences speech.
		if (_frozen)
		{
			_stunned = true;
			_attackLocked = true;
			_viewLocked = true;
		}
		if (_frozen && voiceAudioSource != null && voiceAudioSource.isPlaying)
		{
			voiceAudioSource.Stop ();
		}
		if(onStatusChanged != null)
		{
			onStatusChanged.Invoke();
		}
		UpdateAdditionalStacks ();

		// An attack lock ends any special attack that is running.
		if(_attackLocked == true && _currentSpecialAttack != null)
		{
			_currentSpecialAttack.Skip ();
		}
	}

	[MoonSharpHidden]
	public bool HasInfiniteAmmo()
	{
		return _infiniteAmmo;
	}

	[MoonSharpHidden]
	public void UpdateAdditionalStacks()
	{
		// The keys are copied because the dictionary is written inside the loop.
		List<int> indecies = new List<int>(_additionalItemStacks.Keys);
		foreach(int index in indecies)
		{
			_additionalItemStacks[index] = (int)GetAttributeValue (index, GetContextTagQuery (), ParamEvalMode.Normal);
		}
	}

	//This method returns a character's character controller component, which is used for physics and collision
	[MoonSharpHidden]
	public CharacterController GetController()
	{
		return _controller;
	}

	[MoonSharpHidden]
	public override void OnKill(BaseCharacter victim, ContextTagQuery victim_tags){
		if(onKill != null)
		{
			onKill(victim, victim_tags);
		}
	}

	[MoonSharpHidden]
	public override void OnHurt(BaseCharacter victim, int damage_amount, ContextTagQuery victim_tags){
		if(onHurt != null)
		{
			onHurt(victim, damage_amount, victim_tags);
		}
	}

	//This method gives a character their voice to speak and play a voice clip
	//clip: The clip to say
	//delay: The amount of time to wait before speaking
	[MoonSharpHidden]
	public void Say(AudioClip clip, float delay = 0f, string captions = "")
	{
		if (_frozen)
		{
			return;
		}
		// Speech is always fully 3D. A new call replaces any queued line rather than queueing
		// behind it.
		voiceAudioSource.spatialBlend = 1f;
		//Ensure there are not already quotes queued
		_clipToSay = clip;
		_clipCaptions = captions;
		_sayDelay = delay;
		//Check if a delay is involved
		if (_sayDelay == 0f)
		{
			//Say the voice line immediately
			SayClip();
		}
	}

	//This method converts this character into another type of character
	//target: The character to convert into
	[MoonSharpHidden]
	public BaseCharacter Morph(BaseCharacter target, bool inherit_items = false)
	{
		// Characters with an NPCSaver cannot be morphed. This returns null, and callers must
		// handle that.
		if (GetComponent<NPCSaver> () != null)
		{
			Debug.Log ("Can't morph saveable NPCs.");
			return null;
		}
		Globals.GetInstance ().SetAchievement ("MUTATION");
		//unassign us/assign the target to the characters party
		List<BaseCharacter> temp = new List<BaseCharacter>(companions);
		foreach (BaseCharacter companion in temp)
		{
			companion.RemoveCompanion (this);
		}

		GameObject g = Instantiate (target.gameObject) as GameObject;
		BaseCharacter newC = g.GetComponent<BaseCharacter> ();
		g.transform.position = transform.position;
		g.transform.rotation = transform.rotation;
		newC.SetLookDirection (GetLookDirection (), true);
		newC._velocity = _velocity;
		newC.SetDesiredMovement (_desiredMovement, true, _facingOrientedMovement);
		if(this is Enemy && target is Enemy)
		{
			Enemy oe = this as Enemy;
			Enemy ne = newC as Enemy;
			ne.SetTarget (oe.GetTarget ());
			ne.SetInCombat (oe.IsInCombat ());
		}

		//Transfer our old companions into the new character
		foreach (BaseCharacter companion in temp)
		{
			companion.AddCompanion (newC);
		}

		if(inherit_items == true)
		{
			newC.inventory.Clear ();
			List<BaseItem> myItems = inventory.GetItems (false);
			foreach (BaseItem myItem in myItems)
			{
				// Copies one instance per counted unit, so stacks carry over item by item.
				for (int i = 0; i < inventory.GetItemCount (myItem); i++)
				{
					newC.inventory.AddItem (myItem, false);
				}
			}
			newC.UpdateDefaultWeapon ();
			newC.EquipAvailableArmor ();
			newC.EquipAvailableWeapon ();
		}

		// Subscribers, such as characters pathing to this one, are told about the new instance
		// before this one is destroyed.
		if(onMorph != null)
		{
			onMorph.Invoke (newC);
		}
		//destroy ourself
		Destroy (gameObject);
		return newC;
	}

	[MoonSharpHidden]
	public void Say(List<AudioClip> clips, float delay = 0f, List<string> captions = null)
	{
		if(clips != null && clips.Count > 0)
		{
			int index = Random.Range(0, clips.Count);
			string msg = string.Empty;
			if(captions != null && index < captions.Count)
			{
				msg = captions [index];
			}
			Say(clips[index], delay, msg);
		}
	}

	//This method gives a character voice from a certain topic
	//topic: The voice topic
	//delay: The delay until the character says the voice line
	//returns: A time value representing how long the character will speak for after the delay is finished
	[MoonSharpHidden]
	public float Say(string topic)
	{
		return Say (topic, 0f);
	}

	[MoonSharpHidden]
	public float Say(string topic, float delay)
	{
		if(GetVoice() == null)
		{
			//No voice found for this topic and character
			return 0f;
		}
		VoiceClip clip = GetVoice().GetClip(topic);
		if (clip != null)
		{
			Say(clip.clip, delay, clip.captions);
			// The returned duration accounts for pitch. For example, a 2 s clip at pitch 1.1 with
			// a 0.5 s delay returns about 2.32.
			return clip.clip.length / voicePitch + delay;
		}
		return 0f;
	}

	[MoonSharpHidden]
	public void ResetVoice()
	{
		_voice = null;
		GetVoice ();
	}

	//Retrieves the voice for this character
	[MoonSharpHidden]
	public VoiceSet GetVoice()
	{
		// Voice precedence is the explicit voiceSet, then the appearance, then the faction voice
		// for this race and gender, then the race default. The result is cached until ResetVoice.
		if(_voice == null)
		{
			if (voiceSet != null)
			{
				_voice = voiceSet;
				return _voice;
			}
			if (GetAppearance () != null && GetAppearance ().voice != null)
			{
				_voice = GetAppearance ().voice;
				return _voice;
			}
			if (_voice == null)
			{
				_voice = GetFaction ().GetVoice (characterRace, female);
				if (_voice == null)
				{
					_voice = characterRace.GetVoice (female);
				}
			}
		}
		return _voice;
	}

	//This method returns the position that the weapon is aiming from
	[MoonSharpHidden]
	override public Vector3 GetWeaponPoint()
	{
		//Give the position of the character's muzzle point
		if (muzzle != null)
		{
			return muzzle.transform.position;
		}
		return eyePosition;
	}

	//This method is called after damage is dealt to some other character
	[MoonSharpHidden]
	override public void OnDealDamage(BaseCharacter victim, int amount){}

	//This method applies a knockback force to the character which they can be knocked around by
	//force: The force that is to be applied
	[MoonSharpHidden]
	public override void ApplyForce(Vector3 force, ContextTagQuery tags, ArmedEntity source)
	{
		// A zero force, an unconscious target or a cutscene actor takes no knockback.
		if(force == Vector3.zero)
		{
			return;
		}

		if(IsConscious() == false)
		{
			return;
		}

		if(IsActingInCutscene() == true)
		{
			return;
		}

		_animatingKnockback = true;
		//Check if we have a special attack
		if(_currentSpecialAttack != null)
		{
			//Check if our attack is cancelable
			if(_currentSpecialAttack.cancelable == true && force.magnitude > 0f)
			{
				//Cancel the attack
				_currentSpecialAttack.Skip();
			}
			else
			{
				//Disregard the force, we are using a special attack that is not cancelable
				return;
			}
		}

		//Store our current force
		float forceMagnitude = force.magnitude;

		forceMagnitude = Globals.GetInstance().appliedForceMultiplierExpression.Evaluate(this, tags, ParamEvalMode.Normal, forceMagnitude);
		forceMagnitude = Mathf.Max (0f, forceMagnitude);

		//Check if there is any magnitude left to the force after modifiers have been applied
		if (forceMagnitude > 0f)
		{
			//If the source is a character then let them know we were attacked by them
			if(source != null && source is BaseCharacter)
			{
				_lastAttacker = source as BaseCharacter;
				_attackerCooldown = 3f;
			}

			//Flatten the force and give it an upwards component
			force.y = 0f;
			// The force is flattened, then tilted up. For example, 10 units sideways becomes (3,1)
			// normalized times 10, or about 9.49 sideways and 3.16 up. The upward part seeds the
			// gravity for the arc.
			force = (3f * force.normalized + Vector3.up).normalized * forceMagnitude;
			_gravity = Vector3.up * force.y;

			_force = force;

			//Start the falling process
			Fall();

			//Rewind the knockback animation
			if (characterModel.GetComponent<Animation> () != null)
			{
				characterModel.GetComponent<Animation> ().Rewind ("Knockback");
			}
		}
	}

	[MoonSharpHidden]
	public virtual void OnDeath(float amount, ArmedEntity source, ContextTagQuery tags = null, CharacterLimb limb = null, Vector3? hit_point = null, WeaponClass damage_weapon_class = null, IKillSource kill_source = null){}

	//This method handles applying damage or healing to this character
	//amount: The amount of health to apply, a positive amount will heal the character while a negative amount will damage the character
	//source: The entity that is performing the action
	//returns: The amount of health that was actually committed to the character
	[MoonSharpHidden]
	public override int ModifyHealth(float amount, ArmedEntity source = null, ContextTagQuery tags = null, ContextTagQuery damage_tags = null, CharacterLimb limb = null, Vector3? hit_point = null, WeaponClass damage_weapon_class = null, IKillSource kill_source = null, VariableDefinitions vars = null)
	{
		lastDamageArmorState = DamageArmorState.None;
		List<BuffAttribute> damage_temporary_attributes = new List<BuffAttribute>();

		if (tags == null)
		{
			tags = new ContextTagQuery ();
		}
		else
		{
			// Caller tags are merged with this character's own tags, so the expressions below see
			// both the attack's context and the victim's state.
			tags.Add (new List<string> (GetContextTagQuery ().tags.Keys));
		}


		if (damage_tags == null)
		{
			damage_tags = new ContextTagQuery ();
		}

		// With no hit point given, combat text appears at the eye position converted to world
		// space.
		if (hit_point == null)
		{
			hit_point = transform.TransformPoint (eyePosition);
		}

		if (damage_weapon_class != null)
		{
			damage_temporary_attributes.AddRange (damage_weapon_class.victimTemporaryAttributeEffects);
		}

		//Check if the damage weapon class has a victim damage modifier
		if (damage_weapon_class != null && damage_weapon_class.victimDamageModifierExpressionPrefab != null && damage_weapon_class.victimDamageModificationMode == WeaponClass.VictimDamageModificationMode.PreDamageHealResolution)
		{
			amount = damage_weapon_class.victimDamageModifierExpressionPrefab.Evaluate (this, tags, ParamEvalMode.Normal, amount, null, damage_temporary_attributes);
		}

		//Check if this is damage or healing
		if (amount < 0f)
		{
			//Since this is damage, we need to invert the amount (damage comes in as a negative number)
			amount = Mathf.Abs (amount);
			//Check if the damage weapon class has a victim damage modifier
			if (damage_weapon_class != null && damage_weapon_class.victimDamageModifierExpressionPrefab != null && damage_weapon_class.victimDamageModificationMode == WeaponClass.VictimDamageModificationMode.PreArmor)
			{
				amount = damage_weapon_class.victimDamageModifierExpressionPrefab.Evaluate (this, tags, ParamEvalMode.Normal, amount, null, damage_temporary_attributes);
			}

			//Apply the symbol's damage received mod	
			amount = Globals.GetInstance ().damageReceivedExpression.Evaluate (this, tags, ParamEvalMode.Normal, amount, vars, damage_temporary_attributes);

			//Calculate the damage reduction from armor for this damage
			float armorApplied = Globals.GetInstance().damageReducedExpression.Evaluate(this, tags, ParamEvalMode.Normal, amount, vars, damage_temporary_attributes);
			int armorAmount = Mathf.CeilToInt(GetSymbolValue(CharacterAttributeManager.GetInstance().GetAttributeIndex("ARMOR"), tags, ParamEvalMode.Normal, damage_temporary_attributes));
			// With ARMOR 10: armorApplied 0 gives Penetrated, 10 or more gives Blocked, 4 gives
			// Partial. With no armor the state stays None.
			if(armorAmount > 0f)
			{
				if(armorApplied <= 0)
				{
					lastDamageArmorState = DamageArmorState.Penetrated;
				}
				else if((int)armorApplied >= armorAmount)
				{
					lastDamageArmorState = DamageArmorState.Blocked;
				}
				else
				{
					lastDamageArmorState = DamageArmorState.Partial;
				}
			}

			//Some attacks always ignore armor regardless
			if (damage_tags.HasContextTag("ignore_armor"))
			{
				armorApplied = 0f;
			}

			bool ignore = false;
			//Check if we can modify the damage based on the limb
			if(limb != null && GetLimbState(limb) != null && !damage_tags.HasContextTag("ignore_limb_multiplier"))
			{
				if(GetLimbState(limb).limbDefinition.damageMultiplier == 0f)
				{
					ignore = true;
				}
				//Apply the limb's damage multiplier
				amount *= GetLimbState (limb).limbDefinition.damageMultiplier;
			}
			//Apply the damage reduction from armor
			amount -= armorApplied;
			// Any hit cancels shots that are in progress on the victim's weapon.
			if(_equippedWeapon != null)
			{
				_equippedWeapon.StopShots ();
			}
			//Make sure the minimum damage is 1
			amount = Mathf.Max (amount, 1f);
			amount = Mathf.RoundToInt(amount);

			if (ignore)
			{
				amount = 0f;
			}

			// Attribution goes to the direct source when it is a character, otherwise to whoever
			// last knocked this character back within the last 3 seconds.
			if (IsAlive () == true)
			{
				if (source != null && source is BaseCharacter)
				{
					//Inform the killer that they damaged their victim
					source.OnDealDamage (this, (int)amount);
				}
				else if (GetLastAttacker () != null)
				{
					GetLastAttacker ().OnDealDamage (this, (int)amount);
				}
			}

			//Inverse the amount for the health modification statement
			amount *= -1f;
			// Damage to an unconscious essential character stops here, so it cannot be driven
			// further down and no callbacks fire.
			if (IsConscious () == true)
			{
				//Apply the damage
				if(IsActingInCutscene() == false)
				{
					currentHP += (int)amount;
				}

				string combatTextType = "Combat Text";
				//Check if we are dead
				if (currentHP <= 0 && amount < 0f)
				{
					combatTextType = "Death Text";
				}
				else if (amount < 0f)
				{
					combatTextType = "Damage Text";
				}
				else
				{
					combatTextType = "Heal Text";
				}
				//Show combat damage text
				if(IsActingInCutscene() == false)
				{
					// A fully ignored hit shows "-0" rather than "0", so that it still reads as
					// damage.
					CreateCombatText ("<color=#FF0000>" + ((amount == 0f ? "-" : string.Empty) + (int)amount) + "</color>", hit_point.Value, combatTextType);
				}

				if (currentHP <= 0)
				{

					// An essential character has no real death. It says "downed" if its voice has
					// that topic, and falls back to "death" otherwise.
					if (essential && GetVoice ().GetClip ("downed") != null)
					{
						Say ("downed");
					}
					else
					{
						Say ("death");
					}
					//Check if we're already unconscious
					if (IsConscious () == false)
					{
						LoseConsciousness ();
					}

					// IsAlive is false only for characters that are not essential, so an essential
					// character never gibs, awards a kill or runs Die.
					if (IsAlive () == false)
					{
						if (tags.HasContextTag ("no_death_gib") == false)
						{
							// Gibbing forces every limb to 0 HP with -1000 and then breaks it
							// visually. This must run before Die, which disables this component.
							if (damage_tags.HasContextTag ("messy_mary") || damage_tags.HasContextTag ("instagib") || tags.HasContextTag ("gib_on_death"))
							{
								foreach(LimbState limbState in limbStates)
								{
									ModifyLimbHealth (limbState, -1000);
									UpdateLimb (limbState);
								}
							}
						}

						if (source != null && source is BaseCharacter)
						{
							source.OnKill (this, tags);
						}
						else if (GetLastAttacker () != null)
						{
							GetLastAttacker ().OnKill (this, tags);
						}
						// OnDeath runs before Die, while the controller, the seeker and companions
						// are still in place.
						OnDeath (amount, source, tags, limb, hit_point, damage_weapon_class, kill_source);
						Die (limb);
					}
				}
				else
				{
					if (source != null && source is BaseCharacter)
					{
						// The hurt amount is passed as a positive number, because amount is
						// negative at this point.
						source.OnHurt (this, -(int)amount, tags);
					}
					else if (GetLastAttacker () != null)
					{
						GetLastAttacker ().OnHurt (this, -(int)amount, tags);
					}

					if (IsAlive () == true)
					{
						Say ("hurt");
					}
				}

				if (onTakeDamage != null)
				{
					onTakeDamage (source, (int)amount, tags, damage_tags);
				}
			}
		}
		else if (amount > 0f)
		{
			//Make sure the amount is positive
			amount = Mathf.Abs (amount);
			//Check if the damage weapon class has a victim damage modifier
			if (damage_weapon_class != null && damage_weapon_class.victimDamageModifierExpressionPrefab != null && damage_weapon_class.victimDamageModificationMode == WeaponClass.VictimDamageModificationMode.PreArmor)
			{
				amount = damage_weapon_class.victimDamageModifierExpressionPrefab.Evaluate (this, tags, ParamEvalMode.Normal, amount, null, damage_temporary_attributes);
			}

			amount = Globals.GetInstance ().healingReceivedExpression.Evaluate (this, tags, ParamEvalMode.Normal, amount, vars, damage_temporary_attributes);
			// Heals are at least 1 and are rounded. They apply only while alive, so unconscious
			// essential characters can be healed, but a character that is not essential and is
			// already at 0 cannot.
			amount = Mathf.Max (amount, 1f);
			amount = Mathf.RoundToInt(amount);

			//Check if we're alive
			if (IsAlive () == true)
			{
				//Heal the character
				if(IsActingInCutscene() == false)
				{
					currentHP += (int)amount;
				}

				string combatTextType = "Combat Text";
				//Check if we are dead
				if (currentHP <= 0 && (int)amount < 0)
				{
					combatTextType = "Death Text";
				}
				else if ((int)amount < 0)
				{
					combatTextType = "Damage Text";
				}
				else
				{
					combatTextType = "Heal Text";
				}

				CreateCombatText ("<color=#00FF00>+" + ((int)amount) + "</color>", hit_point.Value, combatTextType);

				// The cap is applied after the addition, so currentHP can never stay above max HP
				// after a heal.
				if (currentHP >= GetMaxHP ())
				{
					currentHP = GetMaxHP ();
				}

				if (onHealDamage != null)
				{
					onHealDamage (source, (int)amount, tags, damage_tags);
				}
			}
		}
		// Tags are rebuilt after every change because the hurt, badly_hurt and near_death tags
		// depend on the health ratio.
		ResetContextTags ();
		// An essential character is floored at 0 HP rather than going negative. This keeps the
		// revive and unconscious checks on a known value.
		if (currentHP < 0)
		{
			currentHP = 0;
		}
		//Return the amount of health that we actually gained or lost
		return (int)amount;
	}

	//This method is called when the character loses consciousness
	[MoonSharpHidden]
	public virtual void LoseConsciousness()
	{
		// Essential characters with revive enabled wake after 30 seconds of think time.
		if(essential && essentialRevive)
		{
			_essentialReviveTime = 30f;
		}
		//Check if we have a special attack
		if(_currentSpecialAttack != null)
		{
			SetSpecialAttack (null);
		}
		// Passing null fades out any scripted animation, so the incapacitated pose can take over.
		PlayScriptedAnimation (null, 0.25f);
		if (onLoseConsciousness != null)
		{
			onLoseConsciousness.Invoke();
		}
	}

	//This method makes the character drop an item in the level
	//item: The item to drop
	[MoonSharpHidden]
	public ItemPickup DropItem(BaseItem item)
	{
		if (item.GetContainer () != inventory)
		{
			//Error, this character doesn't own this item
			return null;
		}
		GameObject prefab = Resources.Load("Saveable Items/Dropped Item") as GameObject;
		GameObject temp = Instantiate(prefab) as GameObject;
		temp.transform.position = transform.position;
		temp.transform.Translate(Random.insideUnitSphere * 0.5f);
		ItemPickup pickup = temp.GetComponent<ItemPickup>();
		// A pooled item is removed once per pooled unit. The count is then restored on the item,
		// so the pickup carries the whole stack.
		if (item.pooled == true)
		{
			int poolCount = item.pooledCount;
			for(int i = 0; i < poolCount; i++)
			{
				inventory.RemoveItem (item, true);
			}
			item.pooledCount = poolCount;
			pickup.SetItem (item);
		}
		else
		{
			inventory.RemoveItem (item, true);
			pickup.SetItem(item);
		}
		temp.transform.Rotate(new Vector3(0f, GetLookDirection().eulerAngles.y, 0f), Space.World);
		return pickup;
	}

	//This method is called when the character dies
	[MoonSharpHidden]
	public virtual void Die(CharacterLimb hit_limb = null)
	{
		if (_seeker != null)
		{
			_seeker.ReleaseClaimedPath ();
		}

		if(_currentInteractionPoint != null)
		{
			_currentInteractionPoint.StopUsing (true);
		}

		// Stops any landing squash so the ragdoll starts at the true scale.
		HOTween.Kill (characterModelContainer.transform);
		characterModelContainer.transform.localScale = GetScale ();

		// Essential characters keep their body, controller and AI. Only the path and interaction
		// are released.
		if (essential)
		{
			return;
		}

		//Check if we have a face and open our mouth
		if(characterModel.faceMaterial != null)
		{
			characterModel.mouthOpen = true;
		}

		//Turn off the muzzle light
		_muzzleLight.enabled = false;
		//Close our eyelids
		characterModel.eyesClosed = true;
		//Reset our HP
		currentHP = 0;

		//Add loot interactors
		Collider[] colliders = characterModel.GetComponentsInChildren<Collider> ();
		foreach (Collider col in colliders)
		{
			// Every ragdoll collider becomes a loot point into this inventory.
			LootInteractor loot = col.gameObject.AddComponent<LootInteractor> ();
			loot.container = inventory;
		}

		//Ragdoll ourselves
		if (characterModel.GetAnimation () ["Ragdoll"] != null)
		{
			characterModel.GetAnimation ().Play ("Ragdoll", PlayMode.StopAll);
			characterModel.GetAnimation ().Sample ();
		}
		//Ragdoll our body
		characterModel.Ragdoll ();
		//We no longer need a character controller because we are dead :[
		_controller.enabled = false;

		//Apply the current force onto my ragdoll limb
		if (hit_limb != null && hit_limb.limbRigidbody != null)
		{
			// The stored knockback is applied to the ragdoll as a velocity change, at 3 times its
			// size, on the limb that was hit. If there is none, it goes to the root.
			hit_limb.limbRigidbody.AddForce(_force * 3f, ForceMode.VelocityChange);
		}
		else if(characterModel != null && characterModel.rootLimb != null && characterModel.rootLimb.limbRigidbody != null)
		{
			characterModel.rootLimb.limbRigidbody.AddForce(_force * 3f, ForceMode.VelocityChange);
		}
		_force = Vector3.zero;

		// RemoveCompanion shrinks the list, so the loop keeps taking index 0 until it is empty.
		while(companions.Count > 0)
		{
			RemoveCompanion (companions [0]);
		}

		//Run through the common death functionality	
		ResetContextTags ();
		if (onDeath != null)
		{
			onDeath.Invoke();
		}
		//Cleanup our conditions
		while (_conditions.Count > 0)
		{
			RemoveCondition (_conditions [0]);
		}
		RecalculateStats ();
		enabled = false;
		if(IsAlive() == false && _seeker != null)
		{
			_seeker.enabled = false;
			Destroy (_seeker);
		}
	}

	//This method is used to check if this character has visibility of another character
	//character: The character to check
	//return: A boolean value representing if the character is visible or not
	[MoonSharpHidden]
	public bool CheckSight(BaseCharacter character, bool use_view_cone = true, bool look_from_eyes = true, bool see_through_seethrough = true, Vector3 offset = new Vector3())
	{
		if (_blind)
		{
			return false;
		}
		if(character == null)
		{
			return false;
		}
		return CheckSight (character.gameObject, look_from_eyes ? character.eyes.transform.position : character.transform.position, use_view_cone, look_from_eyes, see_through_seethrough, offset);
	}

	[MoonSharpHidden]
	public bool CheckSight(GameObject target, bool use_view_cone = true, bool look_from_eyes = true, bool see_through_seethrough = true, Vector3 offset = new Vector3())
	{
		return CheckSight (target, target.transform.position, use_view_cone, look_from_eyes, see_through_seethrough, offset);
	}

	[MoonSharpHidden]
	public bool CheckSight(GameObject target, Vector3 search_position, bool use_view_cone = true, bool look_from_eyes = true, bool see_through_seethrough = true, Vector3 start_offset = new Vector3())
	{
		Vector3 myPosition = look_from_eyes ? eyes.transform.position : transform.position;
		myPosition += start_offset;
		Vector3 direction = search_position - myPosition;
		direction.y *= 0;
		direction.Normalize();
		Vector3 look = _lookDirection * Vector3.forward;
		look.y = 0f;
		look.Normalize ();
		// The cone only rejects targets behind the character. A forward half-angle beyond
		// fieldOfVision / 2 still passes.
		if(use_view_cone && Vector3.Dot(direction.normalized, look) < 0f && Vector3.Angle(direction.normalized, look) > fieldOfVision / 2f)
		{
			//We are outside of our vision cone
			return false;
		}
		//I can see you
		RaycastHit hit;
		int layerMask = (int)Globals.GetInstance().sightLayerMask;
		if(see_through_seethrough == false)
		{
			// When see-through is not allowed, see-through geometry is added to the blocking
			// layers.
			layerMask |= (1 << LayerMask.NameToLayer("See Through"));
		}
		// Sight holds if nothing blocks the line, or if the first thing hit is the target itself.
		if (Physics.Linecast(myPosition, search_position, out hit, layerMask))
		{
			//If we are colliding into the target, then the sight is good
			if (hit.collider.gameObject == target)
			{
				return true;
			}
			else
			{
				return false;
			}
		}
		return true;
	}

	//This method returns the current movement speed for this character
	//returns: A float representing the current movement speed of the character
	[MoonSharpHidden]
	public virtual float GetMoveSpeed()
	{
		float multiplier = 1f;
		if(_equippedWeapon != null && _equippedWeapon.IsCharging() == true)
		{
			multiplier *= _chargeSpeedMultiplier;
		}
		if (_sneaking == true)
		{
			multiplier *= 0.5f;
		}
		// Charging multiplies by the charge speed attribute and sneaking halves the speed. The
		// result is never negative.
		return Mathf.Max (_baseMoveSpeed * multiplier, 0f);
	}

	//This method resets the character for a new level loading
	[MoonSharpHidden]
	public virtual void ResetDungeon()
	{
		_dungeon = GameObject.FindObjectOfType<Dungeon> ();
		_animationHack = false;
		_moving = false;
		_pathIndex = -1;
		if (_pathTarget != null)
		{
			_pathTarget.onMorph -= UpdatePathTarget;
		}
		_pathTarget = null;
	}

	[MoonSharpHidden]
	public virtual bool IsAtDestination(Vector3 position)
	{
		Vector3 toVec = position - transform.position;
		// A destination more than one controller height plus 0.1 above or below never counts as
		// reached.
		if(Mathf.Abs(toVec.y) > _controllerHeight + 0.1f)
		{
			return false;
		}
		//Check if we are close enough to the current destination
		float magicNumber = _controller.radius;
		if (_pathTarget != null)
		{
			magicNumber += _pathTarget.GetController ().radius;
		}
		toVec.y = 0f;
		if (_movingTowardsPosition)
		{
			if (!IsPathing () || (IsPathing () && _pathIndex == _seeker.GetCurrentPath ().vectorPath.Count - 1))
			{
				if(_pathToExactPosition == true)
				{
					magicNumber = 0.01f;
				}
			}
		}
		if (toVec.magnitude <= magicNumber)
		{
			return true;
		}
		return false;
	}

	[MoonSharpHidden]
	public virtual Vector3 ProcessNode(Vector3 position)
	{
		return position;
	}

	[MoonSharpHidden]
	public virtual void AdvancePath()
	{
		// Stepping past the last node ends the path and fires its callback.
		_pathIndex++;
		//Reset the node processed flag
		_nodeProcessed = false;
		//Check if we've reached the end of the path
		if (_pathIndex >= _seeker.GetCurrentPath().vectorPath.Count)
		{
			//We've hit the end of this path, so we're done pathing
			EndPath();
		}
	}

	[MoonSharpHidden]
	public void UpdatePathTarget(BaseCharacter target)
	{
		_pathTarget = target;
	}

	//This method returns the scale of this character
	//returns: The scale of this character as a Vector3
	[MoonSharpHidden]
	public Vector3 GetScale()
	{
		return Vector3.one * characterScale;
	}

	//This method creates a character's muzzle flash
	[MoonSharpHidden]
	public void CreateMuzzleFlash()
	{
		if(_muzzleLight == null)
		{
			//Create a muzzle flash for our character and give the reference to their weapon source
			GameObject temp = new GameObject("Muzzle Flash");
			_muzzleLight = temp.AddComponent<Light>();
			_muzzleLight.shadows = LightShadows.None;
			_muzzleLight.type = LightType.Point;
			_muzzleLight.range = 0f;
			_muzzleLight.cullingMask = (int)Globals.GetInstance().lightCullMask;
			_muzzleLight.enabled = false;
			//Lets set our weapon's source as the parent of this muzzle flash
			temp.transform.parent = transform;
		}
	}

	//This method gets called automatically when the game loads a new level, Awake is called after Start when loading a new level, so this version is required for dealing with new levels
	[MoonSharpHidden]
	public override void Awake()
	{
		if(_collisionDetector == null)
		{
			_collisionDetector = gameObject.AddComponent<CharacterCollisionDetector>();
		}
		// Starts disabled. It is switched on only around controller moves and only when listeners
		// exist.
		_collisionDetector.enabled = false;
		//Initialize our movement animation state collections

		_activeMovementAnimationStates = new Dictionary<AnimationState, int>();
		_activeMovementAnimationStatesList = new List<AnimationState>();
		_primaryMovementAnimationStates = new Dictionary<AnimationState, int>();

		_weaponModels = new List<GameObject>();

		ResetDungeon ();
		//Initialize our character's neccessary variables

		CharacterAttribute attribute = new CharacterAttribute ();
		// Base max HP is injected as a MAX_HP attribute, so buffs modify it like any other stat.
		attribute.attributeName = "MAX_HP";
		attribute.currentValue = baseMaxHP;

		attributes.Add (attribute);

		_additionalItemStacks = new Dictionary<int, int> ();

		_controller = GetComponent<CharacterController>();

		// Before the level starts, the seed comes from the dungeon RNG, so generated characters
		// are reproducible for a given dungeon.
		if(_dungeon != null && _dungeon.IsLevelStarted() == false)
		{
			_characterGenSeed = Globals.GetInstance().GetDungeonRandom().Range(int.MinValue, int.MaxValue);
		}
		else
		{
			_characterGenSeed = Random.seed;
		}
		SeededRandom random = new SeededRandom (_characterGenSeed);
		random.Reseed ();

		inventory.Initialize ();

		SetRace(characterRace);
		//Check if this character has an appearance object
		if (GetAppearance () != null)
		{
			female = GetAppearance ().female;
			voicePitch = GetAppearance ().voicePitch;
		}
		else if (randomlyGenerated == true)
		{
			if (randomizeVoicePitch == true)
			{
				voicePitch = random.Range (0.9f, 1.1f);
			}

			if (faction.factionGender == Faction.FactionGender.Any)
			{
				if (randomizeGender == true)
				{
					// An even chance of being female, but only for factions that allow either
					// gender.
					female = random.Range(0f, 1f) <= 0.5f;
				}
			}
			else if (faction.factionGender == Faction.FactionGender.Female)
			{
				female = true;
			}
			else
			{
				female = false;
			}
		}

		//Generate our list of applied equipment audio effects
		_appliedEquipmentAudioEffects = new List<Component>();

		inventory.inventoryChanged += OnInventoryChanged;
		//Store our current conditions
		_conditions = new List<Condition>();
		//Store our current buffs and associate the amount of times this buff has been acquired with the buff
		_buffs = new Dictionary<BaseBuff, int>();
		//Create the context tags
		_contextTags = new Dictionary<string, int>();

		_equippedItems = new List<BaseEquipment>();

		CreateMuzzleFlash();

		_logicPaused = true;
		//Reset the muzzle to the character itself
		SetMuzzle((GameObject)null);

		//Setup all of the audio sources on this character game object, this can be used for gun sounds, footsteps and other environmental audio
		//Character weapon audio source
		weaponAudioSource = gameObject.AddComponent<AudioSource>();
		weaponAudioSource.outputAudioMixerGroup = Globals.GetInstance().worldSoundMixer.FindMatchingGroups("World Sounds")[0];
		weaponAudioSource.playOnAwake = false;
		weaponAudioSource.spatialBlend = 1f;
		SetWeaponVolume(weaponAudioSource, FireBase.WeaponVolume.Loud);
		//Character weapon fire audio source
		weaponFireAudioSource = gameObject.AddComponent<AudioSource> ();
		weaponFireAudioSource.outputAudioMixerGroup = Globals.GetInstance().worldSoundMixer.FindMatchingGroups("World Sounds")[0];
		weaponFireAudioSource.playOnAwake = false;
		weaponFireAudioSource.spatialBlend = 1f;
		AddDistantWeaponFireSource ();
		//Condition Audio Source
		conditionAudioSource = gameObject.AddComponent<AudioSource>();
		conditionAudioSource.outputAudioMixerGroup = Globals.GetInstance().worldSoundMixer.FindMatchingGroups("World Sounds")[0];
		conditionAudioSource.playOnAwake = false;
		conditionAudioSource.spatialBlend = 1f;
		//Character movement audio source
		movementAudioSource = gameObject.AddComponent<AudioSource>();
		movementAudioSource.outputAudioMixerGroup = Globals.GetInstance().worldSoundMixer.FindMatchingGroups("World Sounds")[0];
		movementAudioSource.playOnAwake = false;
		movementAudioSource.spatialBlend = 1f;
		movementAudioSource.minDistance = 6f;
		movementAudioSource.priority = 200;//High priority
		//Character gibbing audio source
		gibAudioSource = gameObject.AddComponent<AudioSource>();
		gibAudioSource.outputAudioMixerGroup = Globals.GetInstance().worldSoundMixer.FindMatchingGroups("World Sounds")[0];
		gibAudioSource.playOnAwake = false;
		gibAudioSource.spatialBlend = 1f;
		gibAudioSource.minDistance = 6f;

		// Stats must be calculated before HP is set, because max HP comes from attributes.
		RecalculateStats ();

		//Set our current HP to the max HP we acquired from our race
		currentHP = GetMaxHP();

		// Leftover model objects from a prefab or a copy are unparented and destroyed, so the new
		// model is the only one.
		if (characterModelContainer != null)
		{
			characterModelContainer.transform.parent = null;
			Destroy (characterModelContainer.gameObject);
		}
		if(characterModel != null)
		{
			characterModel.transform.parent = null;
			Destroy (characterModel.gameObject);
		}
		if(characterModelOverrideInstance != null)
		{
			characterModel = characterModelOverrideInstance;
		}
		else if(characterRace.characterModelPrefab != null)
		{
			//Create our character model from the prefab assigned in our character's race
			characterModel = Instantiate(characterRace.characterModelPrefab.gameObject).GetComponent<CharacterModel>();
		}

		_characterAnimation = characterModel.GetComponent<Animation> ();
		if(characterBodyOverride != null)
		{
			characterModel.OverrideBody(characterBodyOverride);
		}
		if(_characterAnimation != null)
		{
			_jumpAnimationState = _characterAnimation["Jump"];
			_unragdollAnimationState = _characterAnimation["Unragdoll"];
			_knockbackAnimationState = _characterAnimation["Knockback"];
			_incapacitatedAnimationState = _characterAnimation["Incapacitated"];
			_idleOverrideAnimationState = _characterAnimation["idle_override"];
		}

		characterModelContainer = new GameObject("Model Container");
		characterModelContainer.transform.parent = transform;
		// The container sits at the controller's feet, half the height plus the skin width below
		// the centre.
		_modelContainerPosition = new Vector3(0f, -_controller.height / 2f - _controller.skinWidth, 0f);
		characterModelContainer.transform.localPosition = _modelContainerPosition;
		characterModelContainer.transform.localRotation = Quaternion.identity;
		characterModelContainer.transform.localScale = GetScale ();

		//If we found a character model to use then we should use it as our processor/model
		if(characterModel != null)
		{
			characterModel.Initialize();
			//Assign the character model to my model container
			characterModel.transform.parent = characterModelContainer.transform;
			characterModel.transform.rotation = Quaternion.identity;
			characterModel.transform.localPosition = Vector3.zero;
			characterModel.transform.localScale = characterRace.characterModelPrefab.transform.localScale;

			if (characterModelAttachment != null)
			{
				characterModelAttachment.transform.parent = characterModel.transform;
			}

			if (eyes == null)
			{
				GameObject temp = new GameObject ("Eyes");
				temp.transform.parent = characterModel.head.transform;
				Util.InitializeTransform (temp);
				eyes = temp;
			}

			//Assign ourselves as the model's parent, this makes sure our view direction and such is followed properly by our model when we look up or down
			characterModel.AssignCharacter(this);
		}

		//Create voice audio source
		GameObject voiceAudioSourceObject = new GameObject("Voice");
		voiceAudioSource = voiceAudioSourceObject.AddComponent<AudioSource> ();
		voiceAudioSource.outputAudioMixerGroup = Globals.GetInstance().worldSoundMixer.FindMatchingGroups("Voices")[0];
		voiceAudioSource.rolloffMode = AudioRolloffMode.Linear;
		voiceAudioSource.minDistance = 6f;
		voiceAudioSource.maxDistance = 30f;
		voiceAudioSource.playOnAwake = false;
		voiceAudioSource.spatialBlend = 1f;
		voiceAudioSource.priority = 50;//Medium-high priority

		//Assign the audio sources to the animation event handler
		AnimationEventHandler eventHandler = characterModel.GetComponent<AnimationEventHandler> ();
		if (eventHandler != null)
		{
			eventHandler.targetAudioSource = weaponAudioSource;
			eventHandler.AddSource ("Weapon/", weaponAudioSource);
			eventHandler.AddSource ("Movement/", movementAudioSource);
		}

		//Check if they have any starting buffs
		foreach (BaseBuff kit in startingBuffs)
		{
			AddBuff (kit);
		}

		//Check if any starting conditions needs to be applied
		foreach (Condition condition in startingConditions)
		{
			AddCondition (condition, this);
		}

		foreach (BaseBuff raceBuff in characterRace.raceBuffs)
		{
			AddBuff (raceBuff);
		}

		foreach (Condition raceCondition in characterRace.raceConditions)
		{
			AddCondition (raceCondition, this);
		}

		UpdateDefaultWeapon();

		voiceAudioSourceObject.transform.parent = eyes.transform;
		Util.InitializeTransform (voiceAudioSourceObject);

		//Since an assigned inventory container is technically a prefab we need to assign ourselves as the owner after deserializing to ensure the container is ours and ours alone
		inventory.owner = this;

		//Equip the current default weapon to initialize the weapon system
		if(_defaultWeapon != null)
		{
			Equip(_defaultWeapon);
		}

		EquipAvailableWeapon ();

		//Let's call the virtual Initialize method to allow any derived code to be evaluated
		Initialize();
		//Update the context tags
		ResetContextTags();
		characterModel.onModelUpdated += OnModelUpdate;
		characterModel.onModelPreUpdate += OnPreModelUpdate;

		GenerateCharacter ();
		if (characterModel != null && characterModel.GetComponent<Animation> () != null)
		{
			characterModel.GetComponent<Animation> ().cullingType = AnimationCullingType.AlwaysAnimate;
		}
		//This makes sure the muzzle is setup properly on the default weapon deserialization state and not overwritten by deserialization
		string oldMuzzleName = _muzzleName;
		_muzzleName = string.Empty;
		SetMuzzle (oldMuzzleName, _ejectName);

		if(onInitialized != null)
		{
			onInitialized.Invoke();
		}

		Precache ();
		SetName (characterName);
		// Initialisation callbacks run once. Later callers go through ExecuteOnceInitialized and
		// run immediately.
		onInitialized = null;
	}

	[MoonSharpHidden]
	public void ExecuteOnceInitialized(Callback callback)
	{
		if(_initialized == true)
		{
			callback.Invoke ();
		}
		else
		{
			onInitialized += callback;
		}
	}

	//This method adds the default weapon to the character's inventory
	[MoonSharpHidden]
	public void UpdateDefaultWeapon()
	{
		//Setup our weapon system
		Weapon prefab = GetDefaultWeaponPrefab();
		if(prefab != null)
		{
			//Our default weapon is owned by ourselves
			inventory.AddItem(prefab, false);
			_defaultWeapon = inventory.GetItemByPrefab(prefab) as Weapon;
		}
	}

	[MoonSharpHidden]
	public Weapon GetDefaultWeaponPrefab()
	{
		if(useWeapons == true)
		{
			Weapon prefab = faction.GetDefaultWeapon(characterRace);
			if(prefab == null)
			{
				prefab = characterRace.GetDefaultWeapon();
			}
			return prefab;
		}
		return null;
	}

	//This method is called before the character's model is updated
	[MoonSharpHidden]
	public void OnPreModelUpdate()
	{
		SetMuzzle ((GameObject)null);
	}

	//This method is called when the character's model is updated
	[MoonSharpHidden]
	public virtual void OnModelUpdate()
	{
		//Update our weapon texture
		if(_equippedWeapon != null && _equippedWeapon.weaponModelPrefab != null)
		{
			_equippedWeapon.ReplaceTextures (characterModel.GetModelCombiner ().GetAddedParts(_equippedWeapon.weaponModelPrefab));
		}
		UpdateMuzzle ();
		//Update our character's weapon model's active states
		bool interacting = false;
		if (_currentInteractionPoint != null && _currentInteractionPoint.IsBeingUsed () == true)
		{
			interacting = true;
		}
		foreach(GameObject weaponModel in _weaponModels)
		{
			List<SkinnedMeshRenderer> renderers = characterModel.GetModelCombiner ().GetAddedParts (weaponModel);
			foreach (SkinnedMeshRenderer renderer in renderers)
			{
				renderer.gameObject.SetActive (!interacting);
			}
		}
		if (_equippedWeapon != null && _equippedWeapon.GetFirstPersonModel () != null)
		{
			_equippedWeapon.GetFirstPersonModel ().SetActive (!interacting);
		}
	}

	[MoonSharpHidden]
	public virtual void OnDrawGizmos()
	{
		if(Application.isPlaying == false)
		{
			//Quickly show the character controller for positioning
			Gizmos.color = Color.red;
			CharacterController cc = GetComponent<CharacterController>();
			if(cc != null)
			{
				Gizmos.DrawSphere(transform.position + cc.center, cc.radius);
				Gizmos.DrawSphere(transform.position + cc.center + (Vector3.up * (cc.height / 2f - cc.radius)), cc.radius);
				Gizmos.DrawSphere(transform.position + cc.center - (Vector3.up * (cc.height / 2f - cc.radius)), cc.radius);
			}
		}
	}

	//This method is called when the object it is attached to is started on creation
	[MoonSharpHidden]
	public virtual void Start()
	{
		SnapToFloor ();
		ReorientFromTransform ();
	}

	[MoonSharpHidden]
	public void ReorientFromTransform()
	{
		// A rotation placed in the editor becomes the look direction, and the root is reset to
		// identity. The root never rotates, only the model and the eyes do.
		if (transform.rotation != Quaternion.identity)
		{
			Quaternion oldRotation = transform.rotation;
			transform.rotation = Quaternion.identity;
			SetLookDirection (oldRotation);
		}
	}

	[MoonSharpHidden]
	public void ResetVelocity()
	{
		_cachedVelocities.Clear();
		_lastPosition = transform.position;
	}

	[MoonSharpHidden]
	public virtual void SnapToFloor()
	{
		ResetVelocity();
		// Drops up to 20 units so that spawned characters settle on the floor.
		_controller.Move(-Vector3.up * 20f);
		_gravity = Vector3.zero;

		//Ensure the character's appearance is not in the middle of a squash and stretch
		HOTween.Kill (characterModelContainer.transform);
		characterModelContainer.transform.localScale = GetScale ();

		_grounded = true;
		//Ensure that the character's companions are put in the same place
		foreach (BaseCharacter companion in companions)
		{
			bool active = companion.gameObject.activeSelf;
			companion.gameObject.SetActive (true);
			companion.transform.position = transform.position;
			Vector3 offset = GetLookDirection () * Vector3.forward;
			offset.y = 0f;
			offset *= -1f;
			offset.Normalize ();
			// Companions are placed 2 units behind this character's facing, with their original
			// active state restored.
			companion.GetController ().Move (offset * 2f);
			companion.gameObject.SetActive (active);
		}
		//Ensure the jump animation blend is set to 0
		if(_characterAnimation != null && _jumpAnimationState != null)
		{
			_characterAnimation.Blend ("Jump", 0f, 0f);
		}
	}

	[MoonSharpHidden]
	public Weapon EquipAvailableWeapon()
	{
		Weapon best = null;
		foreach (BaseItem item in inventory.GetItems (true))
		{
			if (item is Weapon)
			{
				if (item.CanUse (this) == false)
				{
					continue;
				}

				// Hidden weapons are only a fallback. The first usable visible weapon wins.
				if (item.hidden == true)
				{
					if (best == null)
					{
						best = item as Weapon;
					}
				}
				else
				{
					best = item as Weapon;
					break;
				}
			}
		}
		if(best != null)
		{
			Equip (best);
		}
		return best;
	}

	[MoonSharpHidden]
	public void EquipAvailableArmor()
	{
		//This method checks our inventory to see if we have any armor with a higher price that what is already equipped
		if(useArmor == false)
		{
			return;
		}
		BaseEquipment best = null;
		int bestPrice = -1;
		best = null;
		bestPrice = -1;
		foreach(BaseItem item in inventory.GetItems(true))
		{
			if(item.CanUse(this) == false)
			{
				continue;
			}
			// Each of the torso, legs, body and head slots takes its most expensive usable armor.
			// Misc and pouch items are all equipped.
			if((item is BaseArmor) && (item as BaseArmor).equipSlot == EquipSlot.Torso && item.price > bestPrice)
			{
				//We have more expensive armor
				bestPrice = item.price;
				best = item as BaseEquipment;
			}
		}
		if(best != null)
		{
			Equip(best);
		}
		best = null;
		bestPrice = -1;
		foreach(BaseItem item in inventory.GetItems(true))
		{
			if(item.CanUse(this) == false)
			{
				continue;
			}
			if((item is BaseArmor) && (item as BaseArmor).equipSlot == EquipSlot.Legs && item.price > bestPrice)
			{
				//We have more expensive armor
				bestPrice = item.price;
				best = item as BaseEquipment;
			}
		}
		if(best != null)
		{
			Equip(best);
		}
		best = null;
		bestPrice = -1;
		foreach(BaseItem item in inventory.GetItems(true))
		{
			if(item.CanUse(this) == false)
			{
				continue;
			}
			if((item is BaseArmor) && (item as BaseArmor).equipSlot == EquipSlot.Body && item.price > bestPrice)
			{
				//We have more expensive armor
				bestPrice = item.price;
				best = item as BaseEquipment;
			}
		}
		if(best != null)
		{
			Equip(best);
		}
		bestPrice = -1;
		best = null;
		foreach(BaseItem item in inventory.GetItems(true))
		{
			if(item.CanUse(this) == false)
			{
				continue;
			}
			if((item is BaseArmor) && (item as BaseArmor).equipSlot == EquipSlot.Head && item.price > bestPrice)
			{
				//We have more expensive armor
				bestPrice = item.price;
				best = item as BaseEquipment;
			}
		}
		if(best != null)
		{
			Equip(best);
		}
		//Miscellaneous equipment
		foreach(BaseItem item in inventory.GetItems(true))
		{
			if((item is BaseArmor) && (item as BaseArmor).equipSlot == EquipSlot.Misc)
			{
				Equip(item as BaseEquipment);
			}
			if((item is BaseArmor) && (item as BaseArmor).equipSlot == EquipSlot.BackPouch)
			{
				Equip(item as BaseEquipment);
			}
			if((item is BaseArmor) && (item as BaseArmor).equipSlot == EquipSlot.FrontPouch)
			{
				Equip(item as BaseEquipment);
			}
			if((item is BaseArmor) && (item as BaseArmor).equipSlot == EquipSlot.SidePouch)
			{
				Equip(item as BaseEquipment);
			}
		}
	}

	[MoonSharpHidden]
	public float GetHealthRatio()
	{
		return (float)currentHP / (float)GetMaxHP();
	}

	[MoonSharpHidden]
	public virtual void FinalizeWeaponEquip(Weapon weapon)
	{
		if(_equippedWeapon != null)
		{
			_equippedWeapon.OnUnequip(this);
		}
		_equippedWeapon = weapon;
		if(_equippedWeapon != null)
		{
			_equippedWeapon.OnEquip(this);
		}
	}

	//This method sets the muzzle of the character
	[MoonSharpHidden]
	public void SetMuzzle(GameObject new_muzzle)
	{
		muzzle = new_muzzle;
		if(new_muzzle == null)
		{
			_muzzleLight.transform.parent = gameObject.transform;
			muzzle = gameObject;
		}
		else
		{
			_muzzleLight.transform.parent = new_muzzle.transform;
		}
		_muzzleLight.gameObject.layer = _muzzleLight.transform.parent.gameObject.layer;
		Util.InitializeTransform(_muzzleLight.gameObject);
	}

	[MoonSharpHidden]
	public virtual void CharacterInteractThink()
	{
		
	}

	[MoonSharpHidden]
	public virtual void Think(){}

	//This method plays the current voice clip on the character
	[MoonSharpHidden]
	public void SayClip()
	{
		mouthOpenThreshhold = 0f;
		if (voiceAudioSource.enabled == true && voiceAudioSource.gameObject.activeInHierarchy == true)
		{
			voiceAudioSource.clip = _clipToSay;
			if (voiceAudioSource.clip != null)
			{
				voiceAudioSource.Play();
			}
			voiceAudioSource.pitch = voicePitch;
		}
		// Captions are shown only when the listener is within 50 units, for the clip's pitched
		// length plus 0.25 s.
		if((Globals.GetInstance().GetAudioListener().transform.position - transform.position).magnitude < 50f && _clipCaptions != string.Empty)
		{
			Globals.GetInstance().captions.ShowCaptions(_clipCaptions, (_clipToSay.length) / voicePitch + 0.25f);
		}
		_clipToSay = null;
		_sayDelay = 0.0f;
	}

	protected float[] voiceSamples;

	protected float GetRMS(int channel)
	{
		voiceAudioSource.GetOutputData(voiceSamples, channel);
		float rms = 0f;
		for(int i = 0; i < voiceSamples.Length; i++)
		{
			rms += voiceSamples[i] * voiceSamples[i];
		}
		// This is the RMS over all 4096 samples of the current output buffer.
		return Mathf.Sqrt(rms / voiceSamples.Length);
	}

	//This method is called automatically each frame
	[MoonSharpHidden]
	public virtual void Update()
	{
		_inThink = true;

		//Check if we are culled, if we are, then our body has no reason to be moving its mouth since it's not visible
		if (!IsCulled ())
		{
			//Handle voice audio so that the mouth opens based on how loud the audio is
			if (voiceAudioSource.isPlaying)
			{
				// Both output channels are summed, so the mouth thresholds apply to combined
				// loudness.
				float rms = GetRMS(0) + GetRMS(1);

				// The mouth opens on new loudness peaks and closes when the level drops below 75%
				// of the last peak. Below 0.05 it stays shut.
				if (rms < 0.05f)
				{
					mouthOpenThreshhold = 0.05f;
					mouthOpen = false;
				}
				else
				{
					if(rms > mouthOpenThreshhold)
					{
						mouthOpenThreshhold = rms;
						mouthOpen = true;
					}
					else
					{
						if(rms < (mouthOpenThreshhold * 0.75f))
						{
							mouthOpenThreshhold = mouthOpenThreshhold * 0.75f;
							mouthOpen = false;
						}
					}
				}
			}
			else
			{
				mouthOpen = false;
			}
		}
		else
		{
			mouthOpen = false;
		}
		if (characterModel != null)
		{
			characterModel.mouthOpen = mouthOpen;
		}
		//Update the muzzle light visualization
		if (_muzzleLight.enabled == true && _muzzleAge < _muzzleLife)
		{
			_muzzleAge += Time.deltaTime;
			// The light's range shrinks linearly to 0 over the flash life of 0.25 s.
			_muzzleLight.range = _muzzleRange * (1f - _muzzleAge / _muzzleLife);
			if (_muzzleAge > _muzzleLife)
			{
				_muzzleAge = _muzzleLife;
				_muzzleLight.enabled = false;
			}
		}

		//Make sure that this character is alive
		if (IsAlive () == false)
		{
			return;
		}

		if (Globals.GetInstance ().GetLogicPaused () == true)
		{
			if (_logicPaused == false)
			{
				//We need to make sure that we pickup the change in logic
				_logicPaused = true;
				OnToggleLogic (_logicPaused);
			}
		}
		else if(_logicPaused == true)
		{
			//We need to make sure that we pickup the change in logic
			_logicPaused = false;
			OnToggleLogic (_logicPaused);
		}

		if (_dungeon != null && Globals.GetInstance ().GetWorldPaused (false) == true)
		{
			return;
		}

		//Update our voice clip and play/stop it
		if(_clipToSay != null && _sayDelay <= 0f)
		{
			SayClip();
		}
		else if(_sayDelay > 0.0f)
		{
			_sayDelay -= Time.deltaTime;
		}

		//Update our character's cached delta time which is used for timed logic
		_deltaTime += Time.deltaTime;
		// _deltaTime accumulates across frames until a think runs. Throttled characters then move
		// and tick with one larger step, not several small ones.
		_thinkTime = 0f;

		//Dynamic think time. We are thinking far less when the character is off screen and not directly looking at us
		Vector3 camDirection = transform.position - Camera.main.transform.position;
		// Cutscene actors, the player, the hunter and enemies in combat are never throttled, so
		// their timing stays exact.
		if(Globals.GetInstance().cutscene.IsActive() == true && IsActingInCutscene() == true)
		{
			_thinkTime = 0f;
		}
		else if(characterCutsceneActions.Count > 0)
		{
			_thinkTime = 0f;
		}
		else if(this is Player)
		{
			_thinkTime = 0f;
		}
		else if(_dungeon != null && this == _dungeon.GetHunterInstance())
		{
			_thinkTime = 0f;
		}
		else if(this is Enemy && (this as Enemy).IsInCombat() == true)
		{
			_thinkTime = 0f;
		}
		else if(Vector3.Dot(Camera.main.transform.forward, camDirection.normalized) < 0f || camDirection.sqrMagnitude > 1600f)
		{
			_thinkTime = 0.1f;
		}
		else if(camDirection.sqrMagnitude > 400f)
		{
			_thinkTime = 0.03f;
		}

		//Check if we need to update our character yet
		if (_deltaTime >= _thinkTime && Globals.GetInstance ().GetLogicPaused () == false)
		{
			if (IsConscious () == true)
			{
				if(_currentInteractionPoint == null || _currentInteractionPoint.IsBeingUsed () == false)
				{
					Think ();
				}
				else if (!_currentInteractionPoint.IsAnimating())
				{
					CharacterInteractThink ();
				}
			}
			else if (_essentialReviveTime > 0f && essential && essentialRevive)
			{
				_essentialReviveTime -= GetDeltaTime ();
				if (_essentialReviveTime <= 0f)
				{
					RegainConsciousness ();
					return;
				}
			}

			if (IsAlive () == false)
			{
				return;
			}

			// The attacker memory only decays once knockback has ended, so a long flight keeps the
			// attribution alive.
			if (_force == Vector3.zero && _attackerCooldown > 0f)
			{
				if (_lastAttacker != null)
				{
					_attackerCooldown -= GetDeltaTime ();
					if (_attackerCooldown <= 0f)
					{
						_lastAttacker = null;
						_attackerCooldown = 0f;
					}
				}
				else
				{
					_attackerCooldown = 0f;
				}
			}

			//Update our character's eyelids based on whether or not they are being launched through the air
			if (_force != Vector3.zero)
			{
				characterModel.eyesClosed = true;
			}
			else
			{
				characterModel.eyesClosed = false;
			}

			//Core AI functionality, placed on exact times during the level's run
			if (Globals.GetInstance().GetDungeon() != null)
			{
				//Tick our current conditions
				for (int i = 0; i < _conditions.Count; i++)
				{
					Condition condition = _conditions [i];
					if (condition.IsActive () == true)
					{
						condition.Think ();
					}
				}
				ReapConditions ();
			}
			// A condition tick can kill the character. Returning here keeps a dead body from
			// running movement.
			if (IsAlive () == false)
			{
				return;
			}
		}

		if(_deltaTime >= _thinkTime)
		{
			//The weapon logic should never be throttled based on camera distraction
			if (_equippedWeapon != null)
			{
				if (!Globals.GetInstance ().GetLogicPaused (false, IsActingInCutscene ()) && _currentInteractionPoint == null)
				{
					_equippedWeapon.Think ();
				}
				else
				{
					_equippedWeapon.UpdateAimAnimation ();
				}
			}

			// Facing-oriented movement is re-rotated every think, so strafing follows the current
			// look direction.
			if (_facingOrientedMovement)
			{
				_desiredMovement = GetLookDirection () * _facingOrientedDesiredMovement;
			}

			if (_currentInteractionPoint != null && _currentInteractionPoint.IsBeingUsed ())
			{
				_desiredMovement = Vector3.zero;
				_facingOrientedMovement = false;
				_movement = Vector3.zero;
			}

			if (_stunned)
			{
				_facingOrientedMovement = false;
				_desiredMovement = Vector3.zero;
			}

			if (!IsConscious ())
			{
				_facingOrientedMovement = false;
				_desiredMovement = Vector3.zero;
			}

			if (IsAlive () == false)
			{
				return;
			}

			// Culled characters skip acceleration and take the desired velocity at once. This
			// costs nothing visible and keeps them moving off screen.
			if (IsCulled ())
			{
				_movement = _desiredMovement;
			}
			else
			{
				float multiplier = 1f;
				//Apply check if we are grounded
				if (!_grounded)
				{
					//Slow down our acceleration in the air
					multiplier = 0.5f;
				}
				// Reversing direction zeroes the velocity first, so a turnaround starts from a
				// stop instead of gliding through the old direction.
				if (Vector3.Dot (_desiredMovement, _movement) < 0f)
				{
					_movement = Vector3.zero;
				}
				//Modify our current movement by using our acceleration and deceleration rates
				if (_desiredMovement.sqrMagnitude >= _movement.sqrMagnitude)
				{
					_movement = Vector3.MoveTowards (_movement, _desiredMovement, multiplier * _modifiedAcceleration * GetDeltaTime ());
				}
				else if (_movement.sqrMagnitude > 0f && _desiredMovement.sqrMagnitude > 0f && Vector3.Dot (_desiredMovement, _movement) < 0f)
				{
					_movement = Vector3.MoveTowards (_movement, _desiredMovement, multiplier * _modifiedAcceleration * GetDeltaTime ());
				}
				else
				{
					_movement = Vector3.MoveTowards (_movement, _desiredMovement, multiplier * _modifiedDeceleration * GetDeltaTime ());
				}
			}
			//Make sure our character stays grounded at all times, as long as we aren't in the jump animation
			//Disable our collisions with character interaction points to keep us from colliding with non triggers
			List<Collider> interactionCols = null;
			// The interaction point's solid colliders are switched off during the ground probe and
			// the move, so the character is not pushed out of the seat or station it is using.
			// They are re-enabled at line 3266.
			if(IsUsingCharacterInteraction() == true)
			{
				interactionCols = new List<Collider>();
				foreach(Collider col in _currentInteractionPoint.GetComponentsInChildren<Collider>())
				{
					if(col.isTrigger == false)
					{
						col.enabled = false;
						interactionCols.Add (col);
					}
				}
			}
			if(_grounded || IsUsingCharacterInteraction())
			{
				int masks = GetCollisionMask ();
				characterModelContainer.transform.localPosition = _modelContainerPosition;
				RaycastHit hit;
				// This ray starts at the capsule centre and reaches half the height plus 0.5.
				// Finding no ground within half the height plus the skin width means the feet are
				// off the floor.
				if(!Physics.Raycast(transform.position + _controller.center, -Vector3.up, out hit, (_controller.height / 2f + 0.5f), masks) || hit.distance - _controller.skinWidth > (_controller.height / 2f))
				{
					if(!IsUsingCharacterInteraction())
					{
						//Do one last check to see if we are grounded before we let the fall step play out
						Vector3 currentPosition = transform.position;
						// Before falling, a real 0.5-unit downward move tests for ground, so
						// walking down steps does not trigger a fall. If nothing is hit, the
						// position is restored and the fall starts.
						CollisionFlags flags = _controller.Move(-Vector3.up * 0.5f);
						if(flags == CollisionFlags.None)
						{
							_groundMaterial = null;
							transform.position = currentPosition;
							Fall();
						}
						else if(Physics.Raycast(transform.position + _controller.center, -Vector3.up, out hit, (_controller.height / 2f + 0.5f), masks))
						{
							_groundMaterial = hit.collider.sharedMaterial;
						}
						else
						{
							_groundMaterial = null;
						}
					}
				}
				else
				{
					_groundMaterial = hit.collider.sharedMaterial;
					// When the ground is closer than the capsule bottom, only the model is raised
					// by the gap. The controller itself is not moved. For example, a height of 2
					// with a hit at 0.9 after the skin raises the model by 0.1.
					if(hit.distance - _controller.skinWidth < (_controller.height / 2f))
					{
						float delta = _controller.height / 2f - (hit.distance - _controller.skinWidth);
						if(delta > 0.01f)
						{
							characterModelContainer.transform.localPosition += delta * Vector3.up;
						}
					}
				}
			}
			else
			{
				_groundMaterial = null;
				ApplyGravity ();
			}
			//Make sure we re-enable interaction colliders after our attempt to ground ourselves
			if(IsUsingCharacterInteraction() == true)
			{
				foreach(Collider col in interactionCols)
				{
					col.enabled = true;
				}
			}

			if(IsUsingCharacterInteraction())
			{
				_force = Vector3.zero;
				_movement = Vector3.zero;
			}
			else if (_force != Vector3.zero)
			{
				_desiredMovement = Vector3.zero;
				_facingOrientedMovement = false;
				if (_grounded == true)
				{
					_force = Vector3.zero;
				}
				else
				{
					UpdateCollisionDetector ();
					//Apply a gentle glancing force
					_controller.Move (_force * GetDeltaTime ());
					_collisionDetector.enabled = false;
				}
			}
			else if (_movement.sqrMagnitude != 0f)
			{
				UpdateCollisionDetector ();
				HandleMove (GetMovement() * GetDeltaTime ());
				_collisionDetector.enabled = false;
			}

			OnPostMove();

			// The velocity is a 5-sample moving average of horizontal displacement per think. A
			// jump of more than 3 units in one step, such as a teleport, clears the history
			// instead of producing a huge speed.
			if (_deltaTime > 0f)
			{
				Vector3 delta = transform.position - _lastPosition;
				delta.y = 0f;
				if (delta.magnitude > 3f)
				{
					ResetVelocity ();
					delta = Vector3.zero;
				}
				_lastPosition = transform.position;
				_cachedVelocities.Add (delta / GetDeltaTime ());
				while (_cachedVelocities.Count > 5)
				{
					_cachedVelocities.RemoveAt (0);
				}
				Vector3 cVelocity = Vector3.zero;
				for (int i = 0; i < _cachedVelocities.Count; i++)
				{
					Vector3 temp = _cachedVelocities [i];
					cVelocity += temp;
				}
				_velocity = cVelocity / _cachedVelocities.Count;
				//Make sure the velocity is always 0 if the character is not moving at all
				if (_velocity.magnitude < 0.001f)
				{
					_velocity = Vector3.zero;
				}
			}

			//Check if we should invoke a context tags refresh
			if (HasContextTag ("detect_movement"))
			{
				if (_velocity.sqrMagnitude > 0f || _force.sqrMagnitude > 0f)
				{
					if (!_moving)
					{
						_moving = true;
						ResetContextTags ();
					}
				}
				else if (_moving)
				{
					_moving = false;
					ResetContextTags ();
				}
			}

			//Update some turn angle based variables
			if(_turnTimeout > 0f)
			{
				_turnTimeout -= GetDeltaTime ();
				if(_turnTimeout < 0f)
				{
					_turnTimeout = 0f;
				}
			}
			// Turning counts only above a 5-degree change. The turning state then lasts 0.25 s, so
			// the idle pivot animation does not flicker.
			float deltaAngle = Util.AngleBetween (_turnDirection.eulerAngles.y, GetLookDirection ().eulerAngles.y);
			if (deltaAngle > 5f)
			{
				//We need to turn, lets turn
				_turnTimeout = 0.25f;//The amount of time to be considered turning
				_turnDirection = GetLookDirection ();
			}
			else if(_turnTimeout == 0)
			{
				deltaAngle = 0f;
			}
			//Update our turning velocity and store it in our cached velocities
			_cachedTurnVelocities.Add(deltaAngle);
			if (_cachedTurnVelocities.Count > 10)
			{
				_cachedTurnVelocities.RemoveAt (0);
			}

			if (!IsCulled())
			{
				//Check if we are moving
				if (_velocity.sqrMagnitude > 0f)
				{
					//Play a footstep sound
					if (_nextFootstep <= 0f)
					{
						OnFootstep();
						// Footsteps are spaced by distance, not time. The 2.0 budget is drained by
						// speed times dt, so at speed 4 a step plays every 0.5 s.
						_nextFootstep = 2.0f;
					}
					_nextFootstep -= _velocity.magnitude * GetDeltaTime ();
				}

				//Update the character's animation
				UpdateAnimation();

				//Rotate our character in the view direction
				Vector3 lookEuler = _lookDirection.eulerAngles;
				lookEuler.x = 0f;
				lookEuler.z = 0f;
				// Only yaw is applied to the body. Pitch stays on the eyes.
				if (characterModel.rotateHeadOnly == true)
				{
					characterModel.head.transform.rotation = Quaternion.Euler (lookEuler);
				}
				else
				{
					characterModel.transform.rotation = Quaternion.Euler (lookEuler);
				}
			}

			//This is a special case hack only run once on the first time Update is called.
			if (_animationHack == false)
			{
				_animationHack = true;
				if (useWeapons == true)
				{
					if (_equippedWeapon != null)
					{
						Equip (_equippedWeapon);
					}
					else if (_defaultWeapon != null)
					{
						Equip (_defaultWeapon);
					}
				}
			}

			//Update our current eye direction
			if (eyes != null)
			{
				eyes.transform.rotation = _lookDirection;
				UpdateEyePosition ();
			}

			// The accumulator resets only after a think has actually run.
			_deltaTime = 0f;
		}

		_inThink = false;
	}

	[MoonSharpHidden]
	public float GetDeltaTime()
	{
		// Inside Update, GetDeltaTime returns the accumulated throttled step. Outside Update it is
		// the frame delta.
		if (_inThink == true)
		{
			return _deltaTime;
		}
		return Time.deltaTime;
	}

	//This method is responsible for bringing a character back from unconsciousness
	[MoonSharpHidden]
	public virtual void RegainConsciousness()
	{
		currentHP = _maxHP;
		UpdateAnimation();
	}

	//This method moves the character by applying a movement offset
	//offset: The movement to apply
	[MoonSharpHidden]
	public virtual void HandleMove(Vector3 offset)
	{
		if (_movingTowardsPosition)
		{
			// On the final approach of an exact move, the step is clipped so it does not
			// overshoot. The flag is cleared around IsAtDestination to test against the normal
			// radius.
			if (!IsPathing () || IsPathing () && _pathIndex == _seeker.GetCurrentPath ().vectorPath.Count - 1)
			{
				if (_pathToExactPosition == true)
				{
					//We adjust the movement so that it is limited to the exact position, only while we're at the end of a path
					//Check if we are close enough to the cached _desiredPosition using the normal tolerance
					_pathToExactPosition = false;
					if(IsAtDestination(_desiredPosition))
					{
						//Save off our movement
						Vector3 direction = _desiredPosition - transform.position;
						direction.y = 0f;
						if(offset.sqrMagnitude > direction.sqrMagnitude)
						{
							offset = direction;
						}
						else
						{
							offset = direction.normalized * offset.magnitude;
						}
					}
					_pathToExactPosition = true;
				}
			}
		}
		_controller.Move(offset);
	}

	[MoonSharpHidden]
	public virtual void OnPostMove()
	{
		
	}

	[MoonSharpHidden]
	public int GetCollisionMask()
	{
		// Cached on first use. Layer changes or collision matrix changes made later are not seen.
		if(!_collisionMaskCalculated)
		{
			_collisionMaskCalculated = true;
			_collisionMask = 0;
			int triggerLayer = LayerMask.NameToLayer("Trigger");
			for(int i = 0; i < 32; i++)
			{
				if(triggerLayer == i)
				{
					continue;
				}
				if(!Physics.GetIgnoreLayerCollision(gameObject.layer, i))
				{
					_collisionMask |= (1 << i);
				}
			}
		}
		return _collisionMask;
	}

	[MoonSharpHidden]
	public bool IsUsingCharacterInteraction()
	{
		if(_currentInteractionPoint == null)
		{
			return false;
		}
		if(_currentInteractionPoint.IsBeingUsed() == false)
		{
			return false;
		}
		return true;
	}

	[MoonSharpHidden]
	public virtual void SetInteractPoint(CharacterInteractPoint point)
	{
		if (_currentInteractionPoint != point)
		{
			_currentInteractionPoint = point;
			characterModel.UpdateModel ();
		}
	}

	//This method updates the position of the character's eyes
	[MoonSharpHidden]
	public void UpdateEyePosition()
	{
		eyes.transform.localPosition = GetModifiedEyePosition();
	}

	//This method returns the point used for animation, generally the character's body
	[MoonSharpHidden]
	public override Animation GetAnimation()
	{
		return _characterAnimation;
	}

	//This method returns the current position of the character's eyes
	//returns: A Vector3 representing the local position of the character's eyes
	[MoonSharpHidden]
	public Vector3 GetModifiedEyePosition()
	{
		if(_dungeon != null && _dungeon.conversationTopicHandler != null && _dungeon.conversationTopicHandler.IsActive() == true)
		{
			return eyePosition;
		}
		if(Globals.GetInstance().GetLogicPaused() == true)
		{
			return eyePosition;
		}
		if(_grounded == false || !Globals.GetInstance().viewBob)
		{
			return eyePosition;
		}
		// View bob scales with speed relative to base speed. It sways ±0.05 sideways and up to
		// 0.0375 vertically at 6 rad/s.
		float ratio = Mathf.Clamp (_movement.magnitude / _baseMoveSpeed, 0f, 1f);
		float time = Time.time * 6f;
		return eyePosition + GetLookDirection () * new Vector3 (Mathf.Sin (time) * 0.05f * ratio, Mathf.Abs (Mathf.Cos (time) * 0.0375f) * ratio, 0f);
	}

	[MoonSharpHidden]
	public Vector3 GetMovement()
	{
		//Make sure we are not performing a cutscene action where we are allowed to move
		if (Globals.GetInstance ().cutscene.IsActive () == true && IsActingInCutscene ())
		{
		}
		else if (Globals.GetInstance ().GetLogicPaused ())
		{
			return Vector3.zero;
		}
		return _movement;
	}

	//This method returns whether the character is currently moving towards a destination
	//returns: A boolean value representing if the character is currently moving towards a destination
	[MoonSharpHidden]
	public bool IsMovingTowardsPosition()
	{
		return _movingTowardsPosition;
	}

	//This method returns a boolean value indicating whether the character is stunned or not
	[MoonSharpHidden]
	public bool IsStunned()
	{
		return _stunned;
	}

	//This method returns a boolean value indicating whether the character's ability to attack is hindered or not
	[MoonSharpHidden]
	public bool IsAttackLocked()
	{
		return _attackLocked;
	}

	//This method is called when the character stepes on something with their foot
	[MoonSharpHidden]
	public virtual void OnFootstep()
	{
		// Sneaking plays quiet steps with no noise event or decal. Normal steps alert listeners
		// within the footstep radius.
		if(_grounded && !IsPlayingScriptedAnimation ())
		{
			List<AudioClip> soundLookup = Globals.GetInstance().GetFootstepSound(_groundMaterial);
			if(soundLookup == null || soundLookup.Count == 0)
			{
				soundLookup = characterRace.footstepSounds;
			}
			if (_sneaking)
			{
				movementAudioSource.volume = 0.25f;
				movementAudioSource.clip = Util.GetRandom<AudioClip>(soundLookup);
				movementAudioSource.Play();
			}
			else
			{
				RaycastHit hit;
				if(Physics.Raycast(transform.position, Vector3.down, out hit, _controller.height, (int)Globals.GetInstance().orbitLayerMask))
				{
					//Play footstep effect
					GameObject temp = PoolManager.GetInstance().InstantiateFromPool(characterRace.footstepEffect);
					temp.transform.rotation = Quaternion.LookRotation(-_velocity);
					temp.transform.Rotate(new Vector3(Random.Range(-10f, 10f), Random.Range(-10f, 10f), Random.Range(-10f, 10f)));
					temp.transform.position = hit.point;
				}
				movementAudioSource.volume = 0.75f;
				MakeNoise(transform.position, _footstepSoundRadius, this, SoundClass.Footstep);
				movementAudioSource.clip = Util.GetRandom<AudioClip>(soundLookup);
				movementAudioSource.Play();
			}
		}
		if(onFootstep != null)
		{
			onFootstep.Invoke(this);
		}
	}

	//This method makes sure that all of the non-active conditions are removed
	[MoonSharpHidden]
	public void ReapConditions()
	{
		for(int i = 0; i < _conditions.Count; i++)
		{
			Condition condition = _conditions [i];
			if (condition.IsActive () == false)
			{
				condition.Unregister ();
				_conditions.RemoveAt (i);
				i--;
				Destroy (condition.gameObject);
			}
		}
	}

	//This method returns the character's gravity vector
	[MoonSharpHidden]
	public Vector3 GetGravity()
	{
		return _gravity;
	}

	//This method applies a vertical gravity component to the character that will start the falling process
	//magnitude: The magnitude of the gravity to apply vertically
	[MoonSharpHidden]
	public virtual void SetGravity(float magnitude)
	{
		// A zero magnitude is ignored, so it never forces a fall.
		if(magnitude != 0f)
		{
			_gravity = Vector3.up * magnitude;
			Fall();
		}
	}

	//This method gets called when this object or component is enabled
	[MoonSharpHidden]
	public virtual void OnEnable()
	{
		if(_equippedWeapon != null)
		{
			_equippedWeapon.ResetAnimation();
		}
		Globals.GetInstance ().onLoadNewLevel += OnLoadNewLevel;
		Globals.GetInstance ().onGlobalBuffsChanged += ResetContextTags;
	}

	//This method adds vertical force to the character's gravity causing them to jump
	[MoonSharpHidden]
	public virtual void Jump()
	{
		if (_stunned)
		{
			return;
		}
		movementAudioSource.volume = 1f;
		movementAudioSource.clip = Util.GetRandom<AudioClip>(characterRace.jumpSounds);
		movementAudioSource.Play();
		//Noise :O
		MakeNoise(transform.position, _footstepSoundRadius, this, SoundClass.Footstep);
		// A jump starts at 5 units/s upward. ApplyGravity then removes 10 units/s every second.
		_gravity = Vector3.up * 5f;
		Fall();
	}

	//This method resets the jumping state of the character
	[MoonSharpHidden]
	public virtual void Fall()
	{
		HOTween.Kill (characterModelContainer.transform);
		characterModelContainer.transform.localScale = GetScale ();

		_grounded = false;
		Animation ani = characterModel.GetComponent<Animation> ();
		// The jump pose is skipped while a scripted animation is playing.
		if(ani != null && _jumpAnimationState != null && _scriptedAnimation == null)
		{
			_jumpAnimationState.layer = 3;
			ani.Rewind ("Jump");
			ani.Blend ("Jump", 1f, 0.15f);
		}
		ResetContextTags ();
	}

	//This method resets the jumping state of the character when the player lands
	[MoonSharpHidden]
	public virtual void Land()
	{
		HOTween.Kill (characterModelContainer.transform);
		//Only squash and play landing sounds once the level has started
		if(_dungeon != null && _dungeon.IsLevelStarted())
		{
			Vector3 squashScale = GetScale ();
			squashScale.x *= 1.1f;
			squashScale.z *= 1.1f;
			squashScale.y *= 0.9f;

			// Squashes to 1.1 wide and 0.9 tall over 0.05 s, then recovers over 0.2 s.
			HOTween.To (characterModelContainer.transform, 0.05f, new TweenParms ().Ease (EaseType.EaseInQuad).Prop ("localScale", squashScale));
			HOTween.To (characterModelContainer.transform, 0.2f, new TweenParms ().Ease (EaseType.EaseInQuad).Prop ("localScale", GetScale ()).Delay (0.05f));
			//Footstep noise, we're hitting the ground pretty hard
			movementAudioSource.volume = 1f;
			movementAudioSource.clip = Util.GetRandom<AudioClip>(characterRace.landSounds);
			movementAudioSource.Play();
			MakeNoise(transform.position, _footstepSoundRadius, this, SoundClass.Footstep);
		}
		Animation ani = characterModel.GetComponent<Animation> ();
		if(ani != null && _jumpAnimationState != null)
		{
			ani.Blend ("Jump", 0f, 0.15f);
		}
		_grounded = true;
		ResetContextTags ();
	}

	[MoonSharpHidden]
	public bool IsPlaying(AnimationState state)
	{
		if(state == null)
		{
			return false;
		}
		if(state.enabled == false)
		{
			return false;
		}
		return true;
	}

	//This method updates the character's current animation based on their movement and other factors
	[MoonSharpHidden]
	public virtual void UpdateAnimation()
	{
		if (IsCulled ())
		{
			return;
		}

		//Check if our character has a model, if we do then it is okay to perform animation based on movement
		if(characterModel == null)
		{
			return;
		}
		if(IsAlive() == false)
		{
			return;
		}

		//Animate ourselves based on our current state
		if(_characterAnimation != null)
		{
			AnimationState unragState = _unragdollAnimationState;
			if(unragState != null && unragState.enabled == false)
			{
				unragState.layer = 0;
				unragState.weight = 1f;
				unragState.enabled = true;
			}
			if(_knockbackAnimationState != null)
			{
				// During knockback, the knockback pose overrides all other animation for this
				// frame.
				if (_force != Vector3.zero && _animatingKnockback)
				{
					if (_knockbackAnimationState.weight == 0f)
					{
						_knockbackAnimationState.layer = 18;
						_characterAnimation.CrossFade ("Knockback", 0.01f);
					}
					return;
				}
				else
				{
					if (_knockbackAnimationState.weight > 0f)
					{
						_characterAnimation.Blend ("Knockback", 0f);
					}
					else if (_knockbackAnimationState.enabled == true)
					{
						_knockbackAnimationState.enabled = false;
					}
				}
			}
		}

		float blendDelta = 4f * GetDeltaTime ();
		Vector3 movementVelocity = _velocity;

		if(_characterAnimation != null)
		{
			bool play_move_animation = true;
			//Implement scripted animation override
			if(IsPlayingScriptedAnimation())
			{
				if(_scriptedAnimationState != null)
				{
					if(_scriptedAnimationState.weight > 0f)
					{
						_scriptedAnimationState.enabled = true;
					}
					//Check if our animation has completed
					if(_scriptedAnimationState.enabled == false && _scriptedAnimation.wrapMode == WrapMode.Default)
					{
						//Go back into the default animation state
						PlayScriptedAnimation (null);
					}
				}

				if(_scriptedAnimationIsTorsoAnimation == false)
				{
					play_move_animation = false;
				}
			}
			//Check if we are currently incapacitated
			if(!IsConscious())
			{
				if(!IsPlaying(_incapacitatedAnimationState) && _incapacitatedAnimationState != null)
				{
					_incapacitatedAnimationState.layer = 19;
					_characterAnimation.CrossFade("Incapacitated");
				}
				play_move_animation = false;
			}
			else if(IsPlaying(_incapacitatedAnimationState))
			{
				if(_incapacitatedAnimationState.weight > 0f)
				{
					_incapacitatedAnimationState.weight = Mathf.MoveTowards (_incapacitatedAnimationState.weight, 0f, 4f * GetDeltaTime ());
				}
				else
				{
					_characterAnimation.Stop ("Incapacitated");
				}
			}

			//Setup our movement animation based on velocity
			//Check if our turning is off, if it is SLIGHTLY off, we can cheat a little with the movement velocity, this addition makes characters appear to pivot in the direction we want
			if(_movement.magnitude == 0f && _grounded == true)
			{
				//Check our cached angle velocities for the association with our turn timeout
				float avgAngleVelocity = 0f;
				if(_cachedTurnVelocities.Count > 0)
				{
					for(int i = 0; i < _cachedTurnVelocities.Count; i++)
					{
						avgAngleVelocity += _cachedTurnVelocities [i];
					}
					avgAngleVelocity /= _cachedTurnVelocities.Count;
				}
				//We are not moving, check if we're turning and if so, step in the forward direction a little bit to make this look good
				if(_turnTimeout > 0f)
				{
					movementVelocity = GetLookDirection () * Vector3.forward;
					movementVelocity.y = 0f;
					movementVelocity = movementVelocity.normalized * Mathf.Clamp (avgAngleVelocity * 0.75f, 0f, 4f);
				}
			}
			if(play_move_animation)
			{
				CharacterMoveAnimSet a = null;
				CharacterMoveAnimSet b = null;

				float speed = movementVelocity.magnitude;

				//Are we indeed grounded?
				if (_grounded)
				{
					string targetPrefix = string.Empty;

					if (_sneaking)
					{
						targetPrefix = "Sneaking";
					}

					//Check for an animation prefix reset
					if (_movementAnimationPrefix != targetPrefix)
					{
						_movementAnimationPrefix = targetPrefix;
						//We'll need to reset our speed
						speed = 0f;
					}

					Race.MoveAnimSet moveSetA = null, moveSetB = null;
					List<Race.MoveAnimSet> moveSets = characterRace.GetMoveAnimSets(targetPrefix);
					// Sets are expected in ascending referenceSpeed. A is the fastest set at or
					// below the speed, and B is the next faster one.
					for (int idx = 0; idx < moveSets.Count; idx++)
					{
						Race.MoveAnimSet set = moveSets[idx];
						if (set.referenceSpeed <= speed)
						{
							moveSetA = set;
						}
						else if (moveSetA != null && set.referenceSpeed > moveSetA.referenceSpeed)
						{
							moveSetB = set;
							break;
						}
					}

					a = GetAnimSet(moveSetA);
					b = GetAnimSet (moveSetB);

					float blendB = 1f;
					if(b != null)
					{
						// This is A's share. For example, sets at 2 and 5 with a speed of 3 give A
						// 1 - 1/3, about 0.67, and B about 0.33.
						blendB = 1f - Mathf.Clamp((speed - a.referenceSpeed) / (b.referenceSpeed - a.referenceSpeed), 0f, 1f);
					}

					float forwardRatio = 0f, rightRatio = 0f;
					if (speed > 0f)
					{
						Vector3 forward = eyes.transform.forward;
						forward.y = 0f;
						forward.Normalize();
						forwardRatio = Vector3.Dot (movementVelocity.normalized, forward);
						rightRatio = Vector3.Dot (movementVelocity.normalized, eyes.transform.right);
					}

					float blend = 0f;
					CharacterMoveAnimSet activeMoveStates = null;

					//Normal Animation
					blend = blendB;
					activeMoveStates = a;
					if(blend > 0f && activeMoveStates != null)
					{
						float f = forwardRatio;
						// The sideways weight is reduced by how much of the motion is forward. For
						// example, a forward ratio of 0.6 and a right ratio of 0.8 give 0.8 * 0.4
						// = 0.32.
						float r = rightRatio * (1f - Mathf.Abs(forwardRatio));

						AnimationState state = null;
						if(f == 0f && r == 0f)
						{
							state = activeMoveStates.forward;
							state.layer = 1;
							state.weight = Mathf.MoveTowards(state.weight, blend, blendDelta);
							state.enabled = true;
							_primaryMovementAnimationStates[state] = 1;
							if(!_activeMovementAnimationStates.ContainsKey(state))
							{
								_activeMovementAnimationStates[state] = 1;
								_activeMovementAnimationStatesList.Add(state);
							}
							if(activeMoveStates.referenceSpeed > 0f)
							{
								state.speed = speed / (activeMoveStates.referenceSpeed);
							}
							else
							{
								state.speed = 1f;
							}
						}
						else
						{
							// A set with no back clip plays forward only.
							if(activeMoveStates.back == null)
							{
								f = 1f;
								r = 0f;
							}
							if(f != 0f)
							{
								if(f > 0f)
								{
									state = activeMoveStates.forward;
								}
								else
								{
									state = activeMoveStates.back;
								}
								state.layer = 1;
								state.weight = Mathf.MoveTowards(state.weight, blend * Mathf.Abs(f), blendDelta);
								state.enabled = true;
								_primaryMovementAnimationStates[state] = 1;
								if(!_activeMovementAnimationStates.ContainsKey(state))
								{
									_activeMovementAnimationStates[state] = 1;
									_activeMovementAnimationStatesList.Add(state);
								}
								if(activeMoveStates.referenceSpeed > 0f)
								{
									state.speed = speed / (activeMoveStates.referenceSpeed);
								}
								else
								{
									state.speed = 1f;
								}
							}
							if(r != 0f)
							{
								if(r > 0f)
								{
									state = activeMoveStates.right;
								}
								else
								{
									state = activeMoveStates.left;
								}
								state.layer = 1;
								state.weight = Mathf.MoveTowards(state.weight, blend * Mathf.Abs(r), blendDelta);
								state.enabled = true;
								_primaryMovementAnimationStates[state] = 1;
								if(!_activeMovementAnimationStates.ContainsKey(state))
								{
									_activeMovementAnimationStates[state] = 1;
									_activeMovementAnimationStatesList.Add(state);
								}
								if(activeMoveStates.referenceSpeed > 0f)
								{
									state.speed = speed / (activeMoveStates.referenceSpeed);
								}
								else
								{
									state.speed = 1f;
								}
							}
						}
					}

					//Background animation
					blend = 1.0f-blendB;
					activeMoveStates = b;
					if(blend > 0f && activeMoveStates != null)
					{
						float f = 1f;
						float r = 0f;
						if(activeMoveStates.back != null)
						{
							f = forwardRatio;
							r = rightRatio * (1f - Mathf.Abs(forwardRatio));
						}
						AnimationState state = null;
						if(f == 0f && r == 0f)
						{
							state = activeMoveStates.forward;
							if (_idleOverrideAnimationState != null)
							{
								state = _idleOverrideAnimationState;
							}
							state.enabled = true;
							state.weight = Mathf.MoveTowards(state.weight, blend, blendDelta);
							state.layer = 1;
							_primaryMovementAnimationStates[state] = 1;
							if(!_activeMovementAnimationStates.ContainsKey(state))
							{
								_activeMovementAnimationStates[state] = 1;
								_activeMovementAnimationStatesList.Add(state);
							}
							if(activeMoveStates.referenceSpeed > 0f)
							{
								state.speed = speed / (activeMoveStates.referenceSpeed);
							}
							else
							{
								state.speed = 1f;
							}
						}
						else
						{
							if(activeMoveStates.back == null)
							{
								f = 1f;
								r = 0f;
							}
							if(f != 0f)
							{
								if(f > 0f)
								{
									state = activeMoveStates.forward;
								}
								else
								{
									state = activeMoveStates.back;
								}
								state.layer = 1;
								state.weight = Mathf.MoveTowards(state.weight, blend * Mathf.Abs(f), blendDelta);
								state.enabled = true;
								_primaryMovementAnimationStates[state] = 1;
								if(!_activeMovementAnimationStates.ContainsKey(state))
								{
									_activeMovementAnimationStates[state] = 1;
									_activeMovementAnimationStatesList.Add(state);
								}
								if(activeMoveStates.referenceSpeed > 0f)
								{
									state.speed = speed / (activeMoveStates.referenceSpeed);
								}
								else
								{
									state.speed = 1f;
								}
							}
							if(r != 0f)
							{
								if(r > 0f)
								{
									state = activeMoveStates.right;
								}
								else
								{
									state = activeMoveStates.left;
								}
								state.enabled = true;
								state.weight = Mathf.MoveTowards(state.weight, blend * Mathf.Abs(r), blendDelta);
								state.layer = 1;
								_primaryMovementAnimationStates[state] = 1;
								if(!_activeMovementAnimationStates.ContainsKey(state))
								{
									_activeMovementAnimationStates[state] = 1;
									_activeMovementAnimationStatesList.Add(state);
								}
								if(activeMoveStates.referenceSpeed > 0f)
								{
									state.speed = speed / (activeMoveStates.referenceSpeed);
								}
								else
								{
									state.speed = 1f;
								}
							}
						}
					}
				}
			}
			// States touched this frame are in the primary set and keep their weight. The others
			// fade and are disabled once their weight reaches 0.
			for (int i = 0; i < _activeMovementAnimationStatesList.Count; i++)
			{
				AnimationState state = _activeMovementAnimationStatesList [i];

				if (_primaryMovementAnimationStates.ContainsKey (state))
				{
					_primaryMovementAnimationStates.Remove (state);
				}
				else
				{
					state.weight = Mathf.MoveTowards (state.weight, 0f, blendDelta);
					if (state.weight == 0f || state.enabled == false)
					{
						state.enabled = false;
						state.weight = 0f;
						_activeMovementAnimationStatesList.RemoveAt (i);
						_activeMovementAnimationStates.Remove (state);
						i--;
					}
				}
			}
		}
	}

	//This method gets called anytime the character is exposed to a sudden sound outside of their field of view
	//position: The world position where the noise originated from
	//sound_source: The armed entity that made the sound
	//sound_class: The class of sound played
	[MoonSharpHidden]
	public virtual void OnHear(Vector3 position, ArmedEntity sound_source, SoundClass sound_class)
	{
		if(onHear != null)
		{
			onHear(position, sound_source, sound_class);
		}
	}

	//This method gets called when the character has noticed danger at a position
	//position: The world position where the danger was detected
	[MoonSharpHidden]
	public virtual void OnNoticeDanger(Vector3 position){}

	//This method returns the look direction as a quaternion
	//returns: A quaternion that represents the character's current viewing direction
	[MoonSharpHidden]
	public Quaternion GetLookDirection()
	{
		return _lookDirection;
	}

	//This method sets the character's look direction
	//direction: The character's new look direction
	[MoonSharpHidden]
	public virtual void SetLookDirection(Quaternion direction, bool clear_turn_state = true)
	{
		// NaN or all-zero quaternions are rejected, because they would corrupt later slerps.
		if(float.IsNaN(direction.eulerAngles.x))
		{
			Debug.Log ("Error: Tried to assign a NaN look direction.");
			return;
		}
		if(direction.x == 0f && direction.y == 0f && direction.w == 0f && direction.z == 0f)
		{
			Debug.Log ("Error: Tried to assign a (0,0,0,0) look direction.");
			return;
		}
		_lookDirection = direction;
		if (eyes != null)
		{
			eyes.transform.rotation = _lookDirection;
		}

		if (clear_turn_state == true)
		{
			_turnDirection = _lookDirection;
			// Clearing the turn history stops a snap rotation from being read as a turn.
			_cachedTurnVelocities = new List<float> ();
		}
	}

	[MoonSharpHidden]
	public Dungeon GetLevel()
	{
		return _dungeon;
	}

	[MoonSharpHidden]
	public override float GetSymbolValue(int symbol_index, ContextTagQuery tags, ParamEvalMode mode = ParamEvalMode.Normal, List<BuffAttribute> temporary_buffs = null)
	{
		//Check if our buffs cache needs to be updated
		if (_buffCalculation == null)
		{
			// The cached buff calculation is reused, and only its temporary buffs are swapped for
			// this query.
			_buffCalculation = GetBuffCalculation (tags, temporary_buffs);
		}
		else
		{
			_buffCalculation.SetTemporaryBuffs (tags, temporary_buffs);
		}

		//Check if this is the HP symbol
		if (symbol_index == CharacterAttributeManager.GetInstance().GetAttributeIndex("HP"))
		{
			return currentHP;
		}

		if (symbol_index == CharacterAttributeManager.GetInstance().GetAttributeIndex("Max HP"))
		{
			return GetMaxHP();
		}

		if (symbol_index == CharacterAttributeManager.GetInstance().GetAttributeIndex("CRITICAL_CHANCE"))
		{
			// Critical chance starts at 0.05 plus 0.07 per TINKER. For example, TINKER 3 gives a
			// base of 0.26 before buffs.
			return GetAttributeValue (symbol_index, tags, mode, GetAttributeValue (CharacterAttributeManager.GetInstance ().GetAttributeIndex ("TINKER"), tags, mode, 0f, temporary_buffs) * 0.07f + 0.05f, temporary_buffs, _buffCalculation);
		}

		if (symbol_index == CharacterAttributeManager.GetInstance().GetAttributeIndex("CRITICAL_MULTIPLIER"))
		{
			// Critical multiplier starts at 0.25 plus 0.075 per SNEAK.
			return GetAttributeValue (symbol_index, tags, mode, GetAttributeValue (CharacterAttributeManager.GetInstance ().GetAttributeIndex ("SNEAK"), tags, mode, 0f, temporary_buffs) * 0.075f + 0.25f, temporary_buffs, _buffCalculation);
		}

		if (symbol_index == CharacterAttributeManager.GetInstance().GetAttributeIndex("ARMOR"))
		{
			// Armor gets half of HIT as its base. For example, HIT 4 gives 2.
			return GetAttributeValue (symbol_index, tags, mode, GetAttributeValue (CharacterAttributeManager.GetInstance ().GetAttributeIndex ("HIT"), tags, mode, 0f, temporary_buffs) * 0.5f, temporary_buffs, _buffCalculation);
		}

		return base.GetSymbolValue(symbol_index, tags, mode, temporary_buffs);
	}

	[MoonSharpHidden]
	public override void SetOverrideWeapon(Weapon weapon, FireBase fire_base)
	{
		_shouldOverrideWeapon = true;
		_overrideWeapon = weapon;
		_overrideWeapon.SetOverrideFireBase (fire_base);
		ResetContextTags ();
	}

	[MoonSharpHidden]
	public override void UnsetOverrideWeapon()
	{
		_shouldOverrideWeapon = false;
		if (_overrideWeapon != null)
		{
			_overrideWeapon.SetOverrideFireBase (null);
		}
		_overrideWeapon = null;
		ResetContextTags ();
	}

	//This method resets the character's context tags
	[MoonSharpHidden]
	public override void ResetContextTags()
	{
		base.ResetContextTags();

		if (female)
		{
			AddContextTag ("gender_female");
		}
		else
		{
			AddContextTag ("gender_male");
		}

		AddContextTag ("race_" + characterRace.raceName);
		AddContextTag ("faction_" + faction.factionName);
		AddContextTags (characterRace.contextTags);
		AddContextTags (faction.contextTags);

		//Add some context tags to make this character easily recognizable in conditions
		if (GetHealthRatio() < 1f)
		{
			AddContextTag("hurt");
		}
		if (GetHealthRatio() < 0.5f)
		{
			AddContextTag("badly_hurt");
		}
		if (GetHealthRatio() < 0.25f)
		{
			AddContextTag("near_death");
		}
		if (IsAlive () == false)
		{
			AddContextTag("dead");
		}

		if (_grounded)
		{
			AddContextTag ("grounded");
		}
		if (_sneaking)
		{
			AddContextTag ("sneaking");
		}

		if (GetEquippedWeapon () != null && GetEquippedWeapon ().NeedsReload ())
		{
			AddContextTag ("needs_reload");
		}

		//Add tags to this character from their equipment slot tags
		for (int i = 0; i < _equippedItems.Count; i++)
		{
			BaseEquipment equipment = _equippedItems [i];
			// While a weapon override is active, the override supplies the tags in place of the
			// equipped weapon.
			if (equipment == _equippedWeapon && _shouldOverrideWeapon)
			{
				if (_overrideWeapon == null)
				{
					continue;
				}
				equipment = _overrideWeapon;
			}
			AddContextTags (equipment.GetContextTags ());
		}

		foreach(LimbState limbState in limbStates)
		{
			if(limbState.broken)
			{
				AddContextTag("broke_" + limbState.limbDefinition.limbName);
			}
			else
			{
				AddContextTag("has_" + limbState.limbDefinition.limbName);
			}
		}

		//Apply prioritized buffs
		ContextTagQuery buffQuery = GetContextTagQuery ();
		bool hasHangover = false;
		bool hasBuzz = false;
		bool hasCocktail = false;
		if (!Globals.isQuitting)
		{
			// Two priority passes. Priority 0 buffs add their tags first, so priority 1 buffs can
			// require them.
			for (int i = 0; i < 2; i++)
			{
				foreach (BaseBuff globalBuff in Globals.GetInstance().GetGlobalBuffs())
				{
					if ((int)globalBuff.buffPriority != i)
					{
						continue;
					}
					bool useBuff = true;
					if (globalBuff.requiredTags.Trim() != string.Empty)
					{
						string[] tags = globalBuff.requiredTags.Split(',');
						foreach (string tag in tags)
						{
							if (!buffQuery.HasContextTag(tag))
							{
								useBuff = false;
								break;
							}
						}
					}
					if (useBuff)
					{
						AddContextTags(globalBuff.GetContextTags());
						buffQuery.Add(globalBuff.GetContextTags());
					}
				}
				foreach (BaseBuff buff in _buffs.Keys)
				{
					if (buff.buffType == BaseBuff.BuffType.Buzz)
					{
						hasBuzz = true;
					}
					else if (buff.buffType == BaseBuff.BuffType.Cocktail)
					{
						hasCocktail = true;
					}
					else if (buff.buffType == BaseBuff.BuffType.Hangover)
					{
						hasHangover = true;
					}
					if ((int)buff.buffPriority != i)
					{
						continue;
					}
					bool useBuff = true;
					if (buff.requiredTags.Trim() != string.Empty)
					{
						string[] tags = buff.requiredTags.Split(',');
						foreach (string tag in tags)
						{
							if (!buffQuery.HasContextTag(tag))
							{
								useBuff = false;
								break;
							}
						}
					}
					if (useBuff)
					{
						AddContextTags(buff.GetContextTags());
						buffQuery.Add(buff.GetContextTags());
					}
				}
			}
		}

		if (hasBuzz)
		{
			AddContextTag("buzzed");
		}
		if (hasHangover)
		{
			AddContextTag("boozed");
		}
		if (hasCocktail)
		{
			AddContextTag("cocktailed");
		}

		if (_equippedWeapon != null && _equippedWeapon.ammo != null)
		{
			AddContextTag ("ammo_" + _equippedWeapon.currentAmmo);
		}
		// Must stay after the buff passes, because buffs may grant detect_movement.
		if(HasContextTag("detect_movement") && _moving)
		{
			AddContextTag ("moving");
		}

		_AddAdditionalTags ();

		// Each tag rebuild also recalculates every derived stat.
		RecalculateStats ();
		if (onContextTagsReset != null)
		{
			onContextTagsReset.Invoke ();
		}
	}

	[MoonSharpHidden]
	public virtual void _AddAdditionalTags()
	{
		
	}

	//This method is called at the end of every frame
	[MoonSharpHidden]
	public virtual void LateUpdate()
	{
		//Reorient ourselves from our physics position if needed
		if (IsActingInCutscene ())
		{
			ReorientFromTransform ();
		}
	}

	//This method returns a boolean value indicating if this character is alive and in the level
	//returns: A boolean value representing if the character is still alive and in the level
	[MoonSharpHidden]
	public bool IsAlive()
	{
		// Essential characters always count as alive. Use IsConscious for whether they are down.
		return currentHP > 0 || essential;
	}

	//This method unequips an equipped piece of equipment from the character
	[MoonSharpHidden]
	public virtual void Unequip(BaseEquipment equipment)
	{
		for (int i = 0; i < _equippedItems.Count; i++)
		{
			if (_equippedItems [i] == equipment)
			{
				_equippedItems.RemoveAt(i);
				i--;
				equipment.Unequip(this);
			}
		}
		if (equipment != null && equipment is Weapon)
		{
			FinalizeWeaponEquip (null);
		}
		if(_equippedWeapon == null)
		{
			// When the weapon is removed, the default weapon is equipped again. If there is none,
			// the character stays unarmed.
			Equip(_defaultWeapon);
		}
		ResetContextTags();
		characterModel.UpdateModel ();
		UpdateEquipment ();
		inventory.MarkItemDirty (equipment);
	}

	//This method forces the character to immediately use the equipment assigned
	//equipment: The equipment to equip
	[MoonSharpHidden]
	public BaseEquipment Equip(BaseEquipment equipment)
	{
		if (equipment == null)
		{
			return null;
		}
		equipment.Precache ();
		//First unequip any previous equipment that is equipped where the attempted equip is going
		if (equipment.equipSlot != EquipSlot.Misc)
		{
			for (int i = 0; i < _equippedItems.Count; i++)
			{
				BaseEquipment checkEquipment = _equippedItems[i];
				if (equipment.GetEquipSlot() == checkEquipment.GetEquipSlot() || ((equipment.GetEquipSlot() == EquipSlot.Body && (checkEquipment.GetEquipSlot() == EquipSlot.Torso || checkEquipment.GetEquipSlot() == EquipSlot.Legs)) || (checkEquipment.GetEquipSlot() == EquipSlot.Body && (equipment.GetEquipSlot() == EquipSlot.Torso || equipment.GetEquipSlot() == EquipSlot.Legs))))
				{
					_equippedItems [i].Unequip (this);
					_equippedItems.RemoveAt (i);
					i--;
				}
			}
		}
		else
		{
			for (int i = 0; i < _equippedItems.Count; i++)
			{
				BaseEquipment checkEquipment = _equippedItems [i];
				if (equipment.GetPrefab () == checkEquipment.GetPrefab ())
				{
					_equippedItems [i].Unequip (this);
					_equippedItems.RemoveAt (i);
					i--;
				}
			}
		}

		//Add our selected item into our equippedItems dictionary
		_equippedItems.Add(equipment);
		if (equipment != null)
		{
			if (equipment is Weapon)
			{
				FinalizeWeaponEquip (equipment as Weapon);
			}
			equipment.Equip(this);
		}

		ResetContextTags();

		//Check if I'm wearing this weapon and update my muzzle if so
		UpdateMuzzle ();

		characterModel.UpdateModel ();
		UpdateEquipment ();
		inventory.MarkItemDirty (equipment);
		return equipment;
	}

	//This method is called automatically when equipment changes to recalculate audio effects
	[MoonSharpHidden]
	public virtual void UpdateEquipment()
	{
		//Remove previous equipment audio effects
		while (_appliedEquipmentAudioEffects.Count > 0)
		{
			Component component = _appliedEquipmentAudioEffects [0];
			_appliedEquipmentAudioEffects.RemoveAt (0);
			// Immediate destroy lets freshly applied filters replace the old ones on the same
			// audio source within this call.
			DestroyImmediate (component);
		}

		//Re-apply the current equipment
		foreach (BaseEquipment eq in _equippedItems)
		{
			if (eq is BaseArmor)
			{
				BaseArmor armor = eq as BaseArmor;
				foreach (BaseEquipmentAudioEffect effect in armor.voiceEffects)
				{
					if (effect != null)
					{
						_appliedEquipmentAudioEffects.Add(effect.Apply (voiceAudioSource));
					}
				}
			}
		}
	}

	//This method gets the current buff dictionary to apply to this character, buffs include, items, conditions and globals from Globals
	//returns: The character's attributes formated as an iterable BuffDictionary
	[MoonSharpHidden]
	public override BuffCalculation GetBuffCalculation(ContextTagQuery tags, List<BuffAttribute> temporary_buffs = null, BuffCalculation calculation = null)
	{
		//Check if I need to update my calculation
		if(calculation == null)
		{
			// Rebuilt only when no calculation is passed in. The result also becomes the cache
			// used by GetSymbolValue.
			calculation = new BuffCalculation ();
			for(int i = 0; i < _equippedItems.Count; i++)
			{
				BaseEquipment equipment = _equippedItems [i];
				if (equipment == _equippedWeapon && _shouldOverrideWeapon)
				{
					if (_overrideWeapon == null)
					{
						continue;
					}
					equipment = _overrideWeapon;
				}
				equipment.GetAttributeEffects (calculation, tags);
			}
			if (Globals.GetInstance ().GetGlobalBuffs () != null && Globals.GetInstance ().GetGlobalBuffs ().Count > 0)
			{
				foreach (BaseBuff globalBuff in Globals.GetInstance().GetGlobalBuffs())
				{
					globalBuff.GetAttributeEffects(calculation, tags, 1);
				}
			}
			foreach (BaseBuff conditionBuff in _buffs.Keys)
			{
				conditionBuff.GetAttributeEffects (calculation, tags, GetBuffLevel (conditionBuff));
			}
			calculation.SetTemporaryBuffs (tags, temporary_buffs);
			_buffCalculation = calculation;
		}
		return calculation;
	}

	[MoonSharpHidden]
	public override bool IsEquipped(BaseItem item)
	{
		foreach (BaseEquipment equip in _equippedItems)
		{
			if (equip == item)
			{
				return true;
			}
		}
		return false;
	}

	[MoonSharpHidden]
	public bool IsEquipped(EquipSlot slot)
	{
		foreach (BaseEquipment equip in _equippedItems)
		{
			if (equip.GetEquipSlot () == slot)
			{
				return true;
			}
		}
		return false;
	}

	//This method returns the character's attribute from an attribute index
	//attribute_index: The attribute's index to match
	//returns: The character's attribute
	[MoonSharpHidden]
	public override CharacterAttribute GetAttribute(int attribute_index)
	{
		foreach (CharacterAttribute attribute in attributes)
		{
			if (attribute.GetAttributeIndex() == attribute_index)
			{
				return attribute;
			}
		}
		return base.GetAttribute (attribute_index);
	}

	//This method gets how many times a certain buff has been received
	//buff: The buff to search for
	//returns: The amount of times this buff has taken place in this character
	[MoonSharpHidden]
	public int GetActualBuffCount(BaseBuff buff)
	{
		int count = 0;
		if(_buffs.TryGetValue (buff, out count) == false)
		{
			//Buff stack count couldn't be matched, this character doesn't have the buff
			return 0;
		}
		return count;
	}

	[MoonSharpHidden]
	public int GetBuffLevel(BaseBuff buff)
	{
		int count = 0;
		if (_buffs.TryGetValue (buff, out count) == false)
		{
			//Buff stack count couldn't be matched, this character doesn't have the buff
			return 0;
		}

		// A maxStacks of 0 or less means no limit. Otherwise the effective level is capped, while
		// the raw count can be higher.
		if (buff.maxStacks <= 0)
		{
			return count;
		}

		return Mathf.Min(buff.maxStacks, count);
	}

	[MoonSharpHidden]
	public Dictionary<BaseBuff, int> GetBuffs()
	{
		return _buffs;
	}

	[MoonSharpHidden]
	public Condition GetCondition(Condition target)
	{
		// A prefab has no conditionPrefab, so it is matched against live instances by their
		// source. An instance is matched by identity.
		if (target.conditionPrefab == null)
		{
			foreach (Condition condition in _conditions)
			{
				if (condition.conditionPrefab == target)
				{
					return condition;
				}
			}
		}
		else
		{
			foreach (Condition condition in _conditions)
			{
				if (condition == target)
				{
					return condition;
				}
			}
		}
		return null;
	}

	[MoonSharpHidden]
	public void RemoveConditionEffect(ConditionEffect effect)
	{
		Condition temp = GetCondition (effect.condition);
		if (temp != null)
		{
			temp.Expire ();
			ReapConditions ();
		}
	}

	[MoonSharpHidden]
	public void RemoveCondition(Condition condition)
	{
		Condition temp = GetCondition (condition);
		if (temp != null)
		{
			temp.Expire ();
			ReapConditions ();
		}
	}

	[MoonSharpHidden]
	public Condition AddConditionEffect(ConditionEffect effect, BaseCharacter granter, ContextTagQuery context_tags = null)
	{
		if (context_tags == null)
		{
			context_tags = GetContextTagQuery ();
		}
		else
		{
			context_tags.Add (GetTags ());
		}
		if (!string.IsNullOrEmpty (effect.requiredTags))
		{
			string[] tags = effect.requiredTags.Split (',');
			foreach (string tag in tags)
			{
				if (!context_tags.HasContextTag (tag))
				{
					return null;
				}
			}
		}
		return AddCondition (effect.condition, granter, effect.variables);
	}

	//This method adds a condition to the character
	//condition: The condition to add
	//granter: The character that granted this condition
	//returns: The condition created on this character
	[MoonSharpHidden]
	public Condition AddCondition(Condition condition, BaseCharacter granter = null, List<BuffAttribute> variables = null)
	{
		if (condition == null)
		{
			return null;
		}

		Condition temp = GetCondition (condition);
		if (temp)
		{
			// None ignores repeats. Replace restarts the condition. Extend keeps the instance and
			// sets its timer to the longer of the two intervals.
			if (condition.stackType == Condition.StackType.None)
			{
				return null;
			}
			else if (condition.stackType == Condition.StackType.Replace)
			{
				temp.Expire ();
				ReapConditions ();
			}
			else if (condition.stackType == Condition.StackType.Extend)
			{
				temp.SetGranter (granter);
				temp.primaryTimerCondition.SetTimeLeft (Mathf.Max (temp.primaryTimerCondition.interval, condition.primaryTimerCondition.interval));
				return null;
			}
		}

		// Prefabs are instanced under this character. An already instanced condition is adopted as
		// it is.
		Condition inPrefab = condition.conditionPrefab;
		if (inPrefab == null)
		{
			inPrefab = condition;
			GameObject temp2 = (GameObject.Instantiate (condition.gameObject) as GameObject);
			condition = temp2.GetComponent<Condition> ();
			condition.conditionPrefab = inPrefab;
			condition.transform.parent = transform;
		}

		_conditions.Add (condition);
		condition.Register (this, granter, variables);

		if (!condition.IsExpired () && onConditionAdded != null)
		{
			onConditionAdded.Invoke (condition);
		}

		return condition;
	}

	//This method adds a buff to the character
	//buff: The buff to add
	[MoonSharpHidden]
	public void AddBuff(BaseBuff buff)
	{
		if (buff == null)
		{
			return;
		}

		//Check if we've already got a stack of this buff
		if (_buffs.ContainsKey (buff))
		{
			//We've already got it, increment the index
			_buffs [buff]++;
		}
		else
		{
			//We didn't have it, add it and add one
			_buffs [buff] = 1;
		}

		// Every add raises the count, but OnAdd fires only up to maxStacks. For example, with a
		// maximum of 3, a fifth add is counted but has no effect.
		if (_buffs [buff] <= buff.maxStacks || buff.maxStacks <= 0)
		{
			//Let the buff know we're receiving it
			buff.OnAdd (this);
			if (onBuffAdded != null)
			{
				onBuffAdded.Invoke (buff);
			}
		}
		ResetContextTags ();
	}

	//This method removes all buzz brews from the character
	[MoonSharpHidden]
	public void RemoveAllBuzzes()
	{
		List<BaseBuff> buffs = new List<BaseBuff>(_buffs.Keys);
		foreach(BaseBuff buff in buffs)
		{
			int amount = _buffs[buff];
			// Removes every stack of buzz and cocktail buffs.
			for(int i = 0; i < amount; i++)
			{
				if (buff.buffType == BaseBuff.BuffType.Buzz || buff.buffType == BaseBuff.BuffType.Cocktail)
				{
					RemoveBuff(buff);
				}
			}
		}
	}

	[MoonSharpHidden]
	public void RemoveBuff(BaseBuff buff)
	{
		if (buff == null)
		{
			return;
		}

		//Check if we have a stack of this buff
		if (_buffs.ContainsKey (buff))
		{
			// OnRemove fires only for stacks that were applied, so adds and removes stay balanced
			// past the cap.
			if (_buffs [buff] <= buff.maxStacks || buff.maxStacks <= 0)
			{
				buff.OnRemove (this);
			}

			//Decrement the amount of times we acquired this buff
			_buffs [buff]--;
			if (onBuffRemoved != null)
			{
				onBuffRemoved.Invoke (buff);
			}
			if (_buffs [buff] == 0)
			{
				_buffs.Remove (buff);
			}
		}
		ResetContextTags ();
	}

	//This method gets the final value after buffs and other modifiers have been factored in
	//attribute_index: The index of the attribute to search for
	//calculation: The buff calculation of all of the currently applied buffs to this character
	//returns: The character's total value after all buffs have been applied
	[MoonSharpHidden]
	public override float GetAttributeValue(int attribute_index, ContextTagQuery tags, ParamEvalMode mode = ParamEvalMode.Normal, float default_value = 0, List<BuffAttribute> temporary_buffs = null, BuffCalculation calculation = null)
	{
		if(calculation == null)
		{
			calculation = GetBuffCalculation (tags, temporary_buffs);
		}
		CharacterAttribute aggregator = GetAttribute (attribute_index);
		// The attribute's value is added to the default, buffs are applied, and the result is
		// clamped to the global cap if one exists.
		float returnValue = default_value;
		if (aggregator != null)
		{
			returnValue += aggregator.currentValue;
		}
		returnValue = calculation.GetValue (this, attribute_index, tags, mode, returnValue);
		AttributeCap cap = Globals.GetInstance().GetAttributeCap (attribute_index);
		if (cap != null)
		{
			return Mathf.Clamp (returnValue, cap.min, cap.max);
		}
		return returnValue;
	}

	[MoonSharpHidden]
	public override bool IsEnemy(ArmedEntity other_character)
	{
		// Companions are never enemies. A character with no faction treats everyone as an enemy.
		if(other_character is BaseCharacter && companions.Contains(other_character as BaseCharacter) == true)
		{
			return false;
		}
		if (GetFaction () == null)
		{
			return true;
		}
		return GetFaction().IsEnemy(other_character.GetFaction());
	}

	[MoonSharpHidden]
	public override bool IsFriend(ArmedEntity other_character)
	{
		if(other_character is BaseCharacter && companions.Contains(other_character as BaseCharacter) == true)
		{
			return true;
		}
		return GetFaction ().IsFriend(other_character.GetFaction());
	}

	[MoonSharpHidden]
	public bool IsSneaking()
	{
		return _sneaking;
	}

	//This method returns this character's current weapon
	//returns: The character's current weapon or null if they don't have one
	[MoonSharpHidden]
	public virtual Weapon GetEquippedWeapon()
	{
		return _equippedWeapon;
	}

	[MoonSharpHidden]
	public Container GetInventory()
	{
		return inventory;
	}

	[MoonSharpHidden]
	public static CombatText CreateCombatText(string text, Vector3 position, string text_type = "Combat Text")
	{
		GameObject temp = PoolManager.GetInstance().InstantiateFromPool(Resources.Load("Combat Text/" + text_type) as GameObject);
		temp.transform.position = position;
		CombatText combatText = temp.GetComponent<CombatText>();
		combatText.SetText(text);
		return combatText;
	}

	//This method applies the gravity component of the character's movement, while running the logic for moves they are performing
	[MoonSharpHidden]
	public virtual void ApplyGravity()
	{
		if (_gravity != Vector3.zero)
		{
			CollisionFlags flags = _controller.Move(_gravity * GetDeltaTime());
			if ((flags & CollisionFlags.Below) != CollisionFlags.None)
			{
				if (_gravity.y <= 0f)
				{
					Land();
				}
				_gravity = Vector3.zero;
				return;
			}
			else if ((flags & CollisionFlags.Above) != CollisionFlags.None)
			{
				_gravity = Vector3.zero;
				return;
			}
		}
		//Add a constant downwards force
		_gravity += Vector3.down * 10f * GetDeltaTime();
	}

	[MoonSharpHidden]
	public virtual BaseCharacter GetLastAttacker()
	{
		return _lastAttacker;
	}

	//This method serializes this character into a save data structure
	//returns: The character's save data
	[MoonSharpHidden]
	public virtual CharacterSaveData SerializeData()
	{
		CharacterSaveData data = new CharacterSaveData (this);
		return data;
	}

	//This method causes the character to generate their model info
	[MoonSharpHidden]
	public void GenerateCharacter()
	{
		characterModel.GenerateCharacter ();
	}

	[MoonSharpHidden]
	public int GetAdditionalStacks(BaseItem item_prefab)
	{
		bool initChange = false;
		List<int> indecies = new List<int> ();
		// Each item tag maps to an ADDITIONAL_STACKS_ attribute. New keys are filled at once. The
		// total is the sum over the item's tags.
		foreach (string itemTag in item_prefab.itemTags.Split (','))
		{
			string attr = itemTag.ToUpper ().Trim ();
			if (attr.Length == 0)
			{
				continue;
			}
			//This item has a tag that can potentially add more items to our inventory, lets fetch that attribute
			attr = "ADDITIONAL_STACKS_" + attr;
			int index = CharacterAttributeManager.GetInstance ().GetAttributeIndex (attr);
			if(_additionalItemStacks.ContainsKey(index) == false)
			{
				_additionalItemStacks [index] = 0;
				initChange = true;
			}
			indecies.Add (index);
		}
		if (initChange == true)
		{
			UpdateAdditionalStacks ();
		}
		int totalValue = 0;
		foreach(int index in indecies)
		{
			totalValue += _additionalItemStacks[index];
		}
		return totalValue;
	}

	[MoonSharpHidden]
	public SerializedItemReference SerializeItemReference(BaseItem item)
	{
		if (item == null)
		{
			return null;
		}
		//See if this item is serializable
		SerializedItemReference item_reference = new SerializedItemReference();
		item_reference.item = item.GetPrefab().name;
		if(item.IsPrefab())
		{
			// Index -1 marks a prefab reference. Other values are the item's slot index in this
			// inventory.
			item_reference.index = -1;
		}
		else
		{
			item_reference.index = inventory.GetIndexOf(item);
		}
		return item_reference;
	}

	[MoonSharpHidden]
	public BaseItem DeserializeItemReference(SerializedItemReference item_data)
	{
		//We now need to construct the item from the string
		string itemName = item_data.item;
		GameObject objectPrefab = Resources.Load("Items/" + itemName) as GameObject;
		if (objectPrefab == null)
		{
			Debug.LogWarning("Couldn't deserialize reference for: " + itemName);
			return null;
		}
		BaseItem prefab = objectPrefab.GetComponent<BaseItem> ();
		if (prefab == null)
		{
			Debug.LogError("Couldn't deserialize reference for: " + itemName);
			return null;
		}
		int index = item_data.index;
		if (index == -1)
		{
			return prefab;
		}
		return inventory.GetItemWithSerializedIndex (index);
	}

	//This method gets a character object from a hit on their hitbox which can be from the root character controller, or the individual limb colliders
	//collider: The collider that was hit
	//returns: A BaseCharacter which represents the hit character
	[MoonSharpHidden]
	public static BaseCharacter GetCharacterFromCollider(Collider collider)
	{
		if(collider == null)
		{
			return null;
		}
		// Only controller, model and third-person layers resolve to a character. Limb colliders
		// resolve through their model.
		if(collider.gameObject.layer != LayerMask.NameToLayer("Character Containers") && collider.gameObject.layer != LayerMask.NameToLayer("Character Model") && collider.gameObject.layer != LayerMask.NameToLayer("Third Person Model"))
		{
			return null;
		}
		//Check by character controller
		BaseCharacter character = collider.GetComponent<BaseCharacter>();
		if(character != null)
		{
			return character;
		}
		CharacterLimb limb = collider.GetComponent<CharacterLimb>();
		if(limb != null)
		{
			character = limb.model.GetCharacter();
		}
		return character;
	}

	//This method gets the faction of this character
	//returns: The character's faction
	[MoonSharpHidden]
	public override Faction GetFaction()
	{
		if (_temporaryFaction != null)
		{
			return _temporaryFaction;
		}
		return faction;
	}

	//This method returns the shell eject origin
	[MoonSharpHidden]
	public override GameObject GetShellEjectOrigin()
	{
		return _shellEjectOrigin;
	}

	[MoonSharpHidden]
	public void SetMuzzle(string muzzle, string eject)
	{
		if(_muzzleName != muzzle || _ejectName != eject)
		{
			_muzzleName = muzzle;
			_ejectName = eject;
			UpdateMuzzle();
		}
	}

	[MoonSharpHidden]
	public override void UpdateMuzzle()
	{
		Transform a = Util.FindDescendent(characterModel.transform, _muzzleName);
		if(a != null)
		{
			SetMuzzle(a.gameObject);
		}
		else
		{
			SetMuzzle((GameObject)null);
		}

		Transform b = Util.FindDescendent(characterModel.transform, _ejectName);
		if(b != null)
		{
			_shellEjectOrigin = b.gameObject;
		}
		else
		{
			_shellEjectOrigin = null;
		}
	}

	[MoonSharpHidden]
	public BaseEquipment GetEquipmentInSlot(EquipSlot slot)
	{
		foreach (BaseEquipment equipment in _equippedItems)
		{
			if (equipment != null && equipment.GetEquipSlot () == slot)
			{
				return equipment;
			}
		}
		return null;
	}

	//This method returns the shot origin for when a weapon is firing
	[MoonSharpHidden]
	override public Vector3 GetShootOrigin()
	{
		return transform.TransformPoint(eyePosition);
	}

	//This method returns the direction shots should be fired in from this character
	[MoonSharpHidden]
	override public Quaternion GetShootDirection()
	{
		return _lookDirection;
	}

	//This method is a getter and setter for accessing the current look direction
	[MoonSharpHidden]
	public Quaternion lookDirection
	{
		get { return GetLookDirection(); }
		set { SetLookDirection(value); }
	}

	//This method returns the game object of the character's limb with the given name
	[MoonSharpHidden]
	public GameObject GetCharacterLimb(string limb_name)
	{
		if(limb_name == "eyes")
		{
			return eyes;
		}
		CharacterLimb[] limbs = characterModel.GetComponentsInChildren<CharacterLimb>(true);
		foreach(CharacterLimb limb in limbs)
		{
			if(limb.limbName == limb_name)
			{
				return limb.gameObject;
			}
		}
		return null;
	}

	//This method gets a boolean value that represents if the character is still deserializing themselves
	[MoonSharpHidden]
	public bool IsDeserializing()
	{
		return _isDeserializing;
	}

	[MoonSharpHidden]
	public virtual void SetTemporaryFaction(Faction new_faction)
	{
		if (_temporaryFaction != new_faction)
		{
			_temporaryFaction = new_faction;
		}
	}

	[MoonSharpHidden]
	public virtual void SetDesiredMovement(Vector3 new_movement, bool snap_movement = false, bool facing_oriented = false)
	{
		_facingOrientedMovement = facing_oriented;
		if (_facingOrientedMovement == true)
		{
			_facingOrientedDesiredMovement = new_movement;
			new_movement = GetLookDirection () * new_movement;
		}
		else
		{
			_desiredMovement = new_movement;
		}
		if (snap_movement == true)
		{
			_movement = new_movement;
		}
	}

	[MoonSharpHidden]
	public override void IgnoreRays(bool ignore)
	{
		_controller.detectCollisions = !ignore;
		characterModel.IgnoreRays (ignore);
	}

	//This method returns the max HP of this character
	[MoonSharpHidden]
	public int GetMaxHP()
	{
		return _maxHP;
	}

	[MoonSharpHidden]
	public int GetCharacterGenSeed()
	{
		return _characterGenSeed;
	}

	[MoonSharpHidden]
	public override bool CanAttack()
	{
		//Ensure we are not a player and that we're not being forced in one direction
		if (!(this is Player) && _force != Vector3.zero)
		{
			return false;
		}
		if (_attackLocked)
		{
			return false;
		}
		return true;
	}

	[MoonSharpHidden]
	public void TryUncrouch()
	{
		if (_sneaking)
		{
			float crouchScale = _controllerHeight * crouchHeight;
			float offset = _controllerHeight - crouchScale;
			//Check if we can stand up from crouching
			bool blocked = false;
			Vector3 p1 = transform.position + _controller.center - Vector3.up * (_controller.height / 2f - _controller.radius);
			Vector3 p2 = transform.position + _controller.center + Vector3.up * (_controller.height / 2f - _controller.radius);
			// Sweeps the crouched capsule upward by the height it would regain. Any hit other than
			// this character's own collider blocks standing up.
			RaycastHit[] hits = Physics.CapsuleCastAll(p2, p1, _controller.radius, Vector3.up, offset, (int)Globals.GetInstance().sightLayerMask);
			foreach(RaycastHit hit in hits)
			{
				if(hit.collider == GetComponent<Collider>())
				{
					continue;
				}
				blocked = true;
				break;
			}
			if(!blocked)
			{
				_controller.height = _controllerHeight;
				Vector3 offsetPos = _controller.center;
				offsetPos.y = 0f;
				_controller.center = offsetPos;
				_controller.height = _controllerHeight;
				_sneaking = false;
				ResetContextTags ();
				HOTween.To(this, 0.25f, new TweenParms().Ease(EaseType.Linear).Prop("crouchRatio", 0f));
			}
		}
	}

	[MoonSharpHidden]
	public void ForceUncrouch()
	{
		// Killing the tweens first stops a running crouch tween from overwriting the ratio.
		HOTween.Kill (this);
		_sneaking = false;
		crouchRatio = 0f;
		_controller.height = _controllerHeight;
		Vector3 offsetPos = _controller.center;
		offsetPos.y = 0f;
		_controller.center = offsetPos;
		_controller.height = _controllerHeight;
	}

	[MoonSharpHidden]
	public virtual void TryCrouch()
	{
		if (!_sneaking)
		{
			_sneaking = true;
			ResetContextTags ();
			float crouchScale = _controllerHeight * crouchHeight;
			_controller.height = crouchScale;
			float offset = _controllerHeight - crouchScale;
			Vector3 offsetPos = _controller.center;
			// The centre drops by half the lost height, so the feet stay planted. For example, a
			// height of 2 at 0.8 becomes 1.6 with the centre at -0.2.
			offsetPos.y = -offset / 2f;
			_controller.center = offsetPos;
			HOTween.To(this, 0.25f, new TweenParms().Ease(EaseType.Linear).Prop("crouchRatio", 1f));
		}
	}

	[MoonSharpHidden]
	public override GameObject GetModel()
	{
		if (characterModel == null)
		{
			return null;
		}
		return characterModel.gameObject;
	}

	[MoonSharpHidden]
	public override void SpendAmmo(BaseItem item_prefab, int amount)
	{
		GetInventory ().RemoveItemsByPrefab (item_prefab, amount);
	}

	[MoonSharpHidden]
	public override int GetAmmoCount(BaseItem item_prefab)
	{
		BaseItem item = GetInventory ().GetItemByPrefab(item_prefab);
		if (item == null)
		{
			return 0;
		}
		return item.GetCount ();
	}

	[MoonSharpHidden]
	public override void AddWeaponModel(GameObject weapon_model)
	{
		if(characterModel.addedModels.Contains(weapon_model) == false)
		{
			characterModel.AddModel (weapon_model.gameObject);
			_weaponModels.Add (weapon_model);
		}
	}

	[MoonSharpHidden]
	public override void RemoveWeaponModel(GameObject weapon_model)
	{
		if(_weaponModels.Contains(weapon_model))
		{
			_weaponModels.Remove (weapon_model.gameObject);
			characterModel.RemoveModel (weapon_model.gameObject);
		}
	}

	[MoonSharpHidden]
	public CharacterAppearance GetAppearance()
	{
		return GetComponent<CharacterAppearance> ();
	}

	[MoonSharpHidden]
	public void PlayScriptedAnimationByName(string animation_name, float crossfade_duration = 0.25f)
	{
		Animation anim = characterModel.GetComponent<Animation>();
		//Check if this animation is already cached
		if (anim.GetClip (animation_name) == null)
		{
			//Load and cache it
			AnimationClip animationClip = Resources.Load<AnimationClip> ("Animations/" + animation_name);
			if (animationClip != null)
			{
				PlayScriptedAnimation (animationClip, crossfade_duration);
				return;
			}
		}
		PlayScriptedAnimation (anim.GetClip (animation_name));
	}

	[MoonSharpHidden]
	public void PlayScriptedAnimation(AnimationClip clip, float crossfade_duration = 0.25f)
	{
		Animation anim = characterModel.GetComponent<Animation>();
		AnimationClip oldScriptedAnimation = _scriptedAnimation;

		_scriptedAnimationState = null;
		_scriptedAnimation = clip;
		_scriptedAnimationIsTorsoAnimation = false;

		if (_scriptedAnimation != null)
		{
			if(_scriptedFadeOut != null)
			{
				_scriptedFadeOut.Complete();
			}
			// Clips are added once under a "scripted_" name on layer 20.
			if (anim["scripted_" + _scriptedAnimation.name] == null)
			{
				anim.AddClip (clip, "scripted_" + clip.name);
				_scriptedAnimationState = anim["scripted_" + _scriptedAnimation.name];
				_scriptedAnimationState.layer = 20;
			}
			_scriptedAnimationState = anim["scripted_" + _scriptedAnimation.name];
			anim.Rewind ("scripted_" + clip.name);
			//Make sure we aren't rewinding in the intro cutscene where the intro animations are all at 0, this causes them to play INSTANTLY when the cutscene wants them to play slowly, so we need to just play the animation in that case instead of cross fading
			if(_dungeon != null && _dungeon.IsLevelInitialized() == false)
			{
				anim.Play("scripted_" + clip.name);
			}
			else
			{
				//Play the scripted animation
				anim.CrossFade ("scripted_" + clip.name, crossfade_duration);
			}

			//Check if this is a torso animation
			if (_scriptedAnimation.name.EndsWith (" Torso Animation"))
			{
				_scriptedAnimationIsTorsoAnimation = true;
			}
		}
		else if(oldScriptedAnimation != null)
		{
			if (anim ["scripted_" + oldScriptedAnimation.name] != null)
			{
				if(_scriptedFadeOut != null)
				{
					_scriptedFadeOut.Complete();
				}
				_scriptedFadeOut = HOTween.To (anim ["scripted_" + oldScriptedAnimation.name], crossfade_duration, new TweenParms ().Prop ("weight", 0f).OnComplete (EndScriptedAnimation));
			}
			if (_equippedWeapon != null)
			{
				_equippedWeapon.ResetAnimation ();
			}
		}
	}

	[MoonSharpHidden]
	public void EndScriptedAnimation()
	{
		(_scriptedFadeOut.target as AnimationState).enabled = false;
	}

	[MoonSharpHidden]
	public override bool IsPlayingScriptedAnimation()
	{
		return _scriptedAnimation != null;
	}

	[MoonSharpHidden]
	public void ModifyLimbHealth(CharacterLimb limb, int amount)
	{
		ModifyLimbHealth(GetLimbState(limb), amount);
	}

	[MoonSharpHidden]
	public void ModifyLimbHealth(LimbDefinition limb_definition, int amount)
	{
		foreach(LimbState limbState in limbStates)
		{
			if(limb_definition == limbState.limbDefinition)
			{
				ModifyLimbHealth(limbState, amount);
			}
		}
	}

	[MoonSharpHidden]
	public void ModifyLimbHealth(LimbState limb_state, int amount)
	{
		if(limb_state == null)
		{
			return;
		}
		// Limb HP is clamped to the range 0 to limbHealth. Crossing 0 fires broken or healed
		// exactly once.
		limb_state.currentHP += amount;
		if (limb_state.currentHP <= 0)
		{
			limb_state.currentHP = 0;
			if (!limb_state.broken)
			{
				limb_state.broken = true;
				OnLimbBroken(limb_state);
			}
		}
		else
		{
			limb_state.currentHP = Mathf.Min(limb_state.currentHP, limb_state.limbDefinition.limbHealth);
			if (limb_state.broken)
			{
				limb_state.broken = false;
				OnLimbHealed (limb_state);
			}
		}
	}

	[MoonSharpHidden]
	public bool IsConscious()
	{
		if(currentHP <=0 && essential == true)
		{
			return false;
		}
		return IsAlive ();
	}

	[MoonSharpHidden]
	public LimbState GetLimbState(CharacterLimb limb)
	{
		return GetLimbState (limb.limbName);
	}

	[MoonSharpHidden]
	public LimbState GetLimbState(string limb_name)
	{
		foreach(LimbState limbState in limbStates)
		{
			if(limb_name == limbState.limbDefinition.limbName)
			{
				return limbState;
			}
		}
		return null;
	}

	[MoonSharpHidden]
	public void UseItem(BaseItem item)
	{
		if(item.CanUse (this))
		{
			item.OnUse (this);
			if(item is Consumable)
			{
				if(this == Globals.GetInstance().GetPlayer())
				{
					Globals.GetInstance().GetDungeon().hud.AddCombatMessage("You used " + item.GetItemName() + ".");
				}
				else
				{
					Globals.GetInstance().GetDungeon().hud.AddCombatMessage(characterName + " used " + item.GetItemName() + ".");
				}
			}
		}
		else
		{
			if(this == Globals.GetInstance().GetPlayer())
			{
				Globals.GetInstance().PlayGlobalSound(Globals.GetInstance().errorSound, "notification");
			}
			ItemUseRestriction restriction = item.CheckRestriction(this);
			string prefix = string.Empty;
			if(this == Globals.GetInstance().GetPlayer())
			{
				prefix = "You are ";
			}
			else
			{
				prefix = characterName + " is ";
			}
			Globals.GetInstance().GetDungeon().hud.AddCombatMessage(prefix + restriction.restrictionText + " to use " + item.GetItemName() + ".");
		}
	}

	[MoonSharpHidden]
	public virtual bool IsFacing(BaseCharacter other)
	{
		Vector3 myDirection = GetLookDirection() * Vector3.forward;
		myDirection.y = 0f;
		myDirection.Normalize();

		Vector3 otherDirection = other.GetLookDirection() * Vector3.forward;
		otherDirection.y = 0f;
		otherDirection.Normalize();

		// Opposing horizontal facings count as facing each other. Position is not considered.
		return Vector3.Dot(myDirection, otherDirection) < 0;
	}

	protected Dictionary<Race.MoveAnimSet, CharacterMoveAnimSet> _moveAnimSets;
	protected Dictionary<AnimationState, int> _activeMovementAnimationStates;
	protected List<AnimationState> _activeMovementAnimationStatesList;
	protected Dictionary<AnimationState, int> _primaryMovementAnimationStates;

	[MoonSharpHidden]
	public CharacterMoveAnimSet GetAnimSet(Race.MoveAnimSet move_anim_set)
	{
		if(move_anim_set == null)
		{
			return null;
		}
		if(_moveAnimSets == null)
		{
			_moveAnimSets = new Dictionary<Race.MoveAnimSet, CharacterMoveAnimSet> ();
		}
		CharacterMoveAnimSet set;
		if(_moveAnimSets.TryGetValue(move_anim_set, out set) == false)
		{
			set = new CharacterMoveAnimSet (move_anim_set, characterModel.GetComponent<Animation>());
			_moveAnimSets [move_anim_set] = set;
		}
		return set;
	}

	[MoonSharpHidden]
	public void SetSpecialAttack(SpecialAttack special_attack)
	{
		if (_currentSpecialAttack != null)
		{
			_currentSpecialAttack.onComplete -= OnSpecialAttackComplete;
			_currentSpecialAttack.Deactivate ();
			_currentSpecialAttack = null;
		}
		_currentSpecialAttack = special_attack;
	}

	[MoonSharpHidden]
	public SpecialAttack GetSpecialAttack()
	{
		return _currentSpecialAttack;
	}

	[MoonSharpHidden]
	public void ExecuteSpecialAttack()
	{
		if(_equippedWeapon != null)
		{
			_equippedWeapon.StopShots ();
			_equippedWeapon.StopCharge ();
		}
		if(_currentSpecialAttack != null)
		{
			_currentSpecialAttack.onComplete += OnSpecialAttackComplete;
			_currentSpecialAttack.Activate(this);
		}

	}

	public virtual void OnSpecialAttackComplete()
	{
		SetSpecialAttack (null);
	}

	public class CharacterBuffSaveData
	{
		public string buffName;
		public int buffLevel;
	}

	public class CharacterSaveData
	{
		//Data storage
		public string characterName;
		public int maxHP;
		public int currentHP;
		public bool female;
		public float voicePitch;
		[JsonConverter(typeof(Vector3Converter))]
		public Vector3 lookDirection;
		[JsonConverter(typeof(Vector3Converter))]
		public Vector3 position;
		public bool crouching;
		public List<CharacterAttribute.CharacterAttributeSaveData> attributes;
		public Container.InventorySaveData inventory;
		public List<CharacterBuffSaveData> buffs;
		public List<Condition.ConditionSaveData> conditions;
		public List<SerializedItemReference> equippedItems;
		public List<string> characterCustomizations;
		public int characterGeneratorSeed;
		public int skinColor;
		public int hairColor;
		public int eyeColor;
		public int faceDecalColor;
		public int bodyDecalColor;
		public List<LimbStateSaveData> limbStates;
		public List<CharacterLimbSaveData> characterLimbs;
		[JsonConverter(typeof(Vector3Converter))]
		public Vector3 modelPosition;
		[JsonConverter(typeof(Vector3Converter))]
		public Vector3 modelRotation;

		public CharacterSaveData()
		{
			//Required for JSON.Net serialization
		}

		//This constructor initializes a CharacterSaveData instance from a BaseCharacter
		public CharacterSaveData(BaseCharacter character)
		{
			//We need to copy all of the required information over into the save data structure
			characterName = character.characterName;
			maxHP = character.GetMaxHP ();
			currentHP = character.currentHP;
			female = character.female;
			voicePitch = character.voicePitch;
			//Serialize the character's attributes
			attributes = new List<CharacterAttribute.CharacterAttributeSaveData>();
			foreach (CharacterAttribute attribute in character.attributes)
			{
				attributes.Add(attribute.SerializeData());
			}
			//Serialize the inventory
			inventory = character.GetInventory().SerializeData();
			equippedItems = new List<SerializedItemReference>();
			foreach(BaseEquipment equipment in character._equippedItems)
			{
				if (equipment == null)
				{
					continue;
				}
				SerializedItemReference reference = character.SerializeItemReference(equipment);
				if (reference == null)
				{
					//Item is apparently not serializable
					continue;
				}
				equippedItems.Add (reference);
			}
			//Serialize any active conditions
			conditions = new List<Condition.ConditionSaveData>();
			foreach (Condition condition in character._conditions)
			{
				if (condition == null)
				{
					continue;
				}

				if (condition.nonSerialized)
				{
					continue;
				}

				conditions.Add (condition.SerializeData ());
			}
			//Serialize any active buffs
			buffs = new List<CharacterBuffSaveData> ();
			foreach (BaseBuff buff in character._buffs.Keys)
			{
				if (buff == null)
				{
					continue;
				}

				if (buff.nonSerialized)
				{
					continue;
				}

				CharacterBuffSaveData buffStorage = new CharacterBuffSaveData ();
				buffStorage.buffName = buff.name;
				buffStorage.buffLevel = character._buffs [buff];
				buffs.Add (buffStorage);
			}

			//Store our customizations
			characterCustomizations = new List<string>();
			foreach(CharacterCustomization customization in character.characterModel.customizations)
			{
				characterCustomizations.Add(customization.GetSerializedName());
			}

			characterGeneratorSeed = character._characterGenSeed;

			skinColor = Util.ColorToInt (character.characterModel.skinColor);
			hairColor = Util.ColorToInt (character.characterModel.hairColor);
			eyeColor = Util.ColorToInt (character.characterModel.eyeColor);
			faceDecalColor = Util.ColorToInt (character.characterModel.faceDecalColor);
			bodyDecalColor = Util.ColorToInt (character.characterModel.bodyDecalColor);

			lookDirection = character._lookDirection.eulerAngles;
			position = character.transform.position;

			crouching = character.IsSneaking();

			limbStates = new List<LimbStateSaveData> ();
			foreach(LimbState limbState in character.limbStates)
			{
				limbStates.Add (new LimbStateSaveData (limbState));
			}

			characterLimbs = new List<CharacterLimbSaveData>();
			foreach(CharacterLimb limb in character.GetModel().GetComponentsInChildren<CharacterLimb>(true))
			{
				characterLimbs.Add (new CharacterLimbSaveData (limb));
			}

			modelPosition = character.GetModel ().transform.localPosition;
			modelRotation = character.GetModel ().transform.localRotation.eulerAngles;
		}

		//This method restores the BaseCharacter object from a serialized data structure
		//character: The character to restore the state to
		public virtual void DeserializeData(BaseCharacter character)
		{
			character._isDeserializing = true;

			character.FinalizeWeaponEquip (null);

			character.SetName (characterName);
			//Restore our buffs and conditions
			character._buffs.Clear();
			// Everything is cleared before it is rebuilt, so AddBuff and AddCondition below count
			// from zero.
			character.attributes.Clear();
			character._conditions.Clear();
			character._equippedItems.Clear();
			character.transform.position = position;

			character._maxHP = maxHP;
			character.currentHP = currentHP;
			if (crouching)
			{
				character.TryCrouch ();
			}
			else
			{
				character.TryUncrouch ();
			}

			foreach (CharacterAttribute.CharacterAttributeSaveData attributeStorage in attributes)
			{
				CharacterAttribute attribute = new CharacterAttribute();
				attributeStorage.DeserializeData(attribute);
				character.attributes.Add(attribute);
			}

			//Deserialize all of our shiz
			foreach (CharacterBuffSaveData buffStorage in buffs)
			{
				string buffName = buffStorage.buffName;
				BaseBuff buff = BaseBuff.GetBuff(buffName);
				if (buff != null)
				{
					if (buff.nonSerialized)
					{
						continue;
					}
					// Buffs are re-added one stack at a time, so OnAdd runs as it would in play.
					for (int i = 0; i < buffStorage.buffLevel; i++)
					{
						character.AddBuff(buff);
					}
				}
				else
				{
					Debug.LogError ("Buff: " + buffName + " could not be found.");
					continue;
				}
			}
			//Deserialize all of our shiz
			foreach (Condition.ConditionSaveData conditionStorage in conditions)
			{
				//Create the condition
				Condition condition = Condition.DeserializeToInstance(conditionStorage);
				BaseCharacter granter = character;
				if (conditionStorage.notSelfGranted)
				{
					granter = null;
				}
				if (condition != null)
				{
					character.AddCondition (condition, granter);
				}
			}

			// The default weapon is cleared before the inventory is restored, then looked up again
			// from the restored items.
			character._defaultWeapon = null;

			//Set my default weapon to null momentarily because it won't match this character for some reason, this also resets the equipped item's weapon values
			character.inventory.owner = character;
			//We need to deserialize the inventory
			inventory.DeserializeData(character.inventory);
			Weapon prefab = character.GetDefaultWeaponPrefab();
			character._defaultWeapon = character.inventory.GetItemByPrefab(prefab) as Weapon;
			if (character._defaultWeapon != null)
			{
				character.Equip(character._defaultWeapon);
			}

			//Loop back through the items and equip anything that was equipped before
			foreach(SerializedItemReference item_reference in equippedItems)
			{
				//We now need to construct the item from the string
				BaseEquipment equipment = character.DeserializeItemReference(item_reference) as BaseEquipment;
				if (equipment == null)
				{
					Debug.LogWarning("Couldn't equip item");
					continue;
				}
				character.Equip (equipment);
			}
			character.inventory.owner = character;
			character.inventory.containerName = character.characterName;
			character.female = female;
			character._characterGenSeed = characterGeneratorSeed;
			character.voicePitch = voicePitch;

			//Restore our context tags
			character.ResetContextTags();

			character.GenerateCharacter ();

			//Apply saved color values
			character.characterModel.skinColor = Util.IntToColor(skinColor);
			character.characterModel.hairColor = Util.IntToColor(hairColor);
			character.characterModel.eyeColor = Util.IntToColor(eyeColor);
			character.characterModel.faceDecalColor = Util.IntToColor(faceDecalColor);
			character.characterModel.bodyDecalColor = Util.IntToColor(bodyDecalColor);

			//Apply character customizations
			foreach(string customization in characterCustomizations)
			{
				CharacterCustomization cust = CustomizationManager.GetInstance().GetCustomizationByName(customization);
				if(cust != null)
				{
					for(int j = 0; j < character.characterModel.customizations.Count; j++)
					{
						CharacterCustomization current = character.characterModel.customizations[j];
						if(current.slot == cust.slot)
						{
							character.characterModel.customizations.RemoveAt(j);
							character.characterModel.customizations.Insert(j, cust);
						}
					}
				}
			}
			character.characterModel.ApplyCustomizations ();

			character.SetLookDirection (Quaternion.Euler (lookDirection));

			// A dead non-essential character is turned back into a ragdoll corpse before its limbs
			// are restored.
			if (!character.IsAlive ())
			{
				character.Die ();
			}
			//Restore limb states
			if(limbStates != null)
			{
				foreach (LimbStateSaveData limbState in limbStates)
				{
					LimbState target = character.GetLimbState (limbState.limbName);
					if (target != null)
					{
						target.currentHP = limbState.health;
						character.ModifyLimbHealth (target, 0);
					}
				}
			}

			//Restore limbs
			character.GetModel().transform.localPosition = modelPosition;
			character.GetModel().transform.localRotation = Quaternion.Euler(modelRotation);

			if (characterLimbs != null)
			{
				List<CharacterLimb> limbs = new List<CharacterLimb> (character.GetModel ().GetComponentsInChildren<CharacterLimb> (true));
				foreach (CharacterLimbSaveData limb in characterLimbs)
				{
					foreach (CharacterLimb originalLimb in limbs)
					{
						if (originalLimb.gameObject.name == limb.limbObjectName)
						{
							// Each limb is deactivated while it is broken and moved, then
							// activated again.
							originalLimb.gameObject.SetActive (false);
							if (limb.broken)
							{
								originalLimb.Break ();
							}
							originalLimb.transform.localRotation = Quaternion.Euler (limb.rotation);
							originalLimb.transform.localPosition = limb.position;
							originalLimb.gameObject.SetActive (true);
							break;
						}
					}
				}
			}
			//Check if we're dead
			character._maxHP = maxHP;
			character.currentHP = currentHP;
			// A downed essential reviver is loaded back at full HP.
			if (!character.IsConscious() && character.essential && character.essentialRevive)
			{
				character.currentHP = character._maxHP;
				character.UpdateAnimation ();
			}

			//Recalculate stats if needed
			character.RecalculateStats();
			character.ResetVoice ();

			character._isDeserializing = false;
		}

		public class LimbStateSaveData
		{
			public string limbName;
			public int health;

			public LimbStateSaveData()
			{
				//Required for JSON.Net serialization
			}

			public LimbStateSaveData(LimbState limb_state)
			{
				limbName = limb_state.limbDefinition.limbName;
				health = limb_state.currentHP;
			}
		}

		public class CharacterLimbSaveData
		{
			[JsonConverter(typeof(Vector3Converter))]
			public Vector3 position;
			[JsonConverter(typeof(Vector3Converter))]
			public Vector3 rotation;
			public bool broken;
			public string limbObjectName = string.Empty;

			public CharacterLimbSaveData()
			{
				//Required for JSON.Net serialization
			}

			public CharacterLimbSaveData(CharacterLimb limb)
			{
				limbObjectName = limb.gameObject.name;
				position = limb.transform.localPosition;
				rotation = limb.transform.localRotation.eulerAngles;
				broken = limb.IsBroken();
			}
		}
	}

	public class SerializedItemReference
	{
		public string item;
		public int index;
	}

	[MoonSharpHidden]
	public bool logicPaused
	{
		get{ return _logicPaused; }
	}

	[MoonSharpHidden]
	public bool attackLocked
	{
		get{ return _attackLocked; }
	}

	//Class that stores certain defitions for character's movement animations
	public class CharacterMoveAnimSet
	{
		public AnimationState forward;
		public AnimationState left;
		public AnimationState right;
		public AnimationState back;
		public float referenceSpeed = 1f;

		public CharacterMoveAnimSet(Race.MoveAnimSet source, Animation animation)
		{
			if (!string.IsNullOrEmpty(source.forward))
			{
				forward = animation [source.forward];
			}
			if (!string.IsNullOrEmpty(source.left))
			{
				left = animation [source.left];
			}
			if (!string.IsNullOrEmpty(source.right))
			{
				right = animation [source.right];
			}
			if (!string.IsNullOrEmpty(source.back))
			{
				back = animation [source.back];
			}
			referenceSpeed = source.referenceSpeed;
		}
	}
}
