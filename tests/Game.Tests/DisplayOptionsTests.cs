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
}
