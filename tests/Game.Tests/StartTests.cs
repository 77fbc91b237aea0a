using UnityEngine;
using Xunit;

public class StartTests : GameTest
{
	[Fact]
	public void GlobalsIsMadeOnceAndKeptAcrossLevels()
	{
		Globals globals = Globals.GetInstance();
		Application.LoadLevel("Main Menu");
		EngineHost.RunFrames(2);
		Assert.Same(globals, Globals.GetInstance());
		Assert.Equal("Main Menu", Application.loadedLevelName);
	}
}
