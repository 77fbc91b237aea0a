/*
 * Interactable that always offers "Save Data" and saves the game through Globals when used.
 */
using UnityEngine;

public class SaveGameInteractor : MonoBehaviour, Interactable
{
    public string GetInteractText(Player player)
    {
        return "Save Data";
    }

    public bool IsInteractable(Player player)
    {
        return true;
    }

    public void OnInteract(Player player)
    {
        Globals.GetInstance().SaveGame();
    }

    public void OnTarget(Player player)
    {
    }
}
