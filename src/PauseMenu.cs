/*
 * Builds and drives the in-game pause menu: a main menu that can switch in place to a list of
 * option categories, and a submenu that each category rebuilds from scratch with widgets seeded
 * from ConfigManager, Globals, QualitySettings or GameInput. While a submenu page is built, each
 * editable widget is paired with a Setting whose callback reads that widget's current value, and
 * these go into the shared _settings list. ApplySettings writes that list to the config by value
 * type and saves it, CheckForChanges compares it with the stored config, and CloseSubmenu uses the
 * comparison to offer to apply unsaved edits before clearing the list. Update routes Cancel or
 * Escape to whichever menu has focus, and two bool fields track whether the menu is already open
 * and whether the main menu is showing the options list.
 */
using UnityEngine;
using UnityEngine.UI;
using System;
using System.Collections.Generic;

public class PauseMenu : MonoBehaviour {
    /// <summary>
    /// Pairs a button label with the callback run when that button is chosen; ShowOptionsMenu makes
    /// one main-menu button per entry returned by GetOptionsOptions.
    /// </summary>
    public class OptionsMenuOption
    {
        public OptionsMenuOption(string name, Globals.Callback callback)
        {
            this.name = name;
            this.callback = callback;
        }
        public string name;
        public Globals.Callback callback;
    }

    /// <summary>
    /// Must run before any Show method. It prepares both menus, hooks the shared selection-move
    /// sound on each, and leaves both inactive so nothing appears until ShowPauseMenu.
    /// </summary>
    public void Initialize()
    {
        this.mainMenu.Initialize();
        this.subMenu.Initialize();

        this.subMenu.onSelectionMoved += Menu.PlayDefaultSelectionMoveSound;
        this.mainMenu.onSelectionMoved += Menu.PlayDefaultSelectionMoveSound;

        this.mainMenu.gameObject.SetActive(false);
        this.subMenu.gameObject.SetActive(false);
    }

    /// <summary>
    /// Pausing is refused while a popup or the loading screen is up, or when a player exists and is
    /// unconscious. With no player at all the check passes.
    /// </summary>
    public bool CanPause()
    {
        if(Globals.GetInstance().popup.IsActive())
        {
            return false;
        }

		if(Globals.GetInstance().loadingScreen.IsActive())
        {
            return false;
        }

		if(Globals.GetInstance().GetPlayer() != null && !Globals.GetInstance().GetPlayer().IsConscious())
        {
            return false;
        }

		return true;
    }

    public void ShowPauseMenu()
    {
		// _wasShowing stops the open sound from replaying when this method is re-entered from the
		// options list's Back button or Cancel key, since those rebuild the main menu without it
		// ever closing; HidePauseMenu resets the flag.
		if(!this._wasShowing)
		{
			Globals.GetInstance().PlayGlobalSound(Globals.GetInstance().openPopupSound, "notification");
			this._wasShowing = true;
		}

        // Hides the HUD under the "pause" key; HidePauseMenu shows it again under the same key.
        if(Globals.GetInstance().GetDungeon() != null)
        {
			Globals.GetInstance().GetDungeon().hud.Hide("pause");
        }

        // Deactivates any category submenu so the pause entries are shown on their own.
        this.subMenu.Deactivate();

        // The main menu is cleared and refilled on every call because ShowOptionsMenu reuses this
        // same menu for the category list.
        this.mainMenu.Activate();
        this.mainMenu.Clear();

        this.mainMenu.AddWidget<PopupButton>().
			SetLabel("Resume Game").
			AddCallback(delegate(PopupButton button)
			{
				Globals.GetInstance().PlayGlobalSound(Globals.GetInstance().selectSound, "notification");
                this.HidePauseMenu();
			});

		// Kept in a local so the joystick selection below can return to it.
		PopupButton options_button = this.mainMenu.AddWidget<PopupButton>().
			SetLabel("Options").
			AddCallback(delegate(PopupButton button)
			{
				Globals.GetInstance().PlayGlobalSound(Globals.GetInstance().selectSound, "notification");
                this.ShowOptionsMenu();
			});

		this.mainMenu.AddWidget<PopupButton>().
			SetLabel("Return To Main Menu").
			AddCallback(delegate(PopupButton button)
			{
				Globals.GetInstance().PlayGlobalSound(Globals.GetInstance().selectSound, "notification");
				Globals.GetInstance().QuitGame();
			});

        this.mainMenu.FinalizeMenu();

		// Coming back from the options list with a joystick puts the selection on Options rather
		// than on the default item; otherwise the default joystick selection applies. The flag is
		// then cleared so the main menu counts as the pause list again.
		if(this._showingOptions)
        {
			if(GameInput.IsJoystick())
            {
				this.mainMenu.SelectItem(options_button);
            }
        }
        else
        {
			this.mainMenu.SelectIfJoystick();
        }

		this._showingOptions = false;
    }

    /// <summary>
    /// Swaps the main menu's contents for the category list instead of opening a second menu.
    /// _showingOptions records this, so that Update and ShowPauseMenu know Cancel or Back should
    /// return to the pause list.
    /// </summary>
    public void ShowOptionsMenu()
    {
		this._showingOptions = true;

		this.mainMenu.Activate();
		this.mainMenu.Clear();

		foreach(OptionsMenuOption menu_option in this.GetOptionsOptions())
        {
            // Copying the loop variable into a fresh local gives each button's closure its own
            // option, whatever scope the compiler gives the foreach variable.
            OptionsMenuOption current_option = menu_option;

			this.mainMenu.AddWidget<PopupButton>().
				SetLabel(menu_option.name).
				AddCallback(delegate(PopupButton button)
				{
					Globals.GetInstance().PlayGlobalSound(Globals.GetInstance().selectSound, "notification");
					current_option.callback();
				});
        }

        // Back rebuilds the pause list, where _showingOptions makes a joystick selection land on
        // Options.
        this.mainMenu.AddWidget<PopupButton>().
            SetLabel("Back").
            AddCallback(delegate(PopupButton button)
            {
                Globals.GetInstance().PlayGlobalSound(Globals.GetInstance().selectSound, "notification");
                this.ShowPauseMenu();
            });

        this.mainMenu.FinalizeMenu();

		this.mainMenu.SelectIfJoystick();
    }

    /// <summary>
    /// Rebuilds the submenu with display controls, then refills _settings with one Setting per
    /// saved display key, so Apply, the unsaved-changes check and Restore Defaults all act on this
    /// page's widgets.
    /// </summary>
    public void ShowDisplayMenu()
    {
		this.subMenuTitle.text = "Display";

		// Deactivating first covers the case where the submenu is already open, such as when
		// Restore Defaults calls this method again as its refresh callback.
		this.subMenu.Deactivate();
		this.subMenu.Activate();
		this.subMenu.Clear();

		int int_value = -1;
		int width = 0;
		int height = 0;
		ConfigManager.GetInstance().GetInt("width", "display", ref width);
		ConfigManager.GetInstance().GetInt("height", "display", ref height);

		//Generate resolution options
		List<PopupSelector.Option> resolution_options = new List<PopupSelector.Option>();
		// Every listed resolution becomes an option. final_option ends up as the last entry that
		// matches the configured size, or null if none match.
		GameResolution final_option = null;
		for(int index = 0; index < Globals.GetInstance().gameResolutions.Count; ++index)
		{
			GameResolution option_value = Globals.GetInstance().gameResolutions[index];

			//Add resolution option
			resolution_options.Add(new PopupSelector.Option(option_value.width + "x" + option_value.height, option_value));

			//Check if configured resolution is within list of options
			if(option_value.width == width && option_value.height == height)
			{
				final_option = option_value;
			}
		}

		//Configured resolution wasn't in the list of available options. create and add a custom option instead
		PopupSelector.Option custom_option = null;
		// A configured 1366x768 that is not in the list adds "Custom (1366x768)" at the end and
		// selects it, so saving without touching the selector writes the same size back.
		if(final_option == null)
		{
			custom_option = new PopupSelector.Option("Custom (" + width + "x" + height + ")", new GameResolution(width, height));
			resolution_options.Add(custom_option);
		}

		this.subMenu.AddWidget<PopupLabel>().
			SetLabel("Screen Resolution:");
		PopupSelector resolution_selector = this.subMenu.AddWidget<PopupSelector>().
			SetOptions(resolution_options);

		//Select active option
		if(final_option != null)
		{
			resolution_selector.SelectOptionByValue(final_option);
		}
		else if(custom_option != null)
		{
			resolution_selector.SelectOption(custom_option);
		}

		// V-Sync reflects the live QualitySettings.vSyncCount rather than the config; only a count
		// of exactly 1 shows as on.
		RadioButton vsync_button = this.subMenu.AddWidget<RadioButton>().
			SetSelected((QualitySettings.vSyncCount == 1)).
			SetLabel("V-Sync");

		List<PopupSelector.Option> window_options = new List<PopupSelector.Option>();
		window_options.Add(new PopupSelector.Option("Off", 0));
		window_options.Add(new PopupSelector.Option("On", 1));

		this.subMenu.AddWidget<PopupSpacer>();

		this.subMenu.AddWidget<PopupLabel>().
			SetLabel("Fullscreen");
		PopupSelector window_selector = this.subMenu.AddWidget<PopupSelector>().
			SetOptions(window_options).
			SelectOptionByValue(Globals.GetInstance().fullscreenMode);

		this.subMenu.AddWidget<PopupSpacer>();

		this.subMenu.AddWidget<PopupLabel>().
			SetLabel("Brightness:");

		// The label starts empty and is filled by the slider callback. Brightness is stored as a
		// fraction and edited on a 0–100 slider: 0.6 becomes 60, and the label reads 0.6.
		PopupLabel brightness_label = this.subMenu.AddWidget<PopupLabel>().
			SetLabel("");
		float brightness = 0.0f;
		ConfigManager.GetInstance().GetFloat("brightness", "display", ref brightness);
		PopupSlider brightness_slider = this.subMenu.AddWidget<PopupSlider>().
			SetRange(0, 100).
			SetValue((int)Mathf.RoundToInt(brightness * 100.0f)).
				AddCallback(delegate(PopupSlider slider, int value)
			{
				brightness_label.SetLabel((value / 100.0f) + "");
			});

		this.subMenu.AddWidget<PopupSpacer>();
		this.subMenu.AddWidget<PopupSpacer>();

		this.subMenu.AddWidget<PopupLabel>().
			SetLabel("Vertical FOV:");

		PopupLabel fov_label = this.subMenu.AddWidget<PopupLabel>().
			SetLabel("");
		ConfigManager.GetInstance().GetFloat("fov", "display", ref brightness);

		//Default to 50 if the value is not set
		if(brightness == 0.0f)
		{
			brightness = 50.0f;
		}

		// FOV is kept as whole degrees on a 40–100 slider, so its value is saved without scaling,
		// unlike brightness.
		PopupSlider fov_slider = this.subMenu.AddWidget<PopupSlider>().
			SetRange(40, 100).
			SetValue((int)Mathf.RoundToInt(brightness)).
				AddCallback(delegate(PopupSlider slider, int value)
			{
				fov_label.SetLabel(value + " (default: 50)");
			});

		this.subMenu.AddWidget<PopupSpacer>();

		List<PopupSelector.Option> anistropic_filtering_options = new List<PopupSelector.Option>();
		anistropic_filtering_options.Add(new PopupSelector.Option("Off", AnisotropicFiltering.Disable));
		anistropic_filtering_options.Add(new PopupSelector.Option("On", AnisotropicFiltering.ForceEnable));

		this.subMenu.AddWidget<PopupSpacer>();

		this.subMenu.AddWidget<PopupLabel>().
		SetLabel("Anisotropic Filtering:");
		PopupSelector aniso_selector = this.subMenu.AddWidget<PopupSelector>().
			SetOptions(anistropic_filtering_options).
			SelectOptionByValue(QualitySettings.anisotropicFiltering);

		List<PopupSelector.Option> anti_aliasing_options = new List<PopupSelector.Option>();
		anti_aliasing_options.Add(new PopupSelector.Option("Off", 0));
		anti_aliasing_options.Add(new PopupSelector.Option("2x", 2));
		anti_aliasing_options.Add(new PopupSelector.Option("4x", 4));
		anti_aliasing_options.Add(new PopupSelector.Option("8x", 8));

		this.subMenu.AddWidget<PopupSpacer>();

		this.subMenu.AddWidget<PopupLabel>().
		SetLabel("Anti-Aliasing:");
		PopupSelector antialiasing_selector = this.subMenu.AddWidget<PopupSelector>().
			SetOptions(anti_aliasing_options).
			SelectOptionByValue(QualitySettings.antiAliasing);

		List<PopupSelector.Option> lighting_quality_options = new List<PopupSelector.Option>();
		lighting_quality_options.Add(new PopupSelector.Option("Low", 0));
		lighting_quality_options.Add(new PopupSelector.Option("Medium", 1));
		lighting_quality_options.Add(new PopupSelector.Option("High", 2));
		// These values are matched against QualitySettings.pixelLightCount, so each option stands
		// for a number of pixel lights, with Very High meaning 4.
		lighting_quality_options.Add(new PopupSelector.Option("Very High", 4));

		this.subMenu.AddWidget<PopupSpacer>();

		this.subMenu.AddWidget<PopupLabel>().
		SetLabel("Lighting Quality:");
		PopupSelector light_quality_selector = this.subMenu.AddWidget<PopupSelector>().
			SetOptions(lighting_quality_options).
			SelectOptionByValue(QualitySettings.pixelLightCount);

		// Shadow quality starts at 1 before the config read. Its options are the project's quality
		// level names, each keyed by its index in QualitySettings.names.
		int_value = 1;
		ConfigManager.GetInstance().GetInt("shadow_quality", "display", ref int_value);

		List<PopupSelector.Option> shadow_quality_options = new List<PopupSelector.Option>();
		for(int index = 0; index < QualitySettings.names.Length; ++index)
		{
			shadow_quality_options.Add(new PopupSelector.Option(QualitySettings.names[index], index));			
		}

		this.subMenu.AddWidget<PopupSpacer>();

		this.subMenu.AddWidget<PopupLabel>().
		SetLabel("Shadow Quality:");
		PopupSelector shadow_quality_selector = this.subMenu.AddWidget<PopupSelector>().
			SetOptions(shadow_quality_options).
			SelectOptionByValue(int_value);

		List<PopupSelector.Option> bloom_options = new List<PopupSelector.Option>();
		bloom_options.Add(new PopupSelector.Option("Off", 0));
		bloom_options.Add(new PopupSelector.Option("On", 1));

		this.subMenu.AddWidget<PopupSpacer>();

		this.subMenu.AddWidget<PopupLabel>().
		SetLabel("Bloom:");
		ConfigManager.GetInstance().GetInt("bloom", "display", ref int_value);
		PopupSelector bloom_selector = this.subMenu.AddWidget<PopupSelector>().
			SetOptions(bloom_options).
			SelectOptionByValue(int_value);


		List<PopupSelector.Option> blur_options = new List<PopupSelector.Option>();
		blur_options.Add(new PopupSelector.Option("Off", 0));
		blur_options.Add(new PopupSelector.Option("Low", 1));
		blur_options.Add(new PopupSelector.Option("Medium", 2));
		blur_options.Add(new PopupSelector.Option("High", 3));

		this.subMenu.AddWidget<PopupSpacer>();

		this.subMenu.AddWidget<PopupLabel>().
		SetLabel("Distance Blur:");
		ConfigManager.GetInstance().GetInt("distance_blur", "display", ref int_value);
		PopupSelector blur_selector = this.subMenu.AddWidget<PopupSelector>().
			SetOptions(blur_options).
			SelectOptionByValue(int_value);

		//Ssao
		this.subMenu.AddWidget<PopupSpacer>();
		// SSAO and film grain start at 1 before their reads. They are stored as ints and shown as
		// toggles, where only the value 1 counts as on.
		int_value = 1;
		ConfigManager.GetInstance().GetInt("ssao", "display", ref int_value);
		RadioButton ssao_button = this.subMenu.AddWidget<RadioButton>().
		SetSelected(int_value == 1).
		SetLabel("SSAO");

		//Film grain
		int_value = 1;
		ConfigManager.GetInstance().GetInt("film_grain", "display", ref int_value);
		RadioButton film_grain_button = this.subMenu.AddWidget<RadioButton>().
			SetSelected(int_value == 1).
			SetLabel("Film Grain");

		this.subMenu.AddWidget<PopupSpacer>();

        this.subMenu.AddWidget<PopupButton>().
			SetLabel("Restore Defaults").
			AddCallback(delegate(PopupButton button)
			{
				// Passes this method as the refresh callback, so the page is rebuilt from the
				// restored defaults.
				this.ConfirmRestoreDefaults("display", this.ShowDisplayMenu);
			});

		// _settings is shared by every submenu page; clearing it here drops the previous page's
		// entries so that Apply only writes this page's keys.
		if(this._settings == null)
		{
			this._settings = new List<Setting>();
		}
		else
		{
			this._settings.Clear();
		}

		//Store settings
		this._settings.Add(new Setting("width", "display", delegate()
		{
			// Width and height both read the selected GameResolution, so a custom option saves the
			// configured size unchanged.
			GameResolution option_value = (GameResolution)resolution_selector.GetValue();
			return option_value.width;
		}
		));

		this._settings.Add(new Setting("height", "display", delegate()
		{
			GameResolution option_value = (GameResolution)resolution_selector.GetValue();
			return option_value.height;
		}
		));

		this._settings.Add(new Setting("shadow_quality", "display", delegate()
		{
			return (int)shadow_quality_selector.GetValue();
		}
		));

		this._settings.Add(new Setting("antialiasing", "display", delegate()
		{
			return (int)antialiasing_selector.GetValue();
		}
		));

		this._settings.Add(new Setting("anisotropic_filtering", "display", delegate()
		{
			return (int)aniso_selector.GetValue();
		}
		));

		this._settings.Add(new Setting("pixel_light_count", "display", delegate()
		{
			return (int)light_quality_selector.GetValue();
		}
		));

		this._settings.Add(new Setting("bloom", "display", delegate()
		{
			return (int)bloom_selector.GetValue();
		}
		));

		this._settings.Add(new Setting("film_grain", "display", delegate()
		{
			// Toggles return bool, which ApplySettings stores as 1 or 0.
			return (bool)film_grain_button.GetValue();
		}
		));

		this._settings.Add(new Setting("fullscreen", "display", delegate()
		{
			return (int)window_selector.GetValue();
		}
		));

		this._settings.Add(new Setting("vsync", "display", delegate()
		{
			return (bool)vsync_button.GetValue();
		}
		));

		this._settings.Add(new Setting("ssao", "display", delegate()
		{
			return (bool)ssao_button.GetValue();
		}
		));

		this._settings.Add(new Setting("brightness", "display", delegate()
		{
			// Converts the 0–100 slider back to the stored fraction: 75 becomes 0.75f, a float, so
			// ApplySettings saves it with SetFloat.
			return ((int)brightness_slider.GetValue() / 100.0f);
		}
		));

		this._settings.Add(new Setting("distance_blur", "display", delegate()
		{
			return (int)blur_selector.GetValue();
		}
		));

		this._settings.Add(new Setting("fov", "display", delegate()
		{
			return (int)fov_slider.GetValue();
		}
		));

        this.subMenu.AddWidget<PopupButton>().
			SetLabel("Apply").
			AddCallback(delegate(PopupButton button)
			{
				this.ApplySettings();
			});

        this.subMenu.AddWidget<PopupButton>().
            SetLabel("Back").
            AddCallback(delegate(PopupButton button)
            {
                this.CloseSubmenu();
            });

        this.subMenu.FinalizeMenu();

		this.subMenu.SelectIfJoystick();
    }

	/// <summary>
	/// Reads each Setting's callback and writes the result according to its runtime type: a bool as
	/// 1 or 0, and an int, float or string directly; a value of any other type is skipped. The
	/// config is then saved and reloaded, the input change callback runs if one is set, and a
	/// confirmation popup opens.
	/// </summary>
	public void ApplySettings()
	{
		//Write and save settings
		foreach(Setting setting in this._settings)
		{
			object value = setting.valueCallback();

			if(value is bool)
			{
                ConfigManager.GetInstance().SetInt(setting.key, setting.section, ((bool)value)?1:0);
			}
			else if(value is int)
			{
                ConfigManager.GetInstance().SetInt(setting.key, setting.section, (int)value);
			}
			else if(value is float)
			{
                ConfigManager.GetInstance().SetFloat(setting.key, setting.section, (float)value);
			}
			else if(value is string)
			{
                ConfigManager.GetInstance().SetString(setting.key, setting.section, (string)value);
			}
		}

		ConfigManager.GetInstance().SaveConfiguration();
		ConfigManager.GetInstance().ReloadConfiguration();

		//Reapply any input settings
		if(GameInput.GetInstance().inputChangeCallback != null)
        {
			GameInput.GetInstance().inputChangeCallback();
        }

		this.OnSettingsApplied();
	}

	/// <summary>
	/// Returns true at the first Setting whose widget value differs from the stored config, using
	/// the same type dispatch as ApplySettings; an empty list returns false. A bool counts as
	/// unchanged when it matches whether the stored int is 1, and floats are compared with exact
	/// equality.
	/// </summary>
	public bool CheckForChanges()
	{
		foreach(Setting setting in this._settings)
		{
			object value = setting.valueCallback();

			if(value is bool)
			{
				int setting_value = 0;
				ConfigManager.GetInstance().GetInt(setting.key, setting.section, ref setting_value);

				bool nex_value = (bool)value;
				if((setting_value == 1) != nex_value)
				{
					return true;
				}
			}
			else if(value is int)
			{
				int setting_value = 0;
				ConfigManager.GetInstance().GetInt(setting.key, setting.section, ref setting_value);

				if(setting_value != (int)value)
				{
					return true;
				}
			}
			else if(value is float)
			{
				float setting_value = 0.0f;
				ConfigManager.GetInstance().GetFloat(setting.key, setting.section, ref setting_value);

				if(setting_value != (float)value)
				{
					return true;
				}
			}
			else if(value is string)
			{
				string setting_value = String.Empty;
				ConfigManager.GetInstance().GetString(setting.key, setting.section, ref setting_value);

				if(setting_value != (string)value)
				{
					return true;
				}
			}
		}

		return false;
	}

	/// <summary>
	/// Asks for confirmation before resetting one config section. On Yes the section's defaults are
	/// loaded, the popup closes before OnSettingsApplied opens its own through the same
	/// PopupManager, and the callback then rebuilds the submenu so its widgets and _settings
	/// reflect the defaults. No only closes the popup.
	/// </summary>
	public void ConfirmRestoreDefaults(string section, Globals.Callback section_refresh_callback)
	{
		Globals.GetInstance().PlayGlobalSound(Globals.GetInstance().errorSound, "notification");

		PopupManager popup = Globals.GetInstance().popup;

		popup.BeginPopup("Restore Defaults?");

		popup.AddWidget<PopupLabel>()
			.SetLabel("Are you sure you want to reset your settings to the default values?");

		popup.AddWidget<PopupSpacer>();

		popup.AddWidget<PopupButton>()
			.SetAlignment(TextAnchor.UpperRight)
			.SetHotkey("Accept")
			.SetLabel("Yes")
			.AddCallback(
			delegate(PopupButton popup_button)
			{
				ConfigManager.GetInstance().LoadDefaults(section);
				popup.ClosePopup();

				this.OnSettingsApplied();
				section_refresh_callback();
				}
			);

		popup.AddWidget<PopupButton>()
			.SetAlignment(TextAnchor.UpperRight)
			.SetHotkey("Cancel")
			.SetLabel("No")
			.AddCallback(
			delegate(PopupButton popup_button)
			{
				popup.ClosePopup();
			}
			);

		popup.EndPopup();
	}

	/// <summary>
	/// Shows a one-button confirmation popup; it is called at the end of ApplySettings and after a
	/// confirmed restore.
	/// </summary>
	public void OnSettingsApplied()
	{
		Globals.GetInstance().PlayGlobalSound(Globals.GetInstance().noticeSound, "notification");

		PopupManager popup = Globals.GetInstance().popup;

		popup.BeginPopup("Settings Applied");

		popup.AddWidget<PopupLabel>()
			.SetLabel("Your new settings have been applied.");

		popup.AddWidget<PopupSpacer>();

		popup.AddWidget<PopupButton>()
			.SetAlignment(TextAnchor.UpperRight)
			.SetHotkey("Accept")
			.SetLabel("Okay")
			.AddCallback(
			delegate(PopupButton button)
			{
				popup.ClosePopup();
			});

		popup.EndPopup();
	}

	/// <summary>
	/// Follows the same build pattern as the display page for the gameplay section: toggles seeded
	/// from Globals and a crosshair selector seeded from the config, each paired with a Setting.
	/// </summary>
	public void ShowGameplayMenu()
	{
		this.subMenuTitle.text = "Gameplay";

		this.subMenu.Deactivate();
		this.subMenu.Activate();
		this.subMenu.Clear();

		int int_value = -1;

		RadioButton view_bob_button = this.subMenu.AddWidget<RadioButton>().
			SetSelected(Globals.GetInstance().viewBob).
			SetLabel("View Bob");

		RadioButton iron_sights_button = this.subMenu.AddWidget<RadioButton>().
			SetSelected(Globals.GetInstance().ironSights).
			SetLabel("Iron Sights");

		List<PopupSelector.Option> hide_crosshair_mode_options = new List<PopupSelector.Option>();
		hide_crosshair_mode_options.Add(new PopupSelector.Option("Off", 0));
		hide_crosshair_mode_options.Add(new PopupSelector.Option("On", 1));
		hide_crosshair_mode_options.Add(new PopupSelector.Option("On Iron Sight", 2));

		this.subMenu.AddWidget<PopupSpacer>();

		this.subMenu.AddWidget<PopupLabel>().
		SetLabel("Hide Crosshair:");
		// int_value starts at -1, outside the crosshair option values 0–2, before this read.
		ConfigManager.GetInstance().GetInt("hide_crosshair_mode", "gameplay", ref int_value);
		PopupSelector hide_crosshair_mode_selector = this.subMenu.AddWidget<PopupSelector>().
			SetOptions(hide_crosshair_mode_options).
			SelectOptionByValue(int_value);

		this.subMenu.AddWidget<PopupSpacer>();

		RadioButton aim_assist_button = this.subMenu.AddWidget<RadioButton>().
			SetSelected(Globals.GetInstance().aimAssist).
			SetLabel("Aim Assist (Joypad)");

        // Captions show as on when the captions object is active in its own right, whatever the
        // state of its parents.
        RadioButton captions_button = this.subMenu.AddWidget<RadioButton>().
			SetLabel("Gameplay Captions").
            SetSelected(Globals.GetInstance().captions.gameObject.activeSelf ? true : false);

        RadioButton crit_frame_hold_disabled_button = this.subMenu.AddWidget<RadioButton>().
            SetSelected(Globals.GetInstance().critFrameHoldDisabled).
            SetLabel("Disable Critical Hit Frame Hold");

        this.subMenu.AddWidget<PopupSpacer>();

		this.subMenu.AddWidget<PopupButton>().
			SetLabel("Restore Defaults").
			AddCallback(delegate(PopupButton button)
			{
				this.ConfirmRestoreDefaults("gameplay", this.ShowGameplayMenu);
			});

		if(this._settings == null)
		{
			this._settings = new List<Setting>();
		}
		else
		{
			this._settings.Clear();
		}

		this._settings.Add(new Setting("captions", "gameplay", delegate()
		{
			return (bool)captions_button.GetValue();
		}
		));

        this._settings.Add(new Setting("crit_frame_hold_disabled", "gameplay", delegate()
        {
            return (bool)crit_frame_hold_disabled_button.GetValue();
        }
        ));

        this._settings.Add(new Setting("view_bob", "gameplay", delegate()
		{
			return (bool)view_bob_button.GetValue();
		}
		));

		this._settings.Add(new Setting("iron_sights", "gameplay", delegate()
		{
			return (bool)iron_sights_button.GetValue();
		}
		));

		this._settings.Add(new Setting("hide_crosshair_mode", "gameplay", delegate()
		{
			return (int)hide_crosshair_mode_selector.GetValue();
		}
		));

		this._settings.Add(new Setting("aim_assist", "gameplay", delegate()
		{
			return (bool)aim_assist_button.GetValue();
		}
		));

		this.subMenu.AddWidget<PopupButton>().
			SetLabel("Apply").
			AddCallback(delegate(PopupButton button)
			{
				this.ApplySettings();
			});

        this.subMenu.AddWidget<PopupButton>().
            SetLabel("Back").
            AddCallback(delegate(PopupButton button)
            {
                this.CloseSubmenu();
            });

        this.subMenu.FinalizeMenu();

		this.subMenu.SelectIfJoystick();
	}

	/// <summary>
	/// Volumes are stored as fractions and edited on a 0–10 slider: 0.7 rounds to 7, and saving
	/// divides by 10 to give 0.7f.
	/// </summary>
	public void ShowAudioMenu()
	{
		this.subMenuTitle.text = "Audio";
		
		this.subMenu.Deactivate();
		this.subMenu.Activate();
		this.subMenu.Clear();
		
		float float_value = 0;

		ConfigManager.GetInstance().GetFloat("sound_volume", "audio", ref float_value);

		this.subMenu.AddWidget<PopupLabel>().
			SetLabel("Sound Effects Volume:");

		PopupLabel sound_label = this.subMenu.AddWidget<PopupLabel>().
			SetLabel("");
		PopupSlider sound_slider = this.subMenu.AddWidget<PopupSlider>().
			SetRange(0, 10).
			SetValue((int)Mathf.RoundToInt(float_value * 10.0f)).
				AddCallback(delegate(PopupSlider slider, int value)
			{
				sound_label.SetLabel(value + "");
			});

		this.subMenu.AddWidget<PopupSpacer>();

		float_value = 0;
		ConfigManager.GetInstance().GetFloat("music_volume", "audio", ref float_value);

		this.subMenu.AddWidget<PopupLabel>().
			SetLabel("Music Volume:");

		PopupLabel music_label = this.subMenu.AddWidget<PopupLabel>().
			SetLabel("");
		PopupSlider music_slider = this.subMenu.AddWidget<PopupSlider>().
			SetRange(0, 10).
			SetValue((int)Mathf.RoundToInt(float_value * 10.0f)).
				AddCallback(delegate(PopupSlider slider, int value)
			{
				music_label.SetLabel(value + "");
			});

        this.subMenu.AddWidget<PopupSpacer>();

        this.subMenu.AddWidget<PopupButton>().
			SetLabel("Restore Defaults").
			AddCallback(delegate(PopupButton button)
			{
				this.ConfirmRestoreDefaults("audio", this.ShowAudioMenu);
			});

		if(this._settings == null)
		{
			this._settings = new List<Setting>();
		}
		else
		{
			this._settings.Clear();
		}
		
		this._settings.Add(new Setting("sound_volume", "audio", delegate()
		{
			return ((int)sound_slider.GetValue() / 10.0f);
		}
		));
		
		this._settings.Add(new Setting("music_volume", "audio", delegate()
		{
			return ((int)music_slider.GetValue() / 10.0f);
		}
		));

		this.subMenu.AddWidget<PopupButton>().
			SetLabel("Apply").
			AddCallback(delegate(PopupButton button)
			{
				this.ApplySettings();
			});

        this.subMenu.AddWidget<PopupButton>().
            SetLabel("Back").
            AddCallback(delegate(PopupButton button)
            {
                this.CloseSubmenu();
            });
		
        this.subMenu.FinalizeMenu();

		this.subMenu.SelectIfJoystick();
	}
	
	public void ShowInputMenu()
	{
		this.subMenuTitle.text = "Input";
		
		this.subMenu.Deactivate();
		this.subMenu.Activate();
		this.subMenu.Clear();

		int int_value = -1;

		this.subMenu.AddWidget<PopupLabel>().
			SetLabel("Look Sensitivity:");

		PopupLabel sensitivity_label = this.subMenu.AddWidget<PopupLabel>().
			SetLabel("");
		// Sensitivity is shown at ten times its value and truncated rather than rounded: 2.55
		// becomes 25, the label reads "2.5", and it is saved as 2.5f. The 1–100 range limits it to
		// 0.1–10.0.
		PopupSlider sensitivity_slider = this.subMenu.AddWidget<PopupSlider>().
			SetRange(1, 100).
			SetValue((int)(Globals.GetInstance().sensitivity * 10.0f)).
				AddCallback(delegate(PopupSlider slider, int value)
			{
				sensitivity_label.SetLabel((value / 10.0f).ToString("0.0"));
			});

		this.subMenu.AddWidget<PopupSpacer>();

		RadioButton invert_y_button = this.subMenu.AddWidget<RadioButton>().
			SetSelected(Globals.GetInstance().invertY).
			SetLabel("Invert Y");

        RadioButton disable_gamepad_button = this.subMenu.AddWidget<RadioButton>().
            SetSelected(Globals.GetInstance().disableGamepad).
            SetLabel("Disable Gamepad");

        RadioButton disable_gamepad_camera_toggle_button = this.subMenu.AddWidget<RadioButton>().
            SetSelected(Globals.GetInstance().gamepadCameraToggleDisabled).
            SetLabel("Disable Camera Toggle (Joypad)");

        this.subMenu.AddWidget<PopupSpacer>();

        this.subMenu.AddWidget<PopupButton>().
			SetLabel("Restore Defaults").
			AddCallback(delegate(PopupButton button)
			{
				this.ConfirmRestoreDefaults("input", this.ShowInputMenu);
			});

		if(this._settings == null)
		{
			this._settings = new List<Setting>();
		}
		else
		{
			this._settings.Clear();
		}
		
		this._settings.Add(new Setting("sensitivity", "input", delegate()
		{
			return ((int)sensitivity_slider.GetValue() / 10.0f);
		}
		));
		
		this._settings.Add(new Setting("invert_y", "input", delegate()
		{
			return (bool)invert_y_button.GetValue();
		}
		));

        this._settings.Add(new Setting("disable_gamepad", "input", delegate()
        {
            return (bool)disable_gamepad_button.GetValue();
        }
        ));

        this._settings.Add(new Setting("gamepad_camera_toggle_disabled", "input", delegate()
        {
            return (bool)disable_gamepad_camera_toggle_button.GetValue();
        }
        ));

		this.subMenu.AddWidget<PopupButton>().
			SetLabel("Apply").
			AddCallback(delegate(PopupButton button)
			{
				this.ApplySettings();
			});
		
        this.subMenu.AddWidget<PopupButton>().
            SetLabel("Back").
            AddCallback(delegate(PopupButton button)
            {
                this.CloseSubmenu();
            });
		
        this.subMenu.FinalizeMenu();

		this.subMenu.SelectIfJoystick();
	}

	/// <summary>
	/// Cancel or Escape backs out one level. A focused submenu goes through CloseSubmenu and its
	/// unsaved-changes check, the options list returns to the pause list, and the pause list itself
	/// hides the menu. The submenu is tested first, so it takes the input when both menus could
	/// react.
	/// </summary>
	public void Update()
	{
        if(this.subMenu.HasFocus())
        {
            if(GameInput.GetInstance().GetButtonDown("Cancel") || GameInput.GetInstance().GetKeyDown(KeyCode.Escape))
            {
                this.CloseSubmenu();
            }
        }
        else if(this.mainMenu.HasFocus())
        {
            if(GameInput.GetInstance().GetButtonDown("Cancel") || GameInput.GetInstance().GetKeyDown(KeyCode.Escape))
            {
				if(this._showingOptions)
                {
					Globals.GetInstance().PlayGlobalSound(Globals.GetInstance().closePopupSound, "notification");
                    this.ShowPauseMenu();
                }
                else
                {
					this.HidePauseMenu();
                }
            }
        }
	}

	/// <summary>
	/// Lists every rebindable axis as separate + and - widgets, then every rebindable button, each
	/// with a string Setting in the key_bindings section. Entries flagged notRebindable get neither
	/// a widget nor a Setting.
	/// </summary>
	public void ShowKeyBindingMenu()
	{
		this.subMenuTitle.text = "Key Bindings";
		
		this.subMenu.Deactivate();
		this.subMenu.Activate();
		this.subMenu.Clear();

		//Add axis bindings
		this.subMenu.AddWidget<PopupLabel>().
			SetLabel("Axes");

		if(this._settings == null)
		{
			this._settings = new List<Setting>();
		}
		else
		{
			this._settings.Clear();
		}

		foreach(GameInput.AxisBinding binding in GameInput.GetInstance().axisBindings)
        {
            if(binding.notRebindable)
            {
                continue;
            }

            GameInput.AxisBinding current_binding = binding;

            PopupKeyBinding positive_binding_button = this.subMenu.AddWidget<PopupKeyBinding>();
            positive_binding_button.
                SetBinding(binding).
                SetIsPositive(true).
                SetLabel(binding.axisName + "+").
				AddCallback(delegate(PopupKeyBinding button)
				{
					// Rebinding only updates this widget's key and reruns the conflict check; the
					// new key reaches the config when Apply writes the matching Setting.
					GameInput.GetInstance().PromptRebindAxis(current_binding, true,
						delegate(KeyCode new_key)
					{
						button.SetKey(new_key);
						this.CheckKeyConflicts();
					});
				})
				.SetKey(current_binding.positiveKey);

			// Keys take the form axis_<name>_positive, with the name passed through
			// GetDictionaryKeyName. The value is the KeyCode's name, so ApplySettings takes its
			// string branch.
			this._settings.Add(new Setting("axis_" + GameInput.GetInstance().GetDictionaryKeyName(current_binding.axisName) + "_positive", "key_bindings", 
			                               delegate()
			{
				return positive_binding_button.key.ToString();
			}
			));

            PopupKeyBinding negative_binding_button = this.subMenu.AddWidget<PopupKeyBinding>();
            negative_binding_button.
                SetBinding(binding).
                SetIsPositive(false).
                SetLabel(binding.axisName + "-").
				AddCallback(delegate(PopupKeyBinding button)
				{
					GameInput.GetInstance().PromptRebindAxis(current_binding, false,
						delegate(KeyCode new_key)
					{
						button.SetKey(new_key);
						this.CheckKeyConflicts();
					});
				})
				.SetKey(current_binding.negativeKey);

			this._settings.Add(new Setting("axis_" + GameInput.GetInstance().GetDictionaryKeyName(current_binding.axisName) + "_negative", "key_bindings", 
			                               delegate()
			                               {
				return negative_binding_button.key.ToString();
			}
			));
        }

        //Add button bindings
		this.subMenu.AddWidget<PopupSpacer>();
        this.subMenu.AddWidget<PopupLabel>().
            SetLabel("Buttons");			

        foreach (GameInput.KeyBinding binding in GameInput.GetInstance().bindings)
        {
            if (binding.notRebindable)
            {
                continue;
            }

            GameInput.KeyBinding current_binding = binding;

            // Button bindings get a single widget each, saved under key_<name>, and show the
            // binding's keyboard key.
            PopupKeyBinding binding_button = this.subMenu.AddWidget<PopupKeyBinding>();
            binding_button.
                    SetLabel(binding.buttonName).
                    SetBinding(binding).
                    AddCallback(delegate(PopupKeyBinding button)
				{
					GameInput.GetInstance().PromptRebindKey(current_binding,
						delegate(KeyCode new_key)
					{
						button.SetKey(new_key);
						this.CheckKeyConflicts();
					});
				})
				.SetKey(current_binding.keyboardButton);
            
			this._settings.Add(new Setting("key_" + GameInput.GetInstance().GetDictionaryKeyName(current_binding.buttonName), "key_bindings", 
			                               delegate()
			{
				return binding_button.key.ToString();
			}
			));
        }

        this.subMenu.AddWidget<PopupSpacer>();

        this.subMenu.AddWidget<PopupButton>().
			SetLabel("Restore Defaults").
			AddCallback(delegate(PopupButton button)
			{
				this.ConfirmRestoreDefaults("key_bindings", this.ShowKeyBindingMenu);
			});

		this.subMenu.AddWidget<PopupButton>().
			SetLabel("Apply").
			AddCallback(delegate(PopupButton button)
			{
				this.ApplySettings();
			});
			
        this.subMenu.AddWidget<PopupButton>().
            SetLabel("Back").
            AddCallback(delegate(PopupButton button)
            {
                this.CloseSubmenu();
            });
		
        this.subMenu.FinalizeMenu();

		this.subMenu.SelectIfJoystick();

		// Runs once after all widgets exist, so bindings that already clash are flagged as soon as
		// the page opens.
		this.CheckKeyConflicts();
	}

	/// <summary>
	/// Scans each key-binding widget in the submenu, clearing its mark first, and flags each widget
	/// that shares a key with another. The dictionary maps a key to the first widget seen with it,
	/// or to null once that widget has been marked. Example with A, B and C all on W: A is stored;
	/// B marks A, sets W to null and marks itself; C finds null and only marks itself. KeyCode.None
	/// is ignored, so unbound entries never clash.
	/// </summary>
	public bool CheckKeyConflicts()
	{
		Dictionary<KeyCode, PopupKeyBinding> key_binding_dict = new Dictionary<KeyCode, PopupKeyBinding>();
		bool conflict = false;

		foreach(PopupWidget widget in this.subMenu.widgets)
		{
			if(widget is PopupKeyBinding)
			{
				PopupKeyBinding key_binding = widget as PopupKeyBinding;
				key_binding.MarkAsUnconflicted();

				//Problem: multiple things can be bound to the same key
				if(key_binding.key != KeyCode.None)
				{
					if(key_binding_dict.ContainsKey(key_binding.key))
					{
						conflict = true;

						//Mark the original as having been in conflict
						if(key_binding_dict[key_binding.key] != null)
						{
							key_binding_dict[key_binding.key].MarkAsConflicted();
							key_binding_dict[key_binding.key] = null;
						}

						key_binding.MarkAsConflicted();
					}
					else
					{
						key_binding_dict[key_binding.key] = key_binding;
					}
				}
			}
		}

		return conflict;
	}

	/// <summary>
	/// The order of this list is the order of the buttons in the options list.
	/// </summary>
	public List<OptionsMenuOption> GetOptionsOptions()
	{
		return new List<OptionsMenuOption>(){
			new OptionsMenuOption("Gameplay", this.ShowGameplayMenu),
			new OptionsMenuOption("Audio", this.ShowAudioMenu),
			new OptionsMenuOption("Display", this.ShowDisplayMenu),
			new OptionsMenuOption("Input", this.ShowInputMenu),
			new OptionsMenuOption("Key Bindings", this.ShowKeyBindingMenu)};
	}

    /// <summary>
    /// With pending edits, asks whether to apply them. Both answers close the popup first and then
    /// close the submenu, Yes after running ApplySettings. With no edits, or before any page has
    /// built a list, the submenu closes at once.
    /// </summary>
    public void CloseSubmenu()
    {
        //If we've got any settings, confirm if they want to save their changes
		if(this._settings != null && this.CheckForChanges())
		{
			Globals.GetInstance().PlayGlobalSound(Globals.GetInstance().errorSound, "notification");
			PopupManager popup = Globals.GetInstance().popup;

			popup.BeginPopup("Unsaved Changes");

			popup.AddWidget<PopupLabel>()
				.SetLabel("You have unsaved changes. Do you want to apply your settings?");

			popup.AddWidget<PopupSpacer>();

			popup.AddWidget<PopupButton>()
				.SetAlignment(TextAnchor.UpperRight)
				.SetHotkey("Accept")
				.SetLabel("Yes")
				.AddCallback(
				delegate(PopupButton popup_button)
				{
					popup.ClosePopup();
					this.ApplySettings();
					this.ConfirmCloseSubmenu();
				}
				);

			popup.AddWidget<PopupButton>()
				.SetAlignment(TextAnchor.UpperRight)
				.SetHotkey("Cancel")
				.SetLabel("No")
				.AddCallback(
				delegate(PopupButton popup_button)
				{
					popup.ClosePopup();
					this.ConfirmCloseSubmenu();
				}
				);

			popup.EndPopup();
		}
		else
		{
			this.ConfirmCloseSubmenu();
		}
    }

	/// <summary>
	/// Clearing _settings means a later CheckForChanges finds nothing until another page is built.
	/// </summary>
	public void ConfirmCloseSubmenu()
	{
		if(this._settings != null)
		{
			this._settings.Clear();
		}

		Globals.GetInstance().PlayGlobalSound(Globals.GetInstance().closePopupSound, "notification");
        this.subMenu.Deactivate();
	}

    //Hides pause menu
    public void HidePauseMenu()
    {
		// Reset so that the next ShowPauseMenu plays the open sound again.
		this._wasShowing = false;
		Globals.GetInstance().PlayGlobalSound(Globals.GetInstance().closePopupSound, "notification");
        
        if(Globals.GetInstance().GetDungeon() != null)
        {
            Globals.GetInstance().GetDungeon().hud.Show("pause");
        }

        this.mainMenu.Deactivate();
    }

	/// <summary>
	/// True while either menu is up, including when only a category submenu remains.
	/// </summary>
	public bool IsActive()
    {
		return (this.mainMenu.IsActive() || this.subMenu.IsActive());
    }
    
    //Menu
    public Menu mainMenu;
    
    //Submenu
    public Menu subMenu;
    /// <summary>
    /// Heading that each category page sets to its own name.
    /// </summary>
    public Text subMenuTitle;
    
	/// <summary>
	/// True while the main menu lists option categories instead of the pause entries;
	/// ShowOptionsMenu sets it and ShowPauseMenu clears it.
	/// </summary>
	protected bool _showingOptions = false;
	/// <summary>
	/// True from the first ShowPauseMenu until HidePauseMenu, so the open sound plays once per
	/// opening.
	/// </summary>
	protected bool _wasShowing = false;

	/// <summary>
	/// One saved config entry: its key and section, plus a callback that reads the current widget
	/// value as a boxed bool, int, float or string.
	/// </summary>
	public class Setting
	{
        public Setting(string key, string section, Callback value_callback)
		{
			this.key = key;
			this.section = section;
			this.valueCallback = value_callback;
		}
        public delegate object Callback();
		public Callback valueCallback;
		public string key = string.Empty;
		public string section = string.Empty;
	}
	
	/// <summary>
	/// Settings for the category page currently built. Null until the first page is shown, replaced
	/// by each page and cleared when the submenu closes.
	/// </summary>
	protected List<Setting> _settings;
}
