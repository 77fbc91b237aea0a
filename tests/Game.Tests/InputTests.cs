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
}
