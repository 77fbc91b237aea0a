/*
 * An empty component: Start and Update contain no code.
 */
using UnityEngine;

public class NewBehaviourScript : MonoBehaviour {


	void Start () {
	
	}
	
	void Update () {
	
	}
}
