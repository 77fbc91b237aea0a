using System.Collections.Generic;
using UnityEngine;
using Xunit;

public class CharacterCreatorTests : GameTest
{
	/// <summary>
	/// The photobooth opens the creator on the player: the HUD hides, the Gender page's Female
	/// button asks first and changes the gender and the body on Okay, Escape steps back to the
	/// overview, and Done takes the typed name and puts the player back where the booth found him.
	/// </summary>
	[Fact]
	public void PhotoboothEditsThePlayerAndConfirmsTheGenderAndName()
	{
		Player player = StartLevel();
		Vector3 start = player.transform.position;
		GameObject room = new GameObject("Photobooth Room");
		room.transform.position = new Vector3(10f, 1f, 0f);
		GameObject booth_object = new GameObject("Photobooth");
		booth_object.SetActive(false);
		Photobooth booth = booth_object.AddComponent<Photobooth>();
		booth.photoBoothRoom = room;
		booth_object.SetActive(true);
		CharacterCreator creator = Globals.GetInstance().GetDungeon().characterCreator;
		GameObject hud = Globals.GetInstance().GetDungeon().hud.gameObject;

		booth.OnInteract(player);
		Assert.True(creator.IsActive());
		Assert.False(hud.activeSelf);
		Assert.Equal(10f, player.transform.position.x, 3);

		Click(MenuWidget<PopupButton>(creator, "Gender >"));
		Assert.Equal("Gender", creator.heading.text);
		Assert.False(player.female);
		Click(MenuWidget<RadioButton>(creator, "Female"));
		Assert.False(player.female);
		PressButton("Okay");
		Assert.True(player.female);
		Assert.True((bool)MenuWidget<RadioButton>(creator, "Female").GetValue());
		// The model is rebuilt with the race's female body.
		EngineHost.RunFrame();
		Assert.Contains(player.characterModel.modelRenderers, r => r.name == "Female Body");

		// The creator runs each frame in the level: Escape leaves the page, then the editor.
		Press(KeyCode.Escape);
		Assert.Equal(CharacterCreator.State.Root, creator.currentState);
		Assert.Equal("Overview", creator.heading.text);

		MenuWidget<PopupInputText>(creator, null).inputField.text = "  ";
		Click(MenuWidget<PopupButton>(creator, "Done"));
		Assert.True(creator.IsActive());
		PressButton("Okay");
		MenuWidget<PopupInputText>(creator, null).inputField.text = " Ada Pike ";
		Click(MenuWidget<PopupButton>(creator, "Done"));
		Assert.False(creator.IsActive());
		Assert.Equal("Ada Pike", player.characterName);
		Assert.True(hud.activeSelf);
		Assert.False(room.activeSelf);
		Assert.Equal(start.x, player.transform.position.x, 3);
	}

	/// <summary>
	/// Styles that start locked are not offered until earned: the style magazine teaches a random
	/// unlockable one and is used up, then stays when nothing is left; a topic node unlocks a
	/// quest style; the console unlocks the rest of the unlockable ones. The creator's hair page
	/// lists what is unlocked, "None" first, and picks one style per slot.
	/// </summary>
	[Fact]
	public void StylesAreUnlockedByTheItemTheTopicNodeAndTheConsole()
	{
		Player player = StartLevel();
		CustomizationManager manager = CustomizationManager.GetInstance();
		MakeStyle("Spiky", CharacterCustomization.UnlockType.Unlocked);
		MakeStyle("None", CharacterCustomization.UnlockType.Unlocked);
		CharacterCustomization mohawk = MakeStyle("Mohawk", CharacterCustomization.UnlockType.Unlockable);
		CharacterCustomization crown = MakeStyle("Crown", CharacterCustomization.UnlockType.Quest);
		CustomizationUnlockItem magazine = MakeItem<CustomizationUnlockItem>("Style Magazine");
		player.GetInventory().AddItem(magazine);
		player.GetInventory().AddItem(magazine);
		CharacterCreator creator = Globals.GetInstance().GetDungeon().characterCreator;

		Assert.Equal("Entered Character Creator.", Wenzil.Console.Console.ExecuteCommand("EnterCharacterCreator"));
		Click(MenuWidget<PopupButton>(creator, "Hair Style >"));
		Assert.Equal(new List<string> { "None", "Spiky" }, RadioLabels(creator));
		Click(MenuWidget<PopupButton>(creator, "< Back"));
		Click(MenuWidget<PopupButton>(creator, "Done"));

		player.UseItem(player.GetInventory().GetItemByPrefab(magazine));
		Assert.Equal("New style unlocked: Mohawk", LastCombatMessage());
		Assert.Contains(mohawk, manager.GetUnlockedCustomizations());
		Assert.Equal(1, player.GetInventory().GetItemByPrefab(magazine).GetCount());
		player.UseItem(player.GetInventory().GetItemByPrefab(magazine));
		Assert.Equal("There's nothing more you can learn from this.", LastCombatMessage());
		Assert.Equal(1, player.GetInventory().GetItemByPrefab(magazine).GetCount());

		Topic reward = MakeTopic("Reward");
		reward.gameObject.AddComponent<CustomizationNode>().customization = crown;
		TopicHandler handler = new GameObject("Rewards").AddComponent<TopicHandler>();
		handler.SetTopic(reward, MakeActor("Barber"), null);
		EngineHost.RunFrames(2);
		Assert.Equal("New style unlocked: Crown", LastCombatMessage());

		CharacterCustomization mullet = MakeStyle("Mullet", CharacterCustomization.UnlockType.Unlockable);
		Assert.Equal("Customizations unlocked.", Wenzil.Console.Console.ExecuteCommand("UnlockAllCustomizations"));
		Assert.Empty(manager.GetUnlockableCustomizations());

		creator.Activate(player);
		Click(MenuWidget<PopupButton>(creator, "Hair Style >"));
		Assert.Equal(new List<string> { "None", "Crown", "Mohawk", "Mullet", "Spiky" }, RadioLabels(creator));
		Click(MenuWidget<RadioButton>(creator, "Mohawk"));
		Click(MenuWidget<RadioButton>(creator, "Mullet"));
		Assert.Contains(mullet, player.characterModel.customizations);
		Assert.DoesNotContain(mohawk, player.characterModel.customizations);
		Assert.True((bool)MenuWidget<RadioButton>(creator, "Mullet").GetValue());
		Assert.False((bool)MenuWidget<RadioButton>(creator, "Mohawk").GetValue());
	}

	/// <summary>Escape on the creator's overview closes it and nothing else; in the level again it pauses.</summary>
	[Fact]
	public void EscapeClosesTheCreatorWithoutPausing()
	{
		StartLevel();
		CharacterCreator creator = Globals.GetInstance().GetDungeon().characterCreator;
		PauseMenu pauseMenu = Globals.GetInstance().pauseMenu;
		Wenzil.Console.Console.ExecuteCommand("EnterCharacterCreator");
		EngineHost.RunFrame();

		Press(KeyCode.Escape);
		Assert.False(creator.IsActive());
		Assert.False(pauseMenu.IsActive());
		Press(KeyCode.Escape);
		Assert.True(pauseMenu.IsActive());
	}

	/// <summary>A hair style registered with the manager, locked in that way.</summary>
	private static CharacterCustomization MakeStyle(string name, CharacterCustomization.UnlockType locked)
	{
		CharacterCustomization style = new GameObject(name).AddComponent<CharacterCustomization>();
		style.customizationName = name;
		style.slot = CharacterCustomization.CustomizationSlot.Hair;
		style.locked = locked;
		style.Register();
		return style;
	}

	/// <summary>The creator's widget of that type with that label (any label if null).</summary>
	private static T MenuWidget<T>(CharacterCreator creator, string label) where T : PopupWidget
	{
		foreach (PopupWidget widget in creator.menu.widgets)
		{
			if (widget is T && (label == null || WidgetLabel(widget) == label))
			{
				return (T)widget;
			}
		}
		Assert.Fail("No widget " + label);
		return null;
	}

	/// <summary>The labels of the creator's radio buttons, in order.</summary>
	private static List<string> RadioLabels(CharacterCreator creator)
	{
		List<string> labels = new List<string>();
		foreach (PopupWidget widget in creator.menu.widgets)
		{
			if (widget is RadioButton)
			{
				labels.Add(WidgetLabel(widget));
			}
		}
		return labels;
	}

	private static string WidgetLabel(PopupWidget widget)
	{
		if (widget is PopupButton)
		{
			return ((PopupButton)widget).label.text;
		}
		if (widget is RadioButton)
		{
			return ((RadioButton)widget).label.text;
		}
		return null;
	}
}
