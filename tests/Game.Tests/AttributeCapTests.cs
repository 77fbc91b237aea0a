using UnityEngine;
using Xunit;

public class AttributeCapTests : GameTest
{
	[Fact]
	public void ExpressionsSeeAttributesWithinTheirGlobalCaps()
	{
		Globals globals = Globals.GetInstance();
		globals.attributeCaps.Add(new AttributeCap { attributeName = "TINKER", min = 0f, max = 3f });
		globals.attributeCaps.Add(new AttributeCap { attributeName = "SNEAK", min = 0f, max = 5f });
		Player player = Player.CreateNewPlayer();
		SetAttribute(player, "TINKER", 10f);
		SetAttribute(player, "SNEAK", -4f);
		SetAttribute(player, "HIT", 7f);

		// A lockpick's strength: 5 * (1 + TINKER), with TINKER held at its cap of 3.
		Assert.Equal(20f, BaseEntity.EvaluateParam("5 * (1 + [TINKER])", player), 3);
		Assert.Equal(0f, BaseEntity.EvaluateParam("[SNEAK]", player), 3);
		Assert.Equal(7f, BaseEntity.EvaluateParam("[HIT]", player), 3);
		// A second function argument may start with a minus: the larger is SNEAK at its floor of 0.
		Assert.Equal(0f, BaseEntity.EvaluateParam("Max([SNEAK], -2)", player), 3);
	}

	static void SetAttribute(BaseCharacter character, string name, float value)
	{
		CharacterAttribute attribute = character.attributes.Find(a => a.attributeName == name);
		if (attribute == null)
		{
			attribute = new CharacterAttribute();
			attribute.attributeName = name;
			character.attributes.Add(attribute);
		}
		attribute.currentValue = value;
	}
}
