/*
 * An interactable that any player can use at any time, with the prompt "Load Data".
 */
using UnityEngine;

public class LoadGameInteractor : MonoBehaviour, Interactable
{
	public string GetInteractText(Player player)
	{
		return "Load Data";
	}

	public bool IsInteractable(Player player)
	{
		return true;
	}

	public void OnInteract(Player player)
	{
	}

	public void OnTarget(Player player)
	{
	}
}
