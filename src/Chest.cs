/*
 * Fills a container with a random number of random loot items that match requiredTags, drawing
 * every roll from the dungeon random source.
 */
using UnityEngine;

public class Chest : InventoryInitializer{
	public IntRange itemCount;
	public string requiredTags;
	
	protected override void _Apply( Container container ){
		Dungeon dungeon = Object.FindObjectOfType<Dungeon>();

		int num_items = itemCount.GetRandom( Globals.GetInstance().GetDungeonRandom() );
		for( int i=0; i<num_items; i++ ){
			BaseItem item = dungeon.GetRandomItem( requiredTags );
			if( item == null ){
				continue;
			}

			// Unpooled items already in the container are skipped, so only stackable pooled items
			// can be added twice.
			if( !container.GetItemByPrefab( item ) || item.pooled ){
				int amount = Globals.GetInstance().GetDungeonRandom().Range( item.minLootAmount, item.maxLootAmount+1 );
				for( int j=0; j<amount; j++ ){
					container.AddItem( item, false );
				}
			}
		}
	}
}
