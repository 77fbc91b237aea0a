/*
 * Each frame, adds gravity to the velocity and raycasts along that frame's step against the orbit
 * layer mask. On a hit, it spawns the prefab at the hit point, sends Die and destroys itself.
 */
using UnityEngine;

public class FallingItemSpawner : MonoBehaviour {

	public Vector3 		velocity;
	public GameObject	spawnedPrefab;

	// Update is called once per frame
	private void Update () {

		velocity += Physics.gravity * Time.deltaTime;

		RaycastHit hit;
		Vector3 move = velocity * Time.deltaTime;

		if (Physics.Raycast (transform.position, move, out hit, move.magnitude, Globals.GetInstance ().orbitLayerMask)) {
			GameObject spawned = (GameObject)Object.Instantiate (spawnedPrefab);
			spawned.transform.position = hit.point;

			transform.position = hit.point;
			SendMessage ("Die");

			gameObject.SetActive (false);
			Destroy (gameObject);
		} else {
			transform.position += move;
		}
	}
}
