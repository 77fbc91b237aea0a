using UnityEngine;

/// <summary>
/// Radial blur image effect on the main camera (hits, cutscenes, photo mode).
/// </summary>
public class RadialBlur : MonoBehaviour
{
	/// <summary>
	/// 0 is no blur; the player sets 2 on a hit and tweens it back to 0.
	/// </summary>
	public float blurStrength;
}
