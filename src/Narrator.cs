/*
 * Turns player and level events into queued voice lines and plays them one at a time with
 * captions. OnLevelInitialized subscribes the handlers to the player's events, and each handler
 * calls QueueIfAvailable, often after Interrupt, to append topic names to stateQueue. Update
 * counts nextVoice down while the world is unpaused, then pops the next topic and plays its clip.
 * The static _lastRemarkedTimes holds per-topic cooldown timestamps across Narrator instances.
 */
using UnityEngine;
using System.Collections.Generic;

public class Narrator : MonoBehaviour
{
	public VoiceSet voiceSet;
	
	protected Player _player;
	
	protected Dungeon _dungeon;
	
	protected AudioSource _voice;
	
	public List<string> stateQueue;
	
	public string playingState;
	
	public float nextVoice = 0.0f;
	
	/// <summary>
	/// Static, so cooldowns outlive one level's Narrator. It is cleared when dungeon level 1 starts
	/// and when this object is destroyed after the player has died.
	/// </summary>
	protected static Dictionary<string, float> _lastRemarkedTimes;
	
	/// <summary>
	/// Set when the player holds the "passed_out" key at level initialization. OnLevelStart then
	/// tries "room_start_wakeup" before falling back to "room_start".
	/// </summary>
	protected bool _hadPassedOut = false;
	
	protected bool _deathAnnounced = false;
	
	protected void Start()
	{
		if (!Globals.GetInstance().useNarrator)
		{
			enabled = false;
			return;
		}
		
		if (_lastRemarkedTimes == null)
			_lastRemarkedTimes = new Dictionary<string, float>();
		
		voiceSet.Precache();
		
		_dungeon = Globals.GetInstance().GetDungeon();
		_voice = GetComponent<AudioSource>();
		// Listener pause is ignored here, and Update instead pauses and resumes this source from
		// the world pause flag.
		_voice.ignoreListenerPause = true;
		_dungeon.AddLevelInitializeCallback(new Dungeon.Callback(OnLevelInitialized));
	}
	
	public void OnLevelInitialized()
	{
		_player = Globals.GetInstance().GetPlayer();
		if (_player.HasKey("passed_out"))
		{
			_hadPassedOut = true;
		}
		_player = Globals.GetInstance().GetPlayer();
		_player.onTakeDamage += new BaseCharacter.TakeDamageCallback(OnTakeDamage);
		_player.onBuffAdded += new BaseCharacter.BuffCallback(OnBuffAdded);
		_player.onItemUsed += new BaseCharacter.ItemCallback(OnItemUsed);
		_player.onTrapTriggered += new BaseCharacter.Callback(OnTrapTriggered);
		_player.GetInventory().onItemMoved += new Container.ItemMoveCallback(OnItemMoved);
		
		OnLevelStart();
	}
	
	public void OnDestroy()
	{
		if (_player != null)
		{
			_player.onTakeDamage -= new BaseCharacter.TakeDamageCallback(OnTakeDamage);
			_player.onBuffAdded -= new BaseCharacter.BuffCallback(OnBuffAdded);
			_player.onItemUsed -= new BaseCharacter.ItemCallback(OnItemUsed);
			_player.onTrapTriggered -= new BaseCharacter.Callback(OnTrapTriggered);
			_player.GetInventory().onItemMoved -= new Container.ItemMoveCallback(OnItemMoved);
			
			if (!_player.IsAlive())
			{
				_lastRemarkedTimes.Clear();
			}
			
			_player = null;
		}
	}
	
	public void OnItemMoved(BaseItem item, Container source, Container destination)
	{
		if (source == _player.GetInventory() && destination == Globals.GetInstance().courierBox)
		{
			Interrupt();
			QueueIfAvailable("item_stashed");
		}
		else if (destination == _player.GetInventory() && source == Globals.GetInstance().courierBox)
		{
			Interrupt();
			QueueIfAvailable("item_unstashed");
		}
		else if (destination == _player.GetInventory() && source != null && source.owner != null && !source.owner.IsAlive())
		{
			// Looting a dead owner's container is remarked at most once per 3600 seconds of
			// Time.time, and it interrupts current speech.
			QueueIfAvailable("loot_dead", 3600, true);
		}
	}
	
	public void OnLevelStart()
	{
		if (_dungeon.GetDungeonLevel() == 1)
		{
			_lastRemarkedTimes.Clear();
			QueueIfAvailable("intro");
			if (_player.female)
				QueueIfAvailable("waster_female");
			else
				QueueIfAvailable("waster_male");
			
			if (_dungeon.GetLevelType() is InfiniteLevelType)
			{
				// Picks the faction with the largest spawn modifier among those that have a
				// "cooler_" topic. A faction must strictly beat the best so far, which starts at
				// 0, so modifiers of 0 or less never qualify. Example: factions A 1.5, B 2.0 and C
				// 0.5, all with topics, give "cooler_b".
				string cooler_dialogue = string.Empty;
				float max_modifier = 0;
				foreach (var faction in InfiniteLevelType.spawnFactionModifiers.Keys)
				{
					if (InfiniteLevelType.spawnFactionModifiers[faction] > max_modifier)
					{
						string key = "cooler_" + faction.name.ToLower().Trim();
						if (voiceSet.HasTopic(key))
						{
							cooler_dialogue = key;
							max_modifier = InfiniteLevelType.spawnFactionModifiers[faction];
						}
					}
				}
				
				QueueIfAvailable(cooler_dialogue);
			}
		}
		else
		{
			if (_hadPassedOut)
			{
				if (!QueueIfAvailable("room_start_wakeup"))
				{
					QueueIfAvailable("room_start");
				}
			}
			else
			{
				QueueIfAvailable("room_start");
			}
			if (_dungeon.GetLevelType().variant != null)
			{
				QueueIfAvailable("room_variant");
			}
		}
	}
	
	public void OnTrapTriggered()
	{
		// Limited to one remark per 300 seconds, and skipped once the player is no longer alive.
		if (CheckTime("trap_triggered", 300) && _player.IsAlive())
		{
			Interrupt();
			QueueIfAvailable("trap_triggered");
		}
	}
	
	public void OnItemUsed(BaseItem item)
	{
		if (item.HasItemTag("food") && CheckTime("item_used_food", 180))
		{
			Interrupt();
			QueueIfAvailable("item_used_food");
		}
	}
	
	public void OnBuffAdded(BaseBuff buff)
	{
		if (buff.buffType == BaseBuff.BuffType.Hangover)
		{
			Interrupt();
			QueueIfAvailable("booze_drank");
		}
		else if (buff.buffType == BaseBuff.BuffType.Buzz)
		{
			Interrupt();
			QueueIfAvailable("flask_drank");
		}
	}
	
	public void OnTakeDamage(ArmedEntity attacker, int amount, ContextTagQuery attacker_tags, ContextTagQuery damage_tags)
	{
		// Runs once, guarded by _deathAnnounced. Level 3 or shallower adds "death_early", level 6
		// or deeper adds "death_far", and levels 4 and 5 add neither.
		if (_player.currentHP <= 0 && !_deathAnnounced)
		{
			Interrupt();
			_deathAnnounced = true;
			
			bool mentioned = false;
			if(attacker == _player)
			{
				QueueIfAvailable("suicide");
			}
			else
			{
				if (damage_tags.HasContextTag("attacker_gun"))
					mentioned = QueueIfAvailable("death_gun");
				else if (damage_tags.HasContextTag("attacker_explosion"))
					mentioned = QueueIfAvailable("death_explosion");
				else if (damage_tags.HasContextTag("attacker_melee"))
					mentioned = QueueIfAvailable("death_melee");
				
				if (!mentioned)
					QueueIfAvailable("death_general");
			}
			
			if (_dungeon.GetDungeonLevel() <= 3)
				QueueIfAvailable("death_early");
			else if (_dungeon.GetDungeonLevel() >= 6)
				QueueIfAvailable("death_far");
		}
		if (_player.IsAlive() && _player.HasContextTag("near_death"))
		{
			QueueIfAvailable("almost_dead", 30, true);
		}
	}
	
	public void Interrupt()
	{
		// Runs when anything is queued or nextVoice is zero or more. It stops the clip, empties
		// the queue and queues the "interrupt" topic if the voice set has one.
		if (stateQueue.Count > 0 || nextVoice >= 0)
		{
			nextVoice = 0;
			_voice.Stop();
			stateQueue.Clear();
			QueueIfAvailable("interrupt");
		}		
	}
	
	public bool CheckTime(string state, float required_time_since)
	{
		// Example: a topic last queued at 100 with a requirement of 300 gives a gap of 150 at time
		// 250, so this returns false.
		float temp_next_voice = 0.0f;
		if (!_lastRemarkedTimes.TryGetValue(state, out temp_next_voice))
			return true;
			
		if (Time.time - temp_next_voice < required_time_since)
			return false;
		
		return true;
	}
	
	public bool QueueIfAvailable(string state, float required_time = 0.0f, bool interrupt = false)
	{
		// The timestamp is written on every successful queue, even without a cooldown, so later
		// CheckTime calls measure from here. With interrupt set, the topic lands after the
		// "interrupt" line.
		if (voiceSet.HasTopic(state))
		{
			if (required_time > 0 && !CheckTime(state, required_time))
				return false;
			
			if (interrupt)
				Interrupt();
		
			_lastRemarkedTimes[state] = Time.time;
			stateQueue.Add(state);
			return true;
		}
		return false;
	}
	
	protected void Update()
	{
		if (_dungeon == null || !_dungeon.IsLevelInitialized())
			return;
		
		if (nextVoice > 0)
		{
			if(!Globals.GetInstance().GetWorldPaused())
			{
				_voice.UnPause();
				nextVoice -= RealTime.deltaTime;
			}
			else
			{
				_voice.Pause();
			}
		}
		
		if (stateQueue.Count > 0 && nextVoice <= 0)
		{
			playingState = stateQueue[0];
			stateQueue.RemoveAt(0);
			
			// The clip length drives both the countdown and how long the captions stay up.
			VoiceClip clip = voiceSet.GetClip(playingState);
			nextVoice = clip.clip.length;
			_voice.clip = clip.clip;
			Globals.GetInstance().captions.ShowCaptions(clip.captions, clip.clip.length);
			_voice.Play();
		}
		
		if(_player != null && _player.HasKey("seen_courier_bar") && !_player.HasKey("noted_courier_bar"))
		{
			_player.AddKey("noted_courier_bar");
			Interrupt();
			QueueIfAvailable("first_bar_entered");
		}
	}
}
