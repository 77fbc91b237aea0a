/*
 * Faces the halo toward the rendering camera and tints it with color when the main camera sees it
 * unblocked, or clear otherwise. It updates on render and on enable, and clears on disable.
 */
using UnityEngine;

public class LightHalo : MonoBehaviour {
	protected Renderer _renderer;
	public Color color = Color.white;
	public bool checkOcclusion = true;
	
	public void Awake() {
		_renderer = GetComponent<Renderer>();
	}

	public void UpdateVisibility() {
		Camera cam = Camera.current;
		if (cam == null)
		{
			cam = Camera.main;
		}

		// Any other camera gets a clear tint.
		if (cam != Globals.GetInstance().GetMainCamera().camera)
		{
			_renderer.material.SetColor("_TintColor", Color.clear);
			return;
		}

		transform.rotation = Quaternion.LookRotation(transform.position - cam.transform.position);

		// Any Linecast hit on sightLayerMask counts as occlusion.
		if ((!checkOcclusion) ||(!Physics.Linecast(cam.transform.position, transform.position, Globals.GetInstance().sightLayerMask)))
		{
			_renderer.material.SetColor("_TintColor", color);
		}
		else
		{
			_renderer.material.SetColor("_TintColor", Color.clear);
		}
	}
	
	public void OnWillRenderObject() {
		UpdateVisibility();
	}

	public void OnEnable() {
		UpdateVisibility();
	}

	public void OnDisable() {
		_renderer.material.SetColor("_TintColor", Color.clear);
	}
}
