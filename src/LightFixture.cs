/*
 * Each frame copies the light's color into the fixture's emission color and, when a glow renderer
 * is set, into its material color.
 */
using UnityEngine;
using UnityEngine.Serialization;

public class LightFixture : MonoBehaviour
{
	[FormerlySerializedAs("renderer")]
	public MeshRenderer targetRenderer;
	public MeshRenderer glowRenderer;
	[FormerlySerializedAs("light")]
	public Light targetLight;
	public LineRenderer wireRenderer;

	void Update()
	{
		targetRenderer.material.SetColor("_EmissionColor", targetLight.color);
		if (glowRenderer != null)
		{
			glowRenderer.material.color = targetLight.color;
		}
	}
}
