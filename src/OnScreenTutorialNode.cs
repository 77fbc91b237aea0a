/*
 * Dialogue node that shows a tutorial message on the HUD and completes at once.
 */
using UnityEngine;

public class OnScreenTutorialNode : BaseTopicNode
{
    public string tutorialText;
    public override void Activate(TopicHandler handler)
    {
        base.Activate(handler);
        Globals.GetInstance().GetDungeon().hud.ShowTutorial(tutorialText);
        Complete();
    }
}
