/*
 * Shows the player's key count (UserInfo.Unlocks), kept current through UserInfo and MainGame
 * events subscribed in Start and removed in OnDestroy. Increases count up with a colour flash,
 * while decreases are written at once. Particle hits pulse the key icon. The display also pops a
 * brief warning when keys run low, and a click opens KeyShop.
 */
using com.absolute.data;
using com.absolute.system;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class KeyDisplay : MonoBehaviour
{
    [SerializeField] TMP_Text amountText;

    [SerializeField] GameObject keyIcon;
    [SerializeField] GameObject lowNotif;
    [SerializeField] GameObject lowText;
    [SerializeField] GameObject outText;

    [SerializeField] private GameObject _particleAttractor;
    public GameObject particleAttractor => _particleAttractor;

    [SerializeField] private bool _animateOnAwake;

    bool _subscribedToEvents;

    /// <summary>
    /// -1 never equals a real count, so the first setAmount always writes the text.
    /// </summary>
    int _lastAmount = -1;
    /// <summary>
    /// Stays true while a pulse runs, so further particle hits don't stack new pulses.
    /// </summary>
    bool _iconScaled;


    void Start()
    {
        subscribeToEvents(true);
        setAmount(UserInfo.instance.Unlocks, !_animateOnAwake);
    }

    void OnEnable()
    {
        setAmount(UserInfo.instance.Unlocks, true);
    }

    void OnDestroy()
    {
        subscribeToEvents(false);
    }

    /// <summary>
    /// The icon grows to 1.3 over 0.25s, then after a 1s delay eases back to 1 over 1.3s; the flag
    /// clears when that return ends.
    /// </summary>
    void OnParticleCollision(GameObject other)
    {
        if (keyIcon != null && !_iconScaled)
        {
            _iconScaled = true;
            LeanTween.ScaleTo(keyIcon, Vector3.one * 1.3f, 0.25f, 0f);
            LeanTween.ScaleTo(keyIcon, Vector3.one, 1.3f, 1f).setEase(LeanTweenType.easeOutQuad)
                .setOnComplete(() =>
                {
                    _iconScaled = false;
                });
        }
    }

    void subscribeToEvents(bool subscribe)
    {
        // Repeated calls with the same value return early, so handlers are never added or removed
        // twice.
        if (_subscribedToEvents == subscribe)
            return;

        _subscribedToEvents = subscribe;

        if (subscribe)
        {
            if (UserInfo.instance != null)
            {
                UserInfo.instance.UserInfoUpdatedEvent += onUserInfoUpdated;
                UserInfo.instance.CheckLowResourcesEvent += checkAndDisplayLowNotif;
            }
            if(MainGame.instance != null)
                MainGame.instance.StateChangedEvent += onStateChanged;
        }
        else
        {
            if (UserInfo.instance != null)
            {
                UserInfo.instance.UserInfoUpdatedEvent -= onUserInfoUpdated;
                UserInfo.instance.CheckLowResourcesEvent -= checkAndDisplayLowNotif;
            }
            if(MainGame.instance != null)
                MainGame.instance.StateChangedEvent -= onStateChanged;
        }
    }

    void onUserInfoUpdated(UserInfo.UserInfoData data)
    {
        switch (data)
        {
            case UserInfo.UserInfoData.ALL:
            case UserInfo.UserInfoData.UNLOCKS:
                setAmount(UserInfo.instance.Unlocks);
                break;
        }
    }

    void setAmount(int amount, bool instant = false)
    {
        if (amount == _lastAmount)
            return;

        // Clamps the -1 start so an animated count begins at 0.
        _lastAmount = Mathf.Max(_lastAmount, 0);

        if (instant)
        {
            amountText.text = amount.ToString("n0");
            _lastAmount = amount;
            return;
        }

        // Example: from 2 to 5, the text waits 1s, counts over 0.5s and settles on 5. _lastAmount
        // updates only on completion, so a second rise mid-count restarts from 2. The tween name
        // carries the instance id, so separate displays don't cancel each other.
        if (amount > _lastAmount)
        {
            amountText.CrossFadeColor(new Color32(99, 191, 255, 255), 0.4f, false, true);
            LeanTween.StopByName("keycount" + gameObject.GetInstanceID());
            LeanTween.ValueTo(gameObject, _lastAmount, amount, 0.5f, 0f).setOnUpdate((float value) =>
            {
                amountText.text = value.ToString("n0");
            }).setOnComplete(() =>
            {
                amountText.text = amount.ToString("n0");
                _lastAmount = amount;
                Utils.leanSetTimeout(0.25f, () =>
                {
                    amountText.CrossFadeColor(new Color32(255, 255, 255, 255), 2f, false, true);
                }, this.gameObject);
            }).setName("keycount" + gameObject.GetInstanceID()).setDelay(1);
        }
        else
        {
            // Stopping the count keeps a running rise from later overwriting the lower value.
            LeanTween.StopByName("keycount" + gameObject.GetInstanceID());
            amountText.text = amount.ToString("n0");
            _lastAmount = amount;
        }
    }

    public void onClick()
    {
        LeanTween.StopByName("keydisplaybounce");
        transform.localScale = Vector3.one;
        LeanTween.ScaleFrom(gameObject, new Vector3(0.85f, 0.85f, 0.85f), 0.5f, 0.0f).setEase(LeanTweenType.easeOutElastic).setName("keydisplaybounce");
        SoundManager.instance.playSound(SoundManager.Sound.CLICK3);
        KeyShop.open();
    }

    void onStateChanged(MainGame.GameState oldState, MainGame.GameState newState)
    {
        if (newState == MainGame.GameState.WAITING_ROOM)
        {
            if (lowNotif != null)
                lowNotif.SetActive(false);
        }
    }

    void checkAndDisplayLowNotif()
    {
        // No warning at 3 or more keys. After a round the out text shows; elsewhere the low text
        // shows only if powerups are at least 3.
        if (UserInfo.instance.Unlocks >= 3)
            return;
        
        if (MainGame.instance.state == MainGame.GameState.ROUND_RESULTS)
        {
            lowText.SetActive(false);
            outText.SetActive(true);
        }
        else
        {
            if(UserInfo.instance.Powerups < 3) return;
            lowText.SetActive(true);
            outText.SetActive(false);
        }
        
        // Deactivating first restarts the notice even when it is already visible.
        lowNotif.SetActive(false);
        lowNotif.SetActive(true);
            
        SoundManager.instance.playSound (SoundManager.Sound.POP);
            
        LeanTween.ScaleTo(lowNotif, Vector3.one, 0.15f, 0f).setEase(LeanTweenType.easeOutBack);
        // Stopping the shared hideNotif tween restarts the 3s countdown on repeat warnings. The
        // notice then shrinks over 0.25s and deactivates.
        LeanTween.StopByName("hideNotif");
        LeanTween.ScaleTo(lowNotif, Vector3.zero, 0.25f, 3f).setEase(LeanTweenType.easeOutSine)
            .setOnComplete(() => {
                lowNotif.SetActive(false);
            }).setName("hideNotif");
    }
}
