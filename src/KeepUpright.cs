/*
 * A component whose Start and Update are both empty.
 */
using UnityEngine;

public class KeepUpright : MonoBehaviour {
    void Start () {

	}

    void Update () {

	}
}
