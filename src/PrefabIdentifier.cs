/*
 * On Awake, assigns the root of the referenced component's hierarchy back to its own parent.
 */
using UnityEngine;
 
public class PrefabIdentifier : MonoBehaviour {
	public Component component;
	
	private void Awake() {
		Transform root = component.transform.root;
		root.transform.parent = root.transform.parent;
	}
}
