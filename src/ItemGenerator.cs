/*
 * Acts as a garden plot. Interacting with an empty plot opens the item select menu; clicking a
 * PlantSeedItem consumes it and records the world time. Once 3600 units of world time have passed,
 * the next interaction tries to put the current growth stage's harvest item into the player's
 * inventory, and before that it only reports that the plant is not ready.
 */
using UnityEngine;

public class ItemGenerator : MonoBehaviour, Interactable
{
    public PlantSeedItem plantedSeed;
    protected Player _player;
    /// <summary>
    /// -1 marks an empty plot; otherwise this is the worldTime at planting.
    /// </summary>
    protected double _plantTime = -1;
    public int currentGrowthStage = -1;

    public string GetInteractText(Player player)
    {
        return "Interact\nPlot";
    }

    public bool IsInteractable(Player player)
    {
        return true;
    }

    public void Update()
    {
    }

    public bool IsReady()
    {
        if (_plantTime < 0)
            return false;
        // E.g. planted at worldTime 100, the plot is ready from 3700 on.
        if (Globals.GetInstance().worldTime >= _plantTime + 3600)
            return true;
        return false;
    }

    public void OnItemClicked(Container container, BaseItem item)
    {
        plantedSeed = item.GetPrefab() as PlantSeedItem;

        if (!(item is PlantSeedItem))
            return;

        item.GetContainer().RemoveItem(item);     // Use up the item
        _plantTime = Globals.GetInstance().worldTime;

        HUD hud = Globals.GetInstance().GetDungeon().hud;
        hud.AddCombatMessage("Planted " + plantedSeed.GetItemName() + "!");

        Dungeon dungeon = Globals.GetInstance().GetDungeon();
        dungeon.ingameMenu.Deactivate();

        // Reset first so SetCurrentGrowthStage does not return early on an equal stage.
        currentGrowthStage = -1;
        SetCurrentGrowthStage(0);  
    }

    public void SetCurrentGrowthStage(int stage)
    {
        // Without a seed or with no growth stages, currentGrowthStage is left as it is.
        if (plantedSeed == null || plantedSeed.growthStages.Count == 0)
            return;

        stage = Mathf.Max(0, plantedSeed.growthStages.Count - 1);
        
        if (currentGrowthStage == stage)
            return;
        currentGrowthStage = stage;
    }

    public void OnItemSelectMenuClosed()
    {
        Dungeon dungeon = Globals.GetInstance().GetDungeon();
        dungeon.ingameMenu.itemSelect.onClose -= OnItemSelectMenuClosed;

        _player.UpdateInteractionTarget();
        _player = null;
    }

    public void OnInteract(Player player)
    {
        HUD hud = Globals.GetInstance().GetDungeon().hud;

        // An empty plot opens the seed menu, a ready plot harvests, and a growing plot reports
        // that it is not ready.
        if (_plantTime < 0)
        {
            Dungeon dungeon = Globals.GetInstance().GetDungeon();
            dungeon.ingameMenu.OpenMenu(dungeon.ingameMenu.itemSelect);
            dungeon.ingameMenu.itemSelect.heading.text = "Garden Plot";

            dungeon.ingameMenu.itemSelect.onItemClick += OnItemClicked;
            dungeon.ingameMenu.itemSelect.onClose += OnItemSelectMenuClosed;

            _player = player;
        }
        else if (IsReady())
        {
            // Only a non-null result from AddItem empties the plot; otherwise the crop stays ready
            // for another try.
            if (player.GetInventory().AddItem(plantedSeed.growthStages[currentGrowthStage].harvestItem) != null)
            {
                hud.AddCombatMessage("Harvested " + plantedSeed.growthStages[currentGrowthStage].harvestItem.GetItemName() + "!");
                _plantTime = -1;
            }
            else
            {
                hud.AddCombatMessage("Not enough room to harvest " + plantedSeed.growthStages[currentGrowthStage].harvestItem.GetItemName() + "!");
            }
        }
        else
            hud.AddCombatMessage("The " + plantedSeed.GetItemName() + " is not ready!");
    }

    public void OnTarget(Player player)
    {
    }
}
