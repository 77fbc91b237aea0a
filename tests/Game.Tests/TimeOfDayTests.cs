/*
 * Each test sets globals.worldTime, which counts 3600 per hour, or steps frames through
 * EngineHost, then checks what reads the clock: the bed's sleep popup, the CA_SetTime and
 * CA_AdvanceTime cutscene actions, the HUD's Date text, and WeatherSystem strength, particles,
 * sound and ambient light. FindSpell finds a weather spell of a given type by setting worldTime to
 * each spell's start and reading GetCurrentWeatherType. It leaves worldTime at that spell's start,
 * so the weather tests set the time again after calling it. PlayCutscene loads and plays an action
 * object and asserts that the cutscene has finished.
 */
using System.IO;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

/// <summary>
/// The world clock: sleeping in the bed, the cutscene actions that move the clock, the HUD's date
/// and the weather that follows the clock.
/// </summary>
public class TimeOfDayTests : GameTest
{
	[Fact]
	public void SleepingForTheChosenHoursPassesOutAtHomeRested()
	{
		Player player = StartLevel("Home Interior");
		Globals globals = Globals.GetInstance();
		// Eight o'clock; eight hours of sleep should bring it to 16 * 3600.
		globals.worldTime = 8 * 3600;
		BaseBuff rested = MakeBuff("Well Rested");
		BedInteractor bed = new GameObject("Bed").AddComponent<BedInteractor>();
		bed.restedBuff = rested;

		// Zero hours of sleep does nothing.
		bed.OnInteract(player);
		PressButton("Sleep");
		Assert.False(globals.popup.IsActive());
		Assert.Equal(8 * 3600, globals.worldTime, 0);
		Assert.False(player.HasKey("passed_out"));

		bed.OnInteract(player);
		// The popup's first slider sets the hours, and its second label echoes the choice as "8
		// hours".
		PopupSlider hours = PopupWidgets<PopupSlider>()[0];
		hours.slider.value = 8;
		Assert.Equal("8 hours", PopupWidgets<PopupLabel>()[1].label.text);
		PressButton("Sleep");
		// A completed sleep writes savegame.json to the working folder, marks the player
		// passed_out, adds one level of the rested buff, and loads Home within ten frames.
		Assert.True(File.Exists("savegame.json"));
		Assert.True(player.HasKey("passed_out"));
		Assert.Equal(16 * 3600, globals.worldTime, 0);
		Assert.Equal(1, player.GetBuffLevel(rested));
		EngineHost.RunFrames(10);
		Assert.Equal("Home", Application.loadedLevelName);

		// Rested, the player can't sleep again.
		bed = new GameObject("Bed").AddComponent<BedInteractor>();
		bed.restedBuff = rested;
		bed.OnInteract(player);
		Assert.False(globals.popup.IsActive());
		Assert.Equal("You are are too rested to sleep!", LastCombatMessage());
	}

	[Fact]
	public void CutsceneActionsSetTheClockAndTheHudShowsTheDate()
	{
		StartLevel("Home");
		Globals globals = Globals.GetInstance();
		globals.worldTime = 8 * 3600;
		Text date = globals.GetDungeon().hud.transform.Find("Date").GetComponent<Text>();

		GameObject cutscene = new GameObject("Afternoon");
		cutscene.SetActive(false);
		CA_SetTime afternoon = AddAction<CA_SetTime>(cutscene);
		// 3:30 PM plus the 600 that CA_AdvanceTime adds (ten minutes) gives 3:40 PM on Day 1.
		afternoon.hour = 3;
		afternoon.minute = 30;
		afternoon.period = CA_SetTime.Period.PM;
		AddAction<CA_AdvanceTime>(cutscene).amount = 600f;
		PlayCutscene(cutscene);
		Assert.Equal("Day 1, 3:40 PM", globals.GetWorldDateString());
		Assert.Equal("Day 1, 3:40 PM", date.text);
		Assert.Equal(TextAnchor.UpperLeft, date.alignment);

		// Twelve o'clock AM is the next midnight.
		cutscene = new GameObject("Midnight");
		cutscene.SetActive(false);
		AddAction<CA_SetTime>(cutscene).hour = 12;
		PlayCutscene(cutscene);
		Assert.Equal("Day 2, 12:00 AM", date.text);

		// In an Infinite Cooler run the display shows the score instead, which currency picked up raises.
		globals.StartInfiniteCooler(false);
		WaitForLevelStart();
		EngineHost.RunFrames(2);
		// The score is read after the new level settles, so one currency item must raise it by
		// exactly one. Date is looked up again because the new level has its own HUD.
		int score = globals.score;
		globals.GetPlayer().GetInventory().AddItem(globals.currency);
		EngineHost.RunFrames(2);
		date = globals.GetDungeon().hud.transform.Find("Date").GetComponent<Text>();
		Assert.Equal((score + 1).ToString(), date.text);
		Assert.Equal(TextAnchor.UpperRight, date.alignment);
	}

	[Fact]
	public void WeatherFadesInWithItsSpellAndIsOffOtherwise()
	{
		Globals globals = Globals.GetInstance();
		GameObject weather_object = new GameObject("Rain");
		ParticleSystem drops = new GameObject("Drops").AddComponent<ParticleSystem>();
		drops.emissionRate = 40f;
		drops.transform.SetParent(weather_object.transform, false);
		AudioSource sound = new GameObject("Sound").AddComponent<AudioSource>();
		sound.transform.SetParent(weather_object.transform, false);
		WeatherSystem rain = weather_object.AddComponent<WeatherSystem>();
		rain.weatherType = Globals.WeatherType.WEATHER_RAIN;
		int rain_spell = FindSpell(Globals.WeatherType.WEATHER_RAIN);
		int clear_spell = FindSpell(Globals.WeatherType.WEATHER_CLEAR);

		// A quarter of an hour into the rain it is half strength.
		globals.worldTime = rain_spell * globals.weatherDuration + 900.0;
		EngineHost.RunFrame();
		// At 900 into the rain spell the strength is 0.5, so the emission rate of 40 is scaled to
		// 20 and the volume to 0.5.
		Assert.Equal(0.5f, rain.strength, 3);
		Assert.Equal(20f, drops.emissionRate, 2);
		Assert.Equal(0.5f, sound.volume, 3);
		Assert.True(drops.gameObject.activeSelf);

		// Two hours in, the fade is over and the full emission rate of 40 returns.
		globals.worldTime = rain_spell * globals.weatherDuration + 7200.0;
		EngineHost.RunFrame();
		Assert.Equal(40f, drops.emissionRate, 2);

		// In a clear spell the strength is 0 and the children are deactivated, not just muted.
		globals.worldTime = clear_spell * globals.weatherDuration + 7200.0;
		EngineHost.RunFrame();
		Assert.Equal(0f, rain.strength);
		Assert.False(drops.gameObject.activeSelf);
		Assert.False(sound.gameObject.activeSelf);
	}

	[Fact]
	public void WeatherDimsTheAmbientLightOnlyWhileItsSpellLasts()
	{
		Globals globals = Globals.GetInstance();
		SkyLight sky = new GameObject("Sky").AddComponent<SkyLight>();
		// One empty Gradient is shared by all five sky colors, so only the rain's weatherColor
		// should move the ambient intensity.
		sky.dayColor = sky.nightColor = sky.ambientColor = sky.fogColor = sky.skyColor = new Gradient();
		WeatherSystem rain = new GameObject("Rain").AddComponent<WeatherSystem>();
		rain.weatherType = Globals.WeatherType.WEATHER_RAIN;
		rain.weatherColor = new Color(0.5f, 0.5f, 0.5f, 0.5f);
		RenderSettings.ambientIntensity = 1f;
		int rain_spell = FindSpell(Globals.WeatherType.WEATHER_RAIN);

		globals.worldTime = FindSpell(Globals.WeatherType.WEATHER_CLEAR) * globals.weatherDuration + 7200.0;
		EngineHost.RunFrames(30);
		Assert.Equal(1f, RenderSettings.ambientIntensity, 3);

		globals.worldTime = rain_spell * globals.weatherDuration + 7200.0;
		EngineHost.RunFrames(30);
		// With the rain color used here, intensity falls from 1 to 0.5 within the thirty frames.
		Assert.Equal(0.5f, RenderSettings.ambientIntensity, 3);
	}

	/// <summary>A flickering light that isn't flipped in the inspector is lit but for its brief flickers.</summary>
	[Fact]
	public void AFlickeringLightIsMostlyLit()
	{
		GameObject lamp = new GameObject("Lamp");
		lamp.SetActive(false);
		Light light = lamp.AddComponent<Light>();
		lamp.AddComponent<FlickeringLight>().flipped = false;
		lamp.SetActive(true);
		int lit = 0;
		// 600 frames are counted. The range 480 to 599 demands the light be lit at least 80% of
		// the time and off at least once.
		for (int frame = 0; frame < 600; frame++)
		{
			EngineHost.RunFrame();
			lit += light.enabled ? 1 : 0;
		}
		Assert.InRange(lit, 480, 599);
	}

	private int FindSpell(Globals.WeatherType weather_type)
	{
		Globals globals = Globals.GetInstance();
		// Spells 0 through 99 are probed in order and the first match is returned; the test fails
		// if none matches.
		for (int spell = 0; spell < 100; ++spell)
		{
			globals.worldTime = spell * globals.weatherDuration;
			if (globals.GetCurrentWeatherType() == weather_type)
			{
				return spell;
			}
		}
		Assert.Fail("No spell of " + weather_type);
		return -1;
	}

	/// <summary>
	/// The cutscene on the inactive object that holds its actions, as a scene holds it, played by
	/// the cutscene manager to the end.
	/// </summary>
	private void PlayCutscene(GameObject cutscene_object)
	{
		Globals.GetInstance().cutscene.LoadCutscene(MakeCutscene(cutscene_object));
		Globals.GetInstance().cutscene.Play();
		// Three frames are enough for these instant actions. The check that the cutscene has ended
		// keeps a stuck cutscene from leaking into later assertions.
		EngineHost.RunFrames(3);
		Assert.False(Globals.GetInstance().cutscene.IsActive());
	}
}
