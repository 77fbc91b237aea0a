/*
 * Saves and restores the inventory of the Container on this saver's GameObject, wrapping
 * Container.InventorySaveData inside the saveable data.
 */
using UnityEngine;

public class ContainerSaver : Saveable {
	public class ContainerSaveData : SaveableData {
		public Container.InventorySaveData itemData;

		public override void SerializeData(Saveable saveable) {
			base.SerializeData(saveable);
			ContainerSaver saver = saveable as ContainerSaver;
			Container container = saver.gameObject.GetComponent<Container>();
			itemData = container.SerializeData();
		}
		public override void DeserializeData(Saveable saveable) {
			base.DeserializeData(saveable);
			// Saveables of other types are skipped; for a match, the container is cleared and
			// rebuilt from itemData.
			if (!(saveable is ContainerSaver)) {
				return;
			}
			ContainerSaver saver = saveable as ContainerSaver;
			Container container = saver.gameObject.GetComponent<Container>();
			itemData.DeserializeData(container);
		}
	}
	public override SaveableData CreateSaveableData() {
		return new ContainerSaveData();
	}
}
