/*
 * Shows the player's ticket count in the HUD, kept in step with UserInfo: increases count up after
 * a delay and drops are shown at once. Messages from UserInfo's low-ticket event appear in a popup
 * notice, and a click opens the ticket shop. Start subscribes to events and shows the first
 * amount, OnEnable refreshes only after that, and OnDestroy unsubscribes.
 */
using com.absolute.data;
using TMPro;
using UnityEngine;

public class TicketDisplay : MonoBehaviour
{
    [SerializeField] private GameObject ticketIcon;
    [SerializeField] private GameObject _particleAttractor;
    [SerializeField] private GameObject notif;
    [SerializeField] private TMP_Text notifText;
    [SerializeField] private TMP_Text amountText;
    /// <summary>
    /// True by default, so unless cleared in the inspector the first amount counts up from 0 in
    /// Start.
    /// </summary>
    [SerializeField] private bool _animateOnAwake = true;

    private bool _subscribedToEvents;
    private bool _iconScaled;
    /// <summary>
    /// -1 means nothing has been shown yet; setAmount clamps it to 0 before animating.
    /// </summary>
    private int _lastAmount = -1;

    public GameObject particleAttractor { get { return _particleAttractor; } }

    void Start()
    {
        subscribeToEvents(true);
        setAmount(UserInfo.instance.Tickets, !_animateOnAwake);
    }

    void OnEnable()
    {
        // update on every enable after Start, which shows the first amount
        if (_subscribedToEvents) setAmount(UserInfo.instance.Tickets, true);
    }

    void OnDestroy()
    {
        subscribeToEvents(false);
    }

    void OnParticleCollision(GameObject other)
    {
        if (ticketIcon != null && !_iconScaled)
        {
            _iconScaled = true;
            LeanTween.ScaleTo(ticketIcon, Vector3.one * 1.3f, 0.25f, 0f);
            LeanTween.ScaleTo(ticketIcon, Vector3.one, 1.3f, 1f).setEase(LeanTweenType.easeOutQuad).setOnComplete(() => { _iconScaled = false; });
        }
    }

    public void showNotif(string message)
    {
        // Without a notice object, no text, sound or animation happens.
        if (notif == null) return;

        if (notifText != null)
        {
            notifText.text = message;
        }

        notif.SetActive(true);
        SoundManager.instance.playSound(SoundManager.Sound.POP);
        LeanTween.ScaleTo(notif, Vector3.one, 0.15f, 0f).setEase(LeanTweenType.easeOutBack);
        // The pop takes 0.15 s, and the shrink starts after a 3 s delay, takes 0.25 s, then
        // deactivates the notice.
        LeanTween.ScaleTo(notif, Vector3.zero, 0.25f, 3f).setEase(LeanTweenType.easeOutSine).setOnComplete(() => { notif.SetActive(false); });
    }

    private void subscribeToEvents(bool subscribe)
    {
        // Repeated calls with the same value do nothing, so handlers are never added twice.
        if (_subscribedToEvents == subscribe) return;
        _subscribedToEvents = subscribe;

        if (subscribe)
        {
            if (UserInfo.instance != null)
            {
                UserInfo.instance.UserInfoUpdatedEvent += onUserInfoUpdated;
                // Low-ticket messages go straight to showNotif.
                UserInfo.instance.LowTicketsEvent += onLowTickets;
            }
        }
        else
        {
            if (UserInfo.instance != null)
            {
                UserInfo.instance.UserInfoUpdatedEvent -= onUserInfoUpdated;
                UserInfo.instance.LowTicketsEvent -= onLowTickets;
            }
        }
    }

    private void onLowTickets(string message)
    {
        showNotif(message);
    }

    private void onUserInfoUpdated(UserInfo.UserInfoData data)
    {
        switch (data)
        {
            case UserInfo.UserInfoData.ALL:
            // Both cases refresh the count with animation; other data kinds are ignored.
            case UserInfo.UserInfoData.TICKETS:
                setAmount(UserInfo.instance.Tickets, false);
                break;
            default:
                break;
        }
    }

    private void setAmount(int amount, bool instant = false)
    {
        if (amount == _lastAmount) return;

        // Turns the -1 sentinel into 0, so a first animated amount of 8 counts 0 to 8.
        _lastAmount = Mathf.Max(_lastAmount, 0);

        if (instant)
        {
            amountText.text = amount.ToString("n0");
            _lastAmount = amount;
        }
        else if (amount > _lastAmount)
        {
            // Tints blue, then after 1 s counts up over 0.5 s; _lastAmount updates only on
            // completion, and the text fades back to white 0.25 s later.
            amountText.CrossFadeColor(new Color32(99, 191, 255, 255), 0.4f, false, true);
            LeanTween.ValueTo(gameObject, _lastAmount, amount, 0.5f, 0f).setOnUpdate((float value) =>
            {
                amountText.text = value.ToString("n0");
            })
            .setOnComplete(() =>
            {
                amountText.text = amount.ToString("n0");
                _lastAmount = amount;
                Utils.leanSetTimeout(0.25f, () => { amountText.CrossFadeColor(new Color32(255, 255, 255, 255), 2, false, true); }, gameObject);
            })
            .setDelay(1)
            .setName("ticketCount");
        }
        else
        {
            // A drop ends a pending count-up, whose completion would write the older, higher amount.
            LeanTween.StopByName(gameObject, "ticketCount");
            amountText.CrossFadeColor(new Color32(255, 255, 255, 255), 2, false, true);
            amountText.text = amount.ToString("n0");
            _lastAmount = amount;
        }
    }

    public void onClick()
    {
        // Stopping the old bounce and resetting the scale lets repeated clicks restart from normal
        // size.
        LeanTween.StopByName("tickdisplaybounce");
        transform.localScale = Vector3.one;
        LeanTween.ScaleFrom(gameObject, new Vector3(0.85f, 0.85f, 0.85f), 0.5f, 0f).setEase(LeanTweenType.easeOutElastic).setName("tickdisplaybounce");
        SoundManager.instance.playSound(SoundManager.Sound.CLICK3);

        TicketShop.open();
    }
}
