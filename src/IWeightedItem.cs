/// <summary>
/// An entry of a WeightedTable: its chance of being picked is its weight over the table's total.
/// </summary>
public interface IWeightedItem
{
	float GetWeight(bool apply_modifiers = true);
}
