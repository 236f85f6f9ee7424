/*
 * Shows the user's coin balance in a HUD text and a pop-up notification bubble for low-coins
 * messages. Start subscribes to UserInfo and MainGame events and shows the first balance, OnEnable
 * snaps to the balance again, and OnDestroy unsubscribes. Coin changes go through setAmount, which
 * counts gains up with a blue tint and snaps losses at once. It keeps _lastAmount as the value on
 * screen, which the count-up tween's completion also writes. Particle hits pulse the coin icon,
 * and a click bounces the display, opens the coin shop and hides the bubble.
 */
using com.absolute.data;
using com.absolute.system;
using UnityEngine;
using UnityEngine.UI;

public class CoinDisplay : MonoBehaviour
{
    /// <summary>
    /// Read-only access to the serialized attractor object; nothing in this class uses it itself.
    /// </summary>
    public GameObject particleAttractor
    {
        get
        {
            return _particleAttractor;
        }
    }

    [SerializeField] private TMPro.TMP_Text amountText = null;
    [SerializeField] private GameObject notif = null;
    [SerializeField] private GameObject _particleAttractor = null;
    [SerializeField] private TMPro.TMP_Text notifText = null;
    [SerializeField] private GameObject coinIcon = null;

    /// <summary>
    /// When true, Start counts the first balance up from 0 instead of writing it at once.
    /// </summary>
    [SerializeField] private bool _animateOnAwake = true;

    private bool _subscribedToEvents = false;

    /// <summary>
    /// The -1 sentinel never equals a real balance of 0 or more, so the first setAmount always
    /// writes the text.
    /// </summary>
    private int _lastAmount = -1;

    /// <summary>
    /// Blocks a new pulse while one runs; the 1.3 s shrink that starts after 1 s clears it, so
    /// pulses come at most about every 2.3 s.
    /// </summary>
    private bool _iconScaled = false;
    private bool _notifShowing = false;

    void Start()
    {
        subscribeToEvents(true);
        setAmount(UserInfo.instance.Coins, _animateOnAwake == false);
    }

    private void OnEnable()
    {
       // Re-enabling snaps to the current balance, since events may have been missed while
       // inactive, though subscription stays on. The first enable comes before Start, which shows
       // the first balance.
       if (_subscribedToEvents)
           setAmount(UserInfo.instance.Coins, true);
    }

    void OnDestroy()
    {
        subscribeToEvents(false);
    }

    void OnParticleCollision(GameObject other)
    {
        if (coinIcon != null && _iconScaled == false)
        {
            _iconScaled = true;

            // Grows to 1.3 in 0.25 s; the next tween waits 1 s, then eases back to 1 over 1.3 s.
            LeanTween.ScaleTo(coinIcon, Vector3.one * 1.3f, 0.25f, 0f);
            LeanTween.ScaleTo(coinIcon, Vector3.one, 1.3f, 1f).setEase(LeanTweenType.easeOutQuad).setOnComplete(()=>
            {
                _iconScaled = false;
            });
        }
    }

    /// <summary>
    /// A repeated call with the same value returns early, so subscribe and unsubscribe each happen
    /// once. The flag flips even when a singleton is null, and that handler is then not added by a
    /// later call.
    /// </summary>
    void subscribeToEvents(bool subscribe)
    {
        if (_subscribedToEvents == subscribe)
        {
            return;
        }
        _subscribedToEvents = subscribe;

        if (subscribe)
        {
            if (UserInfo.instance != null)
            {
                UserInfo.instance.UserInfoUpdatedEvent += onUserInfoUpdated;
                UserInfo.instance.LowCoinsEvent += onLowCoins;
            }

            if (MainGame.instance != null)
            {
                MainGame.instance.StateChangedEvent += onStateChanged;
            }
        }
        else
        {
            if (UserInfo.instance != null)
            {
                UserInfo.instance.UserInfoUpdatedEvent -= onUserInfoUpdated;
                UserInfo.instance.LowCoinsEvent -= onLowCoins;
            }

            if (MainGame.instance != null)
            {
                MainGame.instance.StateChangedEvent -= onStateChanged;
            }
        }
    }

    private void onLowCoins(string message)
    {
        showNotif(message);
    }

    /// <summary>
    /// Only ALL and COINS refresh the balance; other kinds of update are ignored.
    /// </summary>
    private void onUserInfoUpdated(UserInfo.UserInfoData data)
    {
        switch (data)
        {
            case UserInfo.UserInfoData.ALL:
            case UserInfo.UserInfoData.COINS:
                {
                    setAmount(UserInfo.instance.Coins);
                    break;
                }
        }
    }

    /// <summary>
    /// Any state change hides the bubble, whatever the old and new states are.
    /// </summary>
    private void onStateChanged(MainGame.GameState oldState, MainGame.GameState newState)
    {
        if (notif != null)
        {
            notif.SetActive(false);
        }
    }

    private void showNotif(string message)
    {
        if (notif == null)
        {
            return;
        }

        // update text
        if (notifText != null)
        {
            notifText.text = message;
        }

        notif.SetActive(true);

        SoundManager.instance.playSound(SoundManager.Sound.POP);

        // Stopping both named tweens lets a new message restart the show-and-hide cycle. The names
        // carry this object's name, so displays with different names don't cancel each other.
        LeanTween.StopByName("notif" + this.name);
        LeanTween.StopByName("notif2" + this.name);

        LeanTween.ScaleTo(notif, Vector3.one, 0.15f, 0f).setEase(LeanTweenType.easeOutBack).setName("notif" + this.name);
        // After staying 3 s, the bubble shrinks to zero over 0.25 s and is then deactivated.
        LeanTween.ScaleTo(notif, Vector3.zero, 0.25f, 3f).setEase(LeanTweenType.easeOutSine).setName("notif2" + this.name).setOnComplete(() =>
        {
            notif.SetActive(false);
        });
    }

    private void setAmount(int amount, bool instant = false)
    {
        if (amount == _lastAmount)
        {
            return;
        }
        // Raises the -1 sentinel to 0, so a first animated call counts up from 0.
        _lastAmount = Mathf.Max(_lastAmount, 0);

        if (instant)
        {
            amountText.text = amount.ToString("n0");
            _lastAmount = amount;
        }
        else
        {
            // A gain stays on screen at the old value for 1 s, then counts up over 0.5 s. For
            // example, 1000 to 1500 shows 1000 until 1 s, then 1000…1500 by 1.5 s. _lastAmount
            // only changes when the tween completes. setDelay(1) replaces the 0 delay passed to
            // ValueTo.
            if (amount > _lastAmount)
            {
                amountText.CrossFadeColor(new Color32(99, 191, 255, 255), 0.4f, false, true);
                LeanTween.ValueTo(this.gameObject, _lastAmount, amount, 0.5f, 0f)
                .setOnUpdate((float value) =>
                {
                    amountText.text = value.ToString("n0");
                })
                .setDelay(1)
                .setName("coinCount")
                .setOnComplete(() =>
                {
                    amountText.text = amount.ToString("n0");
                    _lastAmount = amount;
                    // After 0.25 s the blue tint fades back to white over 2 s.
                    Utils.leanSetTimeout(0.25f, () =>
                    {
                        amountText.CrossFadeColor(new Color32(255, 255, 255, 255), 2f, false, true);
                    }, gameObject);
                });
            }
            else
            {
                // A loss ends a pending count-up, whose completion would write the older, higher
                // balance back, and fades the text back to white.
                LeanTween.StopByName(gameObject, "coinCount");
                amountText.CrossFadeColor(new Color32(255, 255, 255, 255), 2f, false, true);
                amountText.text = amount.ToString("n0");
                _lastAmount = amount;
            }
        }
    }

    public void onClick()
    {
        // Stops a running bounce and resets the scale, so ScaleFrom always starts from 0.85 of
        // full size rather than from a mid-bounce scale.
        LeanTween.StopByName("coindisplaybounce");
        transform.localScale = Vector3.one;
        LeanTween.ScaleFrom(gameObject, new Vector3(0.85f, 0.85f, 0.85f), 0.5f, 0f).setEase(LeanTweenType.easeOutElastic).setName("coindisplaybounce");

        SoundManager.instance.playSound(SoundManager.Sound.CLICK3);

        CoinShop.open();

        if (notif != null)
        {
            notif.SetActive(false);
        }
    }
}
