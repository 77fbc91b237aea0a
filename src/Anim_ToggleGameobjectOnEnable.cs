/*
 * On enable, the target is set active or inactive according to state.
 */
using UnityEngine;

public class Anim_ToggleGameobjectOnEnable : MonoBehaviour {
	public GameObject target;

	public bool state;

	public void OnEnable() {
		this.target.SetActive(this.state);
	}
}
