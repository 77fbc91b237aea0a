/*
 * Drives the locally controlled character. Each Think pass reads input for hotkeys, weapon
 * cycling, camera toggling, interaction and target raycasts, attacks and movement. LateUpdate then
 * smooths zoom and FOV, sets crosshair visibility, sways and bobs the first-person weapon, blends
 * iron sights, and places the third-person or orbit camera and any held rigidbody. The view mode
 * changes only through SetThirdPerson, which rewires the camera's culling layers and parent and
 * re-resolves the muzzle. A nine-slot hotkey array holds item instances or prefabs and is pruned
 * on inventory change and rebuilt by PlayerSaveData. The sneak level comes from the
 * targeting-enemy count and the sneak-attack cooldown; it feeds the context tags, whose reset
 * recomputes stats such as slot limit and zoom.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using Holoville.HOTween;
using Holoville.HOTween.Core;
using Pathfinding;

public class Player : BaseCharacter, ICameraController
{
	/// <summary>
	/// GetSneakLevel returns only the first four values and never Max.
	/// </summary>
	public enum SneakLevel {
		Normal,
		Sneaking,
		Caution,
		Alert,
		Max
	}

	/// <summary>
	/// Backing list for the players property, which creates it lazily; Initialize adds each player
	/// and OnDestroy removes it.
	/// </summary>
	public static List<Player> _players = null;

	protected HUD _hud;
	protected RadialBlur _radialBlur;
	public GameObject firstPersonWeaponContainer;
	/// <summary>
	/// Think sets this back to true every tick and clears it while the camera key is held long
	/// enough to orbit. HandleCamera turns the look direction when true and the orbit angles when
	/// false.
	/// </summary>
	protected bool _mouseLook = true;
	/// <summary>
	/// Trails _lookDirection through a Slerp in LateUpdate, so the first-person weapon lags
	/// slightly behind fast turns.
	/// </summary>
	protected Quaternion _delayedWeaponDirection = Quaternion.identity;
	/// <summary>
	/// Bob strength from 0 to 1, eased toward the ground speed divided by 5 at 5 per second.
	/// </summary>
	protected float _weaponBobMagnitude;
	/// <summary>
	/// Current and target positional offsets of the first-person weapon; the current one moves
	/// toward the target at 0.5 units per second.
	/// </summary>
	protected Vector3 _currentWeaponOffset;
	protected Vector3 _desiredWeaponOffset;
	public GameObject firstPersonWeaponModel;

	public GameObject ironSightContainer;
	public Vector3 ironSightOffset;
	public Quaternion ironSightRotation;
	/// <summary>
	/// 0 at the hip and 1 fully sighted. LateUpdate moves it at 4 per second, so a full transition
	/// takes 0.25 s. It fades out bob and offset and blends the iron sight container toward
	/// ironSightOffset and ironSightRotation.
	/// </summary>
	public float ironSightRatio;

	public int weaponIndex = 0;

	protected bool _blurred;

	/// <summary>
	/// While orbiting, the scroll wheel changes desiredOrbitDistance within 1 to 10, and
	/// orbitDistance chases it at 10 units per second of real time.
	/// </summary>
	public float desiredOrbitDistance = 5f;
	public float orbitDistance = 5f;

	public List<string> playerKeys;

	public ViewEffect viewEffect;

	/// <summary>
	/// Multiplier on gamepad look speed. It eases toward 0.5 while aim assist has a lockable enemy
	/// under the crosshair and toward 1 otherwise.
	/// </summary>
	public float currentAssistValue = 1;
	/// <summary>
	/// Set from the [ZOOM_LEVEL] parameter in RecalculateStats, or 1 while unconscious; LateUpdate
	/// inverts it into an FOV multiplier.
	/// </summary>
	protected float _zoomLevel = 1;
	protected Interactable _interactable;

	public List<ItemStackEntry> givenItems;
	public string killText = string.Empty;
	public string exitIdentifier = string.Empty;

	/// <summary>
	/// Number of enemies currently targeting the player, raised by OnTargeted and lowered by
	/// OnUntargeted; any value above zero makes the sneak level Alert.
	/// </summary>
	public int targetingEnemies = 0;
	/// <summary>
	/// Cooldown in seconds, set to 5 by ResetSneakAttack. While it is positive the sneak level is
	/// Caution, and Think resets the context tags when it runs out.
	/// </summary>
	public float nextSneakAttack = 0;

	/// <summary>
	/// Position that Think teleports the player back to when the player drops below the level
	/// bottom.
	/// </summary>
	public Vector3 lastPosition = Vector3.zero;

	public Callback onTargetChanged;
	public Callback onKeysChanged;

	/// <summary>
	/// Set when an interaction point or the interact ray yields an Interactable, and cleared by
	/// SetInteractionTarget when the target becomes null.
	/// </summary>
	protected bool _interactorFound;
	/// <summary>
	/// Nine slots allocated in Initialize. Each holds null, an inventory instance, or a prefab that
	/// OnHotkey resolves to an instance at use time.
	/// </summary>
	protected BaseItem[] _hotkeys;

	/// <summary>
	/// Aim magnetism strength, eased toward 0.25 while a lockable enemy is under the crosshair and
	/// toward 0 otherwise; at exactly 0 the stored target and collider are cleared.
	/// </summary>
	public float currentAimMagnetismValue;
	public Collider aimMagnetismTargetCollider;
	public BaseCharacter aimMagnetismTarget;

	public VibrationTemplate jumpVibration;
	public VibrationTemplate landVibration;
	public VibrationTemplate hitVibration;
	public VibrationTemplate dieVibration;

	protected Vector3 _lastAddedForce;
	/// <summary>
	/// Seconds the player's capsule has overlapped sight-blocking geometry without a break. At 5
	/// the stuck popup opens and the timer resets.
	/// </summary>
	public float stuckTime;
	public FirstPersonRig weaponRig;

	/// <summary>
	/// A companion that is new to the list and carries an NPCSaver is detached from its parent and
	/// marked permanent before the base registers it. Duplicates and companions without NPCSaver
	/// skip this step.
	/// </summary>
	public override void AddCompanion( BaseCharacter companion )
	{
		if ( companion != null && !companions.Contains( companion ) && companion.GetComponent<NPCSaver>() != null ) {
			companion.transform.parent = null;
			Util.SetObjectPermanence( companion.gameObject, true );
		}

		base.AddCompanion( companion );
	}

	/// <summary>
	/// Only a companion that is actually registered is unparented and loses permanence, which
	/// undoes what AddCompanion set.
	/// </summary>
	public override void RemoveCompanion( BaseCharacter companion )
	{
		if ( companion != null && companions.Contains( companion ) ) {
			companion.gameObject.transform.parent = null;
			Util.SetObjectPermanence( companion.gameObject, false );
		}
		base.RemoveCompanion( companion );
	}

	/// <summary>
	/// Each enemy that starts targeting the player raises the dungeon alert count and
	/// targetingEnemies; resetting the tags lets the sneak level switch to Alert.
	/// </summary>
	public override void OnTargeted()
	{
		_dungeon.alerts++;
		targetingEnemies++;
		ResetContextTags();
	}

	public override void ResetDungeon()
	{
		_interactable = null;
		targetingEnemies = 0;
		base.ResetDungeon();
	}

	/// <summary>
	/// Mirrors OnTargeted. Once the count returns to 0, the tag reset lets the sneak level fall
	/// back to Caution or lower.
	/// </summary>
	public override void OnUntargeted()
	{
		targetingEnemies--;
		ResetContextTags();
	}

	/// <summary>
	/// Being spotted starts the 5-second cooldown, which reports the sneak level as Caution.
	/// </summary>
	public override void OnSpotted()
	{
		ResetSneakAttack();
	}

	/// <summary>
	/// After the base unequips, the freed item may push the inventory past its slot limit (a
	/// negative limit skips the check). In that case an error sound plays and the inventory menu
	/// opens. Nothing happens while a save is being deserialized.
	/// </summary>
	public override void Unequip( BaseEquipment equipment )
	{
		base.Unequip( equipment );

		if ( !Globals.GetInstance().isDeserializing ) {
			if (inventory.slotLimit >= 0 && inventory.GetItems( false ).Count > inventory.slotLimit) {
				Globals.GetInstance().PlayGlobalSound( Globals.GetInstance().errorSound, "notification" );
				_dungeon.ingameMenu.ShowInventoryMenu();
			}
		}
	}

	/// <summary>
	/// Current view mode. Change it only through SetThirdPerson, which also swaps culling layers,
	/// reparents the camera and updates the muzzle; ResetThirdPerson first sets it to the opposite
	/// value so the call sees a change.
	/// </summary>
	protected bool _thirdPerson;

	/// <summary>
	/// Time the Toggle Camera button has been held. Releasing it before 0.25 s toggles the view,
	/// and holding it to 0.25 s enters orbit.
	/// </summary>
	protected float _cameraKeyHoldTime;
	protected bool _orbit;
	/// <summary>
	/// Orbit rotation, seeded from the look direction when orbit starts and turned by HandleCamera
	/// while _mouseLook is false.
	/// </summary>
	protected Quaternion _orbitAngles;

	public Camera mainCamera;

	/// <summary>
	/// The muzzle is re-resolved after the base finishes so that in first person it comes from the
	/// weapon's first-person model.
	/// </summary>
	public override void FinalizeWeaponEquip( Weapon weapon )
	{
		base.FinalizeWeaponEquip( weapon );

		UpdateMuzzle();
	}

	public bool IsOrbiting()
	{
		return _orbit;
	}

	/// <summary>
	/// Sets an achievement whenever the back, front and side pouch slots are all filled at once.
	/// </summary>
	public override void UpdateEquipment()
	{
		base.UpdateEquipment();

		if ( GetEquipmentInSlot( EquipSlot.BackPouch ) != null && GetEquipmentInSlot( EquipSlot.FrontPouch ) != null && GetEquipmentInSlot( EquipSlot.SidePouch ) != null ) {
			Globals.GetInstance().SetAchievement( "FANNY" );
		}
	}

	/// <summary>
	/// In first person, with a weapon that has a first-person model, the muzzle and shell-eject
	/// points are found by descendant name on that model and cleared when missing. In every other
	/// case the base picks them.
	/// </summary>
	public override void UpdateMuzzle()
	{
		if ( !_thirdPerson && _equippedWeapon != null && _equippedWeapon.GetFirstPersonModel() != null ) {
			Transform muzzleTransform = Util.FindDescendent( _equippedWeapon.GetFirstPersonModel().transform, "Muzzle" );
			if ( muzzleTransform != null ) {
				SetMuzzle( muzzleTransform.gameObject );
			} else {
				SetMuzzle( null );
			}

			Transform shellEjectTransform = Util.FindDescendent( _equippedWeapon.GetFirstPersonModel().transform, "Shell Eject" );
			if ( shellEjectTransform != null ) {
				_shellEjectOrigin = shellEjectTransform.gameObject;
			} else {
				_shellEjectOrigin = null;
			}
		} else {
			base.UpdateMuzzle();
		}
	}

	/// <summary>
	/// Falls back to the eyes when no muzzle is set, for example when no "Muzzle" child was found.
	/// </summary>
	public override Vector3 GetWeaponPoint()
	{
		if ( muzzle != null ) {
			return muzzle.transform.position;
		}

		return eyes.transform.position;
	}

	/// <summary>
	/// Counts kills except self-kills. It sets achievements for killing the dungeon's hunter
	/// instance and for killing while tagged bear_trapped, then runs base handling.
	/// </summary>
	public override void OnKill( BaseCharacter victim, ContextTagQuery victim_tags )
	{
		if ( victim != this ) {
			Globals.GetInstance().kills++;
		}

		if ( Globals.GetInstance().GetDungeon().GetHunterInstance() != null && victim == Globals.GetInstance().GetDungeon().GetHunterInstance() ) {
			Globals.GetInstance().SetAchievement( "SOB" );
		}

		if ( HasContextTag( "bear_trapped" ) ) {
			Globals.GetInstance().SetAchievement( "BEARTRAP" );
		}

		base.OnKill( victim, victim_tags );
	}

	/// <summary>
	/// If the item already sits in the target slot, that slot is cleared, so a second assignment
	/// toggles it off. If it sits in another slot, the two slots swap contents. Otherwise it
	/// replaces the slot's occupant. Example: item in slot 2 and X in slot 5; assigning the item to
	/// 5 leaves X in 2 and the item in 5. A null item gets index -1 and simply empties the slot.
	/// </summary>
	public void SetHotkey( BaseItem item, int hotkey )
	{
		// A pooled instance is stored as its prefab, and OnHotkey later resolves that prefab to
		// whichever instance the inventory holds.
		if ( item != null && item.pooled ) {
			item = item.GetPrefab();
		}

		int existing_index = GetHotkeyIndex( item );
		if ( existing_index == hotkey ) {
			_hotkeys[hotkey] = null;
		} else if ( existing_index >= 0 ) {
			_hotkeys[existing_index] = _hotkeys[hotkey];
			if ( _hotkeys[hotkey] != null ) {
				GetInventory().MarkItemDirty( _hotkeys[hotkey] );
			}
			_hotkeys[hotkey] = item;
		} else {
			if ( _hotkeys[hotkey] != null ) {
				BaseItem old_hotkey = _hotkeys[hotkey];
				// A displaced prefab is resolved to the inventory's instance before being marked
				// dirty; if the inventory holds none, nothing is marked.
				if ( old_hotkey.IsPrefab() ) {
					old_hotkey = inventory.GetItemByPrefab( old_hotkey );
				}
				if ( old_hotkey != null ) {
					GetInventory().MarkItemDirty( old_hotkey );
				}
			}
			_hotkeys[hotkey] = item;
		}

		inventory.MarkAsDirty();
	}

	/// <summary>
	/// Runs on every inventory change. It empties slots whose instance is no longer in this
	/// inventory and keeps prefab slots, which resolve lazily on use.
	/// </summary>
	public void UpdateHotkeys()
	{
		if ( _hotkeys == null ) {
			return;
		}

		for ( int i = 0; i < _hotkeys.Length; i++ ) {
			if ( _hotkeys[i] == null ) {
				_hotkeys[i] = null;
			} else if ( !_hotkeys[i].IsPrefab() && _hotkeys[i].GetContainer() != GetInventory() ) {
				_hotkeys[i] = null;
			}
		}
	}

	/// <summary>
	/// Returns the first slot that holds this exact instance, or a prefab slot whose prefab equals
	/// the item's prefab; returns -1 for null or no match. A slot holding a different instance of
	/// the same prefab does not match.
	/// </summary>
	public int GetHotkeyIndex( BaseItem item )
	{
		if ( item == null ) {
			return -1;
		}

		for ( int i = 0; i < _hotkeys.Length; i++ ) {
			if ( _hotkeys[i] == null ) {
				continue;
			}

			if ( _hotkeys[i] == item ) {
				return i;
			}

			if ( _hotkeys[i].IsPrefab() && _hotkeys[i].GetPrefab() == item.GetPrefab() ) {
				return i;
			}
		}

		return -1;
	}

	public override void OnInventoryChanged()
	{
		UpdateHotkeys();
		base.OnInventoryChanged();
	}

	/// <summary>
	/// A player that does not own the camera is forced into third person. On a real change, first
	/// person hides the Third Person Model layer, shows the First Person Weapon layer, and parents
	/// the camera under viewEffect with a reset transform. Third person does the reverse.
	/// HideInFirstPerson objects are toggled last.
	/// </summary>
	public void SetThirdPerson( bool third_person )
	{
		if ( !IsControllingCamera() ) {
			third_person = true;
		}

		if ( _thirdPerson != third_person )
		{
			_thirdPerson = third_person;
			UpdateMuzzle();
			if ( !_thirdPerson )
			{
				mainCamera.cullingMask &= ~(1 << LayerMask.NameToLayer( "Third Person Model" ));
				mainCamera.cullingMask |= 1 << LayerMask.NameToLayer( "First Person Weapon" );
				
				mainCamera.transform.parent = viewEffect.transform;
				Util.InitializeTransform( mainCamera.gameObject );
			}
			else
			{
				mainCamera.cullingMask |= 1 << LayerMask.NameToLayer( "Third Person Model" );
				mainCamera.cullingMask &= ~(1 << LayerMask.NameToLayer( "First Person Weapon" ));

				// IsControllingCamera is a parentage check, so only a camera already under this
				// player is moved to the root, where UpdateThirdPersonCamera positions it.
				if ( IsControllingCamera() ) {
					mainCamera.transform.parent = transform;
				}
			}

			_UpdateThirdPersonParts();
		}
	}

	/// <summary>
	/// The camera and the hotkey array must exist before givenItems are added, because SetHotkey
	/// indexes _hotkeys. Weapons and armor are equipped before base.Initialize runs, and the random
	/// name is set last.
	/// </summary>
	public override void Initialize()
	{
		mainCamera = Globals.GetInstance().GetMainCamera().camera;

		players.Add( this );

		Debug.Log( _players.Count + " players." );
		_hotkeys = new BaseItem[9];

		_eyeHeight = eyes.transform.localPosition.y;
		_radialBlur = Globals.GetInstance().GetMainCamera().radialBlur;

		// The model's layers are switched using the Character Model and Third Person Model layers;
		// Third Person Model is the layer that SetThirdPerson adds to or removes from the culling
		// mask.
		Util.SetLayerRecursively( characterModel.gameObject, LayerMask.NameToLayer( "Character Model" ), LayerMask.NameToLayer( "Third Person Model" ) );

		firstPersonWeaponContainer.transform.rotation = eyes.transform.rotation;

		// Each entry is added count times. Every weapon instance found is sent to SetHotkey slot
		// 0, so the toggle and swap rules there decide the final occupant.
		foreach ( ItemStackEntry entry in givenItems )
		{
			for ( int i = 0; i < entry.count; i++ ) {
				inventory.AddItem( entry.itemPrefab, false );
				BaseItem item = inventory.GetItemByPrefab( entry.itemPrefab );

				if ( item is Weapon ) {
					SetHotkey( item, 0 );
				}
			}
		}

		EquipAvailableWeapon();
		EquipAvailableArmor();

		crouchRatio = 0;

		base.Initialize();

		// Zoom starts at 1, so the first LateUpdate FOV equals the configured FOV with no easing.
		_currentZoom = 1;
		_cachedZoom = 1;

		string first_name;
		string last_name = Util.GetRandom<string>( Globals.GetInstance().lastNames, null );
		if ( female ) {
			first_name = Util.GetRandom<string>( Globals.GetInstance().firstNamesFemale, null );
		} else {
			first_name = Util.GetRandom<string>( Globals.GetInstance().firstNames, null );
		}

		SetName( first_name + " " + last_name );
	}

	/// <summary>
	/// Out-of-range or empty slots do nothing. A prefab slot uses the inventory's instance of that
	/// prefab and does nothing if none is held.
	/// </summary>
	public void OnHotkey( int hotkey )
	{
		if ( hotkey < 0 || hotkey >= _hotkeys.Length ) {
			return;
		}

		if ( _hotkeys[hotkey] == null ) {
			return;
		}

		if ( _hotkeys[hotkey].IsPrefab() ) {
			BaseItem instance = GetInventory().GetItemByPrefab( _hotkeys[hotkey] );
			if ( instance != null ) {
				UseItem( instance );
			}
		} else {
			UseItem( _hotkeys[hotkey] );
		}
	}

	/// <summary>
	/// Walks forward from the equipped weapon, wrapping at the end, and uses the first usable
	/// Weapon. With nothing equipped, IndexOf gives -1, so the search starts at index 0. Example: 4
	/// items with the weapon at 3 checks 0, 1, 2 and then 3. If nothing other than the current
	/// weapon qualifies, nothing changes.
	/// </summary>
	public void EquipNextWeapon()
	{
		List<BaseItem> items = inventory.GetItems();
		int current_index = items.IndexOf( _equippedWeapon );
		Weapon next_weapon = _equippedWeapon;
		for ( int i = 0; i < items.Count; i++ ) {
			current_index++;
			if ( current_index >= items.Count ) {
				current_index = 0;
			}

			if ( items[current_index] is Weapon && items[current_index].CanUse( this ) ) {
				next_weapon = inventory.GetItemAt( current_index ) as Weapon;
				break;
			}
		}

		if ( next_weapon != _equippedWeapon ) {
			UseItem( next_weapon );
		}
	}

	/// <summary>
	/// Mirror of EquipNextWeapon going backwards. With nothing equipped, -1 becomes -2 and wraps,
	/// so the search starts at the last item.
	/// </summary>
	public void EquipPreviousWeapon()
	{
		List<BaseItem> items = inventory.GetItems();
		int current_index = items.IndexOf( _equippedWeapon );
		Weapon next_weapon = _equippedWeapon;
		for ( int i = 0; i < items.Count; i++ ) {
			current_index--;
			if ( current_index < 0 ) {
				current_index = items.Count - 1;
			}

			if ( items[current_index] is Weapon && items[current_index].CanUse( this ) ) {
				next_weapon = inventory.GetItemAt( current_index ) as Weapon;
				break;
			}
		}

		if ( next_weapon != _equippedWeapon ) {
			UseItem( next_weapon );
		}
	}

	protected HoldableRigidbody _heldRigidbody = null;
	/// <summary>
	/// Drops the current body first and then takes ownership of the new one; passing null only
	/// drops. Listeners on onTargetChanged are told in both cases.
	/// </summary>
	public void HoldRigidbody( HoldableRigidbody new_body )
	{
		if ( _heldRigidbody != null ) {
			_heldRigidbody.OnDrop();
		}

		_heldRigidbody = new_body;

		if ( _heldRigidbody != null ) {
			_heldRigidbody.SetOwner( this );
			_heldRigidbody.OnHold();
		}

		if ( onTargetChanged != null ) {
			onTargetChanged();
		}
	}

	/// <summary>
	/// After base handling, the current dungeon's HUD is unbound from the player when both exist.
	/// </summary>
	public override void OnLoadNewLevel()
	{
		base.OnLoadNewLevel();

		if ( Globals.GetInstance().GetDungeon() != null && Globals.GetInstance().GetDungeon().hud != null ) {
			Globals.GetInstance().GetDungeon().hud.SetPlayer( null );
		}
	}

	/// <summary>
	/// Creates the iron sight container as a child of the first-person weapon container with a
	/// reset transform. LateUpdate later blends its local pose for sighting.
	/// </summary>
	public override void Awake()
	{
		ironSightContainer = new GameObject( "Iron Sight Offset" );
		ironSightContainer.transform.parent = firstPersonWeaponContainer.transform;
		Util.InitializeTransform( ironSightContainer );

		base.Awake();
	}

	/// <summary>
	/// Moves the player onto the closest point of the nearest triangle node in the first A* graph,
	/// read as a recast graph, and snaps to the floor. When no node is found, the dungeon's spawn
	/// position is used instead.
	/// </summary>
	public void Unstuck()
	{
		if ( Globals.GetInstance().GetDungeon() != null ) {
			RecastGraph graph = AstarPath.active.graphs[0] as RecastGraph;
			TriangleMeshNode node = graph.GetNearest( transform.position ).node as TriangleMeshNode;
			if ( node != null ) {
				transform.position = graph.ClosestPointOnNode( node, transform.position );
				SnapToFloor();
				return;
			}
		}

		transform.position = Globals.GetInstance().GetDungeon().GetSpawnPosition();
		SnapToFloor();
	}

	/// <summary>
	/// Scripted pathing or moving toward a position takes over the whole tick, and falling below
	/// the level bottom restores lastPosition. Otherwise the order is: sneak cooldown, stuck check,
	/// hotkeys, camera toggle, then either the active special attack or the normal input block, and
	/// the look direction last.
	/// </summary>
	public override void Think()
	{
		if ( IsPathing() || _movingTowardsPosition ) {
			HandlePathing();
			return;
		}

		if ( transform.position.y < _dungeon.GetLevelBottom() ) {
			transform.position = lastPosition;
			SnapToFloor();
			return;
		}

		_dungeon.ingameMenu.CheckKeys();
		
		// The cooldown only counts down while non-negative. Crossing zero resets the tags so the
		// sneak level can leave Caution.
		if ( nextSneakAttack >= 0 ) {
			nextSneakAttack -= GetDeltaTime();
			if ( nextSneakAttack <= 0 ) {
				ResetContextTags();
			}
		}

		// A thin capsule, a quarter of the controller radius, spans the controller's height, and a
		// 0.001 cast makes it an overlap test against the sight mask. Example: radius 0.4 gives a
		// 0.1 capsule whose ends sit 0.1 inside the top and bottom. The player's own collider is
		// skipped.
		float collider_radius = _controller.radius * 0.25f;
		Vector3 bottom = transform.position + _controller.center - (Vector3.up * ((_controller.height / 2) - collider_radius));
		Vector3 top = transform.position + _controller.center + (Vector3.up * ((_controller.height / 2) - collider_radius));
		bool oopsStuck = false;

		RaycastHit[] hits = Physics.CapsuleCastAll( top, bottom, collider_radius, Vector3.up, 0.001f, (int)Globals.GetInstance().sightLayerMask );

		foreach ( RaycastHit check_hit in hits ) {
			if ( check_hit.collider == GetComponent<Collider>() ) {
				continue;
			}

			oopsStuck = true;
			break;
		}

		// Five continuous seconds of overlap open a Yes/No popup, and Yes runs Unstuck. Any tick
		// without overlap restarts the count.
		if ( oopsStuck ) {
			stuckTime += GetDeltaTime();
			if ( stuckTime >= 5 ) {
				Globals.GetInstance().PlayGlobalSound( Globals.GetInstance().errorSound, "notification" );
				PopupManager popup = Globals.GetInstance().popup;
				popup.BeginPopup( "Stuck?" );

				popup.AddWidget<PopupLabel>().SetLabel( "You seem stuck. Teleport to a different location?" ); 
				popup.AddWidget<PopupSpacer>();
				popup.AddWidget<PopupButton>()
					.SetAlignment( TextAnchor.UpperRight )
					.SetLabel( "Yes" )
					.AddCallback(
					delegate( PopupButton button ) {
					popup.ClosePopup();
					Unstuck();
				});

				popup.AddWidget<PopupButton>()
					.SetAlignment( TextAnchor.UpperRight )
					.SetHotkey( "Cancel" )
					.SetLabel( "No" )
					.AddCallback(
					delegate( PopupButton button ) {
						popup.ClosePopup();
				});

				popup.EndPopup();

				stuckTime = 0;
			}
		} else {
			stuckTime = 0;
		}

		// Hotkey 1 to 9 map to slots 0 to 8. The else-if chain handles at most one per tick, with
		// lower numbers winning.
		if ( GameInput.GetInstance().GetButtonDown( "Hotkey 1" )) {
			OnHotkey( 0 );
		} else if ( GameInput.GetInstance().GetButtonDown( "Hotkey 2" )) {
			OnHotkey( 1 );
		} else if ( GameInput.GetInstance().GetButtonDown( "Hotkey 3" )) {
			OnHotkey( 2 );
		} else if ( GameInput.GetInstance().GetButtonDown( "Hotkey 4" )) {
			OnHotkey( 3 );
		} else if ( GameInput.GetInstance().GetButtonDown( "Hotkey 5" )) {
			OnHotkey( 4 );
		} else if ( GameInput.GetInstance().GetButtonDown( "Hotkey 6" )) {
			OnHotkey( 5 );
		} else if ( GameInput.GetInstance().GetButtonDown( "Hotkey 7" )) {
			OnHotkey( 6 );
		} else if ( GameInput.GetInstance().GetButtonDown( "Hotkey 8" )) {
			OnHotkey( 7 );
		} else if ( GameInput.GetInstance().GetButtonDown( "Hotkey 9" )) {
			OnHotkey( 8 );
		}

		// _nextMouseScroll is a 0.1 s real-time cooldown that a weapon switch sets, so a burst of
		// wheel ticks changes weapon at most once every 0.1 s.
		if ( _nextMouseScroll > 0 ) {
			_nextMouseScroll -= RealTime.deltaTime;
			if ( _nextMouseScroll < 0 ) {
				_nextMouseScroll = 0;
			}
		}

		// Holding Toggle Camera for 0.25 s enters orbit and forces third person, starting from the
		// current look direction. A release before that flips the stored preference and applies
		// it. A release after orbiting restores the preference. Gamepads skip all of this when the
		// global toggle-disable flag is set.
		_mouseLook = true;
		if ( GameInput.GetInstance().GetButton( "Toggle Camera" ) && !(GameInput.IsJoystick() && Globals.GetInstance().gamepadCameraToggleDisabled) ) {
			_cameraKeyHoldTime += RealTime.deltaTime;
			if ( _cameraKeyHoldTime >= 0.25f ) {
				_mouseLook = false;
				_orbit = true;
				if ( !_thirdPerson ) {
					_orbitAngles = _lookDirection;
					SetThirdPerson( true );
				}
			}
		} else if ( _cameraKeyHoldTime > 0 ) {
			if ( _cameraKeyHoldTime < 0.25f ) {
				_cameraKeyHoldTime += RealTime.deltaTime;
				Globals.GetInstance().desiredThirdPerson = !Globals.GetInstance().desiredThirdPerson;
				SetThirdPerson( Globals.GetInstance().desiredThirdPerson );
			} else {
				SetThirdPerson( Globals.GetInstance().desiredThirdPerson );
			}
			
			_orbit = false;
			_cameraKeyHoldTime = 0;
		}

		// Set when Interact triggered an interaction this tick, which suppresses Reload for the
		// same tick.
		bool cancel_logic = false;
		// An active special attack that can still attack owns the tick, so weapon, interaction,
		// attack and movement input are all skipped.
		if ( _currentSpecialAttack != null && CanAttack() ) {
			_currentSpecialAttack.Think();
		} else {
			if (GameInput.GetInstance().GetButtonDown("Next Weapon") || (Input.mouseScrollDelta.y > 0 && _nextMouseScroll <= 0 && !_orbit)) {
				EquipNextWeapon();
				_nextMouseScroll = 0.1f;
			}

			if ( GameInput.GetInstance().GetButtonDown( "Previous Weapon" ) || (Input.mouseScrollDelta.y < 0 && _nextMouseScroll <= 0 && !_orbit)) {
				EquipPreviousWeapon();
				_nextMouseScroll = 0.1f;
			}
			
			if ( GameInput.GetInstance().GetButtonDown( "Crouch" ) ) {
				if ( !_sneaking ) {
					TryCrouch();
				} else {
					TryUncrouch();
				}
			}

			RaycastHit hit;
			Interactable new_interactable = null;

			// The player's own colliders are ignored by the rays below. A held body is lifted 100
			// units so it cannot block them, and it is put back afterwards.
			IgnoreRays( true );

			Vector3 orig_held_pos = Vector3.zero;
			if ( _heldRigidbody != null ) {
				orig_held_pos = _heldRigidbody.transform.position;
				_heldRigidbody.transform.Translate( 0, 100, 0 );
			}

			// A current interaction point takes precedence. Otherwise a 5-unit ray along the shoot
			// direction, which also hits triggers, looks for an Interactable on the hit collider
			// or its parents.
			if ( _currentInteractionPoint != null ) {
				new_interactable = _currentInteractionPoint;
				_interactorFound = true;
			} else if ( Physics.Raycast( eyes.transform.position, GetShootDirection() * Vector3.forward, out hit, 5f, (int)Globals.GetInstance().interactLayerMask, QueryTriggerInteraction.Collide ) ) {
				new_interactable = hit.collider.GetComponentInParent( typeof( Interactable ) ) as Interactable;
				if ( new_interactable != null ) {
					_interactorFound = true;
				}
			}

			float magic_distance = 50.0f;

			// A 50-unit ray on the bullet mask shows any living character it hits on the HUD and
			// grants that character's flagOnTarget key, if it has one.
			if ( Physics.Raycast( eyes.transform.position, GetShootDirection() * Vector3.forward, out hit, magic_distance, (int)Globals.GetInstance().bulletLayerMask ) && hit.collider != null ) {
				BaseCharacter hit_character = BaseCharacter.GetCharacterFromCollider( hit.collider );
				if ( hit_character != null && hit_character.IsAlive() ) {
					if ( hit_character.flagOnTarget != string.Empty ) {
						Globals.GetInstance().AddKey( hit_character.flagOnTarget );
					}
					Globals.GetInstance().GetDungeon().hud.DisplayTarget( hit_character );
				}
			}

			if ( _heldRigidbody != null ) {
				_heldRigidbody.transform.position = orig_held_pos;
			}

			IgnoreRays( false );
			
			if ( _interactable != new_interactable || (_interactable == null && _interactorFound) ) {
				SetInteractionTarget( new_interactable );
			}

			// Interact goes to the targeted interactable first. Only when that did not happen does
			// Interact drop a held body with its velocity cleared.
			if ( HandleInteraction() ) {
				cancel_logic = true;
			}
			else if ( _heldRigidbody != null && GameInput.GetInstance().GetButtonDown( "Interact" ) ) {
				_heldRigidbody.OnDrop();
				_heldRigidbody.GetComponent<Rigidbody>().velocity = Vector3.zero;
				_heldRigidbody = null;
			}

			if ( !cancel_logic && GameInput.GetInstance().GetButtonDown( "Reload" ) && _equippedWeapon != null ) {
				_equippedWeapon.Reload();
			}

			// Attack acts only while the cursor is locked or a gamepad is active, so a click while
			// the cursor is free does not attack. A held body is thrown from the eyes along the
			// shoot direction at the [THROW] parameter speed. Otherwise the weapon's trigger is
			// pulled, or with no weapon the first special attack is tried.
			if ( GameInput.GetInstance().GetButtonDown("Attack")) {
				if (Cursor.lockState != CursorLockMode.None || GameInput.GetInstance().joystickActive) {
					if (_heldRigidbody != null) {
						_heldRigidbody.transform.position = eyes.transform.position;
						_heldRigidbody.OnDrop();
						_heldRigidbody.GetComponent<Rigidbody>().velocity = GetShootDirection() * Vector3.forward * BaseEntity.EvaluateParam( "[THROW]", this, GetContextTagQuery(), ParamEvalMode.Normal, null, null );
						_heldRigidbody.GetComponent<Rigidbody>().BroadcastMessage("OnLaunch", SendMessageOptions.DontRequireReceiver);
						HoldRigidbody(null);
					} else if (_equippedWeapon != null) {
						_animatingKnockback = false;
						_equippedWeapon.OnTriggerDown();
					} else {
						if (specialAttacks.Count > 0 && specialAttacks[0].CanUse(this)) {
							SetSpecialAttack(specialAttacks[0]);
							if (_currentSpecialAttack != null) {
								ExecuteSpecialAttack();
							}
						}
					}
				}
			}
			
			// The trigger is released on every tick that Attack is not held, not only on the
			// release frame.
			if ( !GameInput.GetInstance().GetButton( "Attack" ) ) {
				if ( _equippedWeapon != null ) {
					_equippedWeapon.OnTriggerUp();
				}
			}
			
			// Secondary is forwarded every tick while held. With no weapon, the second special
			// attack is tried instead.
			if ( GameInput.GetInstance().GetButton("Secondary")) {
				if ( _equippedWeapon != null ) {
					_equippedWeapon.OnSecondaryDown();
				} else {
					if (specialAttacks.Count > 1 && specialAttacks[1].CanUse(this)) {
						SetSpecialAttack(specialAttacks[1]);
						if ( _currentSpecialAttack != null ) {
							ExecuteSpecialAttack();
						}
					}
				}
			} else {
				if ( _equippedWeapon != null ) {
					_equippedWeapon.OnSecondaryUp();
				}
			}
			
			// Jumping and walking are only possible when no special attack is active.
			if ( _currentSpecialAttack == null )
			{
				if ( _grounded && GameInput.GetInstance().GetButtonDown( "Jump" ) ) {
					Jump();
				}

				// Forward and right are flattened onto the ground plane, so looking up or down
				// does not slow walking. Combined input longer than 1 is normalised, so full
				// forward plus right (length about 1.41) is no faster than straight ahead.
				Vector3 move_forward = eyes.transform.forward;
				move_forward.y = 0;
				move_forward.Normalize();
				Vector3 move_right = eyes.transform.right;
				move_right.y = 0;
				move_right.Normalize();
				Vector3 move = move_forward * GameInput.GetInstance().GetAxisRaw( "Vertical" ) + move_right * GameInput.GetInstance().GetAxisRaw( "Horizontal" );
				if ( move.magnitude > 1 ) {
					move.Normalize();
				}

				// Once no external force remains, the radial blur set by ModifyHealth fades to 0
				// over 0.25 s.
				if ( _force == Vector3.zero && _blurred ) {
					HOTween.Kill( _radialBlur );
					HOTween.To( _radialBlur, 0.25f, new TweenParms().Prop( "blurStrength", 0f ).Ease( EaseType.Linear ) );
					_blurred = false;
				}

				_desiredMovement = move * GetMoveSpeed();
			}
		}

		UpdateDirection();

		// A left click while cursorUnlocks is zero hands cursor state back to
		// Globals.UpdateCursorUnlock.
		if ( Input.GetMouseButtonDown( 0 ) && Globals.GetInstance().cursorUnlocks == 0 ) {
			Globals.GetInstance().UpdateCursorUnlock();
		}
	}

	/// <summary>
	/// The Target direction mode is dropped for the player. With no mode and no active cutscene the
	/// input-driven camera runs; otherwise the base applies its own direction handling.
	/// </summary>
	public override void UpdateDirection()
	{
		if ( directionMode == AIDirectionMode.Target ) {
			directionMode = AIDirectionMode.None;
		}

		if ( directionMode == AIDirectionMode.None && !Globals.GetInstance().cutscene.IsActive() ) {
			HandleCamera();
		} else {
			base.UpdateDirection();
		}
	}

	/// <summary>
	/// Does nothing while the desired time scale is zero. In mouse-look mode, gamepad and mouse
	/// deltas are added to the look Euler angles, scaled by the current FOV over the base FOV, so a
	/// 30-degree zoom against a 60-degree base turns at half speed. Pitch is then clamped to plus
	/// or minus 80. In orbit mode the same inputs turn _orbitAngles without FOV scaling.
	/// </summary>
	public void HandleCamera()
	{
		if ( Globals.GetInstance().GetDesiredTimeScale() > 0 ) {
			if ( _mouseLook ) {
				if ( !_viewLocked ) {
					Vector3 look_angles = _lookDirection.eulerAngles;
					
					// With a gamepad and aim assist on, a 1000-unit ray looks for a conscious
					// hostile under the crosshair. The hit limb must allow lock-on, or have no
					// limb or limb definition. Only then do the look speed target 0.5 and the
					// magnetism target 0.25.
					if ( GameInput.GetInstance().joystickActive ) {
						float base_assist_value = 1;
						float target_aim_magnetism = 0;

						if ( characterModel != null ) {
							IgnoreRays( true );
						}

						if ( Globals.GetInstance().aimAssist )
						{
							RaycastHit data;
							if ( Physics.Raycast( eyes.transform.position, (GetShootDirection() * Vector3.forward), out data, 1000, (int)Globals.GetInstance().bulletLayerMask ) ) {
								BaseCharacter target = BaseCharacter.GetCharacterFromCollider( data.collider );

								if ( target != null && target.IsConscious() ) {
									if ( target.IsEnemy( this ) || IsEnemy( target ) ) {
										CharacterLimb limb = data.collider.GetComponentInParent<CharacterLimb>();
										bool can_lock_on = limb == null || target.characterRace.GetLimbDefinition( limb.limbName ) == null || target.characterRace.GetLimbDefinition( limb.limbName ).canLockOn;

										if ( can_lock_on ) {
											base_assist_value = 0.5f;
											aimMagnetismTargetCollider = data.collider;
											aimMagnetismTarget = target;
											target_aim_magnetism = 0.25f;
										}
									}
								}
							} 
						}
						else
						{
							currentAimMagnetismValue = 0;
						}

						// Both values move at 1/1.5 per second of real time, so 1 to 0.5 takes
						// 0.75 s and 0 to 0.25 takes 0.375 s.
						currentAssistValue = Mathf.MoveTowards( currentAssistValue, base_assist_value, RealTime.deltaTime * (1f / 1.5f) );
						currentAimMagnetismValue = Mathf.MoveTowards( currentAimMagnetismValue, target_aim_magnetism, RealTime.deltaTime * (1 / 1.5f) );


						Vector3 targeting_angle = Vector3.zero;
						if ( currentAimMagnetismValue == 0 ) {
							aimMagnetismTargetCollider = null;
							aimMagnetismTarget = null;
						} else if ( aimMagnetismTargetCollider != null && aimMagnetismTarget != null && aimMagnetismTarget.IsConscious() ) {
							Vector3 target_position = aimMagnetismTargetCollider.transform.position;
							if ( aimMagnetismTargetCollider.GetComponent<Collider>() != null ) {
								target_position = aimMagnetismTargetCollider.GetComponent<Collider>().bounds.center;
							}
							Quaternion target_look_direction = Quaternion.LookRotation( target_position - eyes.transform.position, Vector3.up );
							Quaternion shoot_direction = GetShootDirection();
							float magnetism_speed = Quaternion.Angle( shoot_direction, target_look_direction ) * currentAimMagnetismValue;
							shoot_direction = Quaternion.Inverse( shoot_direction ) * Quaternion.RotateTowards( shoot_direction, target_look_direction, magnetism_speed * RealTime.deltaTime * 20f );
							targeting_angle = Quaternion.LookRotation( shoot_direction * Vector3.forward, Vector3.up ).eulerAngles;

							// Euler angles come back in the 0 to 360 range, so values over 180 are
							// shifted to negative to make the step signed; 355 becomes -5.
							if ( targeting_angle.y > 180 ) {
								targeting_angle.y -= 360;
							}

							if ( targeting_angle.x > 180 ) {
								targeting_angle.x -= 360;
							}
						}

						if ( characterModel != null ) {
							IgnoreRays( false );
						}

						Vector3 joystick_movement = Vector3.zero;

						joystick_movement.y = GameInput.GetInstance().GetAxisRaw( "Look Horizontal" ) * (_currentFOV / Globals.GetInstance().GetFOV()) * Globals.GetInstance().sensitivity * currentAssistValue * RealTime.deltaTime * Globals.GetInstance().joystickSensitivityMultiplier;
						joystick_movement.x = -GameInput.GetInstance().GetAxisRaw( "Look Vertical" ) * (Globals.GetInstance().invertY ? -1 : 1) * (_currentFOV / Globals.GetInstance().GetFOV()) * Globals.GetInstance().sensitivity * currentAssistValue * RealTime.deltaTime * Globals.GetInstance().joystickSensitivityMultiplier;

						// When stick and magnetism push the same way, the larger of the two is
						// used instead of their sum, so assist does not add speed to a deliberate
						// turn. Otherwise the magnetism step is added to the stick input.
						if ( (joystick_movement.y < 0 && targeting_angle.y < 0) || (joystick_movement.y > 0 && targeting_angle.y > 0) ) {
							joystick_movement.y = Mathf.Max( Mathf.Abs( joystick_movement.y ), Mathf.Abs( targeting_angle.y ) ) * Mathf.Sign( joystick_movement.y );
						} else {
							joystick_movement.y += targeting_angle.y;
						}

						if ( joystick_movement.x != 0 && targeting_angle.y != 0 && Mathf.Sign( joystick_movement.x ) == Mathf.Sign( targeting_angle.x ) ) {
							joystick_movement.x = Mathf.Max( Mathf.Abs( joystick_movement.x ), Mathf.Abs( targeting_angle.x ) ) * Mathf.Sign( joystick_movement.x );
						} else {
							joystick_movement.x += targeting_angle.x;
						}

						look_angles.y += joystick_movement.y;
						look_angles.x += joystick_movement.x;
					} else { 
						// Other look input uses the same scaling as the gamepad path but without
						// assist or magnetism.
						look_angles.y += GameInput.GetInstance().GetAxisRaw( "Look Horizontal" ) * (_currentFOV / Globals.GetInstance().GetFOV()) * Globals.GetInstance().sensitivity * RealTime.deltaTime * Globals.GetInstance().joystickSensitivityMultiplier;
						look_angles.x += GameInput.GetInstance().GetAxisRaw( "Look Vertical" ) * (Globals.GetInstance().invertY ? -1 : 1) * (_currentFOV / Globals.GetInstance().GetFOV()) * Globals.GetInstance().sensitivity * RealTime.deltaTime * Globals.GetInstance().joystickSensitivityMultiplier;
					}

					// Mouse deltas apply only while the cursor is locked. They are already
					// per-frame amounts, so no deltaTime factor is used.
					if ( Cursor.lockState != CursorLockMode.None ) {
						look_angles.y += GameInput.GetInstance().GetAxisRaw( "Mouse X" ) * Globals.GetInstance().sensitivity * (_currentFOV / Globals.GetInstance().GetFOV());
						look_angles.x -= GameInput.GetInstance().GetAxisRaw( "Mouse Y" ) * Globals.GetInstance().sensitivity * (_currentFOV / Globals.GetInstance().GetFOV()) * (Globals.GetInstance().invertY ? -1 : 1);
					}

					//limit upward wankin
					if ( look_angles.x >= 180 ) {
						// Pitch from eulerAngles lies in 0 to 360, so values of 180 and up are
						// made negative before clamping; for example 350 becomes -10.
						look_angles.x -= 360;
					}
					if ( look_angles.x < -80f ) {
						look_angles.x = -80f;
					}
					//limit downward wankin
					if ( look_angles.x > 80 ) {
						look_angles.x = 80;
					}

					_lookDirection = Quaternion.Euler( look_angles );
					_desiredDirection = _lookDirection;
				}
			} else {
				// Orbit turning reads the same axes. Mouse deltas here apply whether or not the
				// cursor is locked.
				Vector3 orbit_angles = _orbitAngles.eulerAngles;
				
				orbit_angles.y += GameInput.GetInstance().GetAxisRaw( "Look Horizontal" ) * Globals.GetInstance().sensitivity * RealTime.deltaTime * Globals.GetInstance().joystickSensitivityMultiplier;
				orbit_angles.x -= GameInput.GetInstance().GetAxisRaw( "Look Vertical" ) * (Globals.GetInstance().invertY ? -1 : 1) * Globals.GetInstance().sensitivity * RealTime.deltaTime * Globals.GetInstance().joystickSensitivityMultiplier;
				
				orbit_angles.y += GameInput.GetInstance().GetAxisRaw( "Mouse X" ) * Globals.GetInstance().sensitivity;
				orbit_angles.x -= GameInput.GetInstance().GetAxisRaw( "Mouse Y" ) * (Globals.GetInstance().invertY ? -1 : 1) * Globals.GetInstance().sensitivity;

				//limit upward wankin
				if ( orbit_angles.x >= 180 ) {
					orbit_angles.x -= 360;
				}
				if ( orbit_angles.x < -80f ) {
					orbit_angles.x = -80f;
				}
				//limit downward wankin
				if ( orbit_angles.x > 80 ) {
					orbit_angles.x = 80;
				}
				
				_orbitAngles = Quaternion.Euler( orbit_angles );
			}
		}
	}

	/// <summary>
	/// Returns true only when Interact was pressed on an interactable that accepts this player and
	/// OnInteract actually ran. A tutorial on the object that shows itself and is not pass-through
	/// swallows the press and returns false.
	/// </summary>
	public bool HandleInteraction()
	{
		if ( _interactable != null && _interactable.IsInteractable( this ) && GameInput.GetInstance().GetButtonDown( "Interact" ) ) {
			bool really_interact = true;
			TutorialOnInteract tutorial_interact = _interactable.GetComponentInParent<TutorialOnInteract>();
			if ( tutorial_interact != null && tutorial_interact.ShowTutorial() && !tutorial_interact.passThrough ) {
				really_interact = false;
			}

			if ( really_interact ) {
				_interactable.OnInteract( this );

				if ( onTargetChanged != null ) {
					onTargetChanged();
				}

				return true;
			}
		}

		return false;
	}

	public override void TryCrouch()
	{
		base.TryCrouch();
	}

	/// <summary>
	/// Takes a comma-separated list. Each trimmed entry must be held, or must be absent when it is
	/// prefixed with '!', and every entry must hold. An empty string is true. Example: "red, !blue"
	/// is true only if red is held and blue is not.
	/// </summary>
	public bool HasKey( string keys )
	{
		if ( keys == string.Empty ) {
			return true;
		}

		string[] key_names = keys.Split(',');
		foreach ( string key_name in key_names ) {
			string real_name = key_name.Trim();
			bool desired = true;
			
			if ( real_name.Length > 0 && real_name[0] == '!' ) {
				desired = false;
				real_name = real_name.Remove( 0, 1 );
			}
			
			if ( playerKeys.Contains( real_name ) != desired ) {
				return false;
			}
		}

		return true;
	}

	/// <summary>
	/// Nothing is added when HasKey already reports the key as held. onKeysChanged fires only on an
	/// actual addition.
	/// </summary>
	public void AddKey( string key )
	{
		if ( HasKey( key ) ) {
			return;
		}

		playerKeys.Add( key );
		if ( onKeysChanged != null ) {
			onKeysChanged();
		}
	}

	/// <summary>
	/// Only a key that HasKey reports as held is removed, and only then are listeners told.
	/// </summary>
	public void RemoveKey( string key )
	{
		if ( !HasKey( key ) ) {
			return;
		}

		playerKeys.Remove( key );
		if ( onKeysChanged != null ) {
			onKeysChanged();
		}
	}

	/// <summary>
	/// Routes the listener target to the eyes. _thirdPerson is set to the opposite of the
	/// preference so that SetThirdPerson sees a change and does its full camera setup; the camera
	/// is then placed immediately.
	/// </summary>
	public void OnCameraAttached( MainCamera camera )
	{
		Globals.GetInstance().listenerTarget = eyes;
		_thirdPerson = !Globals.GetInstance().desiredThirdPerson;
		SetThirdPerson( Globals.GetInstance().desiredThirdPerson );
		UpdateThirdPersonCamera();

	}

	/// <summary>
	/// Clears the listener target and forces third person, which SetThirdPerson would also force
	/// once the camera is no longer under this player.
	/// </summary>
	public void OnCameraDeattached( MainCamera camera )
	{
		Globals.GetInstance().listenerTarget = null;
		SetThirdPerson( true );
	}

	/// <summary>
	/// _currentZoom is the FOV multiplier in use (1 means unzoomed), and _cachedZoom is its target.
	/// _zoomSpeed is fixed when the target changes. _currentFOV also scales look sensitivity in
	/// HandleCamera.
	/// </summary>
	protected float _currentZoom;
	protected float _currentFOV;
	protected float _cachedZoom;
	protected float _zoomSpeed;
	protected float _nextMouseScroll = 0;

	/// <summary>
	/// Runs after the base and only once the level is initialized. It covers zoom and FOV, the
	/// crosshair, weapon sway, bob and offset, the third-person camera, the iron-sight blend,
	/// scoped rig visibility and held-body placement, in that order.
	/// </summary>
	public override void LateUpdate()
	{
		base.LateUpdate();
		if ( _dungeon == null || !_dungeon.IsLevelInitialized() ) {
			return;
		}

		float _desiredZoom = _zoomLevel;

		if ( Globals.GetInstance().cutscene.IsActive() ) {
			_desiredZoom = 1;
		}

		// A zoom level of 2 becomes a multiplier of 0.5, which halves the FOV; the 0.001 floor
		// keeps the division finite. Cutscenes force a level of 1.
		_desiredZoom = 1.0f / Mathf.Max( _desiredZoom, 0.001f );
		float desiredFOV = Globals.GetInstance().GetFOV();
		
		// The speed is set from the gap whenever the target changes, so every transition takes
		// about 0.15 s. Example: 1 to 0.5 gives 3.33 per second.
		if ( _cachedZoom != _desiredZoom ) {
			_zoomSpeed = 6.6666665f * Mathf.Abs( _currentZoom - _desiredZoom );
			_cachedZoom = _desiredZoom;
		}
		
		_currentZoom = Mathf.MoveTowards( _currentZoom, _cachedZoom, _zoomSpeed * Time.deltaTime );
		_currentFOV = desiredFOV * _currentZoom;
		// The weapon-view reference camera is zoomed the same way from a fixed 50 degrees.
		float weaponViewReferenceCameraFOV = 50.0f * _currentZoom;
		if ( IsControllingCamera() ) {
			mainCamera.fieldOfView = _currentFOV;
			Globals.GetInstance().GetMainCamera().weaponViewReferenceCamera.fieldOfView = weaponViewReferenceCameraFOV;
		}

		

		// Hidden while orbiting, while not owning the camera, or when tagged hide_crosshair. Mode
		// 1 also hides it unless the view is scope-zoomed, and mode 2 hides it while sighting
		// unless scope-zoomed.
		if ( IsOrbiting() || !IsControllingCamera() || HasContextTag( "hide_crosshair" ) || (Globals.GetInstance().hideCrosshairMode == 1 && !HasContextTag( "scoped_zoom" )) || (Globals.GetInstance().hideCrosshairMode == 2 && ironSightRatio > 0 && !HasContextTag( "scoped_zoom" )) ) {
			_dungeon.hud.crosshair.SetActive( false );
		} else {
			_dungeon.hud.crosshair.SetActive( true );
		}

		// The container sits 25% of the way from the live look toward the lagging direction, which
		// Slerps at 15 per second.
		_delayedWeaponDirection = Quaternion.Slerp( _delayedWeaponDirection, _lookDirection, Time.deltaTime * 15 );
		firstPersonWeaponContainer.transform.rotation = Quaternion.Lerp( _lookDirection, _delayedWeaponDirection, 0.25f );

		Vector3 weapon_bob = new Vector3();

		_desiredWeaponOffset = Vector3.zero;
		// On the ground, bob scales with speed and reaches full strength at 5 units per second.
		// Sideways sway runs at 6 rad/s and vertical sway at twice that, tracing a figure-eight.
		// In the air, the weapon shifts 0.1 forward instead. Crouching pulls it back by up to
		// 0.05.
		if ( _grounded ) {
			_weaponBobMagnitude = Mathf.MoveTowards( _weaponBobMagnitude, Mathf.Min( _movement.magnitude / 5, 1 ), 5 * Time.deltaTime );
			weapon_bob += firstPersonWeaponContainer.transform.right * Mathf.Sin( Time.time * 6f ) * 0.04f * _weaponBobMagnitude;
			weapon_bob += firstPersonWeaponContainer.transform.up * Mathf.Sin( Time.time * 12f ) * 0.02f * _weaponBobMagnitude;
		} else {
			_desiredWeaponOffset += firstPersonWeaponContainer.transform.forward * 0.1f;
		}
		_desiredWeaponOffset += firstPersonWeaponContainer.transform.forward * -0.05f * _crouchRatio;
		
		_currentWeaponOffset = Vector3.MoveTowards( _currentWeaponOffset, _desiredWeaponOffset, 0.5f * Time.deltaTime );
		// Bob and offset fade out as ironSightRatio approaches 1, so a fully sighted weapon sits
		// exactly at the eye position.
		firstPersonWeaponContainer.transform.localPosition = eyes.transform.localPosition + Vector3.Lerp( weapon_bob + _currentWeaponOffset, Vector3.zero, ironSightRatio );

		UpdateThirdPersonCamera();

		// Sighting rises only while the aiming tag is present, the prevent_aim check passes, and
		// the equipped weapon allows sighting; otherwise it falls at the same rate.
		if ( HasContextTag( "aiming" ) && HasContextTag( "!prevent_aim" ) && GetEquippedWeapon() != null && GetEquippedWeapon().AllowSighting() ) {
			ironSightRatio = Mathf.MoveTowards( ironSightRatio, 1, 4 * Time.deltaTime );
		} else {
			ironSightRatio = Mathf.MoveTowards( ironSightRatio, 0, 4 * Time.deltaTime );
		}

		// With a scoped zoom, the rig is hidden only at a ratio of exactly 1 and shown at every
		// other value.
		if ( weaponRig != null ) {
			if ( HasContextTag( "scoped_zoom" ) ) {
				if ( ironSightRatio == 1 ) {
					weaponRig.SetVisible( false );
				} else {
					weaponRig.SetVisible( true );
				}
			} else {
				weaponRig.SetVisible( true );
			}
		}

		// With the ironSights option off, the container stays at rest, yet ironSightRatio still
		// moves and still affects bob and the crosshair.
		if ( Globals.GetInstance().ironSights ) {
			ironSightContainer.transform.localPosition = Vector3.Lerp( Vector3.zero, ironSightOffset, ironSightRatio );

			ironSightContainer.transform.localRotation = Quaternion.Lerp( Quaternion.identity, ironSightRotation, ironSightRatio );
		} else {
			ironSightContainer.transform.localPosition = Vector3.zero;
			ironSightContainer.transform.localRotation = Quaternion.identity;
		}

		// The body is first placed at the eyes and swept 1 unit forward. When something lies
		// within that range, the body stops 0.01 short of the contact point; otherwise it sits a
		// full unit out. It is turned 180 degrees about Y relative to the look direction.
		if ( _heldRigidbody ) {
			_heldRigidbody.transform.position = eyes.transform.position;
			IgnoreRays( true );

			Vector3 hold_distance = eyes.transform.forward * 1;
			float final_hold_distance = 1;
			Collider colliding_with = null;
			RaycastHit data2;
			if ( _heldRigidbody.GetComponent<Rigidbody>().SweepTest( hold_distance, out data2, hold_distance.magnitude ) ) {
				float new_hold_distance = (data2.point - _heldRigidbody.transform.position).magnitude;
				if ( new_hold_distance < final_hold_distance ) {
					final_hold_distance = new_hold_distance;
					colliding_with = data2.collider;
				}
			}

			if ( colliding_with != null ) {
				hold_distance = hold_distance.normalized * (final_hold_distance - 0.01f);
			}

			_heldRigidbody.transform.position = eyes.transform.position + hold_distance;
			_heldRigidbody.transform.rotation = _lookDirection * Quaternion.Euler( 0, 180, 0 );
			IgnoreRays( false );
		}
	}

	/// <summary>
	/// Runs only while this player owns the camera, logic is not paused and the view is third
	/// person. In orbit the scroll wheel changes distance at 20 per second within 1 to 10, and the
	/// camera sits behind the player along _orbitAngles. Otherwise it sits 3 units behind the eye,
	/// including viewEffect's offset, and 1 unit to the right.
	/// </summary>
	public void UpdateThirdPersonCamera()
	{
		if ( IsControllingCamera() && !Globals.GetInstance().GetLogicPaused( false, true ) ) {
			if ( _thirdPerson ) {
				Vector3 new_camera_offset = Vector3.zero;

				if ( IsOrbiting() && !Globals.GetInstance().GetLogicPaused( false, false ) ) {
					if ( Input.GetAxisRaw( "Mouse ScrollWheel" ) > 0 ) {
						desiredOrbitDistance -= 20 * RealTime.deltaTime;
					} else if ( Input.GetAxisRaw( "Mouse ScrollWheel" ) < 0 ) {
						desiredOrbitDistance += 20 * RealTime.deltaTime;
					}
					
					desiredOrbitDistance = Mathf.Clamp( desiredOrbitDistance, 1, 10 );
					
					orbitDistance = Mathf.MoveTowards( orbitDistance, desiredOrbitDistance, 10 * RealTime.deltaTime );

					new_camera_offset = transform.position + _orbitAngles * Vector3.forward * -orbitDistance;
					mainCamera.transform.rotation = _orbitAngles;
				} else {
					mainCamera.transform.rotation = viewEffect.transform.rotation;

					new_camera_offset = transform.TransformPoint( GetModifiedEyePosition() ) + viewEffect.transform.parent.TransformVector( viewEffect.transform.localPosition ) + mainCamera.transform.forward * -3;
					new_camera_offset += eyes.transform.right * 1;
				}

				// A 0.25-radius sphere cast from the player toward the desired spot pulls the
				// camera in front of any obstruction on the orbit mask, never behind the start
				// point.
				Vector3 growl_start = transform.position;
				Vector3 growl_end = new_camera_offset;
				
				RaycastHit data;
				Vector3 diff = growl_end - growl_start;
				if ( Physics.SphereCast( growl_start, 0.25f, diff.normalized, out data, diff.magnitude, (int)Globals.GetInstance().orbitLayerMask ) ) {
					new_camera_offset = growl_start + diff.normalized * Mathf.Max( 0, data.distance - 0.25f );
				}
				
				mainCamera.transform.position = new_camera_offset;
			}
		}
	}

	/// <summary>
	/// After the base recomputes, the slot limit is 10 plus the [ITEM_SLOTS] parameter, so 3 gives
	/// 13 slots. Zoom follows [ZOOM_LEVEL] only while conscious. The earin_radio tag switches music
	/// to the radio source, except in the Ending scene.
	/// </summary>
	public override void RecalculateStats()
	{
		base.RecalculateStats();

		if ( Globals.isQuitting ) {
			return;
		}

		inventory.slotLimit = 10 + (int)BaseEntity.EvaluateParam( "[ITEM_SLOTS]", this, GetContextTagQuery(), ParamEvalMode.Normal, null, null );

		if ( IsConscious() ) {
			_zoomLevel = BaseEntity.EvaluateParam( "[ZOOM_LEVEL]", this, GetContextTagQuery(), ParamEvalMode.Normal, null, null );
		} else {
			_zoomLevel = 1;
		}

		if ( HasContextTag( "earin_radio" ) && Application.loadedLevelName != "Ending" ) {
			Globals.GetInstance().musicToggle.SetSource<RadioSource>();
		} else {
			Globals.GetInstance().musicToggle.SetSource<LevelMusicSource>();
		}
	}

	/// <summary>
	/// The held body is dropped and the HUD hidden before base.Die runs. After it, the head is
	/// pushed backwards relative to the look direction at 10, the root limb upward at 20, and the
	/// hit limb's velocity is doubled.
	/// </summary>
	public override void Die(CharacterLimb hit_limb = null)
	{
		Globals.GetInstance().ResetFactionAggro();

		if ( dieVibration != null ) {
			dieVibration.Apply( 1.0f );
		}

		if ( _heldRigidbody != null ) {
			_heldRigidbody.OnDrop();
			_heldRigidbody.GetComponent<Rigidbody>().velocity = Vector3.zero;
			_heldRigidbody = null;
		}

		Globals.GetInstance().GetDungeon().hud.Hide( "death" );
		base.Die( hit_limb );


		if ( GetCharacterLimb( "head" ) != null ) {
			GetCharacterLimb( "head" ).GetComponent<Rigidbody>().AddForce( GetLookDirection() * Vector3.back * 10, ForceMode.VelocityChange );
		}

		if ( characterModel != null && characterModel.rootLimb != null && characterModel.rootLimb.limbRigidbody != null ) {
			characterModel.rootLimb.limbRigidbody.AddForce( Vector3.up * 20, ForceMode.VelocityChange );
		}

		if ( hit_limb != null && hit_limb.limbRigidbody != null ) {
			hit_limb.limbRigidbody.velocity *= 2;
		}
	}

	public List<Condition> GetConditions()
	{
		return _conditions;
	}

	public virtual void OnDestroy()
	{
		// The global player reference is cleared only when it is this player, and not during
		// application quit.
		if ( !Globals.isQuitting && Globals.GetInstance().GetPlayer() == this ) {
			Globals.GetInstance().SetPlayer( null );
		}

		players.Remove( this );

		// Companions are destroyed together with the player.
		foreach ( BaseCharacter companion in companions ) {
			if ( companion != null ) {
				GameObject.Destroy( companion.gameObject );
			}
		}
	}

	/// <summary>
	/// Created on first access, so Initialize can add to it before any list exists.
	/// </summary>
	public static List<Player> players
	{
		get {
			if ( _players == null ) {
				_players = new List<Player>();
			}

			return _players;
		}

	}

	/// <summary>
	/// Damage, meaning a negative amount, is ignored in controlled scenes and returns 0; healing
	/// still passes. When the base reports damage taken, the view kicks, the hit vibration plays
	/// and radial blur jumps to 2 for Think to fade once no force remains.
	/// </summary>
	public override int ModifyHealth( float amount, ArmedEntity source = null, ContextTagQuery tags = null, ContextTagQuery damage_tags = null, CharacterLimb limb = null, Vector3? hit_point = null, WeaponClass damage_weapon_class = null, IKillSource kill_source = null, VariableDefinitions vars = null )
	{
		if ( amount < 0 && Dungeon.isInControlledScene ) {
			return 0;
		}

		int total_damage = base.ModifyHealth( amount, source, tags, damage_tags, limb, hit_point, damage_weapon_class, kill_source, vars );

		if ( total_damage < 0 ) {
			viewEffect.Kick( "Hurt", 3 );
			if ( hitVibration != null ) {
				hitVibration.Apply( 1.0f );
			}
			
			HOTween.Kill( _radialBlur );
			_radialBlur.blurStrength = 2;
			_blurred = true;
		}

		return total_damage;
	}

	/// <summary>
	/// Sets an achievement when the attacker tags include attacker_mutapupa, and stores the kill
	/// message that Globals builds in killText.
	/// </summary>
	public override void OnDeath( float amount, ArmedEntity source, ContextTagQuery tags = null, CharacterLimb limb = null, Vector3? hit_point = null, WeaponClass damage_weapon_class = null, IKillSource kill_source = null )
	{
		if ( tags != null && tags.HasContextTag( "attacker_mutapupa" ) ) {
			Globals.GetInstance().SetAchievement( "PUPA" );
		}

		killText = Globals.GetInstance().GetKillString( this, kill_source, damage_weapon_class );
	}

	/// <summary>
	/// Starts the 5-second cooldown and resets the tags, which puts the sneak level at Caution.
	/// </summary>
	public void ResetSneakAttack()
	{
		nextSneakAttack = 5;
		ResetContextTags();
	}

	/// <summary>
	/// Dealing damage also starts the sneak cooldown. Damage to others shows the victim on the HUD
	/// when no target is displayed, and pings it either way.
	/// </summary>
	public override void OnDealDamage( BaseCharacter victim, int amount )
	{
		ResetSneakAttack();
		if ( victim != this ) {
			if ( Globals.GetInstance().GetDungeon().hud.GetTarget() == null ) {
				Globals.GetInstance().GetDungeon().hud.DisplayTarget( victim );
			}

			Globals.GetInstance().GetDungeon().hud.PingTarget( victim );
		}

		base.OnDealDamage( victim, amount );
	}

	public Interactable GetInteractable() {
		return _interactable;
	}

	/// <summary>
	/// Priority runs from Alert (any targeting enemy) to Caution (cooldown running) to Sneaking
	/// (crouch-sneaking) to Normal. Example: sneaking with 2 s of cooldown left still reports
	/// Caution.
	/// </summary>
	public SneakLevel GetSneakLevel()
	{
		if ( targetingEnemies > 0 ) {
			return SneakLevel.Alert;
		} else if ( nextSneakAttack > 0 ) {
			return SneakLevel.Caution;
		} else if ( _sneaking ) {
			return SneakLevel.Sneaking;
		}

		return SneakLevel.Normal;
	}

	/// <summary>
	/// sneak_attack is added only at the Sneaking level and player is always added; stats are then
	/// recomputed because slots, zoom and music depend on tags.
	/// </summary>
	public override void ResetContextTags()
	{
		base.ResetContextTags();

		if ( GetSneakLevel() == SneakLevel.Sneaking ) {
			AddContextTag( "sneak_attack" );
		}

		AddContextTag( "player" );

		RecalculateStats();
	}

	public override CharacterSaveData SerializeData()
	{
		PlayerSaveData data = new PlayerSaveData( this );
		return data;
	}

	/// <summary>
	/// Used during a character interaction in place of Think's input handling. It forces third
	/// person, keeps the interaction point targeted, handles Interact and turns the camera.
	/// </summary>
	public override void CharacterInteractThink()
	{
		SetThirdPerson( true );
		SetInteractionTarget( _currentInteractionPoint );
		HandleInteraction();
		HandleCamera();
	}

	public bool GetThirdPerson()
	{
		return _thirdPerson;
	}

	/// <summary>
	/// Acts only when the point changes. Entering a point starts orbit from the current look, as a
	/// long camera-key hold does. Leaving ends orbit and restores the preferred view through
	/// ResetThirdPerson.
	/// </summary>
	public override void SetInteractPoint( CharacterInteractPoint point )
	{
		if ( _currentInteractionPoint != point ) {
			if ( point != null ) {
				_mouseLook = false;
				_orbit = true;
				if ( !_thirdPerson ) {
					_orbitAngles = _lookDirection;
					SetThirdPerson( true );
				}
			} else {
				_orbit = false;
				ResetThirdPerson();
			}
		}

		base.SetInteractPoint( point );
	}

	/// <summary>
	/// Notifies the current interactable that this player targets it, and shows a TutorialOnSight
	/// on it if present.
	/// </summary>
	public void UpdateInteractionTarget()
	{
		if ( _interactable != null ) {
			_interactable.OnTarget( this );
			TutorialOnSight sight_check = _interactable.GetComponent<TutorialOnSight>();
			if ( sight_check != null ) {
				sight_check.ShowTutorial();
			}
		}
	}

	/// <summary>
	/// Acts only on a change: a cleared target also clears _interactorFound, the new target is
	/// notified and onTargetChanged fires.
	/// </summary>
	public void SetInteractionTarget( Interactable interactable )
	{
		if ( _interactable != interactable ) {
			_interactable = interactable;
			if ( _interactable == null ) {
				_interactorFound = false;
			}
			UpdateInteractionTarget();

			if ( onTargetChanged != null ) {
				onTargetChanged();
			}
		}
	}

	/// <summary>
	/// Camera ownership is defined by hierarchy: the camera counts as this player's when its
	/// transform is a descendant of the player's.
	/// </summary>
	public bool IsControllingCamera()
	{
		if ( mainCamera == null ) {
			return false;
		}
		return Util.IsChildOf( mainCamera.transform, transform );
	}

	/// <summary>
	/// In over-the-shoulder third person, aim goes toward what the screen centre sees, along a ray
	/// up to 1000 units. A hit is used only if it lies in front of the eyes along the look
	/// direction, so geometry between camera and character does not turn the aim backwards. The
	/// result points from the eyes to that spot.
	/// </summary>
	public override Quaternion GetShootDirection()
	{
		if ( _thirdPerson && !IsOrbiting() && IsControllingCamera() ) {
			RaycastHit hit;
			float max_distance = 1000;
			float dist = mainCamera.transform.InverseTransformPoint( eyes.transform.position ).z;
			var ray2 = mainCamera.ViewportPointToRay( new Vector3( 0.5f, 0.5f, dist ) );
			var lookingPos = ray2.GetPoint( max_distance );
			if ( Physics.Raycast( ray2, out hit, max_distance, (int)Globals.GetInstance().bulletLayerMask ) ) {
				Vector3 hit_position = ray2.GetPoint( hit.distance );
				if ( Vector3.Dot( _lookDirection * Vector3.forward, hit_position - eyes.transform.position ) >= 0 ) {
					lookingPos = hit_position;
				}
			}

			return Quaternion.LookRotation( lookingPos - eyes.transform.position );
		}

		return base.GetShootDirection();
	}

	public void OnSliderChanged( int value )
	{
		UpdateOptionsDisplay();
	}

	/// <summary>
	/// The sensitivity slider value is shown divided by 10 with one decimal, so 35 shows "3.5". A
	/// negative resolution index shows "Custom"; any other index shows that entry's width x height.
	/// </summary>
	public void UpdateOptionsDisplay()
	{
		PopupManager manager = Globals.GetInstance().popup;
		PopupLabel sens = manager.GetWidgetByName( "mouse_sensitivity_label" ) as PopupLabel;
		if ( sens != null ) {
			sens.SetLabel( ((int)manager.GetValue( "mouse_sensitivity" ) / 10.0f).ToString( "0.0" ) );
		}

		PopupLabel res_label = manager.GetWidgetByName( "resolution_label" ) as PopupLabel;
		if ( res_label != null ) {
			int res = (int)manager.GetValue( "resolution" );
			if ( res < 0 ) {
				res_label.SetLabel( "Custom" );
			} else {
				res_label.SetLabel( Globals.GetInstance().gameResolutions[res].width + "x" + Globals.GetInstance().gameResolutions[res].height );
			}
		}
	}

	public void SetSensitivityFromSlider( int value )
	{
		UpdateOptionsDisplay();
	}

	public HoldableRigidbody GetHeldRigidbody() {
		return _heldRigidbody;
	}

	/// <summary>
	/// Setting the opposite value first makes SetThirdPerson see a change and reapply the full view
	/// setup for the stored preference.
	/// </summary>
	public void ResetThirdPerson()
	{
		_thirdPerson = !Globals.GetInstance().desiredThirdPerson;
		SetThirdPerson( Globals.GetInstance().desiredThirdPerson );
	}

	public override void Land()
	{
		if ( landVibration != null ) {
			landVibration.Apply( 1.0f );
		}

		viewEffect.Kick( "Land", 2 );
		base.Land();
	}

	/// <summary>
	/// A stunned player cannot jump, and gets no view kick or vibration.
	/// </summary>
	public override void Jump()
	{
		if ( _stunned ) {
			return;
		}

		viewEffect.Kick( "Jump", 2 );

		if ( jumpVibration != null ) {
			jumpVibration.Apply( 1.0f );
		}

		base.Jump();
	}

	/// <summary>
	/// Dropping and re-holding the same body on enable reapplies its owner and hold state.
	/// </summary>
	public override void OnEnable()
	{
		if ( _heldRigidbody != null ) {
			HoldableRigidbody hold = _heldRigidbody;
			HoldRigidbody( null );
			HoldRigidbody( hold );
		}

		base.OnEnable();
	}

	/// <summary>
	/// Instantiates the Player resource, names it and keeps it across scene loads.
	/// </summary>
	public static Player CreateNewPlayer()
	{
		GameObject player_object = GameObject.Instantiate( Resources.Load( "Player" ) ) as GameObject;
		player_object.name = "Player";
		GameObject.DontDestroyOnLoad( player_object );
		return player_object.GetComponent<Player>();
	}

	/// <summary>
	/// Re-enables the weapon container. An owned camera's local pose and FOV are reset, and
	/// viewEffect's animation is stopped with its transform zeroed before base handling.
	/// </summary>
	public override void OnLevelWasLoaded( int level )
	{
		firstPersonWeaponContainer.gameObject.SetActive( true );
		if ( IsControllingCamera() ) {
			mainCamera.transform.localPosition = Vector3.zero;
			mainCamera.transform.localRotation = Quaternion.identity;
			mainCamera.fieldOfView = _currentFOV;
		}

		viewEffect.GetComponent<Animation>().Stop();
		viewEffect.transform.localRotation = Quaternion.identity;
		viewEffect.transform.localPosition = Vector3.zero;

		base.OnLevelWasLoaded( level );
	}

	public override void OnModelUpdate()
	{
		base.OnModelUpdate();
		_UpdateThirdPersonParts();
	}

	/// <summary>
	/// Inactive children are included (true), so HideInFirstPerson objects that are currently
	/// hidden are found and shown again in third person.
	/// </summary>
	protected void _UpdateThirdPersonParts()
	{
		HideInFirstPerson[] fp_models = gameObject.GetComponentsInChildren<HideInFirstPerson>( true );
		foreach ( HideInFirstPerson model in fp_models ) {
			model.gameObject.SetActive( _thirdPerson );
		}
	}

	/// <summary>
	/// Stores one entry per hotkey slot, with null for empty slots so positions survive, plus the
	/// player's key list.
	/// </summary>
	public class PlayerSaveData : CharacterSaveData
	{
		public List<SerializedItemReference> hotkeys;
		public List<string> playerKeys;
		public bool thirdPerson;

		public PlayerSaveData() {}

		public PlayerSaveData( Player player ) : base(player)
		{
			hotkeys = new List<SerializedItemReference>();
			foreach ( BaseItem hotkey in player._hotkeys ) {
				if ( hotkey != null ) {
					hotkeys.Add( player.SerializeItemReference( hotkey ) );
				} else {
					hotkeys.Add( null );
				}
			}
			// The list is assigned by reference, so this object and the player share one key list.
			playerKeys = player.playerKeys;
		}

		/// <summary>
		/// Hotkeys are restored in slot order through SetHotkey, and a null or unresolvable
		/// reference empties its slot. The view follows the global preference, keys are re-added
		/// through AddKey, and tags are reset. The SHOOT, HIT, OBLIT, TINKER and SNEAK attribute
		/// values are zeroed. _isDeserializing brackets all of this.
		/// </summary>
		public override void DeserializeData( BaseCharacter character )
		{
			base.DeserializeData( character );
			if ( !(character is Player) ) {
				return;
			}
			Player player = character as Player;
			player._isDeserializing = true;
			int i = 0;
			foreach ( SerializedItemReference serialized_hotkey in hotkeys ) {
				if ( serialized_hotkey == null ) {
					player.SetHotkey( null, i );
				} else {
					BaseItem item = player.DeserializeItemReference( serialized_hotkey );
					if ( item == null ) {
						Debug.LogWarning("Error deserializing hotkey.");
						player.SetHotkey( null, i );
						// The counter is advanced before continue, so later hotkeys keep their own
						// slots.
						i++;
						continue;
					}
					player.SetHotkey( item, i );
				}
				i++;
			}

			player.SetThirdPerson( Globals.GetInstance().desiredThirdPerson );

			foreach ( string key in playerKeys ) {
				player.AddKey( key );
			}

			player.ResetContextTags();

			player.GetAttribute( CharacterAttributeManager.GetInstance().GetAttributeIndex("SHOOT") ).currentValue = 0;
			player.GetAttribute( CharacterAttributeManager.GetInstance().GetAttributeIndex("HIT") ).currentValue = 0;
			player.GetAttribute( CharacterAttributeManager.GetInstance().GetAttributeIndex("OBLIT") ).currentValue = 0;
			player.GetAttribute( CharacterAttributeManager.GetInstance().GetAttributeIndex("TINKER") ).currentValue = 0;
			player.GetAttribute( CharacterAttributeManager.GetInstance().GetAttributeIndex("SNEAK") ).currentValue = 0;

			player._isDeserializing = false;
		}
	}
}
