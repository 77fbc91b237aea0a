/*
 * Handles the game's developer-console commands: each public static method takes the typed words
 * as a string array and returns the text the console shows. Most commands read or change game
 * state through the Globals singleton. Many of them first refuse to run when the game is both in
 * infinite-Cooler mode and online. Name lookups go through SearchItemByName, which picks one best
 * match, or GetMatchedItems, which keeps every substring match; the List commands print those
 * matches as a numbered list. Macro reads a text file and sends each line back through
 * Console.ExecuteCommand, so a file can chain any of these commands.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using System.Linq;
using HutongGames.PlayMaker.Actions;
using Pathfinding;

namespace Wenzil.Console.Commands
{
	public static class WastedCommands
	{

		/// <summary>
		/// Returns the single best-named item, ranked by foundIndex: -1 means no match, 0 a
		/// contains match, 1 a starts-with match and 10 an exact match. The first exact match is
		/// final, because every later check needs a lower rank. Within the same rank a shorter name
		/// wins, and an equal length lets the later item win. For example, the query "gun" against
		/// "Shotgun", "Gun Oil" and "Gunk" returns "Gunk". If nothing matches, or the list is
		/// empty, it returns default(T).
		/// </summary>
		public static T SearchItemByName<T>(string query, List<T> items, SearchItemNameCallback<T> callback)
		{
			// Only the query is trimmed; names from the callback are lowercased but not trimmed.
			// An empty query is a prefix of every name, so the shortest name is returned.
			var text = query.Trim().ToLower();

			T foundItem = default(T);
			int foundIndex = -1;

			foreach (var item in items)
			{
				var itemName = callback(item).ToLower();
				// exact match
				if (foundIndex < 10 && itemName == text)
				{
					foundIndex = 10;
					foundItem = item;
				}

				// starts with match
				if (foundIndex <= 1 && itemName.StartsWith(text))
				{
					// The callback runs again on the current best item so its name length can be
					// compared with this one.
					if (foundIndex == 1 && foundItem != null && itemName.Length > callback(foundItem).Length)
						continue;
					foundIndex = 1;
					foundItem = item;
					continue;
				}

				// contains match
				if (foundIndex <= 0 && itemName.Contains(text))
				{
					if (foundIndex == 0 && foundItem != null && itemName.Length > callback(foundItem).Length)
						continue;
					foundIndex = 0;
					foundItem = item;
					continue;
				}

			}

			return foundItem;
		}

		/// <summary>
		/// Returns a new list, in input order, holding every item whose lowercased name contains
		/// the trimmed, lowercased query. The source list is left unchanged, and an empty query
		/// keeps every item.
		/// </summary>
		public static List<T> GetMatchedItems<T>(string query, List<T> items, SearchItemNameCallback<T> callback)
		{
			var list = new List<T>();

			var text = query.Trim().ToLower();

			foreach (var item in items)
			{
				var itemName = callback(item).ToLower();
				if (itemName.Contains(text))
				{
					list.Add(item);

					continue;
				}
			}

			return list;
		}

		/// <summary>
		/// Maps an item to the display name that the search helpers compare against.
		/// </summary>
		public delegate string SearchItemNameCallback<T>(T item);



		public static string UnlockAllCustomizations(params string[] args)
		{
			foreach (var customization in CustomizationManager.GetInstance().GetUnlockableCustomizations())
			{
				CustomizationManager.GetInstance().Unlock(customization);
			}
			return "Customizations unlocked.";
		}

		/// <summary>
		/// Puts a new world object holding the best-matching item at the player's position. Args
		/// are joined with spaces so that names of several words can be searched.
		/// </summary>
		public static string SpawnItem(params string[] args)
		{
			if (Globals.GetInstance().IsInfiniteCooler() && Globals.GetInstance().IsOnlineMode())
			{
				return "Cannot use this command in infinite Cooler.";
			}

			if (args.Length == 0)
			{
				// A call with no arguments prints the command's help text.
				return HelpCommand.Execute("SPAWNITEM");
			}


			var player = Globals.GetInstance().GetPlayer();
			if (player == null)
			{
				return "No Player found.";
			}

			var query = String.Join(" ", args);
			var foundItem = SearchItemByName(query, Globals.GetInstance().GetItems(), 
				item => item.GetItemName());
			if (foundItem != null)
			{
				// The object gets a Rigidbody and an ItemPickup that carries the found item, and
				// is then moved onto the player.
				var spawnedItem = new GameObject("Spawned Item");
				spawnedItem.gameObject.AddComponent<Rigidbody>();

				var itemPickup = spawnedItem.AddComponent<ItemPickup>();
				itemPickup.SetItem(foundItem);

				itemPickup.transform.position = Globals.GetInstance().GetPlayer().transform.position;

				
				return "Spawned " + foundItem.itemName; 

			}
			
			return "Couldn't find an item with name " + query + ".";
			
		}

		public static string Equip(params string[] args)
		{

			if (args.Length == 0)
			{
				return HelpCommand.Execute("Equip");
			}


			var player = Globals.GetInstance().GetPlayer();
			if (player == null)
			{
				return "No Player found.";
			}

			var query = String.Join(" ", args);
			// Searches only the items already in the player's inventory, not the game's full item
			// list.
			var foundItem = SearchItemByName(query, Globals.GetInstance().GetPlayer().GetInventory().GetActualItemsList(),
				item => item.GetItemName());
			if (foundItem != null)
			{


				if (foundItem is BaseEquipment)
				{
					Globals.GetInstance().GetPlayer().Equip(foundItem as BaseEquipment);
					
					return "Equipped " + foundItem.itemName;
				}
				else
				{
					// The reply for an item that can't be equipped uses the item's ToString, not
					// its name.
					return foundItem + " is not equippable.";
				}

			}

			return "Couldn't find an item with name " + query + ".";

		}

		public static string GiveItem(params string[] args)
		{
			if (Globals.GetInstance().IsInfiniteCooler() && Globals.GetInstance().IsOnlineMode())
			{
				return "Cannot use this command in infinite Cooler.";
			}
			if (args.Length == 0)
			{
				return HelpCommand.Execute("SPAWNITEM");
			}


			var player = Globals.GetInstance().GetPlayer();
			if (player == null)
			{
				return "No Player found.";
			}

			int quantity = 1;
			
			int index = 0;

			// A leading integer sets the quantity. "3 medkit" gives quantity 3 with the query
			// starting at index 1; "medkit" fails to parse, and the query starts at index 0.
			if (int.TryParse(args[0], out quantity))
			{
				index = 1;
			}
			else
			{
				// TryParse writes 0 into quantity when it fails, so the default of 1 has to be set
				// again here.
				quantity = 1;
			}

			// When the only argument is a number, the query is empty and SearchItemByName returns
			// the item with the shortest name.
			var query = String.Join(" ", args, index, args.Length-index);
			var foundItem = SearchItemByName(query, Globals.GetInstance().GetItems(),
				item => item.GetItemName());

			if (foundItem != null)
			{
				var added = 0;
				// Adds one item at a time and stops at the first failed AddItem, so the reply
				// counts only the items actually added. A quantity of zero or less adds nothing
				// and falls through to the not-enough-room message.
				for (var i = 0; i < quantity; i++)
				{
					if (!Globals.GetInstance().GetPlayer().GetInventory().AddItem(foundItem, false))
					{
						break;
					}
					added++;
				}
				if (added > 0)
				{
					return "Gave player " + added + " " + foundItem.itemName;
				}

				return "Not enough room to add item " + foundItem.itemName;

			}

			return "Couldn't find an item with name " + query + ".";

		}
		public static string GiveAllItems(params string[] args)
		{
			if (Globals.GetInstance().IsInfiniteCooler() && Globals.GetInstance().IsOnlineMode())
			{
				return "Cannot use this command in infinite Cooler.";
			}

			Globals.GetInstance().GiveAllItems();
			return "Placed all items in Stash.";
		}

		public static string ToggleHUD(params string[] args)
		{
			// Flips the active state of the dungeon HUD. With no dungeon nothing changes, but the
			// same reply is still returned.
			if (Globals.GetInstance().GetDungeon() != null) Globals.GetInstance().GetDungeon().hud.gameObject.SetActive(!Globals.GetInstance().GetDungeon().hud.gameObject.activeSelf);
			return "Toggled HUD.";
		}

		public static string GiveBuff(params string[] args)
		{
			if (Globals.GetInstance().IsInfiniteCooler() && Globals.GetInstance().IsOnlineMode())
			{
				return "Cannot use this command in infinite Cooler.";
			}
			if (args.Length == 0)
			{
				return HelpCommand.Execute("GIVEBUFF");
			}
			

			var player = Globals.GetInstance().GetPlayer();
			if (player == null)
			{
				return "No Player found.";
			}

			var query = String.Join(" ", args);
			// Matches the query against buffName across every buff in the game.
			var foundItem = SearchItemByName(query, Globals.GetInstance().gameBuffs,
				item => item.buffName);

			if (foundItem != null)
			{
				Globals.GetInstance().GetPlayer().AddBuff(foundItem);
				return "Granted " + foundItem.buffName;
			}

			return "Couldn't find a buff with name " + query + ".";

		}

		public static string Heal(params string[] args)
		{
			if (Globals.GetInstance().IsInfiniteCooler() && Globals.GetInstance().IsOnlineMode())
			{
				return "Cannot use this command in infinite Cooler.";
			}
			var player = Globals.GetInstance().GetPlayer();
			if (player == null)
			{
				return "No Player found.";
			}

			// Passes the maximum HP as the amount to ModifyHealth.
			Globals.GetInstance().GetPlayer().ModifyHealth(Globals.GetInstance().GetPlayer().GetMaxHP());
			return "Healed player.";
		}

		public static string Kill(params string[] args)
		{
			if (Globals.GetInstance().IsInfiniteCooler() && Globals.GetInstance().IsOnlineMode())
			{
				return "Cannot use this command in infinite Cooler.";
			}
			// The command is refused while the dungeon reports a controlled scene.
			if(Dungeon.isInControlledScene) {
				return "Cannot do this now.";
			}

			var player = Globals.GetInstance().GetPlayer();
			if (player == null)
			{
				return "No Player found.";
			}

			// HP is set to 1, then Weapon.ProcessHit is called with the player as its target, so
			// the kill goes through the hit-processing call instead of a direct HP write.
			Globals.GetInstance().GetPlayer().currentHP = 1;
			Weapon.ProcessHit(null, null, "-1", "0", Vector3.zero, null, null, "ignore_armor", null, null, null, false, null, Globals.GetInstance().GetPlayer(), true);

			return "Killed player.";
		}

		public static string KillTarget(params string[] args)
		{
			if (Globals.GetInstance().IsInfiniteCooler() && Globals.GetInstance().IsOnlineMode())
			{
				return "Cannot use this command in infinite Cooler.";
			}

			var player = Globals.GetInstance().GetPlayer();
			if (player == null)
			{
				return "No Player found.";
			}
	
			RaycastHit hit;
			// Casts a ray up to 100 units from the player's eyes along the look rotation applied
			// to forward, using soundLayerMask and ignoring triggers. The reply says "Killed
			// target." whether or not a character was hit.
			if (Physics.Raycast(Globals.GetInstance().GetPlayer().eyes.transform.position, Globals.GetInstance().GetPlayer().GetLookDirection() * Vector3.forward, out hit, 100f, Globals.GetInstance().soundLayerMask, QueryTriggerInteraction.Ignore))
			{
				BaseCharacter baseCharacter = BaseCharacter.GetCharacterFromCollider(hit.collider);
				if (baseCharacter != null)
				{
					baseCharacter.currentHP = 1;

					Weapon.ProcessHit(null, null, "-1", "0", Vector3.zero, null, null, "ignore_armor", null, null, null, false, null, baseCharacter, true);

				}
			}

			return "Killed target.";
		}

		public static string StartInfiniteCooler(params string[] args)
		{
			if (Globals.GetInstance().IsInfiniteCooler() && Globals.GetInstance().IsOnlineMode())
			{
				return "Cannot use this command in infinite Cooler.";
			}
			if (args.Length == 0)
			{
				// With no argument the seed override is set to -1; otherwise int.Parse throws on
				// text that is not a number.
				Globals.GetInstance().infiniteCoolerSeedOverride = -1;
			}
			else
			{
				Globals.GetInstance().infiniteCoolerSeedOverride = int.Parse(args[0]);
			}
			Globals.GetInstance().StartInfiniteCooler(false);
			return "Done.";
		}

		public static string StartHunt(params string[] args)
		{
			if (Globals.GetInstance().IsInfiniteCooler() && Globals.GetInstance().IsOnlineMode())
			{
				return "Cannot use this command in infinite Cooler.";
			}
			if (Globals.GetInstance().GetDungeon() == null)
			{
				return "No dungeon found.";
			}

			// Mathf.Min lowers the timer to at most 0.001 and never raises a value that is already
			// smaller.
			Globals.GetInstance().GetDungeon().timeUntilHunted = Mathf.Min(0.001f, Globals.GetInstance().GetDungeon().timeUntilHunted);

			return "Started hunt.";
		}

		public static string FillAmmo(params string[] args)
		{
			if (Globals.GetInstance().IsInfiniteCooler() && Globals.GetInstance().IsOnlineMode())
			{
				return "Cannot use this command in infinite Cooler.";
			}
			var player = Globals.GetInstance().GetPlayer();
			if (player == null)
			{
				return "No Player found.";
			}

			// A magazineSize of 0 is treated as a weapon with no magazine; otherwise the current
			// ammo is set to a full magazine.
			if (Globals.GetInstance().GetPlayer().GetEquippedWeapon().magazineSize == 0)
			{
				return "Equipped weapon doesn't use magazines.";
			}
			Globals.GetInstance().GetPlayer().GetEquippedWeapon().currentAmmo = Globals.GetInstance().GetPlayer().GetEquippedWeapon().magazineSize;

			return "Filled magazine.";
		}

		public static string ListItems(params string[] args)
		{
			// Copies the item list so that filtering never changes the game's own list.
			var items = new List<BaseItem>(Globals.GetInstance().GetItems());

			SearchItemNameCallback<BaseItem> callback = (item) =>
			{
				return item.itemName;
			};

			if (args.Length > 0)
			{
				items = GetMatchedItems(String.Join(" ", args), items, callback);


			}

			var text = "Found " + items.Count + " result(s): \n";
			var count = 1;
			foreach (var item in items)
			{
				// Entries are numbered from 1 and their names wrapped in italic rich-text tags.
				// The final Trim removes the trailing newline.
				text += count + " <i>" + callback(item) + "</i>\n";
				count++;
			}
			return text.Trim();

		}

		public static string StartQuest(params string[] args)
		{
			if (Globals.GetInstance().IsInfiniteCooler() && Globals.GetInstance().IsOnlineMode())
			{
				return "Cannot use this command in infinite Cooler.";
			}

			if (args.Length == 0)
			{
				return HelpCommand.Execute("STARTQUEST");
			}
			
			SearchItemNameCallback<Quest> callback = (item) =>
			{
				return item.questName;
			};

			
			var quests = new List<Quest>(QuestManager.GetInstance().quests);
			
			// Uses GetMatchedItems, not the ranked search, so the first quest in QuestManager
			// order whose name contains the query is started.
			quests = GetMatchedItems(String.Join(" ", args), quests, callback);

			if (quests.Count > 0)
			{
				QuestManager.GetInstance().StartQuest(quests[0]);

				return "Starting quest " + quests[0].questName;
			}

			return "No valid quests found,";
			
			
		}

		public static string ListQuests(params string[] args)
		{
			var items = new List<Quest>(QuestManager.GetInstance().quests);

			SearchItemNameCallback<Quest> callback = (item) =>
			{
				return item.questName;
			};

			if (args.Length > 0)
			{
				items = GetMatchedItems(String.Join(" ", args), items, callback);
			}

			var text = "Found " + items.Count + " result(s): \n";
			var count = 1;
			foreach (var item in items)
			{
				text += count + " <i>" + callback(item) + "</i>\n";
				count++;
			}
			return text.Trim();

		}


		public static string ListBuffs(params string[] args)
		{
			var items = new List<BaseBuff>(Globals.GetInstance().gameBuffs);

			SearchItemNameCallback<BaseBuff> callback = (item) =>
			{
				return item.buffName;
			};

			if (args.Length > 0)
			{
				items = GetMatchedItems(String.Join(" ", args), items, callback);
			}

			var text = "Found " + items.Count + " result(s): \n";
			var count = 1;
			foreach (var item in items)
			{
				text += count + " <i>" + callback(item) + "</i>\n";
				count++;
			}
			return text.Trim();

		}

		public static string ListFlags(params string[] args)
		{
			// Lists the keys of the gameKeys dictionary; the callback returns each key unchanged.
			var items = new List<string>(Globals.GetInstance().gameKeys.Keys);

			SearchItemNameCallback<string> callback = (item) =>
			{
				return item;
			};

			if (args.Length > 0)
			{
				items = GetMatchedItems(String.Join(" ", args), items, callback);
			}

			var text = "Found " + items.Count + " result(s): \n";
			var count = 1;
			foreach (var item in items)
			{
				text += count + " <i>" + callback(item) + "</i>\n";
				count++;
			}
			return text.Trim();

		}

		public static string HasFlag(params string[] args)
		{
			// Checks the joined arguments as one exact key, with no partial matching.
			var query = String.Join(" ", args);

			if (Globals.GetInstance().HasKey(query))
			{
				return "Value of \"" + query + "\" is <color=#00ff00>true</color>.";
			}
			else
			{
				return "Value of \"" + query + "\" is <color=#ff0000>false</color>.";
			}
		}

		public static string AddFlag(params string[] args)
		{
			if (Globals.GetInstance().IsInfiniteCooler() && Globals.GetInstance().IsOnlineMode())
			{
				return "Cannot use this command in infinite Cooler.";
			}
			var query = String.Join(" ", args);

			Globals.GetInstance().AddKey(query);

			return "Added global flag \"" + query + "\".";
		}

		public static string RemoveFlag(params string[] args)
		{
			if (Globals.GetInstance().IsInfiniteCooler() && Globals.GetInstance().IsOnlineMode())
			{
				return "Cannot use this command in infinite Cooler.";
			}
			var query = String.Join(" ", args);

			Globals.GetInstance().RemoveKey(query);

			return "Removed global flag \"" + query + "\".";
		}

		public static string Clear(params string[] args)
		{

			// Clears the console output and returns an empty string as the reply.
			Globals.GetInstance().GetConsole().ui.ClearOutput();

			return string.Empty;
		}

		public static string SetTime(params string[] args)
		{
			if (Globals.GetInstance().IsInfiniteCooler() && Globals.GetInstance().IsOnlineMode())
			{
				return "Cannot use this command in infinite Cooler.";
			}
			// Expects hour, minute and am/pm, in that order.
			if (args.Length < 3)
			{
				return HelpCommand.Execute("SETTIME");
			}
			// The modulo wraps 12 to 0, so "12 30 pm" gives 43200 + 0 + 1800 = 45000 seconds after
			// midnight, and "3 15 am" gives 10800 + 900 = 11700. Any third word other than "pm"
			// counts as am.
			int hours = (int.Parse(args[0]) % 12);// clamp
			int minutes = (int.Parse(args[1]) % 60);// clamp
			
			double dayExtra = 0;
			
			if (args[2].Trim().ToLower() == "pm")
			{
				dayExtra = 43200;
			}
			
			// The target time, in seconds of the day, is turned into an amount by
			// GetTimeUntilTimeOfDay, and that amount is passed to AdvanceTime.
			Globals.GetInstance().AdvanceTime(Globals.GetInstance().GetTimeUntilTimeOfDay(((dayExtra + (hours * 60) * 60) + (minutes * 60))));
			
			
			return "Advanced time.";
		}

		public static string EnterCooler(params string[] args)
		{
			if (Globals.GetInstance().IsInfiniteCooler() && Globals.GetInstance().IsOnlineMode())
			{
				return "Cannot use this command in infinite Cooler.";
			}
			// Expects a cooler number and a stage, with an optional seed.
			if (args.Length < 2)
			{
				return HelpCommand.Execute("ENTERCOOLER");
			}

			// The seed is applied only when there are exactly three arguments and the third one
			// parses as an integer.
			if(args.Length == 3) {
				int seed = 0;
				if(int.TryParse(args[2], out seed)) {
					Globals.GetInstance().GetDungeonRandom().SetSeed(seed);
				}
			}
			int cooler = int.Parse(args[0]);
			int stage = int.Parse(args[1]);
			
			// The game is saved before the scene is changed.
			Globals.GetInstance().SaveGame();
			
			string level = "Cooler "+cooler;
			// A stage of 0 or below loads the exterior scene and sets the stage to 1. "2 0" loads
			// "Cooler 2 Exterior" at level 1, while "2 3" loads "Cooler 2" at level 3.
			if(stage <= 0) {
				level = "Cooler "+cooler+" Exterior";
				stage = 1;
			}
			// The level is set before the scene check, so it stays changed even when the scene
			// doesn't exist.
			Globals.GetInstance().level = stage;
			
			// Loads only a scene that Unity reports as loadable.
			if (Application.CanStreamedLevelBeLoaded(level))
			{

				Globals.GetInstance().LoadLevel(level, null, true);
				return "Loading Cooler...";
			}

			return "Cooler doesn't exist.";
			
		}

		public static string LoadLevel(params string[] args)
		{
			if (Globals.GetInstance().IsInfiniteCooler() && Globals.GetInstance().IsOnlineMode())
			{
				return "Cannot use this command in infinite Cooler.";
			}
			// Saves, then loads the joined arguments as a scene name without first checking that
			// the scene exists.
			Globals.GetInstance().SaveGame();
			var level = String.Join(" ", args);
			
			Globals.GetInstance().LoadLevel(level, null, true);
			return "Loading Level...";
			
		}

		public static string Go(params string[] args)
		{
			if (Globals.GetInstance().IsInfiniteCooler() && Globals.GetInstance().IsOnlineMode())
			{
				return "Cannot use this command in infinite Cooler.";
			}
			string location = string.Empty;

			if (args.Length == 0)
			{
				return HelpCommand.Execute("GO");
			}
			// Maps a fixed keyword to a scene name. An unknown keyword returns the help text
			// before any save happens.
			location = args[0].ToLower().Trim();

			string level = string.Empty;
			if (location == "home")
			{
				level = "Home";
				
			}
			else if (location == "home_interior")
			{
				level = "Home Interior";
				
			}
			else if (location == "ony")
			{
				level = "OnyExpress";

			}
			else if (location == "ony_interior")
			{
				level = "OnyExpressInterior";
				
			}
			else if (location == "road")
			{
				level = "Road";
				
			}
			else {
				return HelpCommand.Execute("GO");
			}
			
			Globals.GetInstance().SaveGame();
			Globals.GetInstance().LoadLevel(level, null, true);
			return "Loading Level...";
			
		}

		
		public static string SetInfiniteAmmo(params string[] args)
		{
			if (Globals.GetInstance().IsInfiniteCooler() && Globals.GetInstance().IsOnlineMode())
			{
				return "Cannot use this command in infinite Cooler.";
			}
			
			// With no argument the command reports the current setting instead of changing it.
			if(args.Length < 1) {
				return "Infinite Ammo: "+Globals.GetInstance().infiniteAmmo;
			}
			
			bool val = ParseBool(args[0]);
			Globals.GetInstance().infiniteAmmo = val;
			
			return "Set Infinite Ammo to: "+val;
		}
		
		/// <summary>
		/// Unlike most commands, this one has no infinite-Cooler check.
		/// </summary>
		public static string SetHideDialogue(params string[] args)
		{
			if(args.Length < 1) {
				return "Hide Dialogue: "+Globals.GetInstance().hideAllCaptions;
			}
			
			bool val = ParseBool(args[0]);
			Globals.GetInstance().hideAllCaptions = val;
			
			return "Set Hide Dialogue to: "+val;
		}
		
		
		public static string EnterCharacterCreator(params string[] args)
		{
			if (Globals.GetInstance().IsInfiniteCooler() && Globals.GetInstance().IsOnlineMode())
			{
				return "Cannot use this command in infinite Cooler.";
			}
			var player = Globals.GetInstance().GetPlayer();
			if (player == null)
			{
				return "No Player found.";
			}
			
			var dungeon = Globals.GetInstance().GetDungeon();

			// Activates the current dungeon's character creator for the player.
			dungeon.characterCreator.Activate(Globals.GetInstance().GetPlayer());
			return "Entered Character Creator.";
		}

		public static string AdvanceRadio(params string[] args)
		{
			Globals.GetInstance().radio.NextSong();
			
			return "Playing next track on radio";	
		}

		public static string Macro(params string[] args)
		{

			// With no arguments the file name is "macro"; LoadData is given "txt" as the
			// extension.
			var file = "macro";

			if (args.Length > 0)
			{
				file = String.Join(" ", args);
			}

			var rawString = Globals.GetInstance().LoadData(file, "txt");

			// Lines are split on '\n'; the Trim that follows also removes any trailing '\r'.
			var lines = rawString.Split('\n');

			foreach (var line in lines)
			{
				var command = line;

				command = command.Trim();

				// Lines starting with "//" and blank lines are skipped.
				if (command.StartsWith("//"))
				{
					continue;
				}

				if (string.IsNullOrEmpty(command))
				{
					continue;
				}

				// Each command is echoed to the console before its result is logged.
				Console.Log(command);

				// Splits on spaces, dropping empty entries; the first token is the command name
				// and the rest are its arguments.
				var cmdArgs = command.Split(new []{' '}, StringSplitOptions.RemoveEmptyEntries);
				var name = cmdArgs[0];
				var _args = cmdArgs.Skip(1).ToArray();
				
				Console.Log(Wenzil.Console.Console.ExecuteCommand(name, _args));
			}

			return "Finished executing macro from file " + file + ".txt";
		}

		public static string EnterPhotoMode(params string[] args)
		{
			if (Globals.GetInstance().IsInfiniteCooler() && Globals.GetInstance().IsOnlineMode())
			{
				return "Cannot use this command in infinite Cooler.";
			}

			PhotoMode.EnterPhotoMode();

			return "Entered Photo Mode.";
		}

		/// <summary>
		/// Only "f", "false" and "0" become false after trimming and lowercasing; any other input,
		/// including "no", counts as true.
		/// </summary>
		public static bool ParseBool(string input)
		{
			input = input.Trim().ToLower();

			if(input == "f" || input == "false" || input == "0") return false;

			return true;
		}

	}
}
