using UnityEngine;

public class ChangeMusicTopicNode : BaseTopicNode {

	public AudioClip music;
	
	public override void Activate(TopicHandler handler)
	{
		base.Activate(handler);

		// Change level music
		Globals.GetInstance().GetDungeon().SetLevelMusic(music);

		// Advances the handler directly instead of calling Complete, so the handler moves on as
		// soon as the music is set.
		_handler.NextNode();
	}
	
}
