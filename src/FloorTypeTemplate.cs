using UnityEngine;

/// <summary>
/// A shared floor setup kept as its own prefab; floors that name it as their template take its
/// values first and fall back to their own.
/// </summary>
public class FloorTypeTemplate : MonoBehaviour
{
	public FloorType floorType;
}
