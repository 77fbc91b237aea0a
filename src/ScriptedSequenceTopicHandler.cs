/*
 * Topic handler for scripted sequences: hides the HUD while active and displays no dialogue text.
 */
using UnityEngine;

public class ScriptedSequenceTopicHandler : TopicHandler
{
	protected Dungeon _dungeon;

	public override void Activate()
	{
		// Hidden before base activation and shown again after base deactivation, both under the
		// same scripted_sequence key.
		Globals.GetInstance().GetDungeon().hud.Hide("scripted_sequence");
		base.Activate();
	}

	public override void Deactivate()
	{
		base.Deactivate();
		Globals.GetInstance().GetDungeon().hud.Show("scripted_sequence");
	}

	/// <summary>
	/// Empty override, so no dialogue text appears.
	/// </summary>
	public override void ShowText(string text, AudioClip clip)
	{
	}
}
