/*
 * Runs a door that players open by interacting, pick with lockpick items, or blast open by
 * damaging it while it is locked. Opening sets opened, then UpdateTag changes the A* pathfinding
 * graph over the door's collider bounds and refreshes the lights, UpdateMinimapDisplay updates the
 * minimap marker, and the rooms on both exits are activated. ModifyHealth adds hits into
 * frameDamage, and LateUpdate checks that total against lockLevel once per frame.
 * Initialize(first, second) creates the cullable and the minimap marker, and Start calls it with
 * nulls if the base class has not been initialized.
 */
using UnityEngine;
using System.Collections.Generic;
using Pathfinding;

public class Door : BaseAttackableEntity, Interactable
{
	public string doorName = "Door";

	public bool opened;
	public bool broken;

	public Vector3 offset;
	protected bool _openPositionCalculated = false;
	protected Vector3 _openedPosition;

	public AudioClip doorSound;
	public AudioClip forceSound;

	public int openTag;
	public int closedTag;

	public int lockLevel;

	public Color lockedColor = Color.white;
	public Color unlockedColor = Color.white;

	public RoomExit firstExit;
	public RoomExit secondExit;

	public MinimapDoor minimapDoor;

	protected BaseCullable _cullable;
	public List<Renderer> renderers;

	public GameObject breakEffect;
	public float frameDamage = 0;

	/// <summary>
	/// Records the opened state last sent as a penalty for non-room doors, so the penalty changes
	/// only when opened changes; starting at true means the first closed update adds +10000.
	/// </summary>
	protected bool _opened = true;

	public Vector3 doorHitPoint = Vector3.zero;

	/// <summary>
	/// Only closed doors are interactable; locked, broken or inaccessible closed doors still are,
	/// and GetInteractText explains why they won't open.
	/// </summary>
	public bool IsInteractable(Player player)
	{
		if (opened)
		{
			return false;
		}

		return true;
	}

	/// <summary>
	/// The parameterless override does nothing, and setup lives in the two-exit overload, which
	/// calls base.Initialize itself.
	/// </summary>
	public override void Initialize ()
	{
	}

	public void Initialize(RoomExit first_exit, RoomExit second_exit)
	{
		base.Initialize();

		_cullable = GetComponent<BaseCullable>();
		renderers = new List<Renderer>(GetComponentsInChildren<Renderer>());

		if (_cullable == null)
		{
			_cullable = gameObject.AddComponent<BaseCullable>();
		}

		// The cull room comes from the first exit's position when there is one, otherwise from the
		// door's own position.
		if (first_exit != null)
		{
			_cullable.UpdateCullRoomFromPosition(first_exit.transform.position);
		}
		else
		{
			_cullable.UpdateCullRoomFromPosition(this.transform.position);
		}

		_cullable.RegisterCallbacks(OnBecomeCulled, OnBecomeUnculled);

		this.firstExit = first_exit;
		this.secondExit = second_exit;

		// The marker is parented to the door while InitializeTransform runs and then detached, so
		// it is not a child of the door.
		GameObject minimap_door_go = Instantiate(Resources.Load("Minimap Door")) as GameObject;
		minimapDoor = minimap_door_go.GetComponent<MinimapDoor>();
		minimapDoor.transform.parent = transform;
		minimapDoor.gameObject.InitializeTransform();
		minimapDoor.transform.parent = null;
		UpdateMinimapDisplay();

		UpdateLights();
	}

	public void OnDestroy()
	{
		if (minimapDoor != null)
		{
			Destroy(minimapDoor);
		}
	}

	public void OnBecomeCulled()
	{
		foreach (Renderer renderer in renderers)
		{
			renderer.enabled = false;
		}
	}

	public void OnBecomeUnculled()
	{
		foreach (Renderer renderer in renderers)
		{
			renderer.enabled = true;
		}
	}

	/// <summary>
	/// Checks run in a fixed order: inaccessible, then locked (with or without a lockpick), then
	/// plain. The lockpick count comes from the global player, not from the player argument.
	/// </summary>
	public virtual string GetInteractText(Player player)
	{
		if (!IsOpenable())
		{
			return "Open\n"+doorName+" (INACCESSIBLE)";
		}
		else if (lockLevel > 0)
		{
			BaseItem lockpick_item = Globals.GetInstance().GetPlayer().GetInventory().GetItemByPrefab(Globals.GetInstance().lockpickItem);
			if (lockpick_item != null)
			{
				return "Use "+Globals.GetInstance().lockpickItem.GetItemName()+" on "+doorName+" ("+lockpick_item.GetCount()+" remaining)\n";
			}
			return "Open\n"+doorName+" (Locked)";
		}
		else
		{
			return "Open\n"+doorName;
		}
	}

	public void Start()
	{
		if (breakEffect != null)
		{
			breakEffect.SetActive(false);
		}

		if (!_initialized)
		{
			Initialize(null, null);
		}
	}

	public bool IsRoomDoor()
	{
		return firstExit != null && secondExit != null;
	}

	/// <summary>
	/// A door with exactly one exit set can never be opened; it needs both exits or neither, and it
	/// must not be broken or already open.
	/// </summary>
	public bool IsOpenable()
	{
		if (broken) return false;

		return ((firstExit == null && secondExit == null) || (firstExit != null && secondExit != null)) && opened == false;
	}
	public bool IsLocked()
	{
		return lockLevel > 0;
	}

	public void OnInteract(Player player)
	{
		if (!IsOpenable())
		{
			return;
		}

		// Picking a lock never opens the door in the same call; even after lockLevel reaches zero,
		// the player must interact again to open it.
		if (lockLevel > 0)
		{
			BaseItem lockpick_item = player.GetInventory().GetItemByPrefab(Globals.GetInstance().lockpickItem);
			if (lockpick_item != null)
			{
				lockpick_item.PlayUseSound(player);
				player.GetInventory().RemoveItem(lockpick_item);

				// At least 1; with TINKER 0 this is 5 and with TINKER 1 it is 10. For lockLevel 12
				// and TINKER 0, three picks give 7, 2 and -3, and each pick uses up one item.
				var strength = Mathf.Max(1, Mathf.CeilToInt(BaseEntity.EvaluateParam("5 * (1 + [TINKER])", player)));

				_dungeon.hud.BudgeLock();
				lockLevel -= strength;
				if (lockLevel <= 0)
				{
					Globals.GetInstance().PlayGlobalSound(Globals.GetInstance().GetDungeon().hud.lootSound, "notification");
					_dungeon.hud.AddCombatMessage("Used "+Globals.GetInstance().lockpickItem.GetItemName()+" on door. Door unlocked!");
				}
				else
				{
					_dungeon.hud.AddCombatMessage("Used "+Globals.GetInstance().lockpickItem.GetItemName()+" on door. Door strength reduced by "+strength+"!");
				}
			}
			else
			{
				if (!Globals.GetInstance().HasKey("tutorial_breaking_doors"))
				{
					Globals.GetInstance().ShowTutorial("tutorial_breaking_doors");
				}

				_dungeon.hud.AddCombatMessage("This door is locked.");
				_dungeon.hud.BudgeLock();

				Globals.GetInstance().PlayGlobalSound(Globals.GetInstance().errorSound, "notification");
			}
		}
		else if (!opened)
		{
			player.lastPosition = this.transform.position;
			Open();
		}
		// Runs after every path except the early return for an inaccessible door, so the prompt
		// reflects the new lock or open state.
		player.UpdateInteractionTarget();
	}

	public void UpdateTag()
	{
        // Needs at least one child collider. The bounds start from the first collider, inactive
        // ones included, and then grow to cover the active colliders.
        Collider[] colliders = GetComponentsInChildren<Collider>(true);

		Bounds bounds = colliders[0].bounds;
		foreach (Collider collider in GetComponentsInChildren<Collider>())
		{
			bounds.Encapsulate(collider.bounds);
		}

		GraphUpdateObject graph_update = new GraphUpdateObject(bounds);
		// Room doors switch the A* tag between openTag and closedTag. Tags above 31 are rejected
		// because the graph supports only 32 tags, and that return also skips the light update.
		if (firstExit != null && secondExit != null)
		{
			int tag_to_set = (opened) ? openTag : closedTag;
			if (tag_to_set > 31)
			{
				Debug.LogError("tag > 31");
				return;
			}
			graph_update.modifyTag = true;
			graph_update.setTag = tag_to_set;
		}
		else
		{
			if (_opened != opened)
			{
				if (opened)
				{
					graph_update.addPenalty = -10000;
				}
				else
				{
					graph_update.addPenalty = 10000;
				}
				_opened = opened;
			}
		}

		// Only the tag or penalty is applied; nodes are not re-checked against physics for
		// walkability.
		graph_update.updatePhysics = false;
		AstarPath.active.UpdateGraphs( graph_update );

		UpdateLights();
	}

	public void UpdateLights()
	{
		// Inaccessible doors have their lights switched off. Other doors only get recolored here,
		// never switched back on.
		if (!IsOpenable())
		{
			foreach (Light light in GetComponentsInChildren<Light>(true))
			{
				light.enabled = false;
			}
		}
		else if(IsLocked())
		{
			foreach (Light light in GetComponentsInChildren<Light>(true))
			{
				light.color = lockedColor;
			}
		}
		else
		{
			foreach (Light light in GetComponentsInChildren<Light>(true))
			{
				light.color = unlockedColor;
			}
		}
	}

	/// <summary>
	/// With animate false the clip jumps to its last frame through Sample, with no sound.
	/// LateUpdate and save loading open doors this way.
	/// </summary>
	public void Open(bool animate = true)
	{
		if (GetComponent<Animation>() != null)
		{
			if (animate)
			{
				GameSound.PlaySound(doorSound, transform.position);

				GetComponent<Animation>().Rewind("Open");
				GetComponent<Animation>().Play("Open");
			}
			else
			{
				GetComponent<Animation>().Play("Open");
				GetComponent<Animation>()["Open"].normalizedTime = 1.0f;
				GetComponent<Animation>().Sample();
			}
		}
		opened = true;

		UpdateTag();
		UpdateMinimapDisplay();

		if (firstExit != null && firstExit.room != null)
		{
			firstExit.room.Activate();
		}

		if (secondExit != null && secondExit.room != null)
		{
			secondExit.room.Activate();
		}
	}

	/// <summary>
	/// Worked out once, on the first read, from localPosition plus offset and then cached, so later
	/// moves of the door are not reflected.
	/// </summary>
	public Vector3 openedPosition
	{
		get
		{
			if (!_openPositionCalculated)
			{
				_openPositionCalculated = true;
				_openedPosition = transform.localPosition + offset;
			}
			return _openedPosition;
		}
	}

	public override int ModifyHealth (float amount, ArmedEntity source, ContextTagQuery tags, ContextTagQuery damage_tags, CharacterLimb limb, Vector3? hit_point, WeaponClass damage_weapon_class, IKillSource kill_source, VariableDefinitions vars = null)
	{
		// Only locked doors take damage. Negative amounts add up as positive damage: -3.5 floors
		// to -4 and adds 4. hit_point must have a value.
		if (lockLevel <= 0)
		{
			return 0;
		}

		if (amount < 0)
		{
			frameDamage += Mathf.Abs(Mathf.FloorToInt(amount));
		}

		if (source is Player)
		{
			Globals.GetInstance().GetDungeon().hud.BudgeLock();
		}
		doorHitPoint = hit_point.Value;

		return (int)amount;
	}

	public void LateUpdate()
	{
		// Damage from every hit in one frame is added together and compared with lockLevel. With
		// lockLevel 10, two hits of 6 total 12 and blow the door open. Damage never lowers
		// lockLevel, so a single frame's total must reach it.
		if ((int)frameDamage > 0)
		{
			if (IsLocked() && IsOpenable() && (int)frameDamage >= lockLevel)
			{
				HUD hud = _dungeon.hud;
				hud.AddCombatMessage("Door blown open!");
				Globals.GetInstance().PlayGlobalSound(hud.lootSound, "notification");

				if (breakEffect != null)
				{
					breakEffect.SetActive(true);
				}
				GameSound.PlaySound(forceSound, this.transform.position);

				Open(false);
				lockLevel = 0;

				BaseCharacter.CreateCombatText("<color=#FF0000>" + (-frameDamage) + "</color>", doorHitPoint, "Combat Text");
			}
			else
			{
				BaseCharacter.CreateCombatText("<color=#555555>" + (-frameDamage) + "</color>", doorHitPoint, "Combat Text");
			}
			frameDamage = 0;
		}
	}

	public void UpdateMinimapDisplay()
	{
		// The marker is shown only while the door is closed and openable.
		if (!IsOpenable())
		{
			minimapDoor.gameObject.SetActive(false);
			return;
		}

		if (this.opened)
		{
			minimapDoor.gameObject.SetActive(false);
		}
		else
		{
			minimapDoor.gameObject.SetActive(true);
		}
	}

    public void OnTarget(Player player)
    {
    }
}
