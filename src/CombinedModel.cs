/*
 * Rebuilds the sibling ModelCombiner from the models list at Start and, in the editor or in play
 * mode, whenever refresh is ticked; the flag clears itself, so each tick rebuilds once.
 */
using UnityEngine;
using System.Collections.Generic;

[ExecuteInEditMode]
public class CombinedModel : MonoBehaviour {
	public bool refresh;
	public List<GameObject> models;

	public void Start() {
		UpdateModel();
	}

	public void Update() {
		if( refresh ){
			refresh = false;
			UpdateModel();
		}
	}

	public void UpdateModel() {
		ModelCombiner model_combiner = GetComponent<ModelCombiner>();
		if( !model_combiner.IsInitialized() ){
			model_combiner.Initialize();
		}

		model_combiner.Reset();
		foreach( GameObject model in models ){
			model_combiner.AddModel( model );
		}
	}
}
