/*
 * Shows the daily spin icon only while a daily or premium spin is available. It rechecks that
 * whenever UserInfo reports a change to all data, spin tokens or collections, and whenever the
 * daily spin popup closes. animateToCenter plays a bounce toward the center, then hides the icon
 * and puts it back in its resting place.
 */
using UnityEngine;
using com.absolute.system;
using com.absolute.data;

public class DailySpinIcon : MonoBehaviour
{
    /// <summary>
    /// Guards against adding or removing the event handlers twice; OnDestroy relies on it to
    /// unsubscribe exactly once.
    /// </summary>
    private bool _subscribedToEvents;

    [SerializeField]
    private GameObject _spinText;

    private void Start()
    {
        bindUI();
        subscribeToEvents(true);
    }

    private void OnDestroy()
    {
        subscribeToEvents(false);
    }

    private void subscribeToEvents(bool subscribe)
    {
        if (_subscribedToEvents == subscribe)
        {
            return;
        }

        _subscribedToEvents = subscribe;

        if (subscribe)
        {
            UserInfo.instance.UserInfoUpdatedEvent += onUserInfoUpdated;
            PopupManager.instance.PopupClosedEvent += onPopupClosed;
        }
        else
        {
            UserInfo.instance.UserInfoUpdatedEvent -= onUserInfoUpdated;
            PopupManager.instance.PopupClosedEvent -= onPopupClosed;
        }
    }

    private void onUserInfoUpdated(UserInfo.UserInfoData data)
    {
        switch (data)
        {
            case UserInfo.UserInfoData.ALL:
            case UserInfo.UserInfoData.SPIN_TOKENS:
            case UserInfo.UserInfoData.COLLECTIONS:
                bindUI();
                break;
        }
    }

    private void onPopupClosed(int popupId)
    {
        if (popupId == (int)PopupManager.PopupId.DAILY_SPIN)
        {
            bindUI();
        }
    }

    private void bindUI()
    {
        // Only the daily or premium availability flags decide whether the icon shows; the other
        // data kinds in onUserInfoUpdated just trigger this check.
        gameObject.SetActive(UserInfo.instance.dailySpinAvailable || UserInfo.instance.premiumSpinAvailable);
    }

    /// <summary>
    /// The scale chain runs 0.25 seconds up to double size, 0.25 seconds down to half, then 1
    /// second elastic to 1.1, for about 1.5 seconds in total. The lock sound plays at the 0.5
    /// second point.
    /// </summary>
    public void animateToCenter(System.Action onComplete = null)
    {
        LeanTween.ScaleTo(_spinText, Vector3.zero, .25f, 0f).setEase(LeanTweenType.easeInSine);
        LeanTween.MoveXTo(gameObject, 0, .5f, 0f).setEase(LeanTweenType.linear);
        LeanTween.ScaleTo(gameObject, Vector3.one * 2.0f, .25f, 0f).setEase(LeanTweenType.easeOutSine).setOnComplete(
            () =>
            {
                LeanTween.ScaleTo(gameObject, Vector3.one * .5f, .25f, 0f).setEase(LeanTweenType.easeInSine).setOnComplete(
                    () =>
                    {
                        SoundManager.instance.playSound(SoundManager.Sound.LOCK);
                        LeanTween.ScaleTo(gameObject, Vector3.one * 1.1f, 1.0f, 0f).setEase(LeanTweenType.easeOutElastic).setOnComplete(
                            () =>
                            {
                                // The callback runs before the icon is hidden, while it still sits
                                // at the center position.
                                if (onComplete != null)
                                {
                                    onComplete();
                                }

                                gameObject.SetActive(false);
                                _spinText.transform.localScale = Vector3.one;
                                // These restore the spin text, position and scale that the
                                // animation changed, so a later reactivation starts from the
                                // corner instead of the center.
                                transform.localPosition = new Vector3(-274f, 102f, 0);
                                transform.localScale = Vector3.one * .6f;
                            });
                    });
            });

        // A separate short vertical hop, up to 3 and back to 0 in 0.5 seconds, runs alongside the
        // scaling.
        LeanTween.MoveYTo(gameObject, 3.0f, .25f, 0f).setEase(LeanTweenType.easeOutSine).setOnComplete(()=>
        {
            LeanTween.MoveYTo(gameObject, 0.0f, .25f, 0f).setEase(LeanTweenType.easeInSine);
        });
    }
}
