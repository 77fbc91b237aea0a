using UnityEngine;
using Xunit;

public class PlayerControlTests : GameTest
{
	/// <summary>
	/// The movement keys of the configuration walk the player along its look, the jump key lifts
	/// it off the floor and it lands again.
	/// </summary>
	[Fact]
	public void TheMovementKeysWalkAndTheJumpKeyLeavesTheFloor()
	{
		Player player = StartLevel();
		Vector3 start = player.transform.position;

		Press(KeyCode.W, 30);
		Vector3 walked = player.transform.position - start;
		Assert.True(walked.z > 1f, "walked " + walked);
		Assert.Equal(0f, walked.x, 2);
		Assert.Equal(0f, walked.y, 2);

		start = player.transform.position;
		Press(KeyCode.D, 30);
		walked = player.transform.position - start;
		Assert.True(walked.x > 1f, "walked " + walked);
		Assert.Equal(0f, walked.z, 2);

		float floor = player.transform.position.y;
		Press(KeyCode.Space, 5);
		Assert.True(player.transform.position.y > floor + 0.3f);
		EngineHost.RunFrames(60);
		Assert.Equal(floor, player.transform.position.y, 2);
	}

	/// <summary>
	/// The crouch key lowers the body and the eyes; pressed again, it stands the player up.
	/// </summary>
	[Fact]
	public void TheCrouchKeyLowersThePlayerAndStandsItUpAgain()
	{
		Player player = StartLevel();
		CharacterController controller = player.GetComponent<CharacterController>();
		float height = controller.height;
		float eyes = player.eyes.transform.localPosition.y;

		Press(KeyCode.LeftControl, 20);
		Assert.True(player.IsSneaking());
		Assert.True(controller.height < height);
		Assert.True(player.eyes.transform.localPosition.y < eyes - 0.1f);

		Press(KeyCode.LeftControl, 20);
		Assert.False(player.IsSneaking());
		Assert.Equal(height, controller.height);
		Assert.Equal(eyes, player.eyes.transform.localPosition.y, 3);
	}

	/// <summary>
	/// A tap of the camera key flips between first and third person (the camera behind the
	/// player); holding it orbits, and letting go returns to the chosen view.
	/// </summary>
	[Fact]
	public void TheCameraKeyTapsBetweenViewsAndOrbitsWhileHeld()
	{
		Player player = StartLevel();
		Camera camera = Globals.GetInstance().GetMainCamera().GetComponent<Camera>();
		int third_person_model = 1 << LayerMask.NameToLayer("Third Person Model");
		Assert.False(player.GetThirdPerson());
		Assert.Equal(0, camera.cullingMask & third_person_model);

		Press(KeyCode.V);
		Assert.True(player.GetThirdPerson());
		Assert.NotEqual(0, camera.cullingMask & third_person_model);
		Vector3 behind = player.transform.InverseTransformPoint(camera.transform.position);
		Assert.True(behind.z < -1f, "camera at " + behind);

		Press(KeyCode.V);
		Assert.False(player.GetThirdPerson());
		Assert.Same(player.viewEffect.transform, camera.transform.parent);
		Assert.Equal(0, camera.cullingMask & third_person_model);

		EngineHost.SetKey(KeyCode.V, true);
		EngineHost.RunFrames(20);
		Assert.True(player.IsOrbiting());
		Assert.True(player.GetThirdPerson());
		EngineHost.SetKey(KeyCode.V, false);
		EngineHost.RunFrame();
		Assert.False(player.IsOrbiting());
		Assert.False(player.GetThirdPerson());
	}

	/// <summary>
	/// The next and previous weapon keys step through the carried weapons, wrapping round; a
	/// flick of the wheel held over several frames switches once.
	/// </summary>
	[Fact]
	public void TheWeaponKeysAndWheelCycleThroughTheWeapons()
	{
		Player player = StartLevel();
		BaseItem pistol = player.GetInventory().AddItem(MakeWeapon("Pistol"));
		BaseItem rifle = player.GetInventory().AddItem(MakeWeapon("Rifle"));
		Assert.Null(player.GetEquippedWeapon());

		Press(KeyCode.Period);
		Assert.Same(pistol, player.GetEquippedWeapon());
		Press(KeyCode.Period);
		Assert.Same(rifle, player.GetEquippedWeapon());
		Press(KeyCode.Period);
		Assert.Same(pistol, player.GetEquippedWeapon());
		Press(KeyCode.Comma);
		Assert.Same(rifle, player.GetEquippedWeapon());

		EngineHost.RunFrames(10);
		EngineHost.SetAxis("Mouse ScrollWheel", 0.1f);
		EngineHost.RunFrames(3);
		EngineHost.SetAxis("Mouse ScrollWheel", 0f);
		Assert.Same(pistol, player.GetEquippedWeapon());
	}

	/// <summary>
	/// Stuck inside geometry for five seconds, the player is asked to teleport; "No" asks again
	/// five seconds later, "Yes" puts it back at the level's spawn point.
	/// </summary>
	[Fact]
	public void StuckInAWallThePlayerIsOfferedATeleportToTheSpawn()
	{
		Player player = StartLevel();
		Vector3 spawn = player.transform.position;
		GameObject wall = new GameObject("Wall");
		wall.transform.position = new Vector3(10f, 1f, 10f);
		wall.AddComponent<BoxCollider>().size = new Vector3(2f, 4f, 2f);
		player.transform.position = wall.transform.position;

		EngineHost.RunFrames(290);
		Assert.False(Globals.GetInstance().popup.gameObject.activeSelf);
		EngineHost.RunFrames(20);
		Assert.True(Globals.GetInstance().popup.gameObject.activeSelf);
		Assert.Equal("Stuck?", Globals.GetInstance().popup.popupTitle.text);
		PressButton("No");
		Assert.False(Globals.GetInstance().popup.gameObject.activeSelf);
		Assert.True((wall.transform.position - player.transform.position).magnitude < 0.1f);

		EngineHost.RunFrames(310);
		PressButton("Yes");
		Assert.False(Globals.GetInstance().popup.gameObject.activeSelf);
		Assert.True((spawn - player.transform.position).magnitude < 0.01f, "at " + player.transform.position);
	}

	/// <summary>
	/// A player that falls below the bottom of the level's bounds is put back where it last stood
	/// safely (the spawn point) instead of falling for ever.
	/// </summary>
	[Fact]
	public void FallingBelowTheLevelBottomPutsThePlayerBack()
	{
		EngineHost.onSceneLoad = delegate(string name)
		{
			Program.OnSceneLoad(name);
			Object.FindObjectOfType<LevelType>().levelBounds = new Bounds(Vector3.zero, new Vector3(100f, 10f, 100f));
		};
		Player player = StartLevel();
		Vector3 spawn = player.transform.position;
		Assert.Equal(-15f, Globals.GetInstance().GetDungeon().GetLevelBottom());

		player.transform.position = new Vector3(20f, -14f, 20f);
		EngineHost.RunFrame();
		Assert.Equal(20f, player.transform.position.x);
		player.transform.position = new Vector3(20f, -16f, 20f);
		EngineHost.RunFrame();
		Assert.Equal(spawn, player.transform.position);
	}

	private static Weapon MakeWeapon(string name)
	{
		Weapon weapon = MakeItem<Weapon>(name);
		weapon.pooled = false;
		return weapon;
	}
}
