/*
 * Shows a popup describing the day's bar buff for the initiating player, with its name, optional
 * flavor text, description and the player's stack level. The node stays incomplete until the Close
 * button's callback runs, so the topic waits on the player.
 */
using UnityEngine;

/// <summary>
/// Displays the specific bar buff.
/// </summary>
public class BarSpecialNode : BaseTopicNode
{
	public override void Activate(TopicHandler handler)
	{
		base.Activate(handler);

		Player player = _handler.GetInitiator() as Player;
		// GetDailyBuzz uses the initiator as a Player and falls back to the global player when
		// that cast gives null.
		BaseBuff daily = BarNode.GetDailyBuzz(player);
		int dailyLevel = player.GetBuffLevel(daily);

		// Get the popup manager.
		PopupManager popupManager = Globals.GetInstance().popup;

		// Build a popup with Title and Properties.
		popupManager.BeginPopup("Today's Special");
		popupManager
			.AddWidget<PopupLabel>(string.Empty)
				.SetLabel("Today's special is:");
		popupManager
			.AddWidget<PopupSpacer>(string.Empty);
		popupManager
			.AddWidget<PopupLabel>(string.Empty)
				.SetLabel(daily.buffName);
		// The flavor text and its surrounding spacers are added only when the text is non-empty.
		if (daily.buffFlavorText != string.Empty) {
			popupManager
				.AddWidget<PopupSpacer>(string.Empty);
			popupManager
				.AddWidget<PopupLabel>(string.Empty)
					.SetLabel("\"<i>" + daily.buffFlavorText + "</i>\"");
			popupManager
				.AddWidget<PopupSpacer>(string.Empty);
		}
		popupManager
			.AddWidget<PopupLabel>(string.Empty)
				.SetLabel(daily.buffDescription);
		popupManager
			.AddWidget<PopupSpacer>(string.Empty);

		// Display how many stacks of the drink the player has.
		if (dailyLevel >= daily.maxStacks && daily.maxStacks > 0) {
			popupManager.AddWidget<PopupLabel>(string.Empty).SetLabel("You've reached the max level for this drink.");
		} else if(dailyLevel > 0) {
			if(daily.maxStacks > 0) {
				popupManager.AddWidget<PopupLabel>(string.Empty).SetLabel("You are at level " + dailyLevel + " of " + daily.maxStacks + " for this drink.");
			} else {
				popupManager.AddWidget<PopupLabel>(string.Empty).SetLabel("You are at level " + dailyLevel + " for this drink.");
			}
		}

		popupManager
			.AddWidget<PopupSpacer>(string.Empty);

		// Build a button which closes the popup.
		popupManager
			.AddWidget<PopupButton>(string.Empty)
				.SetAlignment(TextAnchor.UpperRight)
				.SetHotkey("Accept")
				.SetLabel("Close")
				.AddCallback(delegate(PopupButton button) {
					popupManager.ClosePopup();
					// Completion happens here rather than in Activate, so the topic advances only
					// after the player closes the popup.
					Complete();
					return;
				});
		popupManager.EndPopup();
	}
}
