using UnityEngine;
using Xunit;

public class DisplayOptionsTests : GameTest
{
	[Fact]
	public void ResolutionChoiceShowsTheConfiguredSizeAndIsSaved()
	{
		Globals globals = Globals.GetInstance();
		PauseMenu pauseMenu = globals.pauseMenu;
		ConfigManager config = ConfigManager.GetInstance();
		pauseMenu.ShowPauseMenu();

		// The configured size (1920x1080 by default) is one of the offered sizes.
		pauseMenu.ShowDisplayMenu();
		PopupSelector resolution = (PopupSelector)pauseMenu.subMenu.widgets[1];
		Assert.Equal("1920x1080", resolution.label.text);
		Assert.Same(globals.gameResolutions[3], resolution.GetValue());

		// Any other size gets an entry of its own, last.
		config.SetInt("width", "display", 1000);
		config.SetInt("height", "display", 700);
		pauseMenu.ShowDisplayMenu();
		resolution = (PopupSelector)pauseMenu.subMenu.widgets[1];
		Assert.Equal("Custom (1000x700)", resolution.label.text);

		// Moving on wraps to the first size, which Apply writes to the configuration.
		resolution.MoveSelection(1);
		Assert.Equal("1280x720", resolution.label.text);
		pauseMenu.ApplySettings();
		int width = 0;
		int height = 0;
		config.GetInt("width", "display", ref width);
		config.GetInt("height", "display", ref height);
		Assert.Equal(1280, width);
		Assert.Equal(720, height);
	}

	/// <summary>On a first run (no config.sav yet) Restore Defaults brings back the template's values, not the applied ones.</summary>
	[Fact]
	public void RestoreDefaultsBringsBackTheTemplateValues()
	{
		PauseMenu pauseMenu = Globals.GetInstance().pauseMenu;
		pauseMenu.ShowPauseMenu();
		pauseMenu.ShowAudioMenu();
		((PopupSlider)pauseMenu.subMenu.widgets[2]).SetValue(3);
		Click(SubmenuButton(pauseMenu, "Apply"));
		float volume = 0f;
		ConfigManager.GetInstance().GetFloat("sound_volume", "audio", ref volume);
		Assert.Equal(0.3f, volume, 3);

		Click(SubmenuButton(pauseMenu, "Restore Defaults"));
		PressButton("Yes");
		ConfigManager.GetInstance().GetFloat("sound_volume", "audio", ref volume);
		Assert.Equal(1f, volume, 3);
		Assert.Equal(10, (int)((PopupSlider)pauseMenu.subMenu.widgets[2]).GetValue());
	}

	private static PopupButton SubmenuButton(PauseMenu pauseMenu, string label)
	{
		foreach (PopupWidget widget in pauseMenu.subMenu.widgets)
		{
			if (widget is PopupButton && ((PopupButton)widget).label.text == label)
			{
				return (PopupButton)widget;
			}
		}
		Assert.Fail("No button " + label);
		return null;
	}
}
