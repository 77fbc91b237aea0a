/*
 * Puts an extra item into the inventory of each killed character whose context tags match
 * requiredVictimTags. Register ties the kill handler to whichever player Globals holds, and
 * Unregister undoes it, so the two must be called as a pair.
 */
using System;
using UnityEngine;

public class AddLootQuestModifier : QuestModifier 
{
	public BaseItem item;
	public string requiredVictimTags = string.Empty;
	
	public override void Register()
	{
		Globals.GetInstance().onPlayerSet += this.SetPlayer;
		Globals.GetInstance().onPlayerUnset += this.UnsetPlayer;
		// Attaches at once to a player who is already present, because onPlayerSet only fires on
		// later changes; SetPlayer ignores null.
		this.SetPlayer(Globals.GetInstance().GetPlayer());
	}
	
	public override void Unregister()
	{
		Globals.GetInstance().onPlayerSet -= this.SetPlayer;
		Globals.GetInstance().onPlayerUnset -= this.UnsetPlayer;
		this.UnsetPlayer(Globals.GetInstance().GetPlayer());
	}
	
	public void OnKill(BaseCharacter victim, ContextTagQuery victim_tags)
	{
		if (victim_tags.HasContextTag(this.requiredVictimTags.Split(',')))
			victim.GetInventory().AddItem(this.item, false);
	}
	
    public void SetPlayer(Player player)
    {
        if (player != null)
        {
            player.onKill += this.OnKill;
        }
    }
    
    public void UnsetPlayer(Player player)
    {
        if (player != null)
        {
            player.onKill -= this.OnKill;
        }
    }
}
