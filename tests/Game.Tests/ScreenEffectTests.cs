using UnityEngine;
using Xunit;

public class ScreenEffectTests : GameTest
{
	/// <summary>
	/// A hit on the player shakes the HUD's health bar, and the shake dies away within a quarter
	/// second, leaving the bar where it was.
	/// </summary>
	[Fact]
	public void AHitShakesTheHealthBarUntilItSettles()
	{
		Player player = StartLevel();
		ShakeTransform shake = Globals.GetInstance().GetDungeon().hud.playerDamageShake;
		Vector3 rest = shake.target.transform.localPosition;

		player.ModifyHealth(-5f);
		EngineHost.RunFrame();
		float offset = (shake.target.transform.localPosition - rest).magnitude;
		Assert.True(offset > 0f && offset <= 15f, "offset " + offset);

		EngineHost.RunFrames(20);
		Assert.Equal(0f, shake.amplitude);
		Assert.Equal(rest, shake.target.transform.localPosition);
	}

	/// <summary>
	/// A cutscene blurs the view over its duration, then plays a clip on the player's view effect
	/// for the clip's length and takes it off again.
	/// </summary>
	[Fact]
	public void CutsceneBlursTheViewThenPlaysAViewEffect()
	{
		Player player = StartLevel();
		Globals globals = Globals.GetInstance();
		RadialBlur blur = globals.GetMainCamera().radialBlur;
		Animation view = player.viewEffect.GetComponent<Animation>();

		GameObject root = new GameObject("Dizzy");
		root.SetActive(false);
		CA_Blur blur_step = AddAction<CA_Blur>(root);
		blur_step.target = 3f;
		blur_step.duration = 0.5f;
		CA_PlayViewEffect view_step = AddAction<CA_PlayViewEffect>(root);
		view_step.clip = MakeAnimationClip("Sway", 0.5f);
		globals.cutscene.LoadCutscene(MakeCutscene(root));
		globals.cutscene.Play();

		EngineHost.RunFrames(15);
		Assert.Equal(1.5f, blur.blurStrength, 1);
		Assert.Null(view["cutscene_animation"]);
		EngineHost.RunFrames(20);
		Assert.Equal(3f, blur.blurStrength);
		Assert.True(view.IsPlaying("cutscene_animation"));
		Assert.True(view["cutscene_animation"].time > 0f);
		EngineHost.RunFrames(40);
		Assert.False(globals.cutscene.IsActive());
		Assert.Null(view["cutscene_animation"]);
	}

	/// <summary>
	/// A billboard faces the way the main camera looks, and a camera copying another keeps its
	/// field of view, each frame after they move.
	/// </summary>
	[Fact]
	public void BillboardsAndCopiedCamerasFollowTheMainCamera()
	{
		Camera main = new GameObject("Main Camera").AddComponent<Camera>();
		main.gameObject.tag = "MainCamera";
		Billboard billboard = new GameObject("Sign").AddComponent<Billboard>();
		Camera weapon_camera = new GameObject("Weapon Camera").AddComponent<Camera>();
		weapon_camera.gameObject.AddComponent<CopyCameraProperties>().targetCamera = main;

		main.transform.rotation = Quaternion.Euler(10f, 90f, 0f);
		main.fieldOfView = 40f;
		EngineHost.RunFrame();
		Assert.True(Quaternion.Angle(main.transform.rotation, billboard.transform.rotation) < 0.01f);
		Assert.Equal(40f, weapon_camera.fieldOfView);

		main.transform.rotation = Quaternion.Euler(0f, -45f, 0f);
		main.fieldOfView = 70f;
		EngineHost.RunFrame();
		Assert.True(Quaternion.Angle(main.transform.rotation, billboard.transform.rotation) < 0.01f);
		Assert.Equal(70f, weapon_camera.fieldOfView);
	}
}
