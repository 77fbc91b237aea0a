/*
 * When play starts, replaces a placeholder with a real copy of its prefab. The copy is parented
 * under the placeholder at zero local offset and keeps the prefab's own rotation and scale.
 * Placeholders nested inside the copy are then baked in turn.
 */
using UnityEngine; 
 
[ExecuteInEditMode]
public class PrefabInstance : MonoBehaviour {
	public GameObject prefab;
	
	public static void BakeInstance(PrefabInstance instance) { 
		if (instance.prefab == null || !instance.enabled) { 
			return; 
		}
		
		// Disabling the instance and clearing prefab mark it as baked, so a second call returns
		// early.
		instance.enabled = false;
		GameObject prefab_instance = Instantiate(instance.prefab) as GameObject;
		
		Quaternion rotation = prefab_instance.transform.localRotation;
		Vector3 scale = prefab_instance.transform.localScale;
		
		Util.SetLayerRecursively(prefab_instance, LayerMask.NameToLayer("Default"), instance.gameObject.layer);
		Util.SetTagRecursively(prefab_instance, "Untagged", instance.gameObject.tag);
		
		prefab_instance.transform.parent = instance.transform;
		prefab_instance.transform.localPosition = Vector3.zero;
		prefab_instance.transform.localScale = scale;
		prefab_instance.transform.localRotation = rotation;
		
		instance.prefab = null;
		
		foreach (PrefabInstance prefab in prefab_instance.GetComponentsInChildren<PrefabInstance>()) { 
			BakeInstance(prefab); 
		} 	
	}
	
	public void Awake () {
		if (Application.isPlaying) {
			BakeInstance(this);
		}
	}
}
