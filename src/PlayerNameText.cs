using UnityEngine; 
using UnityEngine.UI;
 
public class PlayerNameText : MonoBehaviour {
	 
	// Use this for initialization 
	void Start () { 
		Text text = GetComponent<Text>();
		// Reads the name once at start, so a later rename does not show until this object starts
		// again.
		text.text = Globals.GetInstance().GetPlayer().characterName;
	}
	 
	// Update is called once per frame 
	void Update () { 
 
	} 
}
