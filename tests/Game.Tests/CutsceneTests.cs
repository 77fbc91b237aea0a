using System.Collections.Generic;
using UnityEngine;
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
		AudioClip line = MakeAudioClip("Wake Up", 1f);

		GameObject root = new GameObject("Intro");
		root.SetActive(false);
		AddAction<CA_Flag>(root).flag = "intro_started";
		GameObject mark = new GameObject("Camera Mark");
		mark.transform.position = new Vector3(3f, 2f, -4f);
		AddAction<CA_SnapCamera>(root).target = mark;
		CA_Say say = AddAction<CA_Say>(root);
		// The player's prefab stands for the live player.
		say.character = ((GameObject)Resources.Load("Player")).GetComponent<Player>();
		say.clip = line;
		say.captions = "Wake up.";
		say.waitForCompletion = false;
		say.flagOnCompletion = "said";
		AddAction<CA_CombatMessage>(root).text = "Someone is talking.";
		AddAction<CA_WaitForFlag>(root).requiredFlag = "said";
		AddAction<CA_Flag>(root).flag = "intro_done";
		Cutscene cutscene = MakeCutscene(root);
		PlayCutsceneAtLevelStart starter = new GameObject("Start Cutscene").AddComponent<PlayCutsceneAtLevelStart>();
		starter.cutscene = cutscene;
		starter.requiredFlags = "intro_due";

		HUD hud = WaitForLevelStart().hud;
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
		Assert.Contains("Someone is talking.", CombatMessages(true));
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
		Player player = StartLevel();
		Globals globals = Globals.GetInstance();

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

	/// <summary>
	/// A fade to black with the sound, over a second of real time, then an animation that the
	/// cutscene waits out before it ends.
	/// </summary>
	[Fact]
	public void FadeAndAnimationStepsRunForTheirTime()
	{
		StartLevel();
		Globals globals = Globals.GetInstance();
		AnimationClip open = MakeAnimationClip("Open", 2f);
		Animation door = new GameObject("Door").AddComponent<Animation>();
		door.AddClip(open, "Open");

		GameObject root = new GameObject("Leave");
		root.SetActive(false);
		CA_Fade fade = AddAction<CA_Fade>(root);
		fade.target = 1f;
		fade.duration = 1f;
		fade.fadeSound = true;
		CA_PlayAnimation play = AddAction<CA_PlayAnimation>(root);
		play.animator = door;
		play.animationName = "Open";
		globals.cutscene.LoadCutscene(MakeCutscene(root));
		globals.cutscene.Play();

		EngineHost.RunFrames(30);
		Assert.Equal(0.5f, globals.fadePanel.color.a, 1);
		Assert.Equal(0.5f, globals.musicFade, 1);
		Assert.False(door.IsPlaying("Open"));
		EngineHost.RunFrames(40);
		Assert.Equal(1f, globals.fadePanel.color.a);
		Assert.Equal(0f, globals.soundFade);
		Assert.True(door.IsPlaying("Open"));
		EngineHost.RunFrames(100);
		Assert.True(globals.cutscene.IsActive());
		EngineHost.RunFrames(30);
		Assert.False(globals.cutscene.IsActive());
		Assert.False(door.IsPlaying("Open"));
	}

	/// <summary>
	/// A cutscene that changes level ends itself and loads the level from its first floor, with
	/// the player healed when it asks to refresh them.
	/// </summary>
	[Fact]
	public void ChangeLevelStepEndsTheCutsceneAndLoadsTheLevel()
	{
		Player player = StartLevel();
		Globals globals = Globals.GetInstance();
		globals.level = 3;
		player.currentHP = 1;

		GameObject root = new GameObject("Drive Home");
		root.SetActive(false);
		CA_ChangeLevel change = AddAction<CA_ChangeLevel>(root);
		change.level = "Home";
		change.refreshPlayer = true;
		AddAction<CA_Flag>(root).flag = "after_change";
		globals.cutscene.LoadCutscene(MakeCutscene(root));
		globals.cutscene.Play();
		EngineHost.RunFrame();
		Assert.False(globals.cutscene.IsActive());
		Assert.Equal(1, globals.level);
		Assert.Equal(player.GetMaxHP(), player.currentHP);
		Assert.False(globals.HasKey("after_change"));

		WaitForLevelStart();
		Assert.Equal("Home", Application.loadedLevelName);
		Assert.Equal(1, globals.GetDungeon().GetDungeonLevel());
		Assert.Same(player, globals.GetPlayer());
		Assert.True(globals.GetDungeon().hud.gameObject.activeSelf);
	}

	/// <summary>
	/// The player walks through the step's waypoints in order; the cutscene goes on once the last
	/// is reached.
	/// </summary>
	[Fact]
	public void MoveStepWalksThePlayerThroughItsWaypoints()
	{
		Player player = StartLevel();
		Globals globals = Globals.GetInstance();
		Vector3 start = player.transform.position;
		GameObject first = new GameObject("First");
		first.transform.position = start + new Vector3(4f, 0f, 0f);
		GameObject last = new GameObject("Last");
		last.transform.position = start + new Vector3(4f, 0f, 4f);

		GameObject root = new GameObject("Walk");
		root.SetActive(false);
		CA_MoveCharacter walk = AddAction<CA_MoveCharacter>(root);
		walk.setCharacterToPlayer = true;
		walk.targets = new List<GameObject> { first, last };
		AddAction<CA_Flag>(root).flag = "walked";
		globals.cutscene.LoadCutscene(MakeCutscene(root));
		globals.cutscene.Play();

		EngineHost.RunFrames(45);
		Assert.True(Vector3.Distance(player.transform.position, first.transform.position) < 1.5f, "at " + player.transform.position);
		Assert.False(globals.HasKey("walked"));
		EngineHost.RunFrames(75);
		Assert.True(globals.HasKey("walked"));
		Vector3 off = player.transform.position - last.transform.position;
		off.y = 0f;
		Assert.True(off.magnitude < 1f, "at " + player.transform.position);
		Assert.Empty(player.characterCutsceneActions);
	}

	/// <summary>
	/// A sound step with captions but no clip, flat or on an emitter without its own source,
	/// finishes at once and the cutscene goes on.
	/// </summary>
	[Fact]
	public void SoundStepsWithoutAClipFinishAtOnce()
	{
		StartLevel();
		Globals globals = Globals.GetInstance();
		GameObject root = new GameObject("Silence");
		root.SetActive(false);
		AddAction<CA_PlaySound>(root).captions = "(Silence.)";
		CA_PlaySound on_emitter = AddAction<CA_PlaySound>(root);
		on_emitter.captions = "(Wind.)";
		on_emitter.soundEmitter = new GameObject("Emitter");
		AddAction<CA_Flag>(root).flag = "heard";
		globals.cutscene.LoadCutscene(MakeCutscene(root));
		globals.cutscene.Play();
		EngineHost.RunFrames(2);
		Assert.True(globals.HasKey("heard"));
		Assert.False(globals.cutscene.IsActive());
	}

	// A ten-second line from the player, then a flag.
	private Cutscene Speech(Player player, string flag)
	{
		GameObject root = new GameObject("Speech");
		root.SetActive(false);
		CA_Say say = AddAction<CA_Say>(root);
		say.character = player;
		say.clip = MakeAudioClip("Speech", 10f);
		say.captions = "...";
		AddAction<CA_Flag>(root).flag = flag;
		return MakeCutscene(root);
	}

	/// <summary>
	/// Holding a key shows the skip prompt; it is hidden again once the cutscene ends by itself.
	/// </summary>
	[Fact]
	public void SkipPromptIsHiddenWhenTheCutsceneEndsUnskipped()
	{
		Player player = StartLevel();
		Globals globals = Globals.GetInstance();
		globals.cutscene.LoadCutscene(Speech(player, "speech_done"));
		globals.cutscene.Play();
		EngineHost.SetKey(KeyCode.X, true);
		EngineHost.RunFrames(60);
		Assert.Equal(1f, globals.skipCutsceneText.alpha);
		EngineHost.SetKey(KeyCode.X, false);
		EngineHost.RunFrames(600);
		Assert.True(globals.HasKey("speech_done"));
		Assert.Equal(0f, globals.skipCutsceneText.alpha);
	}
}
