/*
 * Fills this object's UI Text once at start with the build number and build time from Globals.
 */
using UnityEngine;

public class BuildInfoDisplay : MonoBehaviour {
    public void Start() {
        GetComponent<UnityEngine.UI.Text>().text = "WASTED Build #" + Globals.GetInstance().buildNumber + " " + Globals.GetInstance().buildTime;
    }
}
