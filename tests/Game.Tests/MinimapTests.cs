/*
 * Tests that floor exits and doors put markers on the minimap. An exit's interactor makes its own
 * marker, which has no parent. A door's marker stays active until the player opens the door.
 */
using UnityEngine;
using Xunit;

public class MinimapTests : GameTest
{
	[Fact]
	public void AnExitPutsAHiddenMarkerOnTheMinimap()
	{
		GameObject exit = new GameObject("Elevator");
		exit.transform.position = new Vector3(3, 0, 5);
		exit.transform.rotation = Quaternion.Euler(0, 90, 0);
		FloorExitInteractor interactor = exit.AddComponent<FloorExitInteractor>();
		// One frame runs so the interactor can create its marker before the test reads it.
		EngineHost.RunFrame();

		MinimapDoor marker = interactor.minimapDoor;
		Assert.NotNull(marker);
		// Placed at the exit, turned a quarter more, and left free of it.
		Assert.Null(marker.transform.parent);
		Assert.True(Vector3.Distance(new Vector3(3, 0, 5), marker.transform.position) < 0.001f);
		// The exit's yaw of 90 plus a quarter turn gives 180.
		Assert.Equal(180f, marker.transform.eulerAngles.y, 2);
		// The colour is green with an alpha of 0, which is why the marker counts as hidden.
		Assert.Equal(new Color(0, 1, 0, 0), marker.targetRenderer.material.color);
	}

	[Fact]
	public void ADoorsMarkerShowsUntilTheDoorIsOpened()
	{
		Player player = StartLevel();
		Door door = MakeDoor(new Vector3(-4, 1, 2));

		Assert.True(door.minimapDoor.gameObject.activeSelf);
		Assert.True(Vector3.Distance(new Vector3(-4, 1, 2), door.minimapDoor.transform.position) < 0.001f);

		// The door opens within the call itself, since no frame runs before the checks.
		door.OnInteract(player);

		Assert.True(door.opened);
		Assert.False(door.minimapDoor.gameObject.activeSelf);
	}
}
