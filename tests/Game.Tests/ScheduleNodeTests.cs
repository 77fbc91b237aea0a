/*
 * Tests of NPC schedules. A schedule built from child move nodes picks a node for a given time of
 * day, wrapping past midnight. Schedule setters are checked in order against their quest
 * conditions. An NPC takes up a new schedule it is given. A character interact point becomes free
 * again after its user is dropped partway through sitting down.
 */
using System.Collections.Generic;
using UnityEngine;
using Xunit;

public class ScheduleNodeTests : GameTest
{
	/// <summary>
	/// Each node is placed at x = hour, so its position shows which node was picked, and it stores
	/// its time of day in seconds; for example, 8 h gives 28800.
	/// </summary>
	private static NPC_MoveNode Node(GameObject schedule, float hour)
	{
		GameObject go = new GameObject(hour + "h");
		go.transform.parent = schedule.transform;
		go.transform.position = new Vector3(hour, 0f, 0f);
		NPC_MoveNode node = go.AddComponent<NPC_MoveNode>();
		node.timeOfDay = hour * 3600f;
		return node;
	}

	[Fact]
	public void TheNodeOfTheHourIsTheLastOneWhoseTimeHasPassed()
	{
		GameObject go = new GameObject("Schedule");
		// The object stays inactive while the nodes are added as children, out of time order (20,
		// 8, 12), so the NPCSchedule added afterwards finds all of them when the object is
		// activated. The asserts show that time, not the order they were added, decides the order.
		go.SetActive(false);
		NPC_MoveNode evening = Node(go, 20f);
		NPC_MoveNode morning = Node(go, 8f);
		NPC_MoveNode noon = Node(go, 12f);
		NPCSchedule schedule = go.AddComponent<NPCSchedule>();
		go.SetActive(true);

		// The asserts below need the starting world time to fall between 8 and 12 o'clock.
		double now = Globals.GetInstance().worldTime;
		Assert.Same(morning, schedule.GetCurrentScheduleNode(now));
		Assert.Same(evening, schedule.GetPreviousScheduleNode(now));
		Assert.Same(noon, schedule.GetNextScheduleNode((float)now));
		Assert.Equal(new Vector3(8f, 0f, 0f), schedule.GetCurrentScheduleNode(now).GetPosition());
		// Before the first node of the day, last night's node still holds; past midnight wraps.
		Assert.Same(evening, schedule.GetCurrentScheduleNode(3 * 3600));
		// 86400 + 13 h is 1 pm on the next day, which falls after noon's 12 h and before evening's
		// 20 h.
		Assert.Same(noon, schedule.GetCurrentScheduleNode(86400 + 13 * 3600));
		// Going from 20:00 to 08:00 wraps past midnight: 4 h + 8 h = 12 h.
		Assert.Equal(12f * 3600f, schedule.GetTimeUntil(evening, morning));
	}

	/// <summary>An NPC wakes with the first schedule whose setter's quest condition is met.</summary>
	[Fact]
	public void TheFirstSetterWhoseConditionIsMetGivesTheSchedule()
	{
		StartLevel();
		NPCSchedule moved = new GameObject("Moved Out").AddComponent<NPCSchedule>();
		NPCSchedule home = new GameObject("At Home").AddComponent<NPCSchedule>();
		// The setters are added as children in this order, with the conditional one first, so the
		// one without a condition applies only while moved_out is unset.
		System.Action<NPC> setters = delegate(NPC npc)
		{
			ScheduleSetter after_move = MakeChild(npc.gameObject, "After Move").AddComponent<ScheduleSetter>();
			after_move.schedule = moved;
			after_move.gameObject.AddComponent<FlagQuestCondition>().requiredKey = "moved_out";
			MakeChild(npc.gameObject, "Otherwise").AddComponent<ScheduleSetter>().schedule = home;
		};

		Assert.Same(home, MakeCharacter<NPC>("Tenant", Vector3.zero, setters).schedule);
		// The key is added between the two NPCs, so only the second one is made with the condition
		// met.
		Globals.GetInstance().AddKey("moved_out");
		Assert.Same(moved, MakeCharacter<NPC>("Mover", Vector3.zero, setters).schedule);
	}

	[Fact]
	public void AnNpcWithAnEmptyScheduleFollowsTheNextOneItIsGiven()
	{
		StartLevel();
		// The NPC starts with a schedule that has no nodes and runs a few frames that way before
		// it is given a real one.
		NPC npc = MakeCharacter<NPC>("Idler", Vector3.zero, delegate(NPC n) { n.schedule = new GameObject("Empty").AddComponent<NPCSchedule>(); });
		EngineHost.RunFrames(5);
		GameObject go = new GameObject("Working");
		// A single node at hour 0 is the only node, so it is the current one at any time of day.
		NPC_MoveNode work = Node(go, 0f);
		npc.SetSchedule(go.AddComponent<NPCSchedule>());
		Assert.Same(work, npc.GetCurrentNode());
	}

	[Fact]
	public void DroppingTheUserWhileSittingDownFreesThePoint()
	{
		StartLevel();
		BaseCharacter user = MakeCharacter<Enemy>("Sitter", Vector3.zero);
		CharacterInteractPoint point = new GameObject("Bench").AddComponent<CharacterInteractPoint>();
		point.addedParts = new List<GameObject>();
		point.startSequence = new List<CharacterInteractPoint.InteractionSequenceNode>();
		for (int i = 0; i < 2; i++)
		{
			CharacterInteractPoint.InteractionSequenceNode node = new CharacterInteractPoint.InteractionSequenceNode();
			node.targetTransform = MakeChild(point.gameObject, "Seat " + i);
			node.durationOverride = 1f;
			point.startSequence.Add(node);
		}
		point.Use(user);
		EngineHost.RunFrames(5);
		// The user is dropped after only five frames, while the two-step start sequence is still
		// under way.
		point.StopUsing(false);
		EngineHost.RunFrames(200);
		Assert.True(point.IsAvailable());
		Assert.True(point.IsInteractable(null));
	}
}
