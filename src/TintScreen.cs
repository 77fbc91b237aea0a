/*
 * Image effect that blits the camera image through a material built from tintScreenShader, feeding
 * it the toneBottom and toneTop colors. When CheckResources reports the shader unsupported, the
 * frame is copied through unchanged.
 */
using UnityEngine;

/// <summary>
/// Applies a screen tint effect using a custom shader.
/// </summary>
[ExecuteInEditMode]
public class TintScreen : PostEffectsBase
{
	private Material ccMaterial;
	public Shader tintScreenShader;
	public Color toneBottom;
	public Color toneTop;
	
	void Awake()
	{
	}
	
	public override bool CheckResources()
	{
		ccMaterial = CheckShaderAndCreateMaterial(tintScreenShader, ccMaterial);
		// ReportAutoDisable comes from PostEffectsBase and is called whenever support is missing.
		if (!isSupported)
		    ReportAutoDisable();
		return isSupported;
	}
	
	void OnRenderImage(RenderTexture source, RenderTexture destination)
	{
		if (!CheckResources())
		{
		    Graphics.Blit(source, destination);
		    return;
		}
			
		ccMaterial.SetColor("_ToneBottom", toneBottom);
		ccMaterial.SetColor("_ToneTop", toneTop);
		Graphics.Blit (source, destination, ccMaterial);
	}
}
