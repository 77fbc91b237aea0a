/*
 * Runs a plot that moves through stages held in _currentGrowthStage: 0 empty, 1 growing, 2 ready,
 * and -1 before any stage is set. Interacting with an empty plot opens the item-select menu
 * filtered by CheckItem; OnItemClicked stores the chosen item's prefab, records the world time in
 * _plantTime and enters stage 1. Update scrubs the Growth animation by elapsed world time over
 * growTime and switches to stage 2 when done. Harvesting adds the prefab to the inventory and
 * restarts growth, while removal empties the plot. GardenPlotSaveData saves the item name, stage
 * and plant time and restores them through SetCurrentGrowthStage.
 */
using UnityEngine;

public class GardenPlot : Saveable, Interactable 
{
	public Animation plotAnimation;
	public GameObject objectModelContainer;
	public BaseItem plantedItem;
	
	protected Player _player = null;
	public GameObject readyEffect;
	
	/// <summary>
	/// A value below zero means nothing is planted; OnInteract and IsReady both test it that way.
	/// </summary>
	protected double _plantTime = -1;
	/// <summary>
	/// Stays -1 until the first call to SetCurrentGrowthStage.
	/// </summary>
	public int _currentGrowthStage = -1;
	
	/// <summary>
	/// 60 * 60 gives 3600.
	/// </summary>
	public float growTime = 60 * 60; // in seconds
	
	public class GardenPlotSaveData : SaveableData 
	{		
		public string plantedItem;
		
		public int currentGrowthStage = -1;
		public double plantTime = -1;
		
		public GardenPlotSaveData() : base() 
		{
		}
		
		public override void SerializeData(Saveable saveable) 
		{
			base.SerializeData(saveable);
			GardenPlot gs = saveable as GardenPlot;
			if(gs.plantedItem != null) 
			{
				// Only the prefab's name is saved; DeserializeData resolves it back with
				// BaseItem.GetItem.
				this.plantedItem = gs.plantedItem.name;
			} 
			else 
			{
				this.plantedItem = string.Empty;
			}
			
			this.currentGrowthStage = gs._currentGrowthStage;
			this.plantTime = gs._plantTime;
		}

		public override void DeserializeData(Saveable saveable) 
		{
			base.DeserializeData(saveable);
			
			if(!(saveable is GardenPlot))
				return;
			
			GardenPlot gs = saveable as GardenPlot;
			gs.plantedItem = BaseItem.GetItem(plantedItem);
			// If the saved name does not resolve to an item, the plot is restored empty, whatever
			// stage and time were saved.
			if(gs.plantedItem == null) 
			{
				gs._plantTime = -1;
				gs.SetCurrentGrowthStage(0);
			} 
			else 
			{
				gs._plantTime = plantTime;
				gs.SetCurrentGrowthStage(currentGrowthStage);
			}
		}
	}

	public void Awake() 
	{
		// Stage 2 turns this effect on in SetCurrentGrowthStage.
		readyEffect.gameObject.SetActive(false);
	}

	public override SaveableData CreateSaveableData() 
	{
		return new GardenPlotSaveData();
	}

	public string GetInteractText(Player player) 
	{
		// Stage 1 offers removal, stage 2 offers harvest, and any other stage (0 or -1) offers
		// planting.
		if(_currentGrowthStage == 1) 
		{
			return "Remove \n" + GetInteractName();
		} 
		else if(_currentGrowthStage == 2) 
		{
			return "Harvest\n" + GetInteractName();
		}
		
		return "Plant\n" + GetInteractName();
	}

	public bool IsInteractable(Player player) 
	{
		return true;
	}
	
	public void Update() 
	{
		if(_currentGrowthStage == 1) 
		{
			// Mathf.Lerp clamps its factor to [0, 1]; for example, 1800 s after planting with
			// growTime 3600 gives 0.5, and frac reaches 1 once the elapsed time is at least
			// growTime.
			float frac = Mathf.Lerp(0.0f, 1.0f, (float)(Globals.GetInstance().GetWorldTime() - _plantTime) / growTime);
			plotAnimation["Growth"].normalizedTime = frac;
			
			if(frac >= 1.0f) 
			{
				SetCurrentGrowthStage(2);
			}
		}
	}

	public bool IsReady() 
	{
		if(_plantTime < 0)
			return false;
		// For example, a plot planted at 100 with growTime 3600 is ready from world time 3700.
		if(Globals.GetInstance().worldTime >= _plantTime + growTime) 
		{
			return true;
		}
		return false;
	}
	
	public void OnItemClicked(Container container, BaseItem item) 
	{	
		PopupManager popup = Globals.GetInstance().popup;
		if(!CheckItem(item)) 
		{
			Globals.GetInstance().PlayGlobalSound(Globals.GetInstance().errorSound, "notification");
			popup.BeginPopup("Can't Plant!");
			popup.AddWidget<PopupLabel>(string.Empty).SetLabel("This item cannot be planted.");
			popup.AddWidget<PopupSpacer>(string.Empty);
			popup.AddWidget<PopupButton>(string.Empty).SetAlignment(TextAnchor.UpperRight).SetHotkey("Accept").SetLabel("Okay").AddCallback(delegate(PopupButton button) { popup.ClosePopup(); });
			popup.EndPopup();
			return;
		}
		
		// Keeps the prefab rather than the clicked instance, which is taken out of its container.
		plantedItem = item.GetPrefab();
		item.GetContainer().RemoveItem(item, false);
		
		_plantTime = Globals.GetInstance().worldTime;
		
		HUD hud = Globals.GetInstance().GetDungeon().hud;
		hud.AddCombatMessage("Planted " + plantedItem.GetItemName() + "!");
		
		Dungeon dungeon = Globals.GetInstance().GetDungeon();
		dungeon.ingameMenu.Deactivate();
		
		// Forcing -1 makes SetCurrentGrowthStage skip its teardown of the previous stage's models
		// and ready effect.
		_currentGrowthStage = -1;
		SetCurrentGrowthStage(1);
	}
	
	/// <summary>
	/// Tears down the old stage, then freezes the Growth animation at its start for stage 1 or at
	/// its end for any stage other than 0 and 1, spawns the planted prefab's model for stages 1 and
	/// 2, and shows a freshly cleared ready effect for stage 2.
	/// </summary>
	public void SetCurrentGrowthStage(int stage) 
	{
		if(_currentGrowthStage == 2)
		{
			readyEffect.gameObject.SetActive(false);
		}

		if(_currentGrowthStage == 1 || _currentGrowthStage == 2) 
		{
			foreach(Transform child in objectModelContainer.transform)
			{
				GameObject.Destroy(child.gameObject);
			}
		}
		
		_currentGrowthStage = stage;
		
		if(_currentGrowthStage == 0) 
		{
			plotAnimation.Play("Idle");
		} 
		else if(_currentGrowthStage == 1) 
		{
			plotAnimation.Play("Growth");
			plotAnimation["Growth"].normalizedTime = 0.0f;
			// Speed 0 stops the animation from advancing by itself, so Update drives
			// normalizedTime.
			plotAnimation["Growth"].speed = 0.0f;
		}
		else 
		{
			plotAnimation.Play("Growth");
			plotAnimation["Growth"].normalizedTime = 1.0f;
			plotAnimation["Growth"].speed = 0.0f;
		}

		if(_currentGrowthStage == 1 || _currentGrowthStage == 2) 
		{
			if(plantedItem != null) 
			{
				GameObject model = plantedItem.SpawnItemModel();
				model.transform.parent = objectModelContainer.transform;
				Util.InitializeTransform(model);
			}
		}
		
		if(_currentGrowthStage == 2)
		{
			readyEffect.gameObject.SetActive(true);
			foreach(ParticleSystem ps in readyEffect.GetComponentsInChildren<ParticleSystem>()) 
			{
				ps.Clear();
			}
		}
	}
	
	public void OnItemSelectMenuClosed() 
	{
		Dungeon dungeon = Globals.GetInstance().GetDungeon();
		// Unsubscribes itself, so this handler runs only for the menu opening that registered it.
		dungeon.ingameMenu.itemSelect.onClose -= OnItemSelectMenuClosed;
		
		// _player was stored by OnInteract when the menu opened; it is cleared after the refresh.
		_player.UpdateInteractionTarget();
		_player = null;
	}
	
	public bool CheckItem(BaseItem item) 
	{
		if(item == null)
			return false;
		// Judges the item by its prefab's tags, matching what OnItemClicked stores.
		return item.GetPrefab().HasItemTag("plantable");
	}

	public void OnInteract(Player player) 
	{
		HUD hud = Globals.GetInstance().GetDungeon().hud;
		
		// Empty plot opens the planting menu, a ready plot is harvested, and a growing plot gets a
		// removal popup.
		if(_plantTime < 0) 
		{
			Dungeon dungeon = Globals.GetInstance().GetDungeon();
			dungeon.ingameMenu.OpenMenu(dungeon.ingameMenu.itemSelect);
			dungeon.ingameMenu.itemSelect.SetItemCheck(CheckItem);
			dungeon.ingameMenu.itemSelect.heading.text = "Garden Plot";
			dungeon.ingameMenu.itemSelect.onItemClick += OnItemClicked;
			dungeon.ingameMenu.itemSelect.onClose += OnItemSelectMenuClosed;
			
			_player = player;
		}
		else if(IsReady())
		{
			// On success, growth restarts from the current world time with the same prefab, so the
			// plot regrows without another item; if the add fails, the plot stays ready.
			if(player.GetInventory().AddItem(plantedItem, false)) 
			{
				plantedItem.OnMove();
				hud.AddCombatMessage("Harvested " + plantedItem.GetItemName() + "!");
				
				_plantTime = Globals.GetInstance().worldTime;
				SetCurrentGrowthStage(1);
			} 
			else 
			{
				Globals.GetInstance().PlayGlobalSound(Globals.GetInstance().errorSound, "notification");
				hud.AddCombatMessage("Not enough room to harvest " + plantedItem.GetItemName() + "!");
			}
		}
		else 
		{
			PopupManager popup = Globals.GetInstance().popup;
			// Any open popup is closed before this one is built.
			if(popup.IsActive())
				popup.ClosePopup();
			popup.BeginPopup(GetInteractName());
			popup.AddWidget<PopupButton>(string.Empty).SetLabel("Remove " + GetInteractName()).AddCallback(delegate(PopupButton button) { RemoveSprout(); popup.ClosePopup(); });
			popup.AddWidget<PopupButton>(string.Empty).SetLabel("Cancel").SetHotkey("Cancel").AddCallback(delegate(PopupButton button) { popup.ClosePopup(); });
			popup.EndPopup();
		}
	}
	
	public void RemoveSprout() 
	{
		// Reached only from the growing branch of OnInteract, where plantedItem is set.
		Globals.GetInstance().PlayGlobalSound(plantedItem.GetMoveSound(), "item");
		HUD hud = Globals.GetInstance().GetDungeon().hud;
		hud.AddCombatMessage("Removed " + plantedItem.GetItemName() + " Sprout!");
		
		plantedItem = null;
		_plantTime = -1;
		
		SetCurrentGrowthStage(0);
	}

	public string GetInteractName() 
	{
		if(_currentGrowthStage == 1) 
		{
			// Stages 1 and 2 dereference plantedItem, so they rely on an item being planted.
			return plantedItem.GetItemName() + " Sprout";
		}
		else if(_currentGrowthStage == 2) 
		{
			return plantedItem.GetItemName();
		}
		return "Garden Plot";
	}

	public void OnTarget(Player player) { }
}
