/*
 * Runs a lab station that builds, heals, upgrades and activates one companion robot NPC. Awake
 * keeps the placed robot's save identifier, spawn path and pose, then destroys it; OnLevelStart
 * re-links a saved robot and BuildRobot spawns a new one. Interaction opens a popup: with no
 * living robot it offers a build, with a following robot it dismisses it back to the recorded
 * pose, otherwise it offers activation, healing and missing upgrades. Build, heal and install each
 * cost one scrap, from the inventory before the stash.
 */
using UnityEngine;
using System.Collections.Generic;

public class RoboticsLabInteractor : MonoBehaviour, Interactable
{
	/// <summary>
	/// Set in the inspector to the placed robot, which Awake destroys; later pointed at the
	/// restored or built robot.
	/// </summary>
	public BaseCharacter character = null;
	protected string _npcSaveableId = string.Empty;
	/// <summary>
	/// Pose of the placed robot, reused for restored and built robots and as the walk-back target
	/// on dismissal.
	/// </summary>
	protected Vector3 _characterPosition;
	protected Quaternion _characterRotation;
	protected string _npcSpawnPath;
	
	/// <summary>
	/// Item charged one unit per build, heal or upgrade.
	/// </summary>
	public BaseItem scrap;
	/// <summary>
	/// Pairs a buff offered as an install option with a level.
	/// </summary>
	[System.Serializable]
	public class RobotUpgrade
	{
		public BaseBuff buff;
		public int level;
	}
	public List<RobotUpgrade> robotUpgrades;
	
	public void Awake()
	{
		_npcSaveableId = character.GetComponent<NPCSaver>().identifierName;
		_npcSpawnPath = character.GetComponent<NPCSaver>().saveablePath;
		// Registers OnLevelStart with the dungeon's level-start callbacks.
		Globals.GetInstance().GetDungeon().AddLevelStartCallback(OnLevelStart);
		_characterPosition = character.transform.position;
		_characterRotation = character.transform.rotation;
		Destroy(character.gameObject);
	}
	
	public void OnLevelStart()
	{
		// Acts only when save data under this identifier exists and is NPC save data.
		if (Globals.GetInstance().saveData.ContainsKey(_npcSaveableId) && Globals.GetInstance().saveData[_npcSaveableId] is NPCSaver.NPCSaveData)
		{
			NPCSaver.NPCSaveData saveData = Globals.GetInstance().saveData[_npcSaveableId] as NPCSaver.NPCSaveData;
			// "limbo" moves the saved robot back to the lab pose, clears its following flag in the
			// saved data and ends its ghosting; a save in the current area just re-links
			// character.
			if (saveData.areaName == "limbo")
			{
				(saveData.characterData as NPC.NPCSaveData).isFollowingPlayer = false;
				Saveable saveable = Globals.GetInstance().GetDungeon().GetSaveableByIdentifier(_npcSaveableId);
				saveable.transform.position = _characterPosition;
				saveable.transform.rotation = _characterRotation;
				saveable.StopGhosting();
				character = saveable.gameObject.GetComponent<BaseCharacter>();
			}
			else if (saveData.areaName == Globals.GetInstance().GetDungeon().GetSaveableAreaName())
			{
				Saveable saveable = Globals.GetInstance().GetDungeon().GetSaveableByIdentifier(_npcSaveableId);
				if (saveable != null)
				{
					character = saveable.gameObject.GetComponent<BaseCharacter>();
				}
			} 
		}
		
		if (character == null)
		{
		}
	}
	
	public string GetInteractText(Player player)
	{
		return "Interact\nRobot Controller";
	}
	
	public bool IsInteractable(Player player)
	{
		return true;
	}
	
	public void BuildRobot()
	{
		// Runs before payment, so the old save is dropped even when the build then fails for lack
		// of scrap.
		Globals.GetInstance().RemoveSaveData(_npcSaveableId);
		
		// Pays one scrap from the inventory, else from the global stash, else plays an error sound
		// with a message and stops; HealRobot and InstallBuff pay the same way.
		if (Globals.GetInstance().GetPlayer().inventory.GetItemCount(scrap) > 0)
		{
			Globals.GetInstance().GetPlayer().inventory.RemoveItemsByPrefab(scrap, 1);
			Globals.GetInstance().GetDungeon().hud.AddCombatMessage("Removed 1 " + scrap.GetItemName() + ".");
		}
		else if (Globals.GetInstance().globalContainer.GetItemCount(scrap) > 0)
		{
			Globals.GetInstance().globalContainer.RemoveItemsByPrefab(scrap, 1);
			Globals.GetInstance().GetDungeon().hud.AddCombatMessage("Removed 1 " + scrap.GetItemName() + " from stash.");
		}
		else
		{
			Globals.GetInstance().PlayGlobalSound(Globals.GetInstance().errorSound, "notification");
			Globals.GetInstance().GetDungeon().hud.AddCombatMessage("You don't have enough " + scrap.GetItemName() + "!");
			return;
		}
		
		// Loads the prefab from the spawn path taken from the placed robot and puts it at the
		// recorded pose.
		character = ((GameObject)GameObject.Instantiate(Resources.Load<GameObject>(_npcSpawnPath))).GetComponent<BaseCharacter>();
		character.transform.position = _characterPosition;
		character.transform.rotation = _characterRotation;
		Globals.GetInstance().PlayGlobalSound(Globals.GetInstance().noticeSound, "notification");
	}
	
	public void HealRobot()
	{
		// A robot at or above max HP gets an error instead, before any scrap is taken.
		if (character.currentHP >= character.GetMaxHP())
		{
			Globals.GetInstance().PlayGlobalSound(Globals.GetInstance().errorSound, "notification");
			Globals.GetInstance().GetDungeon().hud.AddCombatMessage(character.characterName + " doesn't require any healing!");
			return;
		}
		
		if (Globals.GetInstance().GetPlayer().inventory.GetItemCount(scrap) > 0)
		{
			Globals.GetInstance().GetPlayer().inventory.RemoveItemsByPrefab(scrap, 1);
			Globals.GetInstance().GetDungeon().hud.AddCombatMessage("Removed 1 " + scrap.GetItemName() + ".");
		}
		else if (Globals.GetInstance().globalContainer.GetItemCount(scrap) > 0)
		{
			Globals.GetInstance().globalContainer.RemoveItemsByPrefab(scrap, 1);
			Globals.GetInstance().GetDungeon().hud.AddCombatMessage("Removed 1 " + scrap.GetItemName() + " from stash.");
		}
		else
		{
			Globals.GetInstance().PlayGlobalSound(Globals.GetInstance().errorSound, "notification");
			Globals.GetInstance().GetDungeon().hud.AddCombatMessage("You don't have enough " + scrap.GetItemName() + "!");
			return;
		}
		
		
		Globals.GetInstance().PlayGlobalSound(Globals.GetInstance().noticeSound, "notification");
		Globals.GetInstance().GetDungeon().hud.AddCombatMessage(character.characterName + " has been healed!");
		
		character.ModifyHealth(character.GetMaxHP());
	}
	
	public void InstallBuff(BaseBuff buff)
	{
		// Any nonzero buff level counts as installed and is rejected before scrap is taken.
		if (character.GetBuffLevel(buff) != 0)
		{
			Globals.GetInstance().PlayGlobalSound(Globals.GetInstance().errorSound, "notification");
			Globals.GetInstance().GetDungeon().hud.AddCombatMessage(character.characterName + " already has this upgrade!");
			return;
		}
		
		if (Globals.GetInstance().GetPlayer().inventory.GetItemCount(scrap) > 0)
		{
			Globals.GetInstance().GetPlayer().inventory.RemoveItemsByPrefab(scrap, 1);
			Globals.GetInstance().GetDungeon().hud.AddCombatMessage("Removed 1 " + scrap.GetItemName() + ".");
		}
		else if (Globals.GetInstance().globalContainer.GetItemCount(scrap) > 0)
		{
			Globals.GetInstance().globalContainer.RemoveItemsByPrefab(scrap, 1);
			Globals.GetInstance().GetDungeon().hud.AddCombatMessage("Removed 1 " + scrap.GetItemName() + " from stash.");
		}
		else
		{
			Globals.GetInstance().PlayGlobalSound(Globals.GetInstance().errorSound, "notification");
			Globals.GetInstance().GetDungeon().hud.AddCombatMessage("You don't have enough " + scrap.GetItemName() + "!");
			return;
		}
		
		
		Globals.GetInstance().PlayGlobalSound(Globals.GetInstance().noticeSound, "notification");
		Globals.GetInstance().GetDungeon().hud.AddCombatMessage(character.characterName + " has been upgraded with " + buff.buffName + "!");
		
		character.AddBuff(buff);
	}
	
	public void OnInteract(Player player)
	{
		PopupManager popup = Globals.GetInstance().popup;
		// A missing or dead robot gets only the build prompt.
		if (character == null || !character.IsAlive())
		{
			
			Globals.GetInstance().PlayGlobalSound(Globals.GetInstance().noticeSound, "notification");
			
			popup.BeginPopup("Robotics Lab");
			popup.AddWidget<PopupLabel>(string.Empty).SetLabel("Use 1 Scrap Metal to build a companion robot?");
			popup.AddWidget<PopupSpacer>(string.Empty);
			popup.AddWidget<PopupButton>(string.Empty).SetAlignment(TextAnchor.UpperRight).SetHotkey("Accept").SetLabel("Okay").AddCallback(delegate(PopupButton button) {
				popup.ClosePopup();
				BuildRobot();
			});
			popup.AddWidget<PopupButton>(string.Empty).SetAlignment(TextAnchor.UpperRight).SetHotkey("Cancel").SetLabel("No").AddCallback(delegate(PopupButton button) {
				popup.ClosePopup();
			});
			popup.EndPopup();
			
			return;
		}
		
		// A following robot is dismissed at once with no popup, walking back to the recorded
		// position with ResetDirection passed as the path callback.
		if (player.companions.Contains(character))
		{
			Globals.GetInstance().GetDungeon().hud.AddCombatMessage(character.characterName + " has been dismissed.");
			player.RemoveCompanion(character);
			(character as NPC).PathTo(_characterPosition, ResetDirection, false);
			Globals.GetInstance().PlayGlobalSound(Globals.GetInstance().noticeSound, "notification");
		}
		else
		{
			popup.BeginPopup("Robotics Lab");
			popup.AddWidget<PopupButton>(string.Empty).SetLabel("Activate Compandroid").AddCallback(delegate(PopupButton button) {
				Globals.GetInstance().GetDungeon().hud.AddCombatMessage(character.characterName + " is now following you!");
				player.AddCompanion(character);
				popup.ClosePopup();
				Globals.GetInstance().PlayGlobalSound(Globals.GetInstance().noticeSound, "notification");
			});
			
			popup.AddWidget<PopupButton>(string.Empty).SetLabel("Heal Compandroid " + "(1 Metal Scrap)").AddCallback(delegate(PopupButton button) {
				popup.ClosePopup();
				HealRobot();
			});
			
			// Only buffs at level 0 get an install button; each button's callback installs its own
			// buff.
			foreach (RobotUpgrade upgrade in robotUpgrades)
			{
				if (character.GetBuffLevel(upgrade.buff) == 0)
				{
					BaseBuff buff = upgrade.buff;
					popup.AddWidget<PopupButton>(string.Empty).SetLabel("Install " + buff.buffName + "(1 Metal Scrap)").AddCallback(delegate(PopupButton button) {
						popup.ClosePopup();
						InstallBuff(buff);
					});
				}
			}
			
			popup.AddWidget<PopupButton>(string.Empty).SetHotkey("Cancel").SetLabel("No").AddCallback(delegate(PopupButton button) {
				popup.ClosePopup();
			});
			popup.EndPopup();
		}
	}
	
	/// <summary>
	/// Clears the robot's direction mode and turns it to the recorded rotation, acting on character
	/// rather than the actor argument.
	/// </summary>
	public void ResetDirection(BaseCharacter actor)
	{
		(character as NPC).directionMode = BaseCharacter.AIDirectionMode.None;
		(character as NPC).SetLookDirection(_characterRotation, false);
	}
	
	public void OnTarget(Player player)
	{
	}
}
