/*
 * Each test builds a door in a started level and drives it through OnInteract as the player would.
 * It checks the lock level, the open state, the last combat message and any popup. The hinged door
 * is added from EngineHost.onSceneLoad, so a door is made on each scene load, the reload included.
 * Its identifier is what lets its open state carry across that reload. The lock test goes through
 * the dungeon's conversation topic handler, so the lock level comes from a ChangeLockNode and is
 * not set directly.
 */
using UnityEngine;
using Xunit;

/// <summary>
/// Doors, locks and lockpicking: the level's doors opened with lockpicks, the hinged doors that
/// swing and are saved, and the topic node that locks a room's door.
/// </summary>
public class DoorTests : GameTest
{
	[Fact]
	public void EachLockpickLowersTheLockByTinkeringUntilTheDoorOpens()
	{
		Player player = StartLevel();
		Door door = MakeDoor(new Vector3(-4f, 1f, 2f));
		door.lockLevel = 15;
		// TINKER is set to a known value so that each pick's strength, and the lock levels
		// asserted after it, are fixed.
		player.GetAttribute(CharacterAttributeManager.GetInstance().GetAttributeIndex("TINKER")).currentValue = 1f;

		// Without a lockpick the door stays shut and the tutorial on breaking doors is shown.
		door.OnInteract(player);
		Assert.Equal(15, door.lockLevel);
		Assert.False(door.opened);
		Assert.Equal("This door is locked.", LastCombatMessage());
		Assert.True(Globals.GetInstance().HasKey("tutorial_breaking_doors"));
		Assert.Equal("This door is locked. Use a Lockpick on it to weaken the lock, or break it down with LMB.", PopupWidgets<PopupLabel>()[0].label.text);
		PressButton("Okay");

		BaseItem lockpick = Globals.GetInstance().lockpickItem;
		player.GetInventory().AddItem(lockpick);
		player.GetInventory().AddItem(lockpick);
		Assert.StartsWith("Use Lockpick on Door (2 remaining)", door.GetInteractText(player));

		// 5 * (1 + TINKER 1) = 10 a pick.
		door.OnInteract(player);
		Assert.Equal(5, door.lockLevel);
		Assert.Equal("Used Lockpick on door. Door strength reduced by 10!", LastCombatMessage());
		Assert.Equal(1, player.GetInventory().GetItemCount(lockpick));
		// The second pick meets a lock of only 5, so the message reports the unlock instead of a
		// reduction. The door still needs one more interact to open.
		door.OnInteract(player);
		Assert.Equal(0, player.GetInventory().GetItemCount(lockpick));
		Assert.Equal("Used Lockpick on door. Door unlocked!", LastCombatMessage());
		Assert.False(door.opened);

		door.OnInteract(player);
		Assert.True(door.opened);
		// Once opened, the door offers the player no further interaction.
		Assert.False(door.IsInteractable(player));
	}

	[Fact]
	public void AHingedDoorSwingsOpenAndIsStillOpenWhenTheAreaIsLoadedAgain()
	{
		HingedDoor door = null;
		EngineHost.onSceneLoad = delegate(string level_name)
		{
			Program.OnSceneLoad(level_name);
			door = new GameObject("Shed Door").AddComponent<HingedDoor>();
			door.identifierName = "shed_door";
			// identifierName is the key that ties the door's saved open state to the door that is
			// made again after the reload below.
			door.saveablePath = string.Empty;
		};
		Player player = StartLevel();
		Assert.Equal("Open\nDoor", door.GetInteractText(player));

		door.OnInteract(player);
		EngineHost.RunFrames(15);
		// Partway through the swing, the angle lies between closed and open. 35 frames in all
		// reach the full 90 degrees.
		Assert.InRange(door.transform.eulerAngles.y, 30f, 60f);
		EngineHost.RunFrames(20);
		Assert.Equal(90f, door.transform.eulerAngles.y, 2);
		Assert.Equal("Close\nDoor", door.GetInteractText(player));

		// As the game travels: behind the loading screen.
		Globals.GetInstance().LoadLevel("Test Level", null, true);
		// Ten frames let the load behind the loading screen finish before the door is checked.
		EngineHost.RunFrames(10);
		// The door of the loaded area is open at once, without swinging.
		Assert.Equal(1f, door.openRatio);
		Assert.Equal(90f, door.transform.eulerAngles.y, 2);

		door.OnInteract(player);
		EngineHost.RunFrames(35);
		// Closing swings back to 0 over about as many frames as opening took.
		Assert.Equal(0f, door.transform.eulerAngles.y, 2);
	}

	[Fact]
	public void ATopicLocksTheDoorOfARoomExitAndItsLightsTurnToTheLockedColour()
	{
		Player player = StartLevel();
		Door door = MakeDoor(new Vector3(0f, 1f, 6f));
		door.lockedColor = Color.red;
		door.unlockedColor = Color.green;
		Light lamp = new GameObject("Lamp").AddComponent<Light>();
		lamp.transform.parent = door.transform;
		RoomExit exit = new GameObject("Exit").AddComponent<RoomExit>();
		exit.door = door;

		Topic topic = new GameObject("Lock Up").AddComponent<Topic>();
		topic.gameObject.AddComponent<ChangeLockNode>().exit = exit;
		topic.GetComponent<ChangeLockNode>().lockLevel = 20;
		Globals.GetInstance().GetDungeon().conversationTopicHandler.SetTopic(topic, null, player);
		// The handler needs a few frames to run the topic's ChangeLockNode.
		EngineHost.RunFrames(3);

		Assert.Equal(20, door.lockLevel);
		// The lamp parented under the door takes the door's lockedColor once the topic has locked
		// it.
		Assert.Equal(Color.red, lamp.color);
		door.OnInteract(player);
		Assert.False(door.opened);
		Assert.Equal("This door is locked.", LastCombatMessage());
	}
}
