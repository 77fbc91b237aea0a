/*
 * Runs a brewing bench that the player drives through popups. Analyzing uses up a drugs-tagged
 * item and stores its prefab as a known recipe. Concocting a recipe records the world time and
 * sets stage 1, and Update moves stage 1 to stage 2 once brewTime has passed. Collecting at stage
 * 2 spends one requiredItem from the inventory or the global container, hands over the chemical
 * and resets the bench. The nested save data keeps the chemical, stage, start time and recipe
 * names across loads.
 */
using UnityEngine;
using System.Collections.Generic;

public class ChemistrySet : Saveable, Interactable{
	public BaseItem currentChemical;
	protected Player _player;
	public GameObject readyEffect;
	public GameObject chemicalLoadedEffect;
	public GameObject cookingEffect;
	public BaseItem requiredItem;
	/// <summary>
	/// Holds prefabs, not instances, so the Contains check in OnItemClicked compares by prefab.
	/// </summary>
	public List<BaseItem> _knownRecipes;
	/// <summary>
	/// World time when brewing began; -1 means nothing is brewing, and IsReady then returns false.
	/// </summary>
	protected double _concoctTime = -1;
	/// <summary>
	/// Stage 1 means brewing and stage 2 means ready; 0 or below is idle.
	/// </summary>
	public int _currentGrowthStage = -1;
	public float brewTime = 1 * 60 * 60;

	/// <summary>
	/// Stores the chemical and the recipes by name so that BaseItem.GetItem can resolve them again
	/// on load.
	/// </summary>
	public class ChemistrySetSaveData : SaveableData{
		public string currentChemical;
		public List<string> knownRecipes;
		public int currentGrowthStage = -1;
		public double concoctTime = -1;

		public override void SerializeData( Saveable saveable ){
			base.SerializeData( saveable );

			ChemistrySet chemistry_set = saveable as ChemistrySet;

			// A null chemical is saved as an empty name; on load, DeserializeData resets the stage
			// when no item resolves.
			if( chemistry_set.currentChemical != null ){
				currentChemical = chemistry_set.currentChemical.name;
			}else{
				currentChemical = string.Empty;
			}
			currentGrowthStage = chemistry_set._currentGrowthStage;
			concoctTime = chemistry_set._concoctTime;

			knownRecipes = new List<string>();
			foreach( BaseItem recipe in chemistry_set._knownRecipes ){
				// Each recipe is saved under its prefab's object name.
				knownRecipes.Add( recipe.GetPrefab().gameObject.name );
			}
		}

		public override void DeserializeData( Saveable saveable ){
			base.DeserializeData( saveable );

			// base.DeserializeData runs first even when the target is another kind of Saveable;
			// only the ChemistrySet part is skipped.
			if( !(saveable is ChemistrySet) ){
				return;
			}

			ChemistrySet chemistry_set = saveable as ChemistrySet;

			chemistry_set.currentChemical = BaseItem.GetItem( currentChemical );
			// If the chemical no longer resolves, the brew is cancelled, so no timer is left
			// running with nothing to collect.
			if( chemistry_set.currentChemical == null ){
				chemistry_set._concoctTime = -1;
				chemistry_set.SetCurrentGrowthStage( 0 );
			}else{
				chemistry_set._concoctTime = concoctTime;
				chemistry_set.SetCurrentGrowthStage( currentGrowthStage );
			}

			chemistry_set._knownRecipes = new List<BaseItem>();
			// Names that no longer resolve are dropped rather than left as null entries in the
			// list.
			foreach( string recipe_name in knownRecipes ){
				BaseItem item = BaseItem.GetItem( recipe_name );
				if( item != null ){
					chemistry_set._knownRecipes.Add( item );
				}
			}
		}
	};

	/// <summary>
	/// All three effects start hidden; Update and SetCurrentGrowthStage turn them on according to
	/// the stage.
	/// </summary>
	public void Awake(){
		readyEffect.gameObject.SetActive( false );
		chemicalLoadedEffect.gameObject.SetActive( false );
		cookingEffect.gameObject.SetActive( false );
	}
	public override SaveableData CreateSaveableData (){
		return new ChemistrySetSaveData();
	}
	public string GetInteractText( Player player ){
		if( currentChemical != null ){
			return "Use\n" + GetInteractName() + " (" + currentChemical.GetItemName() + ")";
		}
		return "Use\n" + GetInteractName();
	}
	public bool IsInteractable( Player player ){
		return true;
	}
	/// <summary>
	/// Sets the effects from the stage every frame and is where stage 1 becomes stage 2; at stage 2
	/// the loaded effect stays on because that branch hides only the cooking effect.
	/// </summary>
	public void Update(){
		if( _currentGrowthStage <= 0 ){
			chemicalLoadedEffect.gameObject.SetActive( false );
			cookingEffect.gameObject.SetActive( false );
		}else if( _currentGrowthStage == 1 ){
			chemicalLoadedEffect.gameObject.SetActive( true );
			cookingEffect.gameObject.SetActive( true );

			if( IsReady() ){
				SetCurrentGrowthStage( 2 );
			}
		}else if( _currentGrowthStage == 2 ){
			cookingEffect.gameObject.SetActive( false );
		}
	}
	/// <summary>
	/// With _concoctTime at 100 and brewTime at 3600, this becomes true once worldTime reaches
	/// 3700.
	/// </summary>
	public bool IsReady(){
		if( _concoctTime < 0 ){
			return false;
		}

		if( Globals.GetInstance().worldTime >= (_concoctTime + brewTime) ){
			return true;
		}

		return false;
	}
	/// <summary>
	/// Subscribed to the item select menu in AnalyzeChem. A rejected or already-known item stays
	/// where it is and a popup explains why; any other item is taken from its container and its
	/// prefab is learned.
	/// </summary>
	public void OnItemClicked( Container container, BaseItem item ){
		PopupManager popup = Globals.GetInstance().popup;
		if( !CheckItem( item ) ){
			Globals.GetInstance().PlayGlobalSound( Globals.GetInstance().errorSound, "notification" );
			popup.BeginPopup( "Can't analyze!" );
			popup.AddWidget<PopupLabel>(string.Empty).SetLabel("This item cannot be analyzed.");
			popup.AddWidget<PopupSpacer>(string.Empty);
			popup.AddWidget<PopupButton>(string.Empty).SetAlignment(TextAnchor.UpperRight).SetHotkey("Accept").SetLabel("Okay").AddCallback((PopupButton button) =>{
				popup.ClosePopup();
			});
			popup.EndPopup();
			return;
		}

		if( _knownRecipes.Contains( item.GetPrefab() ) ){
			Globals.GetInstance().PlayGlobalSound( Globals.GetInstance().errorSound, "notification" );
			popup.BeginPopup( "Already known!" );
			popup.AddWidget<PopupLabel>(string.Empty).SetLabel("You already know how to concoct this item.");
			popup.AddWidget<PopupSpacer>(string.Empty);
			popup.AddWidget<PopupButton>(string.Empty).SetAlignment(TextAnchor.UpperRight).SetHotkey("Accept").SetLabel("Okay").AddCallback((PopupButton button) =>{
				popup.ClosePopup();
			});
			popup.EndPopup();
			return;
		}

		// The analyzed item is used up; only its prefab is kept as the recipe.
		item.GetContainer().RemoveItem( item, false );
		HUD hud = Globals.GetInstance().GetDungeon().hud;
		_knownRecipes.Add( item.GetPrefab() );
		Globals.GetInstance().PlayGlobalSound( Globals.GetInstance().noticeSound, "notification" );
		hud.AddCombatMessage( "Learned formula for " + item.GetPrefab().GetItemName() + "!" );
		Dungeon dungeon = Globals.GetInstance().GetDungeon();
		dungeon.ingameMenu.Deactivate();
	}
	/// <summary>
	/// Stores the prefab rather than the chosen entry, and stamps the current world time that
	/// IsReady later compares against.
	/// </summary>
	public void BeginConcoct( BaseItem item ){
		Globals.GetInstance().popup.ClosePopup();
		currentChemical = item.GetPrefab();
		_concoctTime = Globals.GetInstance().worldTime;
		_currentGrowthStage = -1;
		SetCurrentGrowthStage( 1 );
		Globals.GetInstance().GetPlayer().SetInteractionTarget( null );
		Globals.GetInstance().GetPlayer().UpdateInteractionTarget();
	}
	/// <summary>
	/// Leaving stage 2 hides the ready effect; entering it shows the effect and clears its
	/// particles so it restarts empty, and setting 2 while already at 2 does both.
	/// </summary>
	public void SetCurrentGrowthStage( int stage ){
		if( _currentGrowthStage == 2 ){
			readyEffect.gameObject.SetActive( false );
		}

		_currentGrowthStage = stage;

		if( _currentGrowthStage == 2 ){
			readyEffect.gameObject.SetActive( true );

			ParticleSystem[] particles = readyEffect.GetComponentsInChildren<ParticleSystem>();
			foreach( ParticleSystem particle in particles ){
				particle.Clear();
			}
		}
	}
	/// <summary>
	/// Unsubscribes itself so it runs once per AnalyzeChem, and clears the stored player so the
	/// next analysis starts fresh.
	/// </summary>
	public void OnItemSelectMenuClosed(){
		Dungeon dungeon = Globals.GetInstance().GetDungeon();
		dungeon.ingameMenu.itemSelect.onClose -= OnItemSelectMenuClosed;
		_player.SetInteractionTarget( null );
		_player.UpdateInteractionTarget();
		_player = null;
	}
	/// <summary>
	/// Serves both as the item select filter and as the guard in OnItemClicked; the tag is read
	/// from the prefab, not the instance.
	/// </summary>
	public bool CheckItem(BaseItem item){
		if( item == null ){
			return false;
		}
		return item.GetPrefab().HasItemTag( "drugs" );
	}
	/// <summary>
	/// Stores the player for OnItemSelectMenuClosed, which needs it to clear the interaction
	/// target.
	/// </summary>
	public void AnalyzeChem( Player player ){
		Globals.GetInstance().popup.ClosePopup();

		Dungeon dungeon = Globals.GetInstance().GetDungeon();
		dungeon.ingameMenu.OpenMenu( dungeon.ingameMenu.itemSelect );
		dungeon.ingameMenu.itemSelect.SetItemCheck( CheckItem );

		dungeon.ingameMenu.itemSelect.heading.text = "Weird Science Chemistry Set";
		// Hooks the item click to this bench; ItemSelect.Deactivate drops it when the menu closes.
		dungeon.ingameMenu.itemSelect.onItemClick += OnItemClicked;
		dungeon.ingameMenu.itemSelect.onClose += OnItemSelectMenuClosed;

		_player = player;
	}
	public int SortByName( BaseItem a, BaseItem b ){
		return a.GetItemName().CompareTo( b.GetItemName() );
	}
	public void ConcoctChem( Player player ){
		// Sorts the stored list in place, so the alphabetical order also carries into saves.
		_knownRecipes.Sort( SortByName );

		PopupManager popup = Globals.GetInstance().popup;
		popup.BeginPopup( "Concoct Substance" );
		foreach( BaseItem item in _knownRecipes ){
			// A per-iteration copy gives each button's callback its own item.
			BaseItem concocted_item = item;
			popup.AddWidget<PopupButton>(string.Empty).SetLabel( "Make " + concocted_item.GetItemName() ).AddCallback((PopupButton button) =>{
				BeginConcoct( concocted_item );
			});
		}
		popup.AddWidget<PopupButton>(string.Empty).SetLabel( "Cancel" ).SetHotkey( "Cancel" ).AddCallback((PopupButton button) =>{
			popup.ClosePopup();
		});
		popup.EndPopup();
	}
	public void OnInteract( Player player ){
		PopupManager popup = Globals.GetInstance().popup;
		popup.BeginPopup( "Weird Science Chemistry Set" );
		popup.AddWidget<PopupButton>(string.Empty).SetLabel( "Analyze substance" ).AddCallback((PopupButton button) =>{
			AnalyzeChem( player );
		});
		popup.AddWidget<PopupButton>(string.Empty).SetLabel( "Concoct substance" ).AddCallback((PopupButton button) =>{
			ConcoctChem( player );
		});

		// The collect button appears only once the brew is ready.
		if( IsReady() ){
			popup.AddWidget<PopupButton>(string.Empty).SetLabel( "Collect substance with " + requiredItem.GetItemName() ).AddCallback((PopupButton button) =>{
				CollectChem( player );
			});
		}

		popup.AddWidget<PopupButton>(string.Empty).SetLabel( "Cancel" ).SetHotkey( "Cancel" ).AddCallback((PopupButton button) =>{
			popup.ClosePopup();
		});
		popup.EndPopup();
	}
	/// <summary>
	/// Closes any open popup first; when nothing is ready, it still clears the interaction target
	/// at the end.
	/// </summary>
	public void CollectChem( Player player ){
		PopupManager popup = Globals.GetInstance().popup;
		if( popup.IsActive() ){
			popup.ClosePopup();
		}

		HUD hud = Globals.GetInstance().GetDungeon().hud;
		if( IsReady() ){
			// Counts the inventory and the global container together, so either one can supply the
			// item.
			if( GetItemCount( requiredItem ) == 0 ){
				Globals.GetInstance().PlayGlobalSound( Globals.GetInstance().errorSound, "notification" );
				hud.AddCombatMessage( "You need a " + requiredItem.GetItemName() + " to collect the substance!" );
				return;
			}

			hud.AddCombatMessage( "Used a " + requiredItem.GetItemName() + " to collect " + currentChemical.GetItemName() + " !" );

			// Spends from the inventory first and falls back to the global container, the same two
			// sources GetItemCount added up.
			if( player.GetInventory().GetItemCount( requiredItem ) > 0 ){
				player.GetInventory().RemoveItemsByPrefab( requiredItem, 1 );
			}else{
				Globals.GetInstance().globalContainer.RemoveItemsByPrefab( requiredItem, 1 );
			}

			// A chemical that does not fit in the inventory goes to the global container instead.
			if( player.GetInventory().AddItem( currentChemical, true ) ){
				hud.AddCombatMessage( "Collected " + currentChemical.GetItemName() + "!" );
			}else{
				hud.AddCombatMessage( "Added " + currentChemical.GetItemName() + " to stash!" );
				Globals.GetInstance().globalContainer.AddItem( currentChemical, true );
			}

			// Returns to stage -1 with no chemical, which Update handles as idle because it is 0
			// or below.
			_concoctTime = -1;
			SetCurrentGrowthStage( -1 );
			currentChemical = null;
		}

		Globals.GetInstance().GetPlayer().SetInteractionTarget( null );
		Globals.GetInstance().GetPlayer().UpdateInteractionTarget();
	}
	/// <summary>
	/// Pooled items are stacked, so their count comes from one entry's GetCount; other items count
	/// one per matching instance. For example, 3 unpooled in the inventory and 2 in the stash give
	/// 5.
	/// </summary>
	public int GetItemCount( BaseItem item_prefab ){
		int item_count = 0;
		BaseItem item = null;
		if( item_prefab.pooled ){
			item = Globals.GetInstance().GetPlayer().GetInventory().GetItemByPrefab( item_prefab );
			if( item != null ){
				item_count += item.GetCount();
			}
		}else{
			List<BaseItem> items = Globals.GetInstance().GetPlayer().GetInventory().GetActualItemsList();
			foreach( BaseItem module_item in items ){
				if( module_item.GetPrefab() == item_prefab ){
					item_count ++;
				}
			}
		}

		if( GetItemPool() != null ){
			if( item_prefab.pooled ){
				item = GetItemPool().GetItemByPrefab( item_prefab );
				if( item != null ){
					item_count += item.GetCount();
				}
			}else{
				List<BaseItem> items = GetItemPool().GetActualItemsList();
				foreach( BaseItem module_item in items ){
					if( module_item.GetPrefab() == item_prefab ){
						item_count ++;
					}
				}
			}
		}

		return item_count;
	}
	public Container GetItemPool(){
		return Globals.GetInstance().globalContainer;
	}
	public string GetInteractName(){
		return "Weird Science Chemistry Set";
	}
	public void OnTarget( Player player ){
	}
}
