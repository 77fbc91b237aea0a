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
		EngineHost.RunFrame();

		MinimapDoor marker = interactor.minimapDoor;
		Assert.NotNull(marker);
		// Placed at the exit, turned a quarter more, and left free of it.
		Assert.Null(marker.transform.parent);
		Assert.True(Vector3.Distance(new Vector3(3, 0, 5), marker.transform.position) < 0.001f);
		Assert.Equal(180f, marker.transform.eulerAngles.y, 2);
		Assert.Equal(new Color(0, 1, 0, 0), marker.targetRenderer.material.color);
	}

	[Fact]
	public void ADoorsMarkerShowsUntilTheDoorIsOpened()
	{
		Globals.GetInstance();
		Application.LoadLevel("Test Level");
		EngineHost.RunFrames(5);
		GameObject door_object = new GameObject("Door");
		door_object.transform.position = new Vector3(-4, 1, 2);
		door_object.AddComponent<BoxCollider>();
		door_object.SetActive(false);
		Door door = door_object.AddComponent<Door>();
		door.defaultTags = "";
		door_object.SetActive(true);
		EngineHost.RunFrame();

		Assert.True(door.minimapDoor.gameObject.activeSelf);
		Assert.True(Vector3.Distance(new Vector3(-4, 1, 2), door.minimapDoor.transform.position) < 0.001f);

		door.OnInteract(Globals.GetInstance().GetPlayer());

		Assert.True(door.opened);
		Assert.False(door.minimapDoor.gameObject.activeSelf);
	}
}
