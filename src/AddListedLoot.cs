/*
 * Applies every InventoryInitializer under a loot-list object to a container as one group, gated
 * by a single roll from the dungeon's random source.
 */
using UnityEngine;

public class AddListedLoot : InventoryInitializer
{
    public GameObject lootList;
    public float chance = 1;

    protected override void _Apply(Container container)
    {
        Roll(container);
    }

    public void Roll(Container container)
    {
        // A null container ends the roll before any random value is drawn.
        if (container == null) { return; }
        // The whole list applies only when the drawn value is below chance, so one roll decides
        // all of its initializers together.
        if (Globals.GetInstance().GetDungeonRandom().Range(0f, 1f) < chance)
        {
            // Passing true includes inactive children, and GetComponentsInChildren also returns
            // initializers on lootList itself.
            InventoryInitializer[] initializers = lootList.GetComponentsInChildren<InventoryInitializer>(true);
            foreach (InventoryInitializer initializer in initializers)
            {
                initializer.Apply(container);
            }
        }
    }
}
