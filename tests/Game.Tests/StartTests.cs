using System;
using System.IO;
using UnityEngine;
using Xunit;

public class StartTests : GameTest
{
	/// <summary>
	/// The start as the example makes it: the title scene loads the mods of the working folder
	/// (the example mod adds the Lucky Coin), the console's commands answer by their help names,
	/// and the coin that SPAWNITEM drops keeps its physics body and goes into the player's inventory
	/// when picked up.
	/// </summary>
	[Fact]
	public void TheExampleModsItemIsSpawnedFromTheConsoleAndPickedUp()
	{
		// The working folder is the test's own; the game reads Mods/ from it.
		string mod_folder = Path.Combine("Mods", "Example Mod");
		Directory.CreateDirectory(mod_folder);
		foreach (string file in Directory.GetFiles(Path.Combine(AppContext.BaseDirectory, mod_folder)))
		{
			File.Copy(file, Path.Combine(mod_folder, Path.GetFileName(file)));
		}

		Program.Start();
		Assert.Equal("Main Menu", Application.loadedLevelName);
		Assert.Contains("Usage: SpawnItem <item name>", Wenzil.Console.Console.ExecuteCommand("SPAWNITEM"));

		Wenzil.Console.Console.ExecuteCommand("go", "home");
		for (int i = 0; i < 100 && (Globals.GetInstance().GetDungeon() == null || !Globals.GetInstance().GetDungeon().IsLevelStarted()); i++)
		{
			EngineHost.RunFrame();
		}
		Assert.Equal("Home", Application.loadedLevelName);
		Assert.True(Globals.GetInstance().GetDungeon().IsLevelStarted());
		Player player = Globals.GetInstance().GetPlayer();

		Assert.Equal("Spawned Lucky Coin", Wenzil.Console.Console.ExecuteCommand("spawnitem", "lucky", "coin"));
		EngineHost.RunFrames(3);
		ItemPickup pickup = UnityEngine.Object.FindObjectOfType<ItemPickup>();
		Assert.NotNull(pickup.GetComponent<Rigidbody>());
		pickup.OnInteract(player);
		Assert.Contains(player.GetInventory().GetItems(), item => item.GetItemName() == "Lucky Coin");
	}
}
