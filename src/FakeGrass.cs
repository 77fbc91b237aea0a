/*
 * Gives each grass renderer a copy of its material with _SwayAmount set from the terrain's waving
 * grass amount, or 0.5 when there is no terrain. Copies are cached by the original material, so
 * renderers that share a material also share one copy. The cache is rebuilt when an object from a
 * different scene wakes, or after a level load clears it.
 */
using UnityEngine;
using System.Collections.Generic;
using UnityEngine.SceneManagement;

public class FakeGrass : MonoBehaviour {
	public static Dictionary<Material, Material> _materialDictionary;
	protected static float _swayAmount;
	private static Scene _cacheScene;

	public FakeGrass()
	{
	}

	public void Awake()
	{
		Renderer renderer = GetComponent<Renderer>();
		if(renderer == null)
		{
			return;
		}
		if(_materialDictionary == null || _cacheScene != gameObject.scene)
		{
			_materialDictionary = new Dictionary<Material, Material>();
			_cacheScene = gameObject.scene;
			Terrain terrain = GameObject.FindObjectOfType<Terrain>();
			if(terrain != null)
			{
				_swayAmount = terrain.terrainData.wavingGrassAmount;
			}
			else
			{
				_swayAmount = 0.5f;
			}
		}
		Material replacement = null;
		if(!_materialDictionary.TryGetValue(renderer.sharedMaterial, out replacement))
		{
			replacement = new Material(renderer.sharedMaterial);
			replacement.SetFloat("_SwayAmount", _swayAmount);
			_materialDictionary[renderer.sharedMaterial] = replacement;
		}
		renderer.sharedMaterial = replacement;
	}

	public virtual void OnLevelWasLoaded(int level)
	{
		_materialDictionary = null;
	}
}
