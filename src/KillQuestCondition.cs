/*
 * Counts kills of characters whose tags match requiredTags and keeps the running total in the
 * condition state's currentValue instead of recomputing it. RegisterState follows player changes
 * on Globals so that OnKill stays attached to whichever player is current.
 */
using System;
using UnityEngine;

public class KillQuestCondition : BaseQuestCondition 
{
	public string requiredTags = string.Empty;

	public override int GetCurrentProgress(QuestManager.QuestConditionState state)
	{
		return state.currentValue;
	}
	
	public override void RegisterState(QuestManager.QuestConditionState state)
	{
		Globals.GetInstance().onPlayerSet += this.SetPlayer;
		Globals.GetInstance().onPlayerUnset += this.UnsetPlayer;
		this.SetPlayer(Globals.GetInstance().GetPlayer());
	}
	
	public override void UnregisterState(QuestManager.QuestConditionState state)
	{
		Globals.GetInstance().onPlayerSet -= this.SetPlayer;
		Globals.GetInstance().onPlayerUnset -= this.UnsetPlayer;
		this.UnsetPlayer(Globals.GetInstance().GetPlayer());
	}
	
	public void OnKill(BaseCharacter victim, ContextTagQuery victim_tags)
	{
		if (victim_tags.HasContextTag(this.requiredTags.Split(',')))
		{
			// The state is looked up through the quest rather than passed in. The value is raised
			// before UpdateQuest so that the re-check sees the new count.
			QuestManager.QuestConditionState state = this.GetState();
			state.IncrementValue(1);
			state.UpdateQuest();
		}
	}
	
    public void SetPlayer(Player player)
    {
		Debug.Log("Set Player");
        if (player != null)
        {
            player.onKill += this.OnKill;
        }
    }
    
    public void UnsetPlayer(Player player)
    {
		Debug.Log("Unset Player");
        if (player != null)
        {
            player.onKill -= this.OnKill;
        }
    }
}
