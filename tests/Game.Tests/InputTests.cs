using UnityEngine;
using Xunit;

public class InputTests : GameTest
{
	[Fact]
	public void KeysAndAxesReachTheGameBindings()
	{
		Globals.GetInstance();
		GameInput input = GameInput.GetInstance();

		EngineHost.SetKey(KeyCode.Space, true);
		EngineHost.RunFrame();
		Assert.True(input.GetButtonDown("Jump"));
		Assert.True(input.GetButton("Jump"));
		EngineHost.RunFrame();
		Assert.False(input.GetButtonDown("Jump"));
		Assert.True(input.GetButton("Jump"));
		EngineHost.SetKey(KeyCode.Space, false);
		EngineHost.RunFrame();
		Assert.True(input.GetButtonUp("Jump"));
		Assert.False(input.GetButton("Jump"));
		EngineHost.RunFrame();
		Assert.False(input.GetButtonUp("Jump"));

		// Two keys make an axis; both held cancel out.
		EngineHost.SetKey(KeyCode.W, true);
		EngineHost.RunFrame();
		Assert.Equal(1f, input.GetAxisRaw("Vertical"));
		EngineHost.SetKey(KeyCode.S, true);
		EngineHost.RunFrame();
		Assert.Equal(0f, input.GetAxisRaw("Vertical"));
		EngineHost.SetKey(KeyCode.W, false);
		EngineHost.RunFrame();
		Assert.Equal(-1f, input.GetAxisRaw("Vertical"));

		// The mouse is a keyboard axis fed by the host.
		EngineHost.SetAxis("Mouse X", 0.5f);
		EngineHost.RunFrame();
		Assert.Equal(0.5f, input.GetAxisRaw("Mouse X"));
	}

	[Fact]
	public void KeyBindingsFromTheConfigurationMoveButtonsToOtherKeys()
	{
		Globals.GetInstance();
		GameInput input = GameInput.GetInstance();
		ConfigManager config = ConfigManager.GetInstance();
		config.SetString("key_jump", "key_bindings", "K");
		// Pause can't be rebound.
		config.SetString("key_pause", "key_bindings", "P");
		config.ReloadConfiguration();

		EngineHost.SetKey(KeyCode.Space, true);
		EngineHost.RunFrame();
		Assert.False(input.GetButton("Jump"));
		EngineHost.SetKey(KeyCode.K, true);
		EngineHost.RunFrame();
		Assert.True(input.GetButtonDown("Jump"));
		Assert.Equal(KeyCode.Escape, input.GetBinding("Pause").keyboardButton);
	}

	/// <summary>
	/// Clicking a row of the pause menu's Key Bindings opens a prompt over it that takes the
	/// focus: Escape cancels the prompt and keeps the key, and only a second Escape closes the list.
	/// </summary>
	[Fact]
	public void EscapeInTheRebindPromptCancelsItAndLeavesTheListOpen()
	{
		StartLevel();
		PauseMenu pauseMenu = Globals.GetInstance().pauseMenu;
		PopupManager popup = Globals.GetInstance().popup;
		pauseMenu.ShowPauseMenu();
		pauseMenu.ShowKeyBindingMenu();
		EngineHost.RunFrame();
		foreach (PopupWidget widget in pauseMenu.subMenu.widgets)
		{
			if (widget is PopupKeyBinding && ((PopupKeyBinding)widget).label.text == "Jump")
			{
				Click((PopupKeyBinding)widget);
			}
		}
		EngineHost.RunFrame();
		Assert.Equal("Key Binding", popup.popupTitle.text);
		Assert.Same(popup, GameInput.GetInstance().GetFocusedInputReceiver());

		Press(KeyCode.Escape);
		Assert.False(popup.IsActive());
		Assert.Equal(KeyCode.Space, GameInput.GetInstance().GetBinding("Jump").keyboardButton);
		Assert.True(pauseMenu.subMenu.IsActive());
		Press(KeyCode.Escape);
		Assert.False(pauseMenu.subMenu.IsActive());
	}

	/// <summary>The "-" row of an axis in Key Bindings asks for the axis's negative key and rebinds only that one.</summary>
	[Fact]
	public void TheNegativeRowOfAnAxisRebindsItsNegativeKey()
	{
		StartLevel();
		PauseMenu pauseMenu = Globals.GetInstance().pauseMenu;
		pauseMenu.ShowPauseMenu();
		pauseMenu.ShowKeyBindingMenu();
		EngineHost.RunFrame();
		foreach (PopupWidget widget in pauseMenu.subMenu.widgets)
		{
			if (widget is PopupKeyBinding && ((PopupKeyBinding)widget).label.text == "Vertical-")
			{
				Click((PopupKeyBinding)widget);
			}
		}
		EngineHost.RunFrame();
		Assert.Equal("Vertical-", PopupWidgets<PopupLabel>()[1].label.text);
		Assert.Equal("(Currently bound to: S)", PopupWidgets<PopupLabel>()[2].label.text);
		Press(KeyCode.K);
		pauseMenu.ApplySettings();

		Assert.Equal(KeyCode.K, GameInput.GetInstance().GetAxisBinding("Vertical").negativeKey);
		Assert.Equal(KeyCode.W, GameInput.GetInstance().GetAxisBinding("Vertical").positiveKey);
	}
}
