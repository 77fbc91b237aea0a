/// <summary>
/// A screen size offered in the display options.
/// </summary>
[System.Serializable]
public class GameResolution
{
	public int width;
	public int height;

	public GameResolution()
	{
	}

	public GameResolution(int width, int height)
	{
		this.width = width;
		this.height = height;
	}
}
