using UnityEngine;

/// <summary>
/// Drink "rolling" logic.
/// </summary>
public class BarNode : BaseTopicNode
{
	// The base buff for rolling the cocktail.
	public BaseBuff baseCocktailBuff;

	public BaseBuff strongAttack;
	public BaseBuff normalAttack;
	public BaseBuff weakAttack;
	
	public BaseBuff strongDefense;
	public BaseBuff normalDefense;
	public BaseBuff weakDefense;
	
	public BaseBuff shootBuff;
	public BaseBuff hitBuff;
	public BaseBuff oblitBuff;
	public BaseBuff tinkerBuff;
	public BaseBuff sneakBuff;
	public BaseBuff allBuff;
	
	/// <summary>
	/// Set only while Activate runs, because AddBuff and AddDailyEffect read it.
	/// </summary>
	public Player initiator;

	// Determine which drink the player gets.
	public override void Activate(TopicHandler handler)
	{
		base.Activate(handler);
		
		// Player only.
		initiator = _handler.GetInitiator() as Player;
		if(initiator != null)
		{
			// Apply base buff to selcted character.
			initiator.AddBuff(baseCocktailBuff);
			
			// Apply drink flavors.
			if(initiator.HasKey("cocktail_attack") == true)
			{
				// Player wants an attack drink.
				if(initiator.HasKey("cocktail_secondary") == true)
				{
					AddBuff(weakAttack);
					// A secondary drink adds a weak buff plus the daily buzz.
					AddDailyEffect();
				}
				else if(initiator.HasKey("cocktail_split") == true)
				{
					AddBuff(normalAttack);
					AddBuff(weakDefense);
				}
				else if(initiator.HasKey("cocktail_strong") == true)
				{
					AddBuff(strongAttack);
				}
			}
			else if(initiator.HasKey("cocktail_defense") == true)
			{
				// Player wants a defense drink.
				if(initiator.HasKey("cocktail_secondary") == true)
				{
					AddBuff(weakDefense);
					AddDailyEffect();
				}
				else if(initiator.HasKey("cocktail_split") == true)
				{
					AddBuff(normalDefense);
					AddBuff(weakAttack);
				}
				else if(initiator.HasKey("cocktail_strong") == true)
				{
					AddBuff(strongDefense);
				}
			}
			
			// Clear the adjectives out due to message pump double-checking.
			initiator.RemoveKey("cocktail_attack");
			initiator.RemoveKey("cocktail_defense");
			initiator.RemoveKey("cocktail_split");
			initiator.RemoveKey("cocktail_secondary");
			initiator.RemoveKey("cocktail_strong");
			
			// Choose the master buff effect.
			if(initiator.HasKey("cocktail_shoot") == true)
			{
				AddBuff(shootBuff);
			}
			else if(initiator.HasKey("cocktail_hit") == true)
			{
				AddBuff(hitBuff);
			}
			else if(initiator.HasKey("cocktail_oblit") == true)
			{
				AddBuff(oblitBuff);
			}
			else if(initiator.HasKey("cocktail_tinker") == true)
			{
				AddBuff(tinkerBuff);
			}
			else if(initiator.HasKey("cocktail_sneak") == true)
			{
				AddBuff(sneakBuff);
			}
			else if(initiator.HasKey("cocktail_all") == true)
			{
				AddBuff(allBuff);
			}
			
			// Clear the masters out due to message pump double-checking.
			initiator.RemoveKey("cocktail_shoot");
			initiator.RemoveKey("cocktail_hit");
			initiator.RemoveKey("cocktail_oblit");
			initiator.RemoveKey("cocktail_tinker");
			initiator.RemoveKey("cocktail_sneak");
			initiator.RemoveKey("cocktail_all");
		}
		// Cleared so the reference does not outlive this activation.
		initiator = null;
		Complete();
	}
	
	/// <summary>
	/// Announces the buff in the combat log before adding it to the initiator.
	/// </summary>
	public void AddBuff(BaseBuff buff)
	{
		Globals.GetInstance().GetDungeon().hud.AddCombatMessage("Gained effect: " + buff.buffName);
		initiator.AddBuff(buff);
	}
	
	/// <summary>
	/// Returns the same buzz all day for a given player. An absent player falls back to the global
	/// player.
	/// </summary>
	public static BaseBuff GetDailyBuzz(Player player = null)
	{
		if(player == null)
		{
			player = Globals.GetInstance().GetPlayer();
		}
		// The global random seed is saved and restored so other random use is unaffected.
		int seedCache = Random.seed;
		// The seed is the world-day index. For example, world time 172800 divided by 86400 gives
		// seed 2.
		Random.seed = Mathf.FloorToInt((float)(Globals.GetInstance().GetWorldTime() / 86400d));
		BaseBuff buff = Globals.GetInstance().GetDungeon().GetLevelBuzz(player);
		Random.seed = seedCache;
		return buff;
	}
	
	// Look up the daily buzz the user gets and apply it to them.
	public void AddDailyEffect()
	{
		BaseBuff buff = GetDailyBuzz(initiator);
		// No buff is added when the level has no buzz.
		if(buff != null)
		{
			initiator.AddBuff(buff);
		}
	}
}
