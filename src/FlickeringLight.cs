/*
 * Flickers a Light: it stays in the !flipped state for 0.1 to 2 seconds, switches to the flipped
 * state for 0.05 to 0.1 seconds, and repeats with fresh random durations.
 */
using UnityEngine;

public class FlickeringLight : MonoBehaviour {

	protected Light _light;
	protected float totalTime;
	protected float flickerTime;
	public bool flipped;

	// Use this for initialization
	public void Awake () {
		_light = gameObject.GetComponent<Light> ();
	}
	
	// Update is called once per frame
	public void Update () {
		if (totalTime >= 0) {
			totalTime -= Time.deltaTime;
			if (totalTime <= 0.0f) {
				flickerTime = UnityEngine.Random.Range(0.05f, 0.1f);
				_light.enabled = flipped;
			}
		} else {
			flickerTime -= Time.deltaTime;
			if (flickerTime <= 0.0f){
				totalTime = UnityEngine.Random.Range(0.1f,2.0f);
				_light.enabled = !flipped;
			}
		}
	}
}
