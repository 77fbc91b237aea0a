using UnityEngine.UI;

/// <summary>
/// The menu a popup widget belongs to; widgets pass scroll input on to its scroll view.
/// </summary>
public interface IMenu
{
	ScrollRect GetScrollView();
}
