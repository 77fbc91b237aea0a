/*
 * Deactivates the whole GameObject while its BaseCullable is culled and reactivates it when
 * unculled. A BaseCullable is added if the object has none.
 */
using UnityEngine;

public class DisableOnCull : MonoBehaviour {
	protected BaseCullable _cullable;

	public void Awake() {
		this._cullable = base.GetComponent<BaseCullable>();
		if (this._cullable == null) {
			this._cullable = base.gameObject.AddComponent<BaseCullable>();
		}
	}

	public void Start() {
		// Registration runs in Start, after Awake has made sure a cullable exists.
		this._cullable.RegisterCallbacks(this.OnBecomeCulled, this.OnBecomeUnculled);
	}

	public void OnBecomeCulled() {
		base.gameObject.SetActive(false);
	}

	public void OnBecomeUnculled() {
		base.gameObject.SetActive(true);
	}
}
