/*
 * Base component whose Apply hands a container to the overridable _Apply, which does nothing here.
 */
using UnityEngine;

public class InventoryInitializer : MonoBehaviour
{
	public void Apply(Container container)
	{
		_Apply(container);
	}

	protected virtual void _Apply(Container container)
	{
	}
}
