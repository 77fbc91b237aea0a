/*
 * Runs the in-game heads-up display for one player: health, weapon and ammo, interaction prompts,
 * stealth state, the current target, condition and buff lists, tutorial hints, currency pickups
 * and the hunted countdown. SetPlayer subscribes to the player's events and rebuilds the displays.
 * Most handlers update text directly, but interaction prompts are only flagged and then rebuilt
 * once in LateUpdate. Update runs the time-based parts: fades, the batched currency message, the
 * crosshair ping, the target panel timeout and the hunter timer. Named hide requests from Show and
 * Hide switch the whole HUD object on or off.
 */
using System;
using System.Collections.Generic;
using Holoville.HOTween;
using UnityEngine;
using UnityEngine.UI;

public class HUD : MonoBehaviour
{
    public UIFillBar playerHealth;
    public Text playerHealthLabel;

    public Image targetDefenseIcon;
    public GameObject targetNoDefenseIcon;
    public Sprite blockedIcon;
    public Sprite penetratedIcon;
    public Sprite partialIcon;

    public UIFillBar targetHealth;
    public Text targetHealthLabel;

    public GameObject weaponContainer;
    public Text targetName;
    public Text weaponName;
    public Text ammoName;

    public Text interactText;

    public Text tutorialText;
    public CanvasGroup tutorialGroup;
    /// <summary>
    /// Tutorial hint before control names are substituted; it is kept so the text can be rebuilt
    /// when input bindings change.
    /// </summary>
    public string rawTutorialText;
    protected bool _showTutorial;

    /// <summary>
    /// Set by player events and cleared in LateUpdate, so several changes in one frame lead to a
    /// single UpdateInteractTarget call.
    /// </summary>
    protected bool _interactTargetDirty;

    public GameObject deathTextContainer;
    public Text deathText;

    protected Player _player;
    protected BaseCharacter _target;

    /// <summary>
    /// Seconds left before the target panel hides; DisplayTarget resets it to 2 and Update counts
    /// it down.
    /// </summary>
    public float targetDisplayFadeoutTime;
    public GameObject targetDisplayContainer;

    public Text locationName;

    public AudioClip lootSound;
    public AudioClip lootMoneySound;
    public AudioClip criticalHitSound;
    public AudioClip huntedSound;
    public AudioClip huntedWarningSound;
    public AudioClip openMenuSound;
    public AudioClip closeMenuSound;
    public AudioClip enemyHitSound;
    public AudioClip enemyKillSound;

    public Text stealthText;
    /// <summary>
    /// Starts at Max so the first level that differs from it runs the label and animation setup in
    /// UpdatePlayerDisplay.
    /// </summary>
    protected Player.SneakLevel _cachedSneakLevel = Player.SneakLevel.Max;

    public Text characterName;
    public GameObject crosshair;
    public GameObject lockCursor;
    public Text lockStrengthLabel;

    public Text crosshairLabel;
    public string crosshairText = "+";
    public string crosshairPingText = "-+-";
    public float crosshairPingTime = 0.25f;

    public MessageList combatMessageList;

    /// <summary>
    /// Seconds left of the crosshair ping text; PingTarget sets it to crosshairPingTime and Update
    /// counts it down.
    /// </summary>
    public float crosshairPing;

    public HUDConditionDisplay conditionDisplayTemplate;
    public List<HUDConditionDisplay> conditionDisplays;

    public HUDBuffDisplay buffDisplayTemplate;
    public List<HUDBuffDisplay> buffDisplays;

    public HUDQuestTracker questTracker;

    public GameObject huntedIndicator;
    public Text huntedTimer;

    /// <summary>
    /// Tagged objects are found once in Awake; objects given the tag later are not toggled by the
    /// menu handlers.
    /// </summary>
    protected GameObject[] _nonEssentialElements;

    public ShakeTransform targetDamageShake;
    public ShakeTransform playerDamageShake;

    /// <summary>
    /// Last interact prompt shown, compared so the prompt animation replays only when the text
    /// changes.
    /// </summary>
    protected string _cachedInteractText;

    public HUDJournalUpdate journalUpdate;

    /// <summary>
    /// Static, so the last area shown carries across HUD instances and a repeat of the same names
    /// shows no banner.
    /// </summary>
    public static string areaName = string.Empty;
    public static string areaSubname = string.Empty;

    /// <summary>
    /// Sum of currency picked up since the last combat message; Update reports it and resets it.
    /// </summary>
    public int currencyAddedAmount;
    /// <summary>
    /// Number of loot sounds in the current batch, used to raise the pitch of each next sound.
    /// </summary>
    public int currencyLootCount;
    /// <summary>
    /// Frame of the last loot sound, which limits the sound to one per frame.
    /// </summary>
    public int currencyLootFrame;
    /// <summary>
    /// Countdown before the batched currency message; each pickup resets it to 0.25 seconds.
    /// </summary>
    protected float timeUntilCurrencyNotify;

    /// <summary>
    /// Keys of callers currently asking for the HUD to be hidden; only whether a key is present
    /// matters, and the value is not read.
    /// </summary>
    protected Dictionary<string, int> _hideRequests;

    public HUDAnimation areaNameAnimator;
    public Text areaNameText;
    public Text areaSubnameText;

    public void ShowAreaName(string area_name, string area_subname)
    {
        // When this is the same area as last shown, the banner is hidden rather than replayed.
        if (areaName == area_name && area_subname == areaSubname)
        {
            areaNameAnimator.gameObject.SetActive(false);
            return;
        }

        areaName = area_name;
        areaSubname = area_subname;

        areaSubnameText.text = area_subname;
        areaNameText.text = area_name;

        areaNameAnimator.gameObject.SetActive(true);
        areaNameAnimator.Play("Show_New_Area");

        // A handler is added on each call, but HUDAnimation clears onAnimationEnd after invoking
        // it, so the banner is hidden once at the end of this play.
        areaNameAnimator.onAnimationEnd += (() => { areaNameAnimator.gameObject.SetActive(false); });
    }

    public void NotifyCurrencyAdd(int amount)
    {
        currencyAddedAmount += amount;

        // Reset this so we flash the currency
        timeUntilCurrencyNotify = 0.25f;

        // Play a sound once per frame, raising the pitch up to a max
        if (currencyLootFrame != Time.frameCount)
        {
            currencyLootFrame = Time.frameCount;

            AudioSource source = Globals.GetInstance().PlayGlobalSound(lootMoneySound, "money_loot");
            // Pitch grows by 0.01 per sound in the batch: the first plays at 1.0, the 50th at
            // 1.49, and from the 101st on it stays at 2.0.
            source.pitch = Mathf.Min(1.0f + (((float)currencyLootCount) / 100.0f), 2.0f);

            ++currencyLootCount;
        }
    }

    public void LateUpdate()
    {
        // Rebuilds the prompt once per frame, however many events flagged it.
        if (_interactTargetDirty)
        {
            _interactTargetDirty = false;
            UpdateInteractTarget();
        }
    }

    public void Awake()
    {
        // The tagged objects must already exist in the scene; OnMenuOpened and OnMenuClosed use
        // this array.
        _nonEssentialElements = GameObject.FindGameObjectsWithTag("Non-Essential HUD Element");
        // The templates stay inactive; OnConditionAdded and OnBuffAdded clone them and activate
        // the copies.
        conditionDisplayTemplate.gameObject.SetActive(false);
        buffDisplayTemplate.gameObject.SetActive(false);
        deathTextContainer.SetActive(false);
        journalUpdate.gameObject.SetActive(false);
        _hideRequests = new Dictionary<string, int>();
        areaNameAnimator.gameObject.SetActive(false);

        questTracker.Initialize();

        // Pre-load all the audio so they don't skip when first used (don't touch)
        lootSound.LoadAudioData();
        lootMoneySound.LoadAudioData();
        criticalHitSound.LoadAudioData();
        huntedSound.LoadAudioData();
        openMenuSound.LoadAudioData();
        closeMenuSound.LoadAudioData();
        enemyHitSound.LoadAudioData();
        enemyKillSound.LoadAudioData();

        tutorialGroup.alpha = 0.0f;
        _showTutorial = false;

        // Rebuilds the tutorial hint when bindings change; OnDestroy unregisters it.
        GameInput.RegisterInputChangeCallback(UpdateTutorialText);
    }

    public void Update()
    {
        if (_showTutorial)
        {
            // Alpha moves by RealTime.deltaTime each frame, so a full fade in or out takes about
            // one second of unscaled time.
            if (tutorialGroup.alpha < 1.0f)
                tutorialGroup.alpha = Mathf.MoveTowards(tutorialGroup.alpha, 1.0f, RealTime.deltaTime);
        }
        else
        {
            if (tutorialGroup.alpha > 0.0f)
                tutorialGroup.alpha = Mathf.MoveTowards(tutorialGroup.alpha, 0.0f, RealTime.deltaTime);
        }

        // Currency flash fade
        if (timeUntilCurrencyNotify > 0)
        {
            // Each new pickup sets this back to 0.25 in NotifyCurrencyAdd, so a burst of pickups
            // gives one summed message; for example, three pickups of 5 give "Got 15 " plus the
            // currency name and "!".
            timeUntilCurrencyNotify -= RealTime.deltaTime;
            if (timeUntilCurrencyNotify <= 0)
            {
                Globals.GetInstance().GetDungeon().hud.AddCombatMessage("Got " + currencyAddedAmount + " " + Globals.GetInstance().currency.GetItemName() + "!");
                currencyAddedAmount = 0;
                currencyLootCount = 0;
            }
        }

        if (crosshairPing > 0)
        {
            crosshairLabel.text = crosshairPingText;
            crosshairPing -= RealTime.deltaTime;
        }
        else
        {
            crosshairLabel.text = crosshairText;
        }

        if (targetDisplayFadeoutTime > 0)
        {
            // Unlike the other timers here, this one uses scaled Time.deltaTime, so it stops
            // counting while Time.timeScale is zero.
            targetDisplayFadeoutTime -= Time.deltaTime;
            if (_target != null)
                UpdateTargetHealth();
            if (!targetDisplayContainer.activeSelf) targetDisplayContainer.SetActive(true);
        }
        else
        {
            if (_target != null)
            {
                // On timeout the target is dropped and its damage handler detached, so later hits
                // on it no longer shake the panel.
                _target.onTakeDamage -= OnTargetHurt;
                _target = null;
            }

            if (targetDisplayContainer.activeSelf) targetDisplayContainer.SetActive(false);
        }

        // Update if the hunter is alive and conscious
        if (Globals.GetInstance().GetDungeon().GetHunterInstance() != null && Globals.GetInstance().GetDungeon().GetHunterInstance().IsConscious())
        {
            // Only the change from hidden to shown plays the alert animation.
            if (huntedIndicator.activeSelf == false)
            {
                huntedIndicator.gameObject.SetActive(true);
                huntedIndicator.gameObject.GetComponent<HUDAnimation>().Play("Alert_Indicator");
            }

            // The timer block below runs afterwards and can switch the timer back on in the same
            // frame.
            huntedTimer.gameObject.SetActive(false);
        }
        else if (huntedIndicator.activeSelf)
        {
            huntedIndicator.gameObject.SetActive(false);
        }

        // Timer display logic
        if (Globals.GetInstance().GetDungeon().GetLevelType().GetHunter() != null && Globals.GetInstance().GetDungeon().timeUntilHunted > 0)
        {
            // Splits the seconds left into minutes, seconds and hundredths; for example, 75.37
            // gives minutes 1, seconds 15 and hundredths 37, shown as "1:15:37".
            float time_left = Mathf.Max(0.0f, Globals.GetInstance().GetDungeon().timeUntilHunted);
            int minutes = Mathf.FloorToInt(time_left / 60.0f);
            time_left %= 60.0f;
            int seconds = Mathf.FloorToInt(time_left);
            time_left %= 1.0f;

            // PadLeft(1) leaves minutes unpadded, and the cap at 99 keeps the hundredths to two
            // digits.
            huntedTimer.text = minutes.ToString().PadLeft(1, '0') + ":" + seconds.ToString().PadLeft(2, '0') + ":" + Mathf.FloorToInt(Mathf.Min(99, time_left * 100.0f)).ToString().PadLeft(2, '0');
            huntedTimer.gameObject.SetActive(true);

            // Here time_left holds only the fraction of a second. The flash speeds up as the
            // countdown drops: it cycles every 0.25 s under 10 seconds, every 0.5 s under 30 and
            // every second under 60. The lerp factor runs from 0.5 to 1.5 and Color.Lerp clamps it
            // at 1, so each cycle goes from half red to full red and holds full red for its second
            // half. Above 60 seconds the color is left as it was last set.
            if (Globals.GetInstance().GetDungeon().timeUntilHunted < 10)
                huntedTimer.color = Color.Lerp(Color.black, Color.red, (time_left % 0.25f) / 0.25f + 0.5f);
            else if (Globals.GetInstance().GetDungeon().timeUntilHunted < 30)
                huntedTimer.color = Color.Lerp(Color.black, Color.red, (time_left % 0.5f) / 0.5f + 0.5f);
            else if (Globals.GetInstance().GetDungeon().timeUntilHunted < 60)
                huntedTimer.color = Color.Lerp(Color.black, Color.red, (time_left % 1.0f) / 1.0f + 0.5f);
        }
        else
        {
            huntedTimer.gameObject.SetActive(false);
        }
    }

    public void OnMenuOpened()
    {
        // Hides each tagged non-essential element while a menu is open; OnMenuClosed turns all of
        // them back on, whatever their earlier state.
        foreach (GameObject obj in _nonEssentialElements)
        {
            obj.SetActive(false);
        }
    }

    public void OnMenuClosed()
    {
        foreach (GameObject obj in _nonEssentialElements)
        {
            obj.SetActive(true);
        }
    }

    public void UpdateInteractTarget()
    {
        if (_player == null) return;

        Interactable interactable = _player.GetInteractable();
        bool show_lock_indicator = false;

        // The prompt is chosen in order of priority: a usable interactable, then throwing a held
        // object, then reloading or switching an empty weapon, and otherwise no prompt. Each
        // prompt starts with the input icon for its action, such as the icon followed by ")
        // Throw".
        if (interactable != null && interactable.IsInteractable(_player))
        {
            interactText.text = GameInput.GetInstance().GetIcon("Interact") + ") " + interactable.GetInteractText(_player);

            // A locked door also shows the lock cursor, labeled with the door's lock level.
            if (interactable is Door && (interactable as Door).IsLocked())
            {
                show_lock_indicator = true;
                lockStrengthLabel.text = (interactable as Door).lockLevel + "";
            }
        }
        else if (_player.GetHeldRigidbody() != null)
        {
            interactText.text = GameInput.GetInstance().GetIcon("Attack") + ") Throw";
        }
        else if (_player.GetEquippedWeapon() != null && _player.GetEquippedWeapon().NeedsReload())
        {
            // When the weapon cannot reload, the prompt suggests the next weapon instead.
            if (_player.GetEquippedWeapon().CanReload())
                interactText.text = GameInput.GetInstance().GetIcon("Reload") + ") Reload weapon";
            else
                interactText.text = GameInput.GetInstance().GetIcon("Next Weapon") + ") Next weapon";
        }
        else
        {
            interactText.text = string.Empty;
        }

        // The prompt animation replays only when the text changes, so refreshing with the same
        // prompt doesn't restart it.
        if (interactText.text != string.Empty)
        {
            if (_cachedInteractText != interactText.text)
            {
                _cachedInteractText = interactText.text;
                interactText.GetComponent<HUDAnimation>().Rewind();
                interactText.GetComponent<HUDAnimation>().Play("New_Interact_Target");
            }
        }
        else
        {
            if (_cachedInteractText != string.Empty)
            {
                _cachedInteractText = string.Empty;
            }
        }

        // The lock cursor is touched only when its visibility changes; hiding it rewinds its
        // animation.
        if (show_lock_indicator != lockCursor.gameObject.activeSelf)
        {
            HUDAnimation lock_animator = lockCursor.GetComponent<HUDAnimation>();
            lockCursor.gameObject.SetActive(show_lock_indicator);
            if (!show_lock_indicator)
            {
                lock_animator.Rewind();
            }
        }
    }

    public void UpdatePlayerDisplay()
    {
        // With no player, the display keeps whatever it last showed.
        if (_player == null) return;

        UpdateName(_player);

        locationName.text = _player.GetLevel().GetLevelName();

        UpdatePlayerHealth();

        Player.SneakLevel sneak_level = _player.GetSneakLevel();

        // Label, color and animation change only when the sneak level changes. Alert, Caution and
        // Sneaking each get their own text, and any other level clears the label.
        if (sneak_level != _cachedSneakLevel)
        {
            _cachedSneakLevel = sneak_level;
            HUDAnimation stealth_animator = stealthText.GetComponent<HUDAnimation>();
            stealth_animator.Rewind();

            if (_cachedSneakLevel == Player.SneakLevel.Alert)
            {
                stealth_animator.Play("Sneak_Danger");
                stealthText.text = "DANGER!";
                stealthText.color = Globals.GetInstance().enemyColor;
            }
            else if (_cachedSneakLevel == Player.SneakLevel.Caution)
            {
                stealth_animator.Play("Sneak_Caution");
                stealthText.text = "CAUTION";
                stealthText.color = Globals.GetInstance().neutralColor;
            }
            else if (_cachedSneakLevel == Player.SneakLevel.Sneaking)
            {
                stealth_animator.Play("Sneak_Normal");
                stealthText.text = "HIDDEN";
                stealthText.color = Globals.GetInstance().friendlyColor;
            }
            else
            {
                stealth_animator.Play("Sneak_Normal");
                stealthText.text = string.Empty;
                stealthText.color = Globals.GetInstance().friendlyColor;
            }
        }

        Weapon weapon = _player.GetEquippedWeapon();

        if (weapon != null)
        {
            // There are three ammo layouts: no magazine and no ammo type shows only the name; no
            // magazine with ammo shows the pool count; a magazine shows loaded over pool, such as
            // "6/24".
            if (weapon.magazineSize <= 0 && weapon.ammo == null)
            {
                weaponName.text = weapon.GetItemName();
                ammoName.text = string.Empty;
            }
            else if (weapon.magazineSize <= 0)
            {
                weaponName.text = weapon.GetItemName();
                ammoName.text = weapon.GetAmmoPoolCount() + "";
            }
            else
            {
                weaponName.text = weapon.GetItemName();
                ammoName.text = weapon.currentAmmo + "/" + weapon.GetAmmoPoolCount();
            }
        }
        else
        {
            weaponName.text = "None\n";
            ammoName.text = string.Empty;
        }
    }

    public void OnConditionAdded(Condition condition)
    {
        // Hidden conditions get no display and no removal handler.
        if (condition.hidden) return;

        // Clones the inactive template as a sibling under the same parent, then activates the
        // clone.
        GameObject container = Util.CreateChild(conditionDisplayTemplate.gameObject, conditionDisplayTemplate.transform.parent.gameObject);
        container.gameObject.SetActive(true);

        HUDConditionDisplay display = container.GetComponent<HUDConditionDisplay>();
        display.Initialize(condition);

        conditionDisplays.Add(display);

        // The condition's own removal event later destroys this display.
        condition.onRemoved += OnConditionRemoved;

        RepositionConditionDisplays();
    }

    public void OnBuffAdded(BaseBuff buff)
    {
        // Only Buzz and Cocktail buffs are listed.
        if (buff.buffType != BaseBuff.BuffType.Buzz && buff.buffType != BaseBuff.BuffType.Cocktail)
            return;

        if (buff.hideInConditionsList)
            return;

        // A buff that is already shown just gets its label refreshed, for example when a stack is
        // added, instead of gaining a second row.
        foreach (HUDBuffDisplay condition in buffDisplays)
        {
            if (condition.GetBuff() == buff)
            {
                condition.UpdateBuffForCharacter(_player);
                return;
            }
        }

        GameObject container = Util.CreateChild(buffDisplayTemplate.gameObject, buffDisplayTemplate.transform.parent.gameObject);
        container.SetActive(true);

        HUDBuffDisplay display = container.GetComponent<HUDBuffDisplay>();
        display.Initialize(buff, _player);
        buffDisplays.Add(display);

        RepositionConditionDisplays();
    }

    public void OnBuffRemoved(BaseBuff buff)
    {
        if (buff.buffType != BaseBuff.BuffType.Buzz && buff.buffType != BaseBuff.BuffType.Cocktail)
            return;

        for (int i = 0; i < buffDisplays.Count; ++i)
        {
            HUDBuffDisplay condition = buffDisplays[i];
            if (condition.GetBuff() == buff)
            {
                // The row is destroyed only once the player has no level of the buff left;
                // otherwise its label is refreshed with the remaining level.
                if (_player.GetBuffLevel(buff) == 0)
                {
                    buffDisplays.RemoveAt(i);
                    condition.gameObject.SetActive(false);
                    // Detaching first takes the row out of the hierarchy at once, because Destroy
                    // only takes effect at the end of the frame.
                    condition.transform.parent = null;
                    Destroy(condition.gameObject);

                    RepositionConditionDisplays();
                    return;
                }

                condition.UpdateBuffForCharacter(_player);
            }
        }
    }

    /// <summary>
    /// Puts timed conditions first, ordered by ascending time left on their primary timer
    /// condition, then untimed ones by name; returning 1 when only a has no timer places a after b.
    /// </summary>
    public int SortConditions(HUDConditionDisplay a, HUDConditionDisplay b)
    {
        if (a.GetCondition().primaryTimerCondition == null && b.GetCondition().primaryTimerCondition == null)
            return a.GetCondition().conditionName.CompareTo(b.GetCondition().conditionName);

        if (a.GetCondition().primaryTimerCondition == null) return 1;
        if (b.GetCondition().primaryTimerCondition == null) return -1;
        return a.GetCondition().primaryTimerCondition.GetTimeLeft().CompareTo(b.GetCondition().primaryTimerCondition.GetTimeLeft());
    }

    public BaseCharacter GetTarget()
    {
        return _target;
    }
	
    public void RepositionConditionDisplays()
    {
        // Buff rows are stacked first in insertion order, then the sorted condition rows, each 24
        // units above the last and starting at 24; for example, two buffs and one condition sit at
        // 24, 48 and 72.
        conditionDisplays.Sort(SortConditions);
        int index = 0;
        for (int i = 0; i < buffDisplays.Count; ++i)
        {
            index++;
            buffDisplays[i].transform.localPosition = new Vector3(0.0f, 24 * index, 0.0f);
        }

        for (int i = 0; i < conditionDisplays.Count; ++i)
        {
            index++;
            conditionDisplays[i].transform.localPosition = new Vector3(0.0f, 24 * index, 0.0f);
        }
    }

    public void OnConditionRemoved(Condition condition)
    {
        for (int i = 0; i < conditionDisplays.Count; ++i)
        {
            HUDConditionDisplay display = conditionDisplays[i];
            if (display.GetCondition() == condition)
            {
                conditionDisplays.RemoveAt(i);
                display.gameObject.SetActive(false);
                display.transform.parent = null;
                Destroy(display.gameObject);
                // Steps back so the element that RemoveAt shifted into slot i is checked too,
                // which removes every display of the condition.
                --i;
            }
        }
        RepositionConditionDisplays();
    }

    public void OnPlayerHurt(ArmedEntity attacker, int amount, ContextTagQuery attacker_tags, ContextTagQuery damage_tags)
    {
        // Jolts the shake to amplitude 15 and tweens it to 0 over 0.25 s regardless of time scale;
        // killing earlier tweens first stops an older tween from also driving the amplitude.
        playerDamageShake.amplitude = 15;
        HOTween.Kill(playerDamageShake);
        HOTween.To(playerDamageShake, 0.25f, new TweenParms().Prop("amplitude", 0f).UpdateType(UpdateType.TimeScaleIndependentUpdate));
    }

    public void OnTargetHurt(ArmedEntity attacker, int amount, ContextTagQuery attacker_tags, ContextTagQuery damage_tags)
    {
        // The same jolt as in OnPlayerHurt, applied to the target panel; DisplayTarget subscribes
        // this handler and it is detached when the target changes or times out.
        targetDamageShake.amplitude = 15;
        HOTween.Kill(targetDamageShake);
        HOTween.To(targetDamageShake, 0.25f, new TweenParms().Prop("amplitude", 0f).UpdateType(UpdateType.TimeScaleIndependentUpdate));
    }

    public void OnItemUsed(BaseItem item)
    {
        UpdatePlayerDisplay();
    }

    public void SetPlayer(Player player)
    {
        // Detaches every handler from the previous player and destroys all condition and buff
        // rows, so nothing from the old player stays on screen or calls back into the HUD.
        if (_player != null)
        {
            _player.onItemUsed -= OnItemUsed;
            _player.onStatusChanged -= UpdatePlayerDisplay;
            _player.onTargetChanged -= FlagInteractTargetChange;
            _player.onStatusChanged -= FlagInteractTargetChange;
            _player.onConditionAdded -= OnConditionAdded;
            _player.onBuffAdded -= OnBuffAdded;
            _player.onBuffRemoved -= OnBuffRemoved;
            _player.onTakeDamage -= OnPlayerHurt;
            _player.onNameChanged -= UpdateName;
            foreach (HUDConditionDisplay display in conditionDisplays)
            {
                display.GetCondition().onRemoved -= OnConditionRemoved;
                Destroy(display.gameObject);
            }
            conditionDisplays.Clear();
            foreach (HUDBuffDisplay buff_display in buffDisplays)
            {
                Destroy(buff_display.gameObject);
            }
            buffDisplays.Clear();
        }

        _player = player;

        if (_player != null)
        {
            _player.onItemUsed += OnItemUsed;
            _player.onNameChanged += UpdateName;
            _player.onStatusChanged += UpdatePlayerDisplay;
            _player.onTargetChanged += FlagInteractTargetChange;
            // onStatusChanged drives both the immediate status refresh and the deferred prompt
            // rebuild.
            _player.onStatusChanged += FlagInteractTargetChange;
            _player.onConditionAdded += OnConditionAdded;
            _player.onBuffAdded += OnBuffAdded;
            _player.onBuffRemoved += OnBuffRemoved;
            _player.onTakeDamage += OnPlayerHurt;

            // Replays the player's current conditions and buffs through the same handlers used for
            // later additions.
            foreach (Condition condition in _player.GetConditions())
            {
                OnConditionAdded(condition);
            }

            // Loops over a copy of the buff keys rather than over the player's dictionary itself.
            List<BaseBuff> buffs = new List<BaseBuff>(_player.GetBuffs().Keys);
            foreach (BaseBuff buff in buffs)
            {
                OnBuffAdded(buff);
            }
        }

        // These calls also run when player is null; both updates then return early, and only the
        // health trail is reset.
        UpdatePlayerDisplay();
        UpdateInteractTarget();
        playerHealth.ResetTrail();
    }

    public void FlagInteractTargetChange()
    {
        _interactTargetDirty = true;
    }

    public void OnEnable()
    {
        // Paired with OnDisable so prompt icons follow binding changes only while the HUD is
        // active; the prompt is rebuilt at once because changes made while disabled were missed.
        GameInput.RegisterInputChangeCallback(UpdateInteractTarget);
        UpdateInteractTarget();
    }

    public void OnDisable()
    {
        GameInput.UnregisterInputChangeCallback(UpdateInteractTarget);
    }

    public void OnDestroy()
    {
        GameInput.UnregisterInputChangeCallback(UpdateTutorialText);
        // Passing null unsubscribes from the player and destroys the display rows.
        SetPlayer(null);
    }

    public void UpdateTutorialText()
    {
        tutorialText.text = GameInput.GetInstance().GetControlText(rawTutorialText);
    }

    public void ShowTutorial(string text)
    {
        // Resetting alpha makes every new hint fade in from invisible, even if one was already
        // showing.
        tutorialGroup.alpha = 0;
        rawTutorialText = text;
        _showTutorial = true;
        UpdateTutorialText();
    }

    public void HideTutorial()
    {
        // Update fades the group out; the text stays until the next ShowTutorial.
        _showTutorial = false;
    }

    public void PingTarget(BaseCharacter target)
    {
        // Flashes the crosshair and shows how armor handled the target's last damage: the
        // no-defense icon, or the defense icon with the partial, penetrated or otherwise blocked
        // sprite.
        crosshairPing = crosshairPingTime;
        if (target.lastDamageArmorState == BaseCharacter.DamageArmorState.NoDefense)
        {
            targetNoDefenseIcon.gameObject.SetActive(true);
            targetDefenseIcon.gameObject.SetActive(false);
        }
        else
        {
            targetNoDefenseIcon.gameObject.SetActive(false);
            targetDefenseIcon.gameObject.SetActive(true);

            if (target.lastDamageArmorState == BaseCharacter.DamageArmorState.Partial)
            {
                targetDefenseIcon.sprite = partialIcon;
            }
            else if (target.lastDamageArmorState == BaseCharacter.DamageArmorState.Penetrated)
            {
                targetDefenseIcon.sprite = penetratedIcon;
            }
            else
            {
                targetDefenseIcon.sprite = blockedIcon;
            }
        }

    }

    public void DisplayTarget(BaseCharacter target)
    {
        // Mannequins never appear in the target panel.
        if (target is Mannequin) return;

        // This block runs only when the target changes. It detaches the old damage handler, stops
        // the shake, restarts the panel from transparent with its intro animation, and colors the
        // name by relationship, checking friend before enemy.
        if (_target != target)
        {
            targetNoDefenseIcon.gameObject.SetActive(true);
            targetDefenseIcon.gameObject.SetActive(false);

            if (_target != null)
                _target.onTakeDamage -= OnTargetHurt;

            targetDamageShake.amplitude = 0;
            HOTween.Kill(targetDamageShake);
            targetDisplayContainer.GetComponent<CanvasGroup>().alpha = 0.0f;
            HUDAnimation targetDisplayAnimator = targetDisplayContainer.GetComponent<HUDAnimation>();
            targetDisplayAnimator.Rewind();
            targetDisplayAnimator.Play("New_Target");

            targetHealth.ResetTrail();

            _target = target;
            _target.onTakeDamage += OnTargetHurt;

            if (_target.IsFriend(_player))
            {
                targetName.color = Globals.GetInstance().friendlyColor;
            }
            else if (_target.IsEnemy(_player))
            {
                targetName.color = Globals.GetInstance().enemyColor;
            }
            else
            {
                targetName.color = Globals.GetInstance().neutralColor;
            }

            targetName.text = _target.characterName;
        }

        // Every call, even for the same target, restarts the two-second display time and refreshes
        // health.
        targetDisplayFadeoutTime = 2.0f;
        UpdateTargetHealth();
    }

    public void UpdateTargetHealth()
    {
        // Needs a non-null target; Update calls this only while one is set.
        targetHealth.fillAmount = _target.GetHealthRatio();
        targetHealthLabel.text = _target.currentHP + "/" + _target.GetMaxHP();
    }

    public void UpdateName(BaseCharacter character)
    {
        characterName.text = character.characterName;
    }

    public void UpdatePlayerHealth()
    {
        playerHealth.fillAmount = _player.GetHealthRatio();
        playerHealthLabel.text = _player.currentHP + "/" + _player.GetMaxHP();
    }

    public void AddCombatMessage(string message_text)
    {
        combatMessageList.AddMessage(message_text);
    }

    public void BudgeLock()
    {
        // Restarts the lock cursor's budge animation from the beginning on each call.
        HUDAnimation lock_animator = lockCursor.GetComponent<HUDAnimation>();

        lock_animator.Rewind();
        lock_animator.Play("Lock_Budge");
    }

    public void Show(string key)
    {
        // Removing a key that isn't there does nothing. The HUD reappears only when no other key
        // still holds it hidden; for example, after Hide("a"), Hide("b") and Show("a"), it stays
        // hidden until Show("b").
        _hideRequests.Remove(key);
        UpdateHide();
    }

    public void Hide(string key)
    {
        // Repeating Hide with the same key counts once, so a single Show with that key undoes it.
        _hideRequests[key] = 1;
        UpdateHide();
    }

    public void UpdateHide()
    {
        if (_hideRequests.Count > 0)
        {
            // Deactivating the object also stops Update and fires OnDisable, which unregisters the
            // prompt input callback.
            gameObject.SetActive(false);
        }
        else
        {
            gameObject.SetActive(true);
        }
    }
}
