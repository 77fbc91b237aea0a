// Stand-in for Unity's Standard Assets image effects (PostEffectsBase), not the real package: effects are always supported and draw nothing.
using UnityEngine;

public class PostEffectsBase : MonoBehaviour
{
	protected bool isSupported = true;

	public virtual bool CheckResources()
	{
		return isSupported;
	}

	/// <summary>
	/// Reuses the material when it already has the shader; a missing shader disables the effect.
	/// </summary>
	protected Material CheckShaderAndCreateMaterial(Shader s, Material m2Create)
	{
		if (s == null)
		{
			Debug.Log("Missing shader in " + ToString());
			enabled = false;
			return null;
		}
		if (m2Create != null && m2Create.shader == s)
		{
			return m2Create;
		}
		return new Material(s);
	}

	protected void ReportAutoDisable()
	{
		Debug.LogWarning("The image effect " + ToString() + " has been disabled as it's not supported on the current platform.");
	}
}
