using UnityEngine;

/// <summary>
/// Shows a tutorial the first time the player targets this interactable.
/// </summary>
public class TutorialOnSight : MonoBehaviour
{
	public string tutorialKey;

	public void ShowTutorial()
	{
		// Globals.ShowTutorial records the key, so it shows once.
		if (!Globals.GetInstance().HasKey(tutorialKey))
		{
			Globals.GetInstance().ShowTutorial(tutorialKey);
		}
	}
}
