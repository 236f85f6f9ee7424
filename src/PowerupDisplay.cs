/*
 * Shows the player's powerup count in the HUD and keeps it in step with UserInfo, counting
 * increases up after a delay and showing drops at once. It also shows an unlimited-powerups icon
 * and a countdown that is refreshed once a second while that boost is active. It pops a low-count
 * notice when UserInfo asks for a check, and opens the powerup shop on click. Start subscribes to
 * events and shows the first amount, OnEnable refreshes only once that has happened, and OnDestroy
 * unsubscribes. _lastAmount is shared between setAmount calls and the completion of the count-up
 * tween.
 */
using com.absolute.data;
using com.absolute.system;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

public class PowerupDisplay : MonoBehaviour
{
    [SerializeField] private TMP_Text amountText;
    [SerializeField] private TMP_Text _unlimitedPowerupTimerText;
    [SerializeField] private GameObject powerupIcon;
    [SerializeField] private GameObject lowNotif;
    [SerializeField] private GameObject _particleAttractor;
    [SerializeField] private GameObject _unlimitedPowerupsIcon;
    [SerializeField] private bool _animateOnAwake;

    /// <summary>
    /// Guards subscribeToEvents, so handlers are added or removed once, however often it is called.
    /// </summary>
    private bool _subscribedToEvents;
    /// <summary>
    /// True while the particle-hit bounce runs, so further hits don't restart it.
    /// </summary>
    private bool _iconScaled;
    /// <summary>
    /// -1 means no amount has been shown yet.
    /// </summary>
    private int _lastAmount = -1;
    /// <summary>
    /// Cached from BoostManager by bindUnlimitedUI; Update ticks the timer only while this is true.
    /// </summary>
    private bool _boostActive;
    /// <summary>
    /// Time.time of the last timer refresh; the -1 start differs from any whole second, so the
    /// first eligible frame refreshes.
    /// </summary>
    private float _lastSecond = -1;

    public GameObject particleAttractor { get { return _particleAttractor; } }

    void Start()
    {
        subscribeToEvents(true);
        setAmount(UserInfo.instance.Powerups, !_animateOnAwake);
        // The boost icon and timer keep their scene state until this half-second timeout binds
        // them.
        Utils.leanSetTimeout(0.5f, () => { bindUnlimitedUI(); }, null);
    }

    void OnEnable()
    {
        // update on every enable after Start, which shows the first amount
        if (_subscribedToEvents) setAmount(UserInfo.instance.Powerups, true);
    }

    void OnDestroy()
    {
        subscribeToEvents(false);
    }

    void Update()
    {
        if (!_boostActive || !TopHUD.instance.showing) return;

        // Compares whole seconds, so the text changes once a second: Time.time 12.9 then 13.02
        // gives 12 vs 13 and refreshes.
        if ((int)Time.time != (int)_lastSecond)
        {
            _lastSecond = Time.time;
            updateTimer();
        }
    }

    private void subscribeToEvents(bool subscribe)
    {
        if (_subscribedToEvents == subscribe) return;
        _subscribedToEvents = subscribe;

        if (subscribe)
        {
            // Each singleton is checked separately; one that is null here is not subscribed, even
            // if it appears later.
            if (UserInfo.instance != null)
            {
                UserInfo.instance.UserInfoUpdatedEvent += onUserInfoUpdated;
                UserInfo.instance.CheckLowResourcesEvent += checkAndDisplayLowNotif;
            }
            if (MainGame.instance != null)
            {
                MainGame.instance.StateChangedEvent += onStateChanged;
            }
            if (BoostManager.instance != null)
            {
                BoostManager.instance.BoostActivatedEvent += onBoostActivated;
                BoostManager.instance.BoostExpiredEvent += onBoostExpired;
            }
        }
        else
        {
            if (UserInfo.instance != null)
            {
                UserInfo.instance.UserInfoUpdatedEvent -= onUserInfoUpdated;
                UserInfo.instance.CheckLowResourcesEvent -= checkAndDisplayLowNotif;
            }
            if (MainGame.instance != null)
            {
                MainGame.instance.StateChangedEvent -= onStateChanged;
            }
            if (BoostManager.instance != null)
            {
                BoostManager.instance.BoostActivatedEvent -= onBoostActivated;
                BoostManager.instance.BoostExpiredEvent -= onBoostExpired;
            }
        }
    }

    void OnParticleCollision(GameObject other)
    {
        if (powerupIcon != null && !_iconScaled)
        {
            _iconScaled = true;
            // Grows the icon to 1.3x over 0.25 s, then after a 1 s delay eases back over 1.3 s;
            // the flag clears only when the shrink ends.
            LeanTween.ScaleTo(powerupIcon, Vector3.one * 1.3f, 0.25f, 0f);
            LeanTween.ScaleTo(powerupIcon, Vector3.one, 1.3f, 1f).setEase(LeanTweenType.easeOutQuad).setOnComplete(() => { _iconScaled = false; });
        }
    }

    private void onUserInfoUpdated(UserInfo.UserInfoData data)
    {
        switch (data)
        {
            case UserInfo.UserInfoData.ALL:
            // Both cases refresh the amount with animation and re-read the boost state; other data
            // kinds are ignored.
            case UserInfo.UserInfoData.POWERUPS:
                setAmount(UserInfo.instance.Powerups, false);
                bindUnlimitedUI();
                break;
            default:
                break;
        }
    }

    private void onBoostActivated(BoostManager.BoostType boostType)
    {
        if (boostType != BoostManager.BoostType.UNLIMITED_POWERUPS) return;

        bindUnlimitedUI();
    }

    private void onBoostExpired(BoostManager.BoostType boostType)
    {
        if (boostType != BoostManager.BoostType.UNLIMITED_POWERUPS) return;

        bindUnlimitedUI();
    }

    private void bindUnlimitedUI()
    {
        _boostActive = BoostManager.instance.activeByType(BoostManager.BoostType.UNLIMITED_POWERUPS);
        if (_unlimitedPowerupTimerText != null)
        {
            // The timer text is optional, but the icon below is set without a null check.
            _unlimitedPowerupTimerText.gameObject.SetActive(_boostActive);
        }
        _unlimitedPowerupsIcon.SetActive(_boostActive);
    }

    private void updateTimer()
    {
        if (_unlimitedPowerupTimerText != null)
        {
            if (UserInfo.instance.Collections.unlimitedPowerupsExpired)
            {
                // Lets BoostManager re-check expirations before the remaining time is read and
                // formatted.
                BoostManager.instance.checkExpirations();
            }
            _unlimitedPowerupTimerText.text = Utils.convertTimerString(BoostManager.instance.timerByType(BoostManager.BoostType.UNLIMITED_POWERUPS), false);
        }
    }

    private void setAmount(int amount, bool instant = false)
    {
        if (amount == _lastAmount) return;

        // Clamps the -1 sentinel, so a first animated show counts up from 0: a first amount of 25
        // counts 0 to 25.
        _lastAmount = Mathf.Max(_lastAmount, 0);

        if (instant)
        {
            // The "n0" format adds group separators and no decimals, e.g. 12345 shows as "12,345".
            amountText.text = amount.ToString("n0");
            _lastAmount = amount;
        }
        else if (amount > _lastAmount)
        {
            // Tints blue, then after a 1 s delay counts from _lastAmount to amount over 0.5 s;
            // _lastAmount changes only on completion, and the tint fades to white over 2 s a
            // quarter second later.
            amountText.CrossFadeColor(new Color32(99, 191, 255, 255), 0.4f, false, true);
            LeanTween.ValueTo(gameObject, _lastAmount, amount, 0.5f, 0f).setOnUpdate((float value) =>
            {
                // Tween values are floats, and "n0" rounds them, so 12.6 shows as "13".
                amountText.text = value.ToString("n0");
            }).setOnComplete(() =>
            {
                amountText.text = amount.ToString("n0");
                _lastAmount = amount;
                Utils.leanSetTimeout(0.25f, () => { amountText.CrossFadeColor(new Color32(255, 255, 255, 255), 2, false, true); }, gameObject);
            })
            .setDelay(1)
            .setName("powerupCount");
        }
        else
        {
            // A drop ends a pending count-up, whose completion would write the older, higher amount.
            LeanTween.StopByName(gameObject, "powerupCount");
            amountText.CrossFadeColor(new Color32(255, 255, 255, 255), 2, false, true);
            amountText.text = amount.ToString("n0");
            _lastAmount = amount;
        }
    }

    public void onClick()
    {
        // Stopping the running bounce and resetting the scale keeps rapid clicks from starting a
        // ScaleFrom at a shrunken size.
        LeanTween.StopByName("powdisplaybounce");
        transform.localScale = Vector3.one;
        LeanTween.ScaleFrom(gameObject, new Vector3(0.85f, 0.85f, 0.85f), 0.5f, 0f).setEase(LeanTweenType.easeOutElastic).setName("powdisplaybounce");
        SoundManager.instance.playSound(SoundManager.Sound.CLICK3);

        PowerupShop.open();

        // Opening the shop also hides any low-count notice.
        if (lowNotif != null) lowNotif.SetActive(false);
    }

    private void onStateChanged(MainGame.GameState oldState, MainGame.GameState newState)
    {
        // Entering the waiting room hides the low-count notice.
        if (newState == MainGame.GameState.WAITING_ROOM && lowNotif != null)
        {
            lowNotif.SetActive(false);
        }
    }

    private void checkAndDisplayLowNotif()
    {
        // Shows the notice only with fewer than 3 powerups, outside ROUND_RESULTS and with no
        // unlimited boost: 2 powerups in the waiting room with no boost shows it.
        if (UserInfo.instance.Powerups >= 3 || MainGame.instance.state == MainGame.GameState.ROUND_RESULTS || BoostManager.instance.activeByType(BoostManager.BoostType.UNLIMITED_POWERUPS)) return;

        if (lowNotif != null)
        {
            lowNotif.SetActive(true);
            LeanTween.ScaleTo(lowNotif, Vector3.one, 0.15f, 0f).setEase(LeanTweenType.easeOutBack);
            // Both tweens start now: the pop takes 0.15 s, and the shrink waits 3 s, takes 0.25 s,
            // then deactivates the notice.
            LeanTween.ScaleTo(lowNotif, Vector3.zero, 0.25f, 3f).setEase(LeanTweenType.easeOutSine).setOnComplete(() => { lowNotif.SetActive(false); });
        }
    }
}
