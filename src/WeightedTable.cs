/*
 * Holds items with a running weight total and picks one at random in proportion to weight, using
 * the seeded source when given.
 */
using UnityEngine;
using System.Collections.Generic;

public class WeightedTable <T> where T : IWeightedItem {
	public List<T> items;

	public float weight;

	public WeightedTable() {
		items = new List<T>();
		weight = 0;
	}

	public void AddItem(T item) {
		items.Add(item);

		weight += item.GetWeight();
	}

	public void RemoveItem(T item) {
		// Subtracts the weight only if the item was present, so the total stays matched to the
		// list.
		if (items.Contains(item)) {
			items.Remove(item);

			weight -= item.GetWeight();
		}
	}

	public T GetRandom(SeededRandom seeded_random = null) {
		float totalWeight = weight;
		float value;
		if (seeded_random != null) {
			value = seeded_random.Range(0.0f, totalWeight);
		} else {
			value = UnityEngine.Random.Range(0.0f, totalWeight);
		}

		// Subtracts each weight in list order: weights 1 and 3 with a draw of 2.5 leave 1.5, then
		// -1.5, so the second item is chosen.
		foreach (T item in items) {
			float itemWeight = item.GetWeight();
			value -= itemWeight;
			if (value <= 0) {
				return item;
			}
		}

		// Reached on an empty table, giving the type's default.
		return default(T);
	}

	public int Count { get {
			return items.Count;
		} }
}
