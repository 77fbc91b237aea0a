/*
 * Ties an object to a room and switches it between culled and unculled as that room's visibility
 * changes. The virtual hooks and registered callbacks run only on an actual change. Registration
 * with the current dungeon happens once, from Start or after a level load. It subscribes
 * OnLevelInitialize so the room is taken from the position, unless a room was already set.
 * _SetCullRoom keeps each room's cullables list in step as the room changes. An object with no
 * room counts as visible.
 */
using UnityEngine;

using System.Collections.Generic;

public class BaseCullable : MonoBehaviour {
	private Room _cullRoom;

	protected bool _culled;

	protected BaseCullable.Callback _onBecomeCulled;
	protected BaseCullable.Callback _onBecomeUnculled;

	/// <summary>
	/// True once registered with a dungeon; it blocks double registration and tells OnDestroy what
	/// to undo.
	/// </summary>
	protected bool _addedCallback;

	protected Dungeon _dungeon;

	protected Vector3 _position;

	/// <summary>
	/// Set when the room came from SetCullRoom or an explicit point, so NeedsUpdateFromPosition
	/// stops requesting position-based updates.
	/// </summary>
	protected bool _roomOverridden;

	public delegate void Callback();

	/// <summary>
	/// After a scene load, the old room and dungeon belong to the previous level, so both are
	/// dropped and registration runs again.
	/// </summary>
	public void OnLevelWasLoaded() {
		this._SetCullRoom(null);

		this._addedCallback = false;
		this._dungeon = null;

		this.Initialize();
	}

	public void Initialize() {
		if (!this._addedCallback) {
			this._dungeon = Globals.GetInstance().GetDungeon();
			// If no dungeon exists yet, nothing is flagged, so a later Initialize call tries
			// again.
			if (this._dungeon != null) {
				this._dungeon.AddLevelInitializeCallback(this.OnLevelInitialize);

				this._dungeon.RegisterCullable(this);

				this._addedCallback = true;
			}
		}
	}

	public void OnLevelInitialize() {
		// Don't override a room that was specifically set.
		if (this._cullRoom == null) {
			this.UpdateCullRoomFromPosition();
		}
	}

	public Room GetCullRoom() {
		return this._cullRoom;
	}

	public void Start() {
		this.Initialize();
	}

	public void OnDestroy() {
		if (this._addedCallback) {
			if (this._dungeon != null) {
				this._dungeon.onLevelInitialize -= this.OnLevelInitialize;
				this._dungeon.UnregisterCullable(this);
			}
			
			
			this._addedCallback = false;
		}

		this._onBecomeCulled = null;
		this._onBecomeUnculled = null;
	}

	public bool NeedsUpdateFromPosition() {
		// True only for a position-derived room whose object has moved since the last lookup.
		return !this._roomOverridden && this._position != base.transform.position;
	}

	public void UpdateCullRoomFromPosition() {
		this._position = base.transform.position;
		this.UpdateCullRoomFromPosition(base.transform.position);
		// The overload sets _roomOverridden, so it is cleared here to mark the room as
		// position-derived.
		this._roomOverridden = false;
	}

	public void UpdateCullRoomFromPosition(Vector3 point) {
		this._roomOverridden = true;
		
		this._position = point;
		Room room = Globals.GetInstance().GetDungeon().GetRoomAtPosition(point);
		this._SetCullRoom(room);
	}

	public void SetCullRoom(Room cull_room) {
		this._roomOverridden = true;
		this._SetCullRoom(cull_room);
	}

	protected void _SetCullRoom(Room cull_room) {
		// The object leaves the old room's list before joining the new one, so it is not left
		// listed in its previous room.
		if (this._cullRoom != null) {
			this._cullRoom.cullables.Remove(this);
		}

		this._cullRoom = cull_room;

		if (this._cullRoom != null) {
			this._cullRoom.cullables.Add(this);
		}

		this.UpdateCull();
	}

	public void RegisterCallbacks(BaseCullable.Callback cull_calback, BaseCullable.Callback uncull_callback) {
		this._onBecomeCulled += cull_calback;
		this._onBecomeUnculled += uncull_callback;

		// UpdateCull fires hooks only on a state change; if the state is already settled, the new
		// callbacks are not run by this call.
		this.UpdateCull();
	}

	public void UpdateCull() {
		// No room, or a visible room, means unculled. Repeated calls with the same state do
		// nothing.
		if (this._cullRoom == null || this._cullRoom.GetVisibility()) {
			if (this._culled) {
				this._culled = false;
				this.OnBecomeUnculled();

				if (this._onBecomeUnculled != null) {
					this._onBecomeUnculled();
				}
			}
		} else {
			if (!this._culled) {
				this._culled = true;
				this.OnBecomeCulled();
				
				if (this._onBecomeCulled != null) {
					this._onBecomeCulled();
				}
			}
		}
	}

	public bool IsCulled() {
		return this._culled;
	}

	public virtual void OnBecomeCulled() {}
	public virtual void OnBecomeUnculled() {}
}
