/*
 * Root of the in-game menu: it owns the menu screens, shows one at a time, and while open enables
 * a blocker, unlocks the cursor, notifies the HUD and registers itself as an input focus root.
 * Activate and Deactivate act only when `_active` changes state, and Deactivate can be vetoed by
 * the current screen returning false. OpenMenu switches screens, initialising each one lazily, and
 * opening null closes the menu. Think cycles through `tabDefinitions` with Previous/Next Menu, and
 * CheckKeys toggles the character, inventory and request screens.
 */
using UnityEngine;
using System.Collections.Generic;
using UnityEngine.UI;

public class IngameMenu : GameInputReceiver {
	protected bool _active;
	
	/// <summary>
	/// One tab entry; the order of `tabDefinitions` sets the Previous/Next Menu cycle and decides
	/// which screens count as tabs.
	/// </summary>
	[System.Serializable]
	public class MenuTab {
		public Sprite icon;
		public string text = string.Empty;
		public string buttonName = string.Empty;
		public MenuScreen menu;
	}
	
	public CharacterMenu characterMenu;
	public LootMenu lootMenu;
	public InventoryMenu inventoryMenu;
	public TradeMenu tradeMenu;
	public CraftMenu craftMenu;
	public ItemSelect itemSelect;
	public RequestMenu requestMenu;
	
	protected MenuScreen _currentMenu;
	
	public HUDMenuTabBar menuTabBar;
	public List<MenuTab> tabDefinitions;
	
	public GameObject blocker;
	
	protected bool _initialized;
	
	/// <summary>
	/// Switches on every child screen, including inactive ones, so their components wake up before
	/// Start hides them again.
	/// </summary>
	public void Awake() {
		foreach (MenuScreen screen in GetComponentsInChildren<MenuScreen>(true)) {
			screen.gameObject.SetActive(true);
		}
	}
	
	public void Start() {
		if (!_initialized) {
			Initialize();
		}
		foreach (MenuScreen screen in GetComponentsInChildren<MenuScreen>(true)) {
			screen.gameObject.SetActive(false);
		}
		
		blocker.gameObject.SetActive(false);
	}
	
	public void Initialize() {
		_initialized = true;
		
		menuTabBar.Initialize(this);
	}
	
	public void Activate() {
		if (!_initialized) {
			Initialize();
		}
		
		if (!_active) {
			// PushCursorUnlock here is paired with PopCursorUnlock in Deactivate; the `_active`
			// guard keeps the two balanced.
			System.GC.Collect();
			Globals.GetInstance().GetPlayer().onStatusChanged += UpdatePlayerData;
			UpdatePlayerData();
			blocker.gameObject.SetActive(true);
			_active = true;
			Globals.GetInstance().PushCursorUnlock();
			
			Globals.GetInstance().GetDungeon().hud.OnMenuOpened();
			GameInput.GetInstance().RegisterInputFocusRoot(this);
		}
	}
	
	public void Deactivate() {
		if (_active) {
			System.GC.Collect();
			if (_currentMenu != null) {
				// A screen that refuses to close, such as an overloaded inventory, leaves the
				// whole menu open and unchanged.
				if (!_currentMenu.Deactivate()) {
					return;
				}
			}
			Globals.GetInstance().GetPlayer().onStatusChanged -= UpdatePlayerData;
			_currentMenu = null;
			blocker.gameObject.SetActive(false);
			_active = false;
			Globals.GetInstance().PopCursorUnlock();
			
			Globals.GetInstance().GetDungeon().hud.OnMenuClosed();
			GameInput.GetInstance().UnregisterInputFocusRoot(this);
		}
	}
	
	public bool IsActive() {
		return _active;
	}
	
	public bool IsCurrentMenuInTab() {
		if (_currentMenu == null) {
			return false;
		}
		
		for (int i = 0; i < tabDefinitions.Count; i++) {
			MenuTab tab = tabDefinitions[i];
			if (tab.menu == _currentMenu) {
				return true;
			}
		}
		return false;
	}
	
	public void Think() {
		if (_active) {
			// Escape closes the whole menu, which also sets `_currentMenu` to null.
			if (Input.GetKeyDown(KeyCode.Escape)) {
				Deactivate();
			}
			if (_currentMenu != null) {
				_currentMenu.Think();
			}
			// Checked again because the Escape path above may have cleared `_currentMenu`.
			if (_currentMenu != null) {
				int current_tab = -1;
				for (int i = 0; i < tabDefinitions.Count; i++) {
					MenuTab tab = tabDefinitions[i];
					if (tab.menu == _currentMenu) {
						current_tab = i;
						break;
					}
				}
				if (current_tab != -1) {
					if (GameInput.GetInstance().GetButtonDown("Previous Menu")) {
						current_tab--;
						// Wraps around the tabs: with 4 tabs, going back from 0 gives (-1+4)%4 =
						// 3, and going forward from 3 gives (4+4)%4 = 0.
						current_tab = (current_tab+tabDefinitions.Count)%tabDefinitions.Count;
						OpenMenu(tabDefinitions[current_tab].menu);
					}
					else if (GameInput.GetInstance().GetButtonDown("Next Menu")) {
						current_tab++;
						current_tab = (current_tab+tabDefinitions.Count)%tabDefinitions.Count;
						OpenMenu(tabDefinitions[current_tab].menu);
					}
				}
			}
		}
	}
	
	/// <summary>
	/// Screens that are not tabs can be opened here too. If the current screen refuses to
	/// deactivate, nothing changes. Every opened screen needs a HUDAnimation component, because its
	/// open animation is replayed from the start.
	/// </summary>
	public void OpenMenu(MenuScreen menu) {
		if (!IsActive()) {
			Activate();
		}
		
		if (_currentMenu != null) {
			if (!_currentMenu.Deactivate()) {
				return;
			}
		}
		
		_currentMenu = menu;
		if (_currentMenu != null) {
			if (!_currentMenu.IsInitialized()) {
				_currentMenu.Initialize(this);
			}
			_currentMenu.Activate();
			SetInputFocus(_currentMenu);
			
			HUDAnimation anim = _currentMenu.GetComponent<HUDAnimation>();
			anim.Rewind();
			anim.Play("Open_Menu");
		}
		else {
			// Opening null clears focus and closes the whole menu.
			SetInputFocus(null);
			Deactivate();
		}
	}
	
	public void CheckKeys() {
		// Hotkeys work only when no screen is open or a tab screen is showing; pressing the key of
		// the screen already shown closes the menu.
		if (_currentMenu == null || IsCurrentMenuInTab()) {
			if (Input.GetKeyDown(KeyCode.F2) || GameInput.GetInstance().GetButtonDown("Show Inventory")) {
				if (_currentMenu == inventoryMenu) {
					OpenMenu(null);
				}
				else {
					ShowInventoryMenu();
				}
			}
			else if (Input.GetKeyDown(KeyCode.F1) || GameInput.GetInstance().GetButtonDown("Show Character")) {
				if (_currentMenu == characterMenu) {
					OpenMenu(null);
				}
				else {
					ShowCharacterMenu();
				}
			}
			else if (Input.GetKeyDown(KeyCode.F3) || GameInput.GetInstance().GetButtonDown("Show Requests")) {
				if (_currentMenu == requestMenu) {
					OpenMenu(null);
				}
				else {
					ShowRequestMenu();
				}
			}
		}
	}
	
	public void ShowCharacterMenu() {
		if (_currentMenu != characterMenu) {
			OpenMenu(characterMenu);
		}
	}
	
	public void ShowInventoryMenu() {
		if (_currentMenu != inventoryMenu) {
			OpenMenu(inventoryMenu);
		}
	}
	
	public void ShowRequestMenu() {
		if (_currentMenu != requestMenu) {
			OpenMenu(requestMenu);
		}
	}
	
	public void Update() {
		// The tab bar shows under the same condition as the hotkeys; the `activeSelf` check avoids
		// calling SetActive every frame.
		bool show_tab_bar = _currentMenu == null || IsCurrentMenuInTab();
		if (menuTabBar.gameObject.activeSelf != show_tab_bar) {
			menuTabBar.gameObject.SetActive(show_tab_bar);
		}
	}
	
	/// <summary>
	/// Subscribed to the player's status changes for as long as the menu is active.
	/// </summary>
	public void UpdatePlayerData() {
		Player player = Globals.GetInstance().GetPlayer();
	}
	
	public override bool HandleInput() {
		// Screen hotkeys are skipped on frames the input system marks as ignored, while base
		// handling still runs.
		if (!GameInput.GetInstance().ShouldIgnoreFrameInput()) {
			CheckKeys();
		}
		return base.HandleInput();
	}
	
	public MenuScreen GetCurrentMenu() {
		return _currentMenu;
	}
}
