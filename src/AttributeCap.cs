/// <summary>
/// Global limits for one attribute (named as in CharacterAttributeManager): every value worked out
/// for it is clamped between min and max.
/// </summary>
[System.Serializable]
public class AttributeCap
{
	public string attributeName;
	public float min;
	public float max;
}
