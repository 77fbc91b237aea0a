using UnityEngine;

/// <summary>
/// Minimap marker of a door or exit (Resources "Minimap Door"). Its owner places it and colours
/// targetRenderer's material, e.g. green with zero alpha to start hidden.
/// </summary>
public class MinimapDoor : MonoBehaviour
{
	public Renderer targetRenderer;
}
