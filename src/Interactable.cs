using UnityEngine;

/// <summary>
/// Something the player can aim at and use (doors, pickups, computers...). Implemented by
/// MonoBehaviours; the player finds it with GetComponentInParent(typeof(Interactable)).
/// </summary>
public interface Interactable
{
	bool IsInteractable(Player player);
	string GetInteractText(Player player);
	void OnInteract(Player player);
	void OnTarget(Player player);

	// Every implementer gets these from Component; the player uses them to find tutorial hints
	// beside the target.
	T GetComponent<T>();
	T GetComponentInParent<T>();
}
