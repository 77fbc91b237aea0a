/*
 * Projector decal that takes its own material copy, a random texture and a random size, stays for
 * life seconds, then fades its alpha to zero and destroys itself.
 */
using UnityEngine;
using System.Collections.Generic;

public class TemporaryDecal : MonoBehaviour {
	protected Projector _projector;
	protected Material _material;
	public List<Texture> textures;
	public float life = 10;
	public float minSize = 1;
	public float maxSize = 2;
	
	void Start()
	{
		_projector = GetComponentInChildren<Projector>();
		// Copying the material keeps this decal's fade and texture from changing other projectors
		// that share it.
		_material = Instantiate(_projector.material) as Material;
		_projector.material = _material;
		if(textures.Count > 0)
		{
			_material.SetTexture("_ShadowTex", Util.GetRandom(textures));
		}
		_projector.orthographicSize = Random.Range(minSize, maxSize);
	}
	
	public void Update()
	{
		if(life > 0)
		{
			life -= Time.deltaTime;
		}
		else
		{
			Color color = _material.color;
			// Moving by Time.deltaTime per frame fades alpha 1 to 0 in about one second.
			color.a = Mathf.MoveTowards(color.a, 0, Time.deltaTime);
			_material.color = color;
			if(color.a == 0)
			{
				Destroy(gameObject);
			}
		}
	}
}
