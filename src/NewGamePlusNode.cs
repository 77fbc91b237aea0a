/*
 * Starts a new game plus. Activate saves the piggy bank's data, loads the starting level and
 * passes TransferData as the load callback. TransferData keeps chosen progress keys and the bank's
 * save data across a full reset, then adds the flags that unlock new-game-plus content.
 */
using UnityEngine;
using System.Collections.Generic;

public class NewGamePlusNode : BaseTopicNode
{
	/// <summary>
	/// Bank state captured in Activate; it stays null if no piggy bank exists in the dungeon.
	/// </summary>
	protected SaveableData _bankData;
	protected List<string> keys;

	public override void Activate(TopicHandler handler)
	{
		_bankData = null;
		Saveable bank = Globals.GetInstance().GetDungeon().GetSaveableByIdentifier("piggy_bank");
		if (bank != null)
		{
			// Serialized first so the copied data matches the bank's current contents.
			bank.SerializeData();
			_bankData = bank.data;
		}
		Globals.GetInstance().LoadLevel("Cooler 1 Exterior", TransferData, true);
		Complete();
	}

	public void TransferData()
	{
		keys = new List<string>();
		foreach (string key in Globals.GetInstance().gameKeys.Keys)
		{
			// Tutorial keys and existing ngp_ keys carry over under their own names.
			if (key.StartsWith("tutorial_") ||
				key.StartsWith("cr_tutorial_") ||
				key.StartsWith("ngp_"))
			{
				keys.Add(key);
				continue;
			}
			// Cooler upgrade keys carry over renamed; for example, cooler_a_upgrade_b becomes
			// ngp_cooler_a_upgrade_b.
			if (key.StartsWith("cooler_") && key.Contains("_upgrade_"))
			{
				keys.Add("ngp_" + key);
			}
		}
		// The keys are gathered before the reset and added back only after it.
		Globals.GetInstance().Reset(true);
		foreach (string key in keys)
		{
			Globals.GetInstance().AddKey(key);
		}
		if (_bankData != null)
		{
			// The bank data is put back into its area's save list and into the global saveData
			// entry under its identifier.
			Globals.GetInstance().GetAreaSaveData(_bankData.areaName).data.Add(_bankData);
			Globals.GetInstance().saveData[_bankData.identifierName] = _bankData;
		}
		Globals.GetInstance().AddKey("new_game_plus");
		Globals.GetInstance().AddKey("courier_run_unlocked");
		Globals.GetInstance().AddKey("unlocked_computer");
	}
}
