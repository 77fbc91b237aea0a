/*
 * Runs an in-game appearance editor for a BaseCharacter. Activate hides the dungeon HUD, parents
 * the main camera under this object, unlocks the cursor and opens the Root page. SetState clears
 * and rebuilds the menu for a page, and the widget callbacks it installs write straight into the
 * character's model. Think must be called each frame while the editor is active: it handles
 * cancel, rotation and zoom, and places the camera around the head. Deactivate refuses to close
 * while the name is blank; otherwise it restores the camera parent, HUD and cursor and fires
 * onDeactivated. _customizationLookup ties each radio button on a slot page to the customization
 * it equips, and it is rebuilt on every state change.
 */
using UnityEngine;
using System.Collections.Generic;
using UnityEngine.UI;
using UnityEngine.EventSystems;

public class CharacterCreator
	: MonoBehaviour
{
	/// <summary>
	/// Menu pages. Root is the overview, and every other value is a sub-page built by its own
	/// branch in SetState.
	/// </summary>
	public enum State
	{
		Root,
		Hair,
		Eyes,
		Nose,
		Mouth,
		HeadDecal,
		Gender
	}

	public delegate void Callback();
	/// <summary>
	/// Invoked at the end of a successful Deactivate, after the camera, HUD and cursor have been
	/// restored and the object hidden.
	/// </summary>
	public Callback						onDeactivated;

	protected bool						_activated			= false;
	protected BaseCharacter				_character			= null;
	/// <summary>
	/// Camera distance from the head. Think changes it and clamps it to the range 2 to 4.
	/// </summary>
	public float						zoomDistance		= 3.0f;
	/// <summary>
	/// Working copy of the name. Only Deactivate writes it back to the character, and it trims it
	/// first.
	/// </summary>
	public string 						characterName		= string.Empty;

	public Menu							menu;
	/// <summary>
	/// Saved by Activate so that Deactivate can return the main camera to its earlier parent.
	/// </summary>
	protected Transform					_previousCameraParent;
	/// <summary>
	/// Yaw in degrees added on top of the head-facing camera orientation. A mouse drag adds 1
	/// degree per 5 pixels, and the look stick adds up to 180 degrees per second.
	/// </summary>
	public float						rotation				= 0.0f;
	/// <summary>
	/// Extra camera displacement, expressed in the camera's own rotated frame.
	/// </summary>
	public Vector3						offset					= Vector3.zero;
	protected bool						_dragging;
	protected Vector3					_dragPosition;

	public Text							heading;
	public AudioClip					equipSound;

	/// <summary>
	/// Maps each radio button of the current slot page to the customization it equips. It is
	/// cleared on every SetState, so buttons from an earlier page never resolve.
	/// </summary>
	protected Dictionary<RadioButton, CharacterCustomization> _customizationLookup;
	public State						currentState;
	/// <summary>
	/// Page shown before the current one. AddRootOption uses it to return focus to the button the
	/// user came back from.
	/// </summary>
	public State						lastState;

	/// <summary>
	/// The menu is set up once here, and the object then stays hidden until Activate.
	/// </summary>
	public void Awake()
	{
		menu.Initialize ();
		menu.onSelectionMoved += Menu.PlayDefaultSelectionMoveSound;
		gameObject.SetActive (false);
	}

	/// <summary>
	/// character must be non-null, because SetState and Think dereference it from here on.
	/// </summary>
	public void Activate(BaseCharacter character)
	{
		characterName = character.characterName;

		// Forces the eyes open and resets blinkTime so the face is shown open-eyed while editing.
		character.characterModel.blinkTime = 1.0f;
		character.characterModel.eyesClosed = false;

		Globals.GetInstance ().PlayGlobalSound (Globals.GetInstance ().openPopupSound, "popup");
		menu.Activate ();
		gameObject.SetActive (true);
		GetComponent<HUDAnimation> ().Play ("Open_Menu");

		_character = character;

		Globals.GetInstance ().GetDungeon ().hud.gameObject.SetActive (false);
		_previousCameraParent = Globals.GetInstance ().GetMainCamera ().transform.parent;
		// Parenting the camera under this object hands its placement to Think until Deactivate
		// restores the saved parent.
		Globals.GetInstance ().GetMainCamera ().transform.parent = transform;

		Globals.GetInstance ().GetMainCamera ().camera.fieldOfView = Globals.GetInstance ().GetFOV ();

		Globals.GetInstance ().GetMainCamera ();

		_activated = true;
		// Pushed here and popped in Deactivate, so the two calls must stay paired.
		Globals.GetInstance ().PushCursorUnlock ();

		// Always starts on Root. SetState records the previous currentState as lastState, which
		// lets the matching root button regain focus.
		currentState = State.Root;
		SetState (currentState);
	}

	/// <summary>
	/// Does nothing when the chosen gender matches the current one. Otherwise it asks for
	/// confirmation, because regenerating the character discards its appearance.
	/// </summary>
	public void PromptGender(bool female)
	{
		if (_character.female == female)
		{
			return;
		}

		Globals.GetInstance ().PlayGlobalSound (Globals.GetInstance ().noticeSound, "notification");
		PopupManager popup = Globals.GetInstance ().popup;
		popup.BeginPopup ("Change Gender?");
		popup.AddWidget<PopupLabel> ().SetLabel ("Changing your character's gender will reset your character's appearance!\n\nAre you sure you want to do this?");
		popup.AddWidget<PopupSpacer> ();
		popup.AddWidget<PopupButton> ().SetAlignment (TextAnchor.MiddleRight).SetHotkey ("Accept").SetLabel ("Okay").AddCallback ( (PopupButton button) => 
			{
				popup.ClosePopup ();

				// The gender is set first so that the tag, stat, voice and generation steps that
				// follow work from the new value.
				_character.female = female;
				_character.ResetContextTags ();
				_character.RecalculateStats ();
				_character.ResetVoice ();
				_character.GenerateCharacter ();

				// Both buttons rebuild the Gender page so that its radio buttons show the gender
				// that finally applies.
				SetState (State.Gender);
			});

		popup.AddWidget<PopupButton> ().SetAlignment (TextAnchor.MiddleRight).SetHotkey ("Cancel").SetLabel ("No!").AddCallback ( (PopupButton button) =>
			{
				popup.ClosePopup ();
				SetState (State.Gender);
			});


		popup.EndPopup ();
	}

	/// <summary>
	/// Rebuilds the whole menu for new_state. It resets the scroll, empties the lookup, records
	/// lastState and clears the widgets. It then adds the page's widgets, plus a Back button on
	/// sub-pages, finalizes the menu and, if nothing is selected yet, lets the menu pick a
	/// selection for joystick users.
	/// </summary>
	public void SetState(State new_state)
	{
		Globals.GetInstance ().PlayGlobalSound (Globals.GetInstance ().selectSound, "menu");

		menu.ResetScroll ();
		if (_customizationLookup != null)
		{
			_customizationLookup.Clear ();
		}
		else
		{
			_customizationLookup = new Dictionary<RadioButton, CharacterCustomization>();
		}

		lastState = currentState;
		currentState = new_state;
		menu.Clear ();

		if (currentState == State.Root)
		{
			heading.text = "Overview";
			menu.AddWidget<PopupLabel>().SetLabel("Character Name").SetAlignment(TextAnchor.MiddleCenter);
			// Edits only update characterName. Input is limited to 24 characters and trimmed on
			// every change.
			menu.AddWidget<PopupInputText>().SetText(characterName).AddCallback(( PopupInputText text, string value ) =>
				{
					characterName = value.Trim();
				}).SetCharacterLimit(24);
			menu.AddWidget<PopupSpacer>().SetHeight(8);

			AddRootOption ("Gender >", State.Gender);
			menu.AddWidget<PopupSpacer>().SetHeight(8);

			menu.AddWidget<PopupLabel>().SetLabel("Skin Color").SetAlignment(TextAnchor.MiddleCenter);

			// The slider spans the faction's skin palette; for example, 5 colors give a range of 0
			// to 4. The start value comes from FindMatchingColorIndex, which is -1 when the
			// model's color is not in the palette.
			menu.AddWidget<PopupSlider>().SetRange(0, _character.GetFaction().skinColors.Count - 1).SetValue(FindMatchingColorIndex(_character.GetFaction().skinColors, _character.characterModel.skinColor)).AddCallback
			( (PopupSlider slider, int value) =>
				{
					_character.characterModel.skinColor = _character.GetFaction().skinColors[value];
					// The number label is looked up by the name assigned further down, so that
					// label must keep the name skin_color.
					PopupLabel label = menu.GetWidgetByName("skin_color") as PopupLabel;
					if (label != null)
					{
						label.SetLabel(value.ToString());
					}

					// The model is refreshed and its customizations reapplied so that they are
					// redrawn with the new color.
					_character.characterModel.UpdateModel();
					_character.characterModel.ApplyCustomizations();
				});

			// Shows the starting index; the slider callback keeps it in step afterwards.
			menu.AddWidget<PopupLabel>().SetLabel(FindMatchingColorIndex(_character.GetFaction().skinColors, _character.characterModel.skinColor).ToString()).SetName("skin_color").SetAlignment(TextAnchor.MiddleCenter);

			menu.AddWidget<PopupSpacer>().SetHeight(8);

			AddRootOption ("Hair Style >", State.Hair);
			menu.AddWidget<PopupSpacer>().SetHeight(8);

			menu.AddWidget<PopupLabel>().SetLabel("Hair Color").SetAlignment(TextAnchor.MiddleCenter);

			menu.AddWidget<PopupSlider>().SetRange(0, _character.GetFaction().hairColors.Count - 1).SetValue(FindMatchingColorIndex(_character.GetFaction().hairColors, _character.characterModel.hairColor)).AddCallback
			( (PopupSlider slider, int value) =>
				{
					_character.characterModel.hairColor = _character.GetFaction().hairColors[value];
					PopupLabel label = menu.GetWidgetByName("hair_color") as PopupLabel;
					if (label != null)
					{
						label.SetLabel(value.ToString());
					}

					// Reapplying customizations matters here because any customization with
					// useHairColor takes its tint from hairColor.
					_character.characterModel.UpdateModel();
					_character.characterModel.ApplyCustomizations();
				});

			
			menu.AddWidget<PopupLabel>().SetLabel(FindMatchingColorIndex(_character.GetFaction().hairColors, _character.characterModel.hairColor).ToString()).SetName("hair_color").SetAlignment(TextAnchor.MiddleCenter);
			menu.AddWidget<PopupSpacer>().SetHeight(8);
			
			AddRootOption ("Eyes >", State.Eyes);
			AddRootOption ("Nose >", State.Nose);
			AddRootOption ("Mouth >", State.Mouth);
			AddRootOption ("Decoration >", State.HeadDecal);
			menu.AddWidget<PopupSpacer>().SetHeight(8);

			// Done goes through Deactivate, which may refuse and show a popup when the name is
			// blank.
			menu.AddWidget<PopupButton>().AddCallback( (PopupButton button) => 
				{
					Deactivate();
				}).SetLabel ("Done");
		}
		else if (currentState == State.Gender)
		{
			heading.text = "Gender";

			// PromptGender may only open a popup, so the gender has not changed yet. The button's
			// selection is reset to the current gender right away, and the popup's handlers then
			// rebuild the page.
			menu.AddWidget<RadioButton> ().SetLabel ("Male").AddCallback ( (RadioButton button) =>
				{
					PromptGender (false);
					button.SetSelected(!_character.female);
				}).SetSelected(!_character.female);

			menu.AddWidget<RadioButton> ().SetLabel ("Female").AddCallback ( (RadioButton button) =>
				{
					PromptGender (true);
					button.SetSelected(_character.female);
				}).SetSelected(_character.female);
		}
		else if (currentState == State.Hair)
		{
			heading.text = "Hair Style";
			ShowCustomizations (CharacterCustomization.CustomizationSlot.Hair);
		}
		else if (currentState == State.Eyes)
		{
			heading.text = "Eyes";
			ShowCustomizations (CharacterCustomization.CustomizationSlot.Eyes);
		}
		else if (currentState == State.Nose)
		{
			heading.text = "Nose";
			ShowCustomizations (CharacterCustomization.CustomizationSlot.Nose);
		}
		else if (currentState == State.Mouth)
		{
			heading.text = "Mouth";
			ShowCustomizations (CharacterCustomization.CustomizationSlot.Mouth);
		}
		else if (currentState == State.HeadDecal)
		{
			heading.text = "Decoration";
			ShowCustomizations (CharacterCustomization.CustomizationSlot.HeadDecal);
		}

		// Every sub-page gets a Back button that returns to Root.
		if (currentState != State.Root)
		{
			menu.AddWidget<PopupButton> ().SetLabel ("< Back").AddCallback ( (PopupButton button) =>
				{
					SetState(State.Root);
				});
		}

		menu.FinalizeMenu ();
		// AddRootOption or SelectEquippedCustomization may already have selected a widget. The
		// joystick fallback runs only when nothing is selected.
		if (menu.GetSelectedWidget () == null)
		{
			menu.SelectIfJoystick ();
		}
	}

	/// <summary>
	/// Returns the first palette index whose red, green and blue each lie within 0.005 of color,
	/// ignoring alpha, or -1 if none does. For example, (0.502, 0.3, 0.3) matches a palette entry
	/// of (0.5, 0.3, 0.3).
	/// </summary>
	public int FindMatchingColorIndex(List<Color> colors, Color color)
	{
		for (int i = 0; i < colors.Count; ++i)
		{
			if (Mathf.Abs(colors[i].r - color.r) < 0.005f)
			{
				if (Mathf.Abs(colors[i].g - color.g) < 0.005f)
				{
					if (Mathf.Abs(colors[i].b - color.b) < 0.005f)
					{
						return i;
					}
				}
			}
		}

		return -1;
	}

	/// <summary>
	/// Adds a button that opens state. If that page is the one just left, the button is selected
	/// for joystick users or scrolled into view for mouse users, so focus returns to where the user
	/// was.
	/// </summary>
	public void AddRootOption(string text, State state)
	{
		PopupButton button = menu.AddWidget<PopupButton>().SetLabel (text).AddCallback ( (PopupButton select) => 
			{
				SetState(state);
			});

		if (lastState == state)
		{
			if (GameInput.IsJoystick ())
			{
				menu.SelectItem(button);
			}
			else
			{
				menu.ScrollToShow(button);
			}
		}
	}

	/// <summary>
	/// Comparison for List.Sort that puts an entry named None first and orders the rest by name.
	/// When both entries are None, it returns -1.
	/// </summary>
	public int SortCustomizationByName(CharacterCustomization a, CharacterCustomization b)
	{
		if (a.customizationName == "None")
		{
			return -1;
		}

		if (b.customizationName == "None")
		{
			return 1;
		}

		return a.customizationName.CompareTo (b.customizationName);
	}

	/// <summary>
	/// Lists the customizations for slot that the character's context tags allow, sorted with None
	/// first. Each radio button is registered in _customizationLookup before the equipped one is
	/// marked.
	/// </summary>
	public void ShowCustomizations(CharacterCustomization.CustomizationSlot slot)
	{
		List<CharacterCustomization> customizations = CustomizationManager.GetInstance ().GetValidCustomizations (slot, _character.GetContextTagQuery());
		customizations.Sort (SortCustomizationByName);

		for (int i = 0; i < customizations.Count; ++i)
		{
			// The button returned by the fluent chain becomes the lookup key, so the callback can
			// find its customization from the button alone.
			_customizationLookup[menu.AddWidget<RadioButton>().SetLabel(customizations[i].customizationName).AddCallback(
				(RadioButton button) =>
				{
					ApplyCustomization(button);
				})] = customizations[i];
		}

		SelectEquippedCustomization ();
	}

	/// <summary>
	/// Marks each listed button selected if its customization is on the model and unselected
	/// otherwise. Each match is also selected or scrolled into view, so with several matches the
	/// last one wins.
	/// </summary>
	public void SelectEquippedCustomization()
	{
		foreach (RadioButton button in _customizationLookup.Keys)
		{
			if (_character.characterModel.customizations.Contains(_customizationLookup[button]))
			{
				if (GameInput.IsJoystick ())
				{
					menu.SelectItem(button);
				}
				else
				{
					menu.ScrollToShow(button);
				}

				button.SetSelected(true);
			}
			else
			{
				button.SetSelected(false);
			}
		}
	}

	/// <summary>
	/// The equip sound plays even when the button is not in the lookup and nothing is applied.
	/// </summary>
	public void ApplyCustomization(RadioButton button)
	{
		Globals.GetInstance ().PlayGlobalSound (equipSound, "item");

		if (!_customizationLookup.ContainsKey (button))
		{
			return;
		}

		CharacterCustomization customization = _customizationLookup[button];

		// Removes every customization already in the same slot. The --i offsets the shift caused
		// by RemoveAt, so the entry that moves into index i is not skipped.
		for (int i = 0; i < _character.characterModel.customizations.Count; ++i)
		{
			if (_character.characterModel.customizations[i].slot == customization.slot)
			{
				_character.characterModel.customizations.RemoveAt(i);
				--i;
			}
		}

		// After the removals, this is the only customization in its slot.
		_character.characterModel.customizations.Add(customization);
		_character.characterModel.ApplyCustomizations();
		// Refreshes the radio states so that the previously equipped button is deselected.
		SelectEquippedCustomization ();
	}

	/// <summary>
	/// A blank or whitespace-only name keeps the editor open and shows an error popup instead of
	/// closing.
	/// </summary>
	public void Deactivate()
	{
		if (characterName.Trim ().Length == 0)
		{
			PopupManager popup = Globals.GetInstance().popup;

			Globals.GetInstance().PlayGlobalSound(Globals.GetInstance().errorSound, "notification");

			popup.BeginPopup ("No Name!");

			popup.AddWidget<PopupLabel>().SetLabel("Please enter a name for your character.");
			popup.AddWidget<PopupSpacer>();

			popup.AddWidget<PopupButton> ().SetAlignment (TextAnchor.MiddleRight).SetHotkey ("Accept").SetLabel ("Okay").AddCallback ( (PopupButton button) => 
				{
					popup.ClosePopup ();
				});

			popup.EndPopup ();

			return;
		}

		// Teardown mirrors Activate: the name is applied, the HUD shown, the camera parent
		// restored, references cleared and the cursor unlock popped, and then the callback fires
		// once the object is hidden.
		_character.SetName(characterName.Trim());
		menu.Deactivate ();
		Globals.GetInstance ().GetDungeon ().hud.gameObject.SetActive (true);
		Globals.GetInstance ().GetMainCamera ().transform.parent = _previousCameraParent;

		Globals.GetInstance ().GetMainCamera ().camera.fieldOfView = Globals.GetInstance ().GetFOV ();

		_previousCameraParent = null;
		_character = null;
		_activated = false;
		Globals.GetInstance ().PopCursorUnlock ();
		gameObject.SetActive (false);

		if (onDeactivated != null)
		{
			onDeactivated();
		}
	}

	public bool IsActive()
	{
		return _activated;
	}

	/// <summary>
	/// Per-frame update while active. Cancel or Escape returns to Root from a sub-page; from Root
	/// it closes the editor and returns at once, because _character is now null.
	/// </summary>
	public void Think()
	{
		if (GameInput.GetInstance().GetButtonDown ("Cancel") || Input.GetKeyDown (KeyCode.Escape))
		{
			if (currentState != State.Root)
			{
				SetState (State.Root);
			}
			else
			{
				Deactivate ();
				return;
			}
		}

		// A drag starts only when the button is held off the UI. While dragging, horizontal mouse
		// motion turns the view; for example, 50 pixels adds 10 degrees.
		if (Input.GetMouseButton (0))
		{	
			if (!_dragging && !EventSystem.current.IsPointerOverGameObject ())
			{
				_dragPosition = Input.mousePosition;
				_dragging = true;
			}
			else if (_dragging)
			{
				Vector3 delta = Input.mousePosition - _dragPosition;
				_dragPosition = Input.mousePosition;

				rotation += delta.x / 5.0f;
			}
		}
		else if (_dragging && !Input.GetMouseButton (0))
		{
			_dragging = false;
		}

		float horizontal = GameInput.GetInstance ().GetAxisRaw ("Look Horizontal");
		float vertical = GameInput.GetInstance ().GetAxisRaw ("Look Vertical");

		// Stick look input is ignored while a UI element has focus.
		if (EventSystem.current.currentSelectedGameObject != null)
		{
			horizontal = 0.0f;
			vertical = 0.0f;
		}

		// Vertical stick input zooms at 5 units per second, and horizontal stick input turns the
		// view at 180 degrees per second.
		zoomDistance -= vertical * RealTime.deltaTime * 5.0f;
		rotation += horizontal * 180.0f * RealTime.deltaTime;

		MainCamera main_camera = Globals.GetInstance().GetMainCamera();

		if (!EventSystem.current.IsPointerOverGameObject ())
		{
			// The scroll wheel zooms in or out at 20 units per second, but only while the pointer
			// is not over the UI.
			if (Input.GetAxisRaw ("Mouse ScrollWheel") > 0)
			{
				zoomDistance = zoomDistance - 20.0f * RealTime.deltaTime;
			}
			else if (Input.GetAxisRaw ("Mouse ScrollWheel") < 0)
			{
				zoomDistance = zoomDistance + 20.0f * RealTime.deltaTime;
			}
		}

		// Whatever the inputs, the camera stays between 2 and 4 units from the head.
		zoomDistance = Mathf.Clamp(zoomDistance, 2.0f, 4.0f);

		Transform head = _character.GetCharacterLimb("head").transform;

		// The camera faces the head from the front: the head's rotation is turned 180 degrees plus
		// rotation. The camera is then placed zoomDistance back along its forward from the centre
		// of the head's sphere collider, plus offset in camera space.
		main_camera.transform.rotation = head.rotation *Quaternion.Euler(0, 180.0f + rotation, 0);
		main_camera.transform.position = head.position + head.TransformDirection(head.GetComponent<SphereCollider>().center) - main_camera.transform.forward * zoomDistance + main_camera.transform.rotation * offset;
	}
}
