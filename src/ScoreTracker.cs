/*
 * Adds to the global score from player events. Start registers for level initialization and grants
 * 500 on any level beyond the first. OnLevelInitialized then subscribes to the player's hurt, kill
 * and buff events and takes a snapshot of the currency count. Damage and kills score 10 points per
 * unit, excluding the player and the Hunter. Currency gains add their difference, and Buzz or
 * Hangover buffs add 1000. OnDestroy removes the subscriptions.
 */
using UnityEngine;

public class ScoreTracker : MonoBehaviour
{
    protected Player _player;
    protected int _currencyAmount;

    private void Start()
    {
        Globals.GetInstance().GetDungeon().AddLevelInitializeCallback(this.OnLevelInitialized);

        if (Globals.GetInstance().GetDungeon().GetDungeonLevel() > 1)
        {
            Globals.GetInstance().score += 500;
        }
    }

    public void OnLevelInitialized()
    {
        this._player = Globals.GetInstance().GetPlayer();
        this._player.onHurt += this.OnDealDamage;
        this._player.onKill += this.OnEnemyKill;
        this._player.onBuffAdded += this.OnBuffAdded;
        this._currencyAmount = this._player.GetInventory().GetItemCount(Globals.GetInstance().currency);
        Globals.GetInstance().AddItemCountChangeCallback(Globals.GetInstance().currency, this.OnCurrencyChanged);
    }

    public void OnCurrencyChanged()
    {
        // Only increases score. Example: going from 40 to 55 adds 15, while dropping to 30 adds
        // nothing but makes 30 the new baseline.
        int new_amount = this._player.GetInventory().GetItemCount(Globals.GetInstance().currency);
        if (new_amount > this._currencyAmount)
        {
            Globals.GetInstance().score += new_amount - this._currencyAmount;
        }
        this._currencyAmount = new_amount;
    }

    private void OnDestroy()
    {
        if (this._player != null)
        {
            this._player.onKill -= this.OnEnemyKill;
            this._player.onHurt -= this.OnDealDamage;
            this._player.onBuffAdded -= this.OnBuffAdded;
        }

        Globals.GetInstance().RemoveItemCountChangeCallback(Globals.GetInstance().currency, this.OnCurrencyChanged);
    }

    public void OnBuffAdded(BaseBuff buff)
    {
        if (buff.buffType == BaseBuff.BuffType.Buzz)
        {
            Globals.GetInstance().score += 1000;
        }
        else if (buff.buffType == BaseBuff.BuffType.Hangover)
        {
            Globals.GetInstance().score += 1000;
        }
    }

    public void OnDealDamage(BaseCharacter victim, int amount, ContextTagQuery victim_tags)
    {
        if (Globals.GetInstance().GetDungeon().GetHunterInstance() != null &&
            victim == Globals.GetInstance().GetDungeon().GetHunterInstance())
        {
            // The Hunter doesn't count towards score.
            return;
        }

        if (victim != this._player)
        {
            // Example: 7 damage to another character adds 70.
            Globals.GetInstance().score += amount * 10;
        }
    }

    public void OnEnemyKill(BaseCharacter victim, ContextTagQuery tags)
    {
        if (Globals.GetInstance().GetDungeon().GetHunterInstance() != null &&
            victim == Globals.GetInstance().GetDungeon().GetHunterInstance())
        {
            // The Hunter doesn't count towards score.
            return;
        }

        if (victim != this._player)
        {
            // Scored from the victim's maximum HP, so a victim with 20 max HP adds 200.
            Globals.GetInstance().score += victim.GetMaxHP() * 10;
        }
    }
}
