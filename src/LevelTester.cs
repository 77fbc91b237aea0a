using UnityEngine;

public class LevelTester : MonoBehaviour {
    // These blobs are just to make it so you can test a level without running through the whole run.
    public void Awake() {
        Room r = Util.FindAllObjectsOfType<Room>()[0];
        r.gameObject.SetActive(false);
        r.requiredDungeonTags = "";
        r.requiredFlags = "";

        LevelType lt = FindObjectOfType<LevelType>();
        lt.floorTypes[0].entranceRoom = r;
        lt.floorTypes[0].entranceRoomOnly = true;
    }
}
