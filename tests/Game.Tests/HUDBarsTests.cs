using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class HUDBarsTests : GameTest
{
	[Fact]
	public void HealthBarFollowsThePlayerAndCombatMessagesRunOut()
	{
		Player player = StartLevel();
		Globals globals = Globals.GetInstance();
		HUD hud = globals.GetDungeon().hud;

		Assert.Equal(1f, hud.playerHealth.fillAmount);
		player.ModifyHealth(-player.GetMaxHP() / 2);
		EngineHost.RunFrame();
		Assert.Equal(player.GetHealthRatio(), hud.playerHealth.fill.fillAmount);
		Assert.True(player.GetHealthRatio() < 1f);

		// At most five lines: the oldest go first.
		for (int i = 1; i <= 7; ++i)
		{
			hud.AddCombatMessage("Message " + i);
		}
		EngineHost.RunFrame();
		Assert.Equal(new string[] { "Message 3", "Message 4", "Message 5", "Message 6", "Message 7" }, CombatMessages());

		// Each goes after six seconds of real time, even with the game stopped.
		globals.AddTimeScale("test", 0f);
		EngineHost.RunFrames(300, 0.01f);
		Assert.Equal(5, CombatMessages().Count);
		EngineHost.RunFrames(301, 0.01f);
		Assert.Empty(CombatMessages());
	}

	[Fact]
	public void FillBarTrailWaitsThenRunsDown()
	{
		UIFillBar bar = new GameObject("Bar").AddComponent<UIFillBar>();
		bar.fill = new GameObject("Fill").AddComponent<Image>();
		bar.trail = new GameObject("Trail").AddComponent<Image>();

		bar.fillAmount = 0.4f;
		EngineHost.RunFrames(25, 0.02f);
		// Still showing the old value within trailDelay (0.5 s).
		Assert.Equal(1f, bar.trail.fillAmount);
		EngineHost.RunFrames(10, 0.02f);
		Assert.True(bar.trail.fillAmount < 1f && bar.trail.fillAmount > 0.4f);
		EngineHost.RunFrames(40, 0.02f);
		Assert.Equal(0.4f, bar.trail.fillAmount);

		// A rise shows at once.
		bar.fillAmount = 0.9f;
		Assert.Equal(0.9f, bar.trail.fillAmount);
	}
}
