/*
 * Keeps a screen-sized render texture that the main camera renders into and that a material reads
 * as "_RenderTexture". The texture is rebuilt on enable, on disable and whenever the window size
 * changes, and OnRenderImage then blits each frame through the material.
 */
using UnityEngine;

public class BlitRenderTexture : MonoBehaviour
{
	protected Vector2 _screenRes;
	public RenderTexture renderTexture;
	public Material material;
	
	public void OnEnable () {
		UpdateRenderTexture();
	}
	
	public void OnDisable () {
		UpdateRenderTexture();
	}

    public void Update()
    {
        // Compares against the size cached at the last rebuild, so the texture is rebuilt only on
        // frames where the window size changes.
        if (_screenRes.x != Screen.width || _screenRes.y != Screen.height)
        {
            UpdateRenderTexture();
        }
    }

	public void UpdateRenderTexture () {
        Debug.Log("Updating RenderTexture");
		_screenRes = new Vector2(Screen.width, Screen.height);
		if (renderTexture != null)
		{
			renderTexture.DiscardContents();
            renderTexture.Release();
			renderTexture = null;
		}

		// When the object or this component is inactive the texture stays null, so the main camera
		// renders to the screen again.
		if (gameObject.activeInHierarchy && enabled)
		{
            renderTexture = new RenderTexture(Screen.width, Screen.height, 0, RenderTextureFormat.ARGB32);
            renderTexture.Create();
        }

        // This also runs when the texture is null, which clears both the material slot and the
        // camera target.
        material.SetTexture("_RenderTexture", renderTexture);
        Camera.main.targetTexture = renderTexture;
	}

    [ImageEffectOpaque]
    public void OnRenderImage(RenderTexture source, RenderTexture destination)
    {
        Graphics.Blit(source, destination, material);
    }
}
