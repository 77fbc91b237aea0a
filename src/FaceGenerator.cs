/*
 * A singleton that blends tinted texture layers and survives scene changes. GetInstance first
 * looks for a FaceGenerator already in the scene. If there is none, it creates one from the "Face
 * Generator" resource, then calls Initialize to keep it across scene loads.
 */
using UnityEngine;

public class FaceGenerator : MonoBehaviour {
	protected static FaceGenerator _instance;

	public FaceGenerator()
	{
	}

	public static FaceGenerator GetInstance (){
		if(_instance == null){
			_instance = GameObject.FindObjectOfType<FaceGenerator>();
			if(_instance == null){
				_instance = (Instantiate(Resources.Load("Face Generator")) as GameObject).GetComponent<FaceGenerator>();
			}
			if(_instance != null){
				_instance.Initialize();
			}
		}
		return _instance;
	}

	public void Initialize()
	{
		GameObject.DontDestroyOnLoad(gameObject);
	}

	public Texture2D GetTexture(Faction faction)
	{
		Texture2D texture = null;
		return texture;
	}

	/// <summary>
	/// Blends the source over the destination in place, pixel by pixel by index. Each source pixel
	/// is tinted by shade, unless ignore_white is set and the pixel is exactly white. Its alpha
	/// then sets how much it covers. For example, source (1,0,0,0.5) over opaque blue gives
	/// (0.5,0,0.5,1). The tint also multiplies alpha, and the destination needs at least as many
	/// pixels as the source.
	/// </summary>
	public void ApplyTexture(Texture2D source, Texture2D destination, Color shade, bool ignore_white = false)
	{
		Color[] s_pixels = source.GetPixels();
		Color[] d_pixels = destination.GetPixels();
		for(int i = 0; i < s_pixels.Length; ++i)
		{
			Color source_pixel = s_pixels[i];
			if(ignore_white && source_pixel == Color.white)
			{
			}
			else
			{
				source_pixel *= shade;
			}
			Color destination_pixel = d_pixels[i];
			for(int j = 0; j < 3; ++j)
			{
				destination_pixel[j] = destination_pixel[j] * (1f - source_pixel.a) + source_pixel[j] * source_pixel.a;
			}
			destination_pixel.a = Mathf.Max(source_pixel.a, destination_pixel.a);
			d_pixels[i] = destination_pixel;
		}
		destination.SetPixels(d_pixels);
		destination.Apply();
	}
}
