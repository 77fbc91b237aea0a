/*
 * Sends an enemy along a path to a randomly chosen AI node of the dungeon and completes on
 * arrival, turning it to the node's rotation. While walking, it can check for a target and then
 * attack, cancel the whole sequence through the context, or complete early. Activate starts the
 * path with OnComplete as the arrival callback. Think watches the path and sight each frame.
 * Deactivate ends the path and clears the chosen node.
 */
using UnityEngine;
using System.Collections.Generic;

public class SA_MoveToNode : SpecialAttackAction
{
	/// <summary>
	/// Chooses what happens when the sight check finds a target: nothing, one forced fire update,
	/// skipping the context, or completing.
	/// </summary>
	public enum SightActions
	{
		None,
		Attack,
		Continue,
		Cancel
	}
	
	protected AINode _node;
	
	public SightActions sightAction = SightActions.None;
	public BaseCharacter.AIDirectionMode sightedDirectionMode = BaseCharacter.AIDirectionMode.None;
	protected BaseCharacter.AIDirectionMode _oldSightedDirectionMode;
	public string requiredNodeTag = string.Empty;
	
	public override void Activate()
	{
		// The list is copied so the dungeon's own node collection is not altered by the filtering
		// below.
		List<AINode> nodes = new List<AINode>(Globals.GetInstance().GetDungeon().GetAINodes());
		for(int index = 0; index < nodes.Count; ++index)
		{
			AINode node = nodes[index];
			// An empty requiredNodeTag accepts every tag. Otherwise only nodes with exactly that
			// tag stay.
			if (this.requiredNodeTag != string.Empty && node.nodeTag != this.requiredNodeTag)
			{
				nodes.Remove(node);
				// Stepping the index back after Remove keeps the next node from being skipped once
				// the list shifts down.
				index--;
				continue;
			}
			// Nodes the enemy is already standing at are dropped so the move always goes somewhere
			// new.
			if ((_context.GetOwner() as Enemy).IsAtDestination(node.transform.position))
			{
				nodes.Remove(node);
				index--;
			}
		}
		this._node = Util.GetRandom(nodes);
		
		// When no node is chosen, the action completes without starting a path.
		if (this._node == null)
        {
			Complete();
            return;
        }
		// The current direction mode is saved so Think can restore it when the sight check finds
		// no target.
		this._oldSightedDirectionMode = (this._context.GetOwner() as Enemy).directionMode;
		(_context.GetOwner() as Enemy).PathTo(this._node.transform.position, new BaseCharacter.AICallback(OnComplete));
	}
	
	public override void Think()
	{
		// The path has ended, for example after EndPath or arrival, so the action completes.
		if (!(_context.GetOwner() as Enemy).IsPathing())
		{
			Complete();
			return;
		}

		Enemy enemy = _context.GetOwner() as Enemy;
		enemy.UpdatePathToTarget();
		
		if (this.sightAction != SightActions.None)
		{
			bool hasSight = false;
			Enemy.AISightMode oldSightMode = enemy.sightMode;
			// Sight mode is forced to SpotTargetOnly for this single check and then put back,
			// leaving the enemy's own setting unchanged.
			enemy.sightMode = Enemy.AISightMode.SpotTargetOnly;
			if (enemy.UpdateSight())
				hasSight = true;
			enemy.sightMode = oldSightMode;
			
			if (hasSight)
			{
				if (enemy.GetSightTarget() != null)
				{
					if (this.sightedDirectionMode != BaseCharacter.AIDirectionMode.None)
					{
			        	enemy.directionMode = this.sightedDirectionMode;
					}
					if (this.sightAction == SightActions.Attack)
					{
						// Fire mode is enabled only for this one UpdateFire call and then
						// restored.
						Enemy.AIFireMode oldFireMode = enemy.fireMode;
						enemy.fireMode = Enemy.AIFireMode.Enabled;
						enemy.UpdateFire();
						enemy.fireMode = oldFireMode;
					}
					else if (this.sightAction == SightActions.Cancel)
					{
						// Skip is called on the context rather than Complete, so the rest of the
						// sequence is abandoned instead of continued.
						this._context.Skip();
						return;
					}
					else if (this.sightAction == SightActions.Continue)
					{
						Complete();
						return;
					}
				}
				else
				{
		        	enemy.directionMode = this._oldSightedDirectionMode;
				}
			}
		}
	}
	
	public override void Deactivate()
	{
		(this._context.GetOwner() as Enemy).EndPath(true);
		this._node = null;
	}
	
	public void OnComplete(BaseCharacter actor)
	{
		// Arrival turns the actor to face the way the node itself faces.
		actor.SetDesiredDirection(this._node.transform.rotation);
		this._node = null;
		Complete();
	}
}
