/*
 * Drives the ending and New Game+ through real frames and scene loads, then checks what each
 * leaves behind: the fade, sound and buff stacks partway through and after the Ending loads, and
 * which keys, level and banked money outlast a restart started from a conversation node.
 */
using System.Collections.Generic;
using UnityEngine;
using Xunit;

/// <summary>
/// The end of the game: the fade to white that leads to the Ending, and New Game+.
/// </summary>
public class EndingTests : GameTest
{
	[Fact]
	public void EndingFadesToWhileStackingTheBuffThenLoadsTheEnding()
	{
		Player player = StartLevel("Cryochambers");
		Globals globals = Globals.GetInstance();
		BaseBuff bliss = MakeBuff("Bliss");
		EndingSequence ending = new GameObject("Ending").AddComponent<EndingSequence>();
		ending.buff = bliss;
		ending.maxTime = 1f;
		ending.buffInterval = 0.35f;

		// Buffs at 0 and 0.4 s; the fade stands at the time before the frame.
		EngineHost.RunFrames(5, 0.1f);
		Assert.Equal(2, player.GetActualBuffCount(bliss));
		// Sound and music fall as the fade rises, so at a fade of 0.4 they stand at 1 − 0.4 = 0.6.
		Assert.Equal(0.4f, globals.fadePanel.color.a, 3);
		Assert.Equal(Color.white.r, globals.fadePanel.color.r);
		Assert.Equal(0.6f, globals.soundFade, 3);
		Assert.Equal(0.6f, globals.musicFade, 3);
		Assert.Equal("Cryochambers", Application.loadedLevelName);

		// Ten more frames take the run to 1.5 s, past maxTime, so by then the Ending scene has
		// loaded and the stack count reads zero.
		EngineHost.RunFrames(10, 0.1f);
		Assert.Equal(0, player.GetActualBuffCount(bliss));
		Assert.True(globals.fadePanel.color.a >= 0.9f);
		Assert.Equal("Ending", Application.loadedLevelName);
	}

	[Fact]
	public void NewGamePlusKeepsTheBankAndChosenKeysAndStartsOver()
	{
		// The hook keeps the start program's loading and adds a piggy bank on every Home load, so
		// one exists now and again after the later return home.
		EngineHost.onSceneLoad = delegate(string level_name)
		{
			Program.OnSceneLoad(level_name);
			if (level_name == "Home")
			{
				MakePiggyBank();
			}
		};
		Player player = StartLevel("Home");
		Globals globals = Globals.GetInstance();
		BaseItem dollar = BaseItem.GetItem("Dollar");
		Container bank = Object.FindObjectOfType<ContainerSaver>().GetComponent<Container>();
		bank.AddItem(dollar);
		// Of these, the first three keys stay, the lab upgrade comes back with the ngp_ prefix,
		// beat_the_game is dropped, and three new keys appear.
		foreach (string key in new string[] { "tutorial_doors", "cr_tutorial_boxes", "ngp_cooler_1_upgrade_gym", "cooler_2_upgrade_lab", "beat_the_game" })
		{
			globals.AddKey(key);
		}
		globals.level = 6;
		Topic topic = new GameObject("Again").AddComponent<Topic>();
		topic.gameObject.AddComponent<NewGamePlusNode>();

		globals.GetDungeon().conversationTopicHandler.SetTopic(topic);
		EngineHost.RunFrames(10);

		Assert.Equal("Cooler 1 Exterior", Application.loadedLevelName);
		Assert.Equal(1, globals.level);
		List<string> keys = new List<string>(globals.gameKeys.Keys);
		keys.Sort();
		Assert.Equal(new List<string> { "courier_run_unlocked", "cr_tutorial_boxes", "new_game_plus", "ngp_cooler_1_upgrade_gym", "ngp_cooler_2_upgrade_lab", "tutorial_doors", "unlocked_computer" }, keys);
		// Unity's overloaded equality makes a destroyed player compare equal to null, which
		// Assert.Null would not see.
		Assert.True(player == null);
		Assert.NotNull(globals.GetPlayer());

		// Back home, the piggy bank still holds its money.
		globals.GoHome();
		EngineHost.RunFrames(10);
		bank = Object.FindObjectOfType<ContainerSaver>().GetComponent<Container>();
		Assert.Equal(1, bank.GetItemCount(dollar));
	}

	private static void MakePiggyBank()
	{
		GameObject piggy_bank = new GameObject("Piggy Bank");
		piggy_bank.AddComponent<Container>();
		piggy_bank.AddComponent<ContainerSaver>().identifierName = "piggy_bank";
	}
}
