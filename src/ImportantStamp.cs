/*
 * Runs a saveable stamp with a growth stage and a cooldown timer. At stage -1 or 0, interacting
 * offers to soak the stamp in guts. Choosing a guts item sets stage 1 and records the world time.
 * Once cooldown has passed, interacting opens the item-select menu, and clicking valid equipment
 * adds equipmentMod to it and resets to stage 0 with no timer. Both menus share the dungeon's
 * item-select menu: handlers are added when it opens, and OnItemSelectMenuClosed removes itself
 * from onClose. The save data carries the stage and the last use time.
 */
using UnityEngine;

public class ImportantStamp : Saveable, Interactable
{
	/// <summary>
	/// Persists the growth stage and soak start time so a soak in progress survives save and load.
	/// </summary>
	public class ImportantStampSaveData : SaveableData
	{
		public int currentGrowthStage = -1;
		public double lastUseTime = -1.0;

		public override void SerializeData(Saveable saveable)
		{
			base.SerializeData(saveable);
			ImportantStamp importantStamp = saveable as ImportantStamp;
			currentGrowthStage = importantStamp._currentGrowthStage;
			lastUseTime = importantStamp._lastUseTime;
		}

		public override void DeserializeData(Saveable saveable)
		{
			base.DeserializeData(saveable);
			// The as-cast skips restoring when the saveable is some other type.
			if (saveable as ImportantStamp != null)
			{
				ImportantStamp importantStamp = saveable as ImportantStamp;
				importantStamp._lastUseTime = lastUseTime;
				// Restores through SetCurrentGrowthStage rather than the field, so a saved stage 2
				// turns readyEffect on and clears its particles.
				importantStamp.SetCurrentGrowthStage(currentGrowthStage);
			}
		}
	}

	protected Player _player;

	protected double _lastUseTime;

	public GameObject readyEffect;

	public EquipmentModification equipmentMod;

	/// <summary>
	/// Measured in the same units as Globals worldTime, which IsReady compares against.
	/// </summary>
	public float cooldown = 86400f;

	protected int _currentGrowthStage = -1;

	public void Awake()
	{
		readyEffect.gameObject.SetActive(false);
	}

	public override SaveableData CreateSaveableData()
	{
		return new ImportantStampSaveData();
	}

	public string GetInteractText(Player player)
	{
		return "Use\n" + GetInteractName();
	}

	public bool IsInteractable(Player player)
	{
		return true;
	}

	public void Update()
	{
		// Runs every frame from IsReady, so readyEffect shows whenever the cooldown has elapsed,
		// whatever the stage set it to.
		if (IsReady())
		{
			readyEffect.gameObject.SetActive(true);
		}
		else
		{
			readyEffect.gameObject.SetActive(false);
		}
	}

	public bool IsReady()
	{
		// A value of 0 or less means no soak is running; stamping stores -1 here. Example: soaked
		// at worldTime 1000 with cooldown 86400, ready from 87400 on.
		if (_lastUseTime <= 0.0)
		{
			return false;
		}
		if (Globals.GetInstance().worldTime >= _lastUseTime + cooldown)
		{
			return true;
		}
		return false;
	}

	/// <summary>
	/// Item-select click handler for stamping; CheckItem rejects the item with an error popup,
	/// otherwise equipmentMod is added and the stamp returns to idle.
	/// </summary>
	public void OnItemClicked(Container container, BaseItem item)
	{
		PopupManager popup = Globals.GetInstance().popup;
		if (!CheckItem(item))
		{
			Globals.GetInstance().PlayGlobalSound(Globals.GetInstance().errorSound, "notification");
			popup.BeginPopup("Can't stamp!");
			popup.AddWidget<PopupLabel>(string.Empty).SetLabel("This item cannot be stamped.");
			popup.AddWidget<PopupSpacer>(string.Empty);
			popup.AddWidget<PopupButton>(string.Empty).SetAlignment(TextAnchor.UpperRight).SetHotkey("Accept")
				.SetLabel("Okay")
				.AddCallback(delegate
				{
					popup.ClosePopup();
				});
			popup.EndPopup();
			return;
		}
		HUD hud = Globals.GetInstance().GetDungeon().hud;
		hud.AddCombatMessage("Stamped " + item.GetItemName() + "!");
		(item as BaseEquipment).AddMod(equipmentMod);
		Dungeon dungeon = Globals.GetInstance().GetDungeon();
		dungeon.ingameMenu.Deactivate();
		// Clearing the time makes IsReady false until the next soak.
		_lastUseTime = -1.0;
		// Forcing -1 first skips SetCurrentGrowthStage's leaving-stage-2 branch, so readyEffect is
		// not touched there.
		_currentGrowthStage = -1;
		SetCurrentGrowthStage(0);
	}

	/// <summary>
	/// Leaving stage 2 hides readyEffect; entering stage 2 shows it and clears its particle systems
	/// so they restart empty.
	/// </summary>
	public void SetCurrentGrowthStage(int stage)
	{
		if (_currentGrowthStage == 2)
		{
			readyEffect.gameObject.SetActive(false);
		}
		_currentGrowthStage = stage;
		if (_currentGrowthStage == 2)
		{
			readyEffect.gameObject.SetActive(true);
			ParticleSystem[] componentsInChildren = readyEffect.GetComponentsInChildren<ParticleSystem>();
			foreach (ParticleSystem particleSystem in componentsInChildren)
			{
				particleSystem.Clear();
			}
		}
	}

	public void OnGutsItemClicked(Container container, BaseItem item)
	{
		PopupManager popup = Globals.GetInstance().popup;
		if (!CheckGutsItem(item))
		{
			Globals.GetInstance().PlayGlobalSound(Globals.GetInstance().errorSound, "notification");
			popup.BeginPopup("Not guts!");
			popup.AddWidget<PopupLabel>(string.Empty).SetLabel("Only guts can be used as stamp ink.");
			popup.AddWidget<PopupSpacer>(string.Empty);
			popup.AddWidget<PopupButton>(string.Empty).SetAlignment(TextAnchor.UpperRight).SetHotkey("Accept")
				.SetLabel("Okay")
				.AddCallback(delegate
				{
					popup.ClosePopup();
				});
			popup.EndPopup();
			return;
		}
		HUD hud = Globals.GetInstance().GetDungeon().hud;
		hud.AddCombatMessage("Began soaking stamp in " + item.GetItemName() + "!");
		Dungeon dungeon = Globals.GetInstance().GetDungeon();
		dungeon.ingameMenu.Deactivate();
		// The soak start time; IsReady compares worldTime against this plus cooldown.
		_lastUseTime = Globals.GetInstance().worldTime;
		_currentGrowthStage = -1;
		SetCurrentGrowthStage(1);
	}

	/// <summary>
	/// Needs _player set, which both menu-opening paths do; it unsubscribes itself, refreshes the
	/// player's interaction target and drops the reference.
	/// </summary>
	public void OnItemSelectMenuClosed()
	{
		Dungeon dungeon = Globals.GetInstance().GetDungeon();
		dungeon.ingameMenu.itemSelect.onClose -= OnItemSelectMenuClosed;
		_player.UpdateInteractionTarget();
		_player = null;
	}

	/// <summary>
	/// Accepts only non-null, non-unique equipment that does not already carry equipmentMod.
	/// </summary>
	public bool CheckItem(BaseItem item)
	{
		if (item == null)
		{
			return false;
		}
		if (item.isUnique)
		{
			return false;
		}
		BaseEquipment baseEquipment = item as BaseEquipment;
		if (baseEquipment == null)
		{
			return false;
		}
		if (baseEquipment.HasMod(equipmentMod))
		{
			return false;
		}
		return true;
	}

	/// <summary>
	/// Any non-null item tagged "guts" qualifies as ink.
	/// </summary>
	public bool CheckGutsItem(BaseItem item)
	{
		if (item == null)
		{
			return false;
		}
		if (item.HasItemTag("guts"))
		{
			return true;
		}
		return false;
	}

	/// <summary>
	/// Swaps the popup for the item-select menu, filtered by CheckGutsItem, and wires the guts
	/// click and close handlers.
	/// </summary>
	public void SelectGuts(Player player)
	{
		Globals.GetInstance().popup.ClosePopup();
		Dungeon dungeon = Globals.GetInstance().GetDungeon();
		dungeon.ingameMenu.OpenMenu(dungeon.ingameMenu.itemSelect);
		dungeon.ingameMenu.itemSelect.SetItemCheck(CheckGutsItem);
		dungeon.ingameMenu.itemSelect.heading.text = "Select Guts";
		dungeon.ingameMenu.itemSelect.onItemClick += OnGutsItemClicked;
		dungeon.ingameMenu.itemSelect.onClose += OnItemSelectMenuClosed;
		_player = player;
	}

	public void OnInteract(Player player)
	{
		HUD hud = Globals.GetInstance().GetDungeon().hud;
		// Covers both the initial -1 and the post-stamp 0 stage.
		if (_currentGrowthStage <= 0)
		{
			PopupManager popup = Globals.GetInstance().popup;
			Globals.GetInstance().PlayGlobalSound(Globals.GetInstance().noticeSound, "notification");
			popup.BeginPopup("Important Looking Stamp");
			popup.AddWidget<PopupButton>(string.Empty).SetHotkey("Accept").SetLabel("Soak stamp in guts")
				.AddCallback(delegate
				{
					SelectGuts(player);
				});
			popup.AddWidget<PopupButton>(string.Empty).SetHotkey("Cancel").SetLabel("Cancel")
				.AddCallback(delegate
				{
					popup.ClosePopup();
				});
			popup.EndPopup();
		}
		else if (_currentGrowthStage == 1)
		{
			// At stage 1 the stamp is either still soaking or ready to apply its mod.
			if (!IsReady())
			{
				Globals.GetInstance().PlayGlobalSound(Globals.GetInstance().errorSound, "notification");
				hud.AddCombatMessage("The stamp is not ready yet!");
			}
			else
			{
				Dungeon dungeon = Globals.GetInstance().GetDungeon();
				dungeon.ingameMenu.OpenMenu(dungeon.ingameMenu.itemSelect);
				dungeon.ingameMenu.itemSelect.SetItemCheck(CheckItem);
				dungeon.ingameMenu.itemSelect.heading.text = "Important Looking Stamp";
				dungeon.ingameMenu.itemSelect.onItemClick += OnItemClicked;
				dungeon.ingameMenu.itemSelect.onClose += OnItemSelectMenuClosed;
			}
			_player = player;
		}
	}

	/// <summary>
	/// Stage 1 gets the soaking name; stages -1, 0 and 2 share the plain one.
	/// </summary>
	public string GetInteractName()
	{
		if (_currentGrowthStage == 1)
		{
			return "Soaking Important Looking Stamp";
		}
		return "Important Looking Stamp";
	}

	public void OnTarget(Player player)
	{
	}
}
