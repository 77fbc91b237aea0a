/*
 * Builds a Leaderboards component by hand, with a list menu, a criteria menu and a header text.
 * The test checks that opening it asks the time server and enters online mode with no entries
 * shown. It then checks that an uploaded courier-run score comes back as the only entry on today's
 * board and that the last score can be read back.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class LeaderboardTests : GameTest
{
	/// <summary>
	/// Each menu gets its own widget container beneath it but shares the popup's template
	/// container, so its widgets are built from the popup's templates.
	/// </summary>
	private Menu MakeMenu(Transform parent, string name, GameObject templates)
	{
		GameObject menu_object = new GameObject(name);
		menu_object.transform.SetParent(parent, false);
		Menu menu = menu_object.AddComponent<Menu>();
		menu.templateContainer = templates;
		menu.widgetContainer = new GameObject("Widgets");
		menu.widgetContainer.transform.SetParent(menu_object.transform, false);
		return menu;
	}

	private Leaderboards MakeLeaderboards()
	{
		GameObject templates = Globals.GetInstance().popup.templateContainer;
		GameObject board_object = new GameObject("Leaderboards");
		// The object stays inactive until every field is set, so the component's startup code runs
		// only with its menus and header in place.
		board_object.SetActive(false);
		Leaderboards leaderboards = board_object.AddComponent<Leaderboards>();
		leaderboards.leaderboardList = MakeMenu(board_object.transform, "List", templates);
		leaderboards.menu = MakeMenu(board_object.transform, "Criteria", templates);
		GameObject header = new GameObject("Header");
		header.transform.SetParent(board_object.transform, false);
		leaderboards.header = header.AddComponent<Text>();
		board_object.SetActive(true);
		return leaderboards;
	}

	[Fact]
	public void UploadedCourierRunScoreIsShown()
	{
		Globals globals = Globals.GetInstance();
		Leaderboards leaderboards = MakeLeaderboards();
		DateTime today = DateTime.UtcNow.Date;
		string board_name = globals.GetLeaderboardName(globals.GetServerToday());
		// The expected name comes from the machine's UTC date, so this check relies on
		// GetServerToday giving the same day.
		Assert.Equal("courier_run_" + today.ToString("yyyy_MM_dd"), board_name);

		// Opening the boards asks the time server first.
		leaderboards.ShowLeaderboards();
		EngineHost.RunFrames(3);
		Assert.True(globals.IsOnlineMode());
		Assert.DoesNotContain(leaderboards.leaderboardList.widgets, w => w is PopupLeaderboardEntry);

		leaderboards.UploadScore(board_name, 120, 7);
		EngineHost.RunFrames(3);

		Assert.True(leaderboards.IsActive());
		Assert.False(globals.popup.IsActive());
		PopupLeaderboardEntry entry = Assert.Single(leaderboards.leaderboardList.widgets.FindAll(w => w is PopupLeaderboardEntry)) as PopupLeaderboardEntry;
		Assert.Equal("1", entry.rankLabel.text);
		Assert.Equal("Player", entry.nameLabel.text);
		Assert.Equal("120", entry.scoreLabel.text);
		Assert.Equal("7", entry.floorLabel.text);
		// The player's own row is the one shown in yellow.
		Assert.Equal(Color.yellow, entry.nameLabel.color);
		Assert.DoesNotContain(leaderboards.leaderboardList.widgets, w => w is PopupButton);
		Assert.Equal("Courier Run: " + today.Month + "/" + today.Day + "/" + today.Year, leaderboards.header.text);

		leaderboards.StartCoroutine(leaderboards.UpdateLastScore());
		EngineHost.RunFrames(3);
		Assert.Equal(120, leaderboards.GetLastScore());
	}
}
