using UnityEngine;
using Xunit;

/// <summary>
/// The level's in-game menu: a screen opened by its key, the tab keys stepping through the tab
/// screens with wrap-around, and Escape closing it.
/// </summary>
public class IngameMenuTests : GameTest
{
	[Fact]
	public void TabKeysCycleTheScreensAndEscapeClosesTheMenu()
	{
		StartLevel();
		IngameMenu menu = Globals.GetInstance().GetDungeon().ingameMenu;

		Press(KeyCode.F1, 2);
		Assert.Same(menu.characterMenu, menu.GetCurrentMenu());
		Press(KeyCode.PageDown, 2);
		Assert.Same(menu.inventoryMenu, menu.GetCurrentMenu());
		// Back from the first tab wraps round to the last.
		Press(KeyCode.PageUp, 2);
		Press(KeyCode.PageUp, 2);
		Assert.Same(menu.requestMenu, menu.GetCurrentMenu());

		Press(KeyCode.Escape);
		Assert.False(menu.IsActive());
		Assert.False(Globals.GetInstance().pauseMenu.IsActive());
	}
}
