using UnityEngine;

/// <summary>
/// Shows a tutorial the first time the player interacts with this object or anything under it.
/// Unless passThrough is set, that first interaction shows only the tutorial.
/// </summary>
public class TutorialOnInteract : MonoBehaviour
{
	public string tutorialKey;
	public bool passThrough;

	/// <summary>
	/// True when the tutorial was shown now. Globals.ShowTutorial records the key, so it shows
	/// once.
	/// </summary>
	public bool ShowTutorial()
	{
		if (Globals.GetInstance().HasKey(tutorialKey))
		{
			return false;
		}
		Globals.GetInstance().ShowTutorial(tutorialKey);
		return true;
	}
}
