/*
 * Checks that InfiniteLevelType's black colour keeps the hue of its cooler tint at full saturation
 * and a brightness of 0.04, channel by channel to three decimals.
 */
using UnityEngine;
using Xunit;

public class HSBColorTests : GameTest
{
	[Fact]
	public void CoolerBlackKeepsTheTintHue()
	{
		InfiniteLevelType level_type = new GameObject("Level Type").AddComponent<InfiniteLevelType>();

		level_type.coolerTint = new Color(0f, 1f, 1f);
		AssertColor(new Color(0f, 0.04f, 0.04f), level_type.GetBlackColor());

		level_type.coolerTint = new Color(1f, 0.5f, 0f);
		// Orange (1, 0.5, 0) has a hue of 30 degrees, so at full saturation and brightness 0.04
		// green is half of red: (0.04, 0.02, 0).
		AssertColor(new Color(0.04f, 0.02f, 0f), level_type.GetBlackColor());

		// A greyish magenta: the hue is kept while saturation is pushed to full.
		level_type.coolerTint = new Color(0.8f, 0.4f, 0.6f);
		AssertColor(new Color(0.04f, 0f, 0.02f), level_type.GetBlackColor());
	}

	static void AssertColor(Color expected, Color actual)
	{
		Assert.Equal(expected.r, actual.r, 3);
		Assert.Equal(expected.g, actual.g, 3);
		Assert.Equal(expected.b, actual.b, 3);
		Assert.Equal(expected.a, actual.a, 3);
	}
}
