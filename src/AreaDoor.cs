/*
 * An interactable door that saves the game, plays a sound, records an exit identifier on the
 * player and loads another level. It also exposes a spawn point kept as an offset from the door.
 */
using UnityEngine;

public class AreaDoor : MonoBehaviour, Interactable
{
    public AudioClip activateSound;
    public string displayedName = "Door";
	public string identifier = string.Empty;
	public string levelName = string.Empty;
	public string exitIdentifier = string.Empty;

    // Cached, relative to transform
    public Vector3 spawnPosition = Vector3.forward;

    public virtual string GetInteractText(Player player)
    {
        return "Use\n" + displayedName;
    }

    public bool IsInteractable(Player player)
    {
        return true;
    }

    public void OnInteract(Player player)
    {
        // With an empty levelName, interacting does nothing at all.
        if(levelName != string.Empty)
        {
			
			// The save happens before the level load starts, and the exit identifier is set on the
			// player before the load as well.
			Globals.GetInstance().SaveGame();
            Globals.GetInstance().PlayGlobalSound(activateSound, "important_notification");
            player.exitIdentifier = exitIdentifier;
            Globals.GetInstance().LoadLevel(levelName, null, true);
        }
    }

    public Vector3 GetSpawnPosition()
    {
        return transform.TransformPoint(spawnPosition);
    }

    /// <summary>
    /// Draws the world-space spawn point, so it can be placed in the editor.
    /// </summary>
    public void OnDrawGizmos()
    {
        Gizmos.color = Color.blue;
        Gizmos.DrawSphere(GetSpawnPosition(), 0.5f);
    }

    public void OnTarget(Player player) { }
}
