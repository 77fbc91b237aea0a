/*
 * Checks that an item reads its move sound from a file on first use and keeps that clip after the
 * file is gone, and that a missing file gives no sound.
 */
using System.IO;
using UnityEngine;
using Xunit;

public class FileAssetTests : GameTest
{
	[Fact]
	public void ItemSoundsFromFilesLoadOnceAndAMissingFileGivesNone()
	{
		Globals.GetInstance();
		BaseItem item = ((GameObject)Object.Instantiate(Resources.Load("Items/Dollar"))).GetComponent<BaseItem>();
		string soundPath = Path.Combine(_dataPath, "step.wav");
		File.WriteAllBytes(soundPath, new byte[16]);
		item.moveSoundPath = soundPath;
		item.useSoundPath = Path.Combine(_dataPath, "missing.wav");

		// Moving the item plays its sound, read from the file the first time.
		item.OnMove();
		Assert.Equal("step", item.moveSound.name);
		// The path is emptied once it has been read, so the deleted file is never read again.
		Assert.Equal(string.Empty, item.moveSoundPath);
		File.Delete(soundPath);
		Assert.Same(item.moveSound, item.GetMoveSound());

		Assert.Null(item.GetUseSound());
		Assert.Equal(string.Empty, item.useSoundPath);
	}
}
