/*
 * Holds the move nodes found among its children, sorted by timeOfDay, and answers which node is
 * active at a given time on a cycle of duration (86400 by default). Initialize runs once, whether
 * from Awake or from any query that comes first.
 */
using UnityEngine;
using System.Collections.Generic;

public class NPCSchedule : MonoBehaviour {
	public List<NPC_MoveNode> nodes;
	public float duration = 86400;
	protected bool _initialized = false;

	public void Awake() {
		this.Initialize();
	}

	public void Initialize() {
		if(!_initialized) {
			this.nodes = new List<NPC_MoveNode>(this.gameObject.GetComponentsInChildren<NPC_MoveNode>());
			this.nodes.Sort(this.SortNodes);
			_initialized = true;
		}
	}

	public int SortNodes(NPC_MoveNode a, NPC_MoveNode b) {
		return a.timeOfDay.CompareTo(b.timeOfDay);
	}

	public NPC_MoveNode GetCurrentScheduleNode(double time_of_day) {
		this.Initialize();
        if(this.nodes.Count == 0) return null;
		float relative_time = (float)(time_of_day % this.duration);
		// Before the first node of the cycle, the last node is still active. Example: nodes at
		// 21600 and 64800, time 90000: the relative time is 3600, so the 64800 node is returned.
		// At time 30000 the result is the 21600 node.
		if(relative_time < this.nodes[0].timeOfDay) return this.nodes[this.nodes.Count-1];
		NPC_MoveNode current = null;
		for(int i = 0; i < this.nodes.Count; ++i) {
			NPC_MoveNode node = this.nodes[i];
			if(node.timeOfDay <= relative_time) {
				current = node;
			} else {
				break;
			}
		}
        return current;
	}

    public NPC_MoveNode GetPreviousScheduleNode(double time_of_day) {
        this.Initialize();
        NPC_MoveNode current = this.GetCurrentScheduleNode(time_of_day);
        if(current == null) return null;
        int index = this.nodes.IndexOf(current);
        // Adding Count keeps the modulo non-negative, so index 0 wraps to the last node.
        index = (this.nodes.Count + index - 1) % this.nodes.Count;
        return this.nodes[index];
    }

	public NPC_MoveNode GetNextScheduleNode(float time_of_day) {
		this.Initialize();
		NPC_MoveNode current = this.GetCurrentScheduleNode(time_of_day);
		if(current == null) return null;
		int index = this.nodes.IndexOf(current);
		index = (index + 1) % this.nodes.Count;
		return this.nodes[index];
	}

	public float GetTimeUntil(NPC_MoveNode from, NPC_MoveNode to) {
		float end_time = to.timeOfDay;
		// Spans across the cycle end: from 72000 to 21600 gives 21600 + 86400 - 72000 = 36000.
		if(to.timeOfDay < from.timeOfDay) end_time += this.duration;
		return end_time - from.timeOfDay;
	}
}
