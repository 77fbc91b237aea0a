using UnityEngine;
using Xunit;

/// <summary>
/// The character screen of the level's in-game menu: the player's attributes with their names,
/// descriptions and nicknames from the text assets, and his buffs.
/// </summary>
public class CharacterMenuTests : GameTest
{
	[Fact]
	public void F1ShowsThePlayersAttributesWithTheirNicknamesAndDescriptions()
	{
		Player player = StartLevel();
		player.GetAttribute(CharacterAttributeManager.GetInstance().GetAttributeIndex("TINKER")).currentValue = 2f;
		IngameMenu menu = Globals.GetInstance().GetDungeon().ingameMenu;
		CharacterMenu character_menu = menu.characterMenu;

		Press(KeyCode.F1, 2);
		Assert.Same(character_menu, menu.GetCurrentMenu());
		AttributeDisplay tinker = Display(character_menu, "TINKER");
		Assert.Equal("2", tinker.attributeValueLabel.text);
		Assert.Equal("Gadgeteer", tinker.attributeNicknameLabel.text);
		Assert.Equal("0", Display(character_menu, "SNEAK").attributeValueLabel.text);
		Assert.Equal("Clomper", Display(character_menu, "SNEAK").attributeNicknameLabel.text);

		// Pointing at a row describes the attribute; pointing away tells that no hangover is chosen.
		tinker.OnHover(true);
		Assert.Equal("Tinkerin'", character_menu.buffName.text);
		Assert.StartsWith("Handiness", character_menu.buffDescription.text);
		Assert.True(tinker.background.activeSelf);
		tinker.OnHover(false);
		Assert.Equal("No hangover", character_menu.buffName.text);

		// A buff that changes an attribute shows at once.
		BaseBuff handy = MakeBuff("Handy");
		handy.attributeEffects.Add(BuffAttribute.Create("TINKER", "1"));
		player.AddBuff(handy);
		Assert.Equal("3", tinker.attributeValueLabel.text);

		Press(KeyCode.F1, 2);
		Assert.Null(menu.GetCurrentMenu());
	}

	private static AttributeDisplay Display(CharacterMenu character_menu, string key)
	{
		foreach (AttributeDisplay display in character_menu.GetComponentsInChildren<AttributeDisplay>(true))
		{
			if (display.attributeKey == key)
			{
				return display;
			}
		}
		return null;
	}
}
