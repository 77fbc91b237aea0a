/*
 * An elevator exit. Start spawns a minimap door marker at this object, and interacting can grant a
 * stealth achievement, advances the level counter, plays a sound and reloads the current scene.
 */
using UnityEngine;

public class FloorExitInteractor : MonoBehaviour,Interactable {
	public MinimapDoor minimapDoor;
	
	public AudioClip activateSound;
	
	public bool IsInteractable(Player player) {
		return true;
	}
	
	public void Start() {
		GameObject obj = Instantiate (Resources.Load ("Minimap Door")) as GameObject;
		minimapDoor = obj.GetComponent<MinimapDoor> ();
		
		minimapDoor.transform.parent = transform;
		Util.InitializeTransform (minimapDoor.gameObject);
		// Parented only while InitializeTransform places the marker relative to this object, then
		// detached so it stands on its own.
		minimapDoor.transform.parent = null;
		
		minimapDoor.transform.Rotate (new Vector3 (0, 90, 0));
		
		// fade it out by default
		minimapDoor.targetRenderer.material.color = new Color (0, 1, 0, 0);
	}
	
	public virtual string GetInteractText(Player player) {
		return "Open\nElevator to "+Globals.GetInstance ().GetDungeon ().GetLevelName (Globals.GetInstance ().GetDungeon ().GetDungeonLevel() + 1);
	}
	
	public void OnInteract(Player player) {
		if (Globals.GetInstance ().GetDungeon().GetLevelType().IsProcedurallyGenerated ()) {
			// The achievement needs a procedurally generated level in which enemies spawned and no
			// alerts were raised.
			if (Globals.GetInstance().GetDungeon().alerts == 0 && Globals.GetInstance().GetDungeon().spawnedEnemies) {
				Globals.GetInstance ().SetAchievement ("STEALTH");
			}
		}

		Globals.GetInstance ().level += 1;
		
		Globals.GetInstance ().PlayGlobalSound(activateSound, "important_notification");
		
		Globals.GetInstance().LoadLevel(Application.loadedLevelName, null, true);
	}
	
	public void OnTarget(Player player) {
		
	}
}
