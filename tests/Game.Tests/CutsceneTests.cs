using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class CutsceneTests : GameTest
{
	/// <summary>
	/// A scene's start cutscene, as PlayCutsceneAtLevelStart plays it once its flag is set: the
	/// actions run in order, a line that doesn't wait flags the cutscene when it ends, and the
	/// action waiting for that flag holds the rest until then. The HUD is hidden meanwhile.
	/// </summary>
	[Fact]
	public void LevelStartCutscenePlaysItsActionsInOrderAndWaitsForItsFlag()
	{
		Application.LoadLevel("Test Level");
		EngineHost.RunFrame();
		Globals globals = Globals.GetInstance();
		globals.AddKey("intro_due");
		AudioClip line = Clip("Wake Up", 1f);

		GameObject root = new GameObject("Intro");
		root.SetActive(false);
		Action<CA_Flag>(root).flag = "intro_started";
		GameObject mark = new GameObject("Camera Mark");
		mark.transform.position = new Vector3(3f, 2f, -4f);
		Action<CA_SnapCamera>(root).target = mark;
		CA_Say say = Action<CA_Say>(root);
		// The player's prefab stands for the live player.
		say.character = ((GameObject)Resources.Load("Player")).GetComponent<Player>();
		say.clip = line;
		say.captions = "Wake up.";
		say.waitForCompletion = false;
		say.flagOnCompletion = "said";
		Action<CA_CombatMessage>(root).text = "Someone is talking.";
		Action<CA_WaitForFlag>(root).requiredFlag = "said";
		Action<CA_Flag>(root).flag = "intro_done";
		Cutscene cutscene = MakeCutscene(root);
		PlayCutsceneAtLevelStart starter = new GameObject("Start Cutscene").AddComponent<PlayCutsceneAtLevelStart>();
		starter.cutscene = cutscene;
		starter.requiredFlags = "intro_due";

		HUD hud = StartLevel();
		Player player = globals.GetPlayer();
		Assert.True(globals.cutscene.IsActive());
		Assert.False(hud.gameObject.activeSelf);
		Assert.True(globals.HasKey("intro_started"));
		// The manager runs the actions that don't wait on its next update.
		EngineHost.RunFrame();
		Transform camera = globals.GetMainCamera().transform;
		Assert.Null(camera.parent);
		Assert.Equal(mark.transform.position, camera.position);
		Assert.Same(line, player.voiceAudioSource.clip);
		Assert.Equal("Wake up.", globals.captions.captionsDisplay.text);
		Assert.Contains("Someone is talking.", hud.combatMessageList.GetComponentsInChildren<Text>(true).Select(text => text.text));
		Assert.False(globals.HasKey("intro_done"));

		EngineHost.RunFrames(30);
		Assert.False(globals.HasKey("intro_done"));
		EngineHost.RunFrames(40);
		Assert.True(globals.HasKey("intro_done"));
		Assert.False(globals.cutscene.IsActive());
		Assert.True(hud.gameObject.activeSelf);
		// The scene's own cutscene is kept; the camera is back on the player.
		Assert.True(cutscene != null);
		Assert.True(camera.IsChildOf(player.transform));
	}

	/// <summary>
	/// Holding Accept for a second skips a skippable cutscene: the line is cut off and every action
	/// left is finished at once. One that can't be skipped plays on.
	/// </summary>
	[Fact]
	public void HoldingAcceptForASecondSkipsOnlyASkippableCutscene()
	{
		Application.LoadLevel("Test Level");
		EngineHost.RunFrame();
		StartLevel();
		Globals globals = Globals.GetInstance();
		Player player = globals.GetPlayer();

		Cutscene locked = Speech(player, "locked_done");
		locked.skippable = false;
		globals.cutscene.LoadCutscene(locked);
		globals.cutscene.Play();
		EngineHost.SetKey(KeyCode.Return, true);
		EngineHost.RunFrames(90);
		Assert.True(globals.cutscene.IsActive());
		Assert.False(globals.HasKey("locked_done"));
		EngineHost.SetKey(KeyCode.Return, false);
		globals.cutscene.Stop();

		Cutscene speech = Speech(player, "speech_done");
		int completed = 0;
		globals.cutscene.LoadCutscene(speech).onComplete = () => completed++;
		globals.cutscene.Play();
		EngineHost.RunFrames(2);
		Assert.True(player.voiceAudioSource.isPlaying);
		EngineHost.SetKey(KeyCode.Return, true);
		EngineHost.RunFrames(50);
		Assert.True(globals.cutscene.IsActive());
		EngineHost.RunFrames(20);
		Assert.False(globals.cutscene.IsActive());
		Assert.True(globals.HasKey("speech_done"));
		Assert.Equal(1, completed);
		Assert.Null(player.voiceAudioSource.clip);
	}

	// A ten-second line from the player, then a flag.
	private Cutscene Speech(Player player, string flag)
	{
		GameObject root = new GameObject("Speech");
		root.SetActive(false);
		CA_Say say = Action<CA_Say>(root);
		say.character = player;
		say.clip = Clip("Speech", 10f);
		say.captions = "...";
		Action<CA_Flag>(root).flag = flag;
		return MakeCutscene(root);
	}

	private HUD StartLevel()
	{
		for (int i = 0; i < 100 && (Globals.GetInstance().GetDungeon() == null || !Globals.GetInstance().GetDungeon().IsLevelStarted()); i++)
		{
			EngineHost.RunFrame();
		}
		return Globals.GetInstance().GetDungeon().hud;
	}

	private static AudioClip Clip(string name, float length)
	{
		AudioClip clip = new AudioClip();
		clip.name = name;
		clip.length = length;
		return clip;
	}

	private static T Action<T>(GameObject root) where T : CutsceneAction
	{
		GameObject obj = new GameObject(typeof(T).Name);
		obj.transform.parent = root.transform;
		return obj.AddComponent<T>();
	}

	// The cutscene takes its actions from its children when it wakes, so they are made first.
	private static Cutscene MakeCutscene(GameObject root)
	{
		Cutscene cutscene = root.AddComponent<Cutscene>();
		cutscene.cutsceneActionContainers = new List<GameObject>();
		root.SetActive(true);
		return cutscene;
	}
}
