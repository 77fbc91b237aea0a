/*
 * Tests of the shared popup manager, which both tests get from the Globals singleton. The first
 * builds a notice between BeginPopup and EndPopup, checks how its widgets are laid out and
 * labelled, then holds the button's hotkey down through the engine host to close it. The second
 * opens a popup over one that is still open and reads a widget's value by its name.
 */
using UnityEngine;
using Xunit;

public class MenuTests : GameTest
{
	[Fact]
	public void PopupShowsItsWidgetsAndItsHotkeyButtonClosesIt()
	{
		Globals globals = Globals.GetInstance();
		PopupManager popup = globals.popup;
		// The button's callback captures this flag, so it turns true only if the hotkey really
		// reached the callback.
		bool closed = false;
		// As the game's notices are built (Globals.ShowPopup).
		popup.BeginPopup("Notice");
		popup.AddWidget<PopupLabel>().SetLabel("Hello");
		popup.AddWidget<PopupSpacer>();
		popup.AddWidget<PopupButton>().SetHotkey("Accept").SetLabel("Okay").AddCallback(delegate(PopupButton button)
		{
			popup.ClosePopup();
			closed = true;
		});
		popup.EndPopup();

		Assert.True(popup.IsActive());
		Assert.True(popup.gameObject.activeInHierarchy);
		Assert.Equal(3, popup.widgets.Count);
		// Stacked top-down by height: a one-line label (font 14), the spacer (8), the button.
		Assert.Equal(0f, popup.widgets[0].transform.localPosition.y);
		Assert.Equal(-14f, popup.widgets[1].transform.localPosition.y);
		// The button sits below both widgets above it: -(14 + 8) = -22.
		Assert.Equal(-22f, popup.widgets[2].transform.localPosition.y);
		Assert.Equal("Notice", popup.popupTitle.text);
		Assert.Equal("Hello", ((PopupLabel)popup.widgets[0]).label.text);
		// The "Accept" hotkey is shown by the key name KeyNameUtil gives for Return, followed by
		// ") " and the label.
		Assert.Equal(KeyNameUtil.GetKeyName(KeyCode.Return) + ") Okay", ((PopupButton)popup.widgets[2]).label.text);
		// With mouse and keyboard nothing is selected.
		Assert.Null(popup.GetSelectedWidget());

		// Frames run with no key down first, so opening the popup alone must not fire the
		// callback.
		EngineHost.RunFrames(2);
		Assert.False(closed);
		EngineHost.SetKey(KeyCode.Return, true);
		EngineHost.RunFrame();
		Assert.True(closed);
		Assert.False(popup.IsActive());
		Assert.False(popup.gameObject.activeSelf);
	}

	[Fact]
	public void NewPopupReplacesTheOpenOneAndGivesWidgetValuesByName()
	{
		PopupManager popup = Globals.GetInstance().popup;
		popup.BeginPopup("First");
		PopupLabel oldLabel = popup.AddWidget<PopupLabel>().SetLabel("Old");
		popup.EndPopup();

		popup.BeginPopup("Second");
		System.Collections.Generic.List<PopupSelector.Option> options = new System.Collections.Generic.List<PopupSelector.Option>();
		options.Add(new PopupSelector.Option("Low", 1));
		options.Add(new PopupSelector.Option("High", 2));
		popup.AddWidget<PopupSelector>().SetName("quality").SetOptions(options).SelectOptionByValue(2);
		popup.EndPopup();
		EngineHost.RunFrame();

		Assert.True(popup.IsActive());
		Assert.Equal("Second", popup.popupTitle.text);
		Assert.Single(popup.widgets);
		// Unity's overloaded == treats a destroyed component as null, so this shows the first
		// popup's label was destroyed once the frame had run.
		Assert.True(oldLabel == null);
		// The selector gives its selected option's value (2, for "High"), and a name that no
		// widget has gives null.
		Assert.Equal(2, popup.GetValue("quality"));
		Assert.Null(popup.GetValue("volume"));
	}
}
