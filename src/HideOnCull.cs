using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// Turns off every renderer in the hierarchy, and this component, while culled, and turns them back
/// on when unculled. The GameObject itself stays active.
/// </summary>
public class HideOnCull : MonoBehaviour {
	public List<Renderer> renderers;

	protected BaseCullable _cullable;

	public void Start() {
		// Renderers are gathered once here, replacing any list assigned in the inspector;
		// renderers added later are not toggled.
		this.renderers = new List<Renderer>(base.GetComponentsInChildren<Renderer>());

		this._cullable = base.GetComponent<BaseCullable>();
		if (this._cullable == null) {
			this._cullable = base.gameObject.AddComponent<BaseCullable>();
		}

		this._cullable.RegisterCallbacks(this.OnBecomeCulled, this.OnBecomeUnculled);
	}

	public void OnBecomeCulled() {
		foreach (Renderer renderer in this.renderers) {
			renderer.enabled = false;
		}
		
		base.enabled = false;
	}

	public void OnBecomeUnculled() {
		foreach (Renderer renderer in this.renderers) {
			renderer.enabled = true;
		}
		
		base.enabled = true;
	}
}
