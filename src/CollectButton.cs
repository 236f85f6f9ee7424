/*
 * Drives the collect button. It refreshes about once a second, and whenever UserInfo reports an
 * ALL or COLLECT change, showing the collect bonus count, a countdown, and ready or waiting
 * materials. Before each normal refresh it checks whether the last collect time lies in the
 * future. In that case it either calls fixCollectTimeWizard or switches the button into a red
 * warning state that makes clicks show a date/time error. Otherwise a click opens the daily spin
 * popup, or the collect selection popup.
 */
using com.absolute.data;
using com.absolute.system;
using System;
using UnityEngine;
using UnityEngine.UI;

public class CollectButton : MonoBehaviour
{
    /// <summary>
    /// Local x positions of the bonus count label: centered when no small timer is shown, shifted
    /// left when the small timer sits beside it.
    /// </summary>
    private const float TICKET_AMOUNT_CENTER_X = 25f;
    private const float TICKET_AMOUNT_LEFT_X = -45f;

    [SerializeField]
    private GameObject shine;

    [SerializeField]
    private GameObject _timeWizardNotif;

    [SerializeField]
    private DailySpinIcon _dailySpinIcon;

    [SerializeField]
    private TicketChest ticketChest;
    [SerializeField]
    private Image buttonImage;

    [SerializeField]
    private Material orangeButtonMaterial;

    [SerializeField]
    private Material redButtonMaterial;

    [SerializeField]
    private TMPro.TMP_Text timerText;

    [SerializeField]
    private TMPro.TMP_Text largeTimerText;

    [SerializeField]
    private TMPro.TMP_Text collectText;

    [SerializeField]
    private TMPro.TMP_Text ticketAmountText;

    private UserInfo _userInfo;

    [SerializeField]
    private bool _colorMax;
    /// <summary>
    /// _wasReady and _initialized limit material, shine and text visibility changes to the first
    /// refresh and to changes in readiness; _initialized also makes event updates wait until
    /// Start's first refresh.
    /// </summary>
    private bool _wasReady;
    private bool _subscribedToEvents;
    private bool _initialized;
    private bool _isTimeWizard;

    private void Start()
    {
        _userInfo = UserInfo.instance;

        subscribeToEvents(true);

        updateTimer(false);
    }

    private void OnDestroy()
    {
        subscribeToEvents(false);
    }

    /// <summary>
    /// The flag stops a double subscription or removal; OnDestroy unsubscribes so the UserInfo
    /// singleton drops its handler for this object.
    /// </summary>
    private void subscribeToEvents(bool subscribe)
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
            }
        }
        else if (UserInfo.instance != null)
        {
            UserInfo.instance.UserInfoUpdatedEvent -= onUserInfoUpdated;
        }
    }

    float _lastSecond;


    private void Update()
    {
        // Compares whole seconds, so updateTimer runs about once per second: times 12.3 and 12.9
        // share second 12, and 13.0 triggers a refresh.
        if ((int)Time.time != (int)_lastSecond)
        {
            _lastSecond = Time.time;
            updateTimer();
        }
    }

    public void onClick()
    {
        // A clock problem was detected by checkTimeWizard, so the error with a support option is
        // shown instead of collecting.
        if (_isTimeWizard)
        {
            Error.showMessage("UH OH!", "<b>Looks like there is an issue with your date/time settings.</b>\n<color=yellow><size=-20>Please check your device date/time is set correctly and try collecting again in 24hrs!</size></color>\n<color=#00F4FFFF>If the problem persists please contact support!</color>", "Contact Support", "I'll check later", delegate (Error error)
            {
                SupportCenterPopup.open(SupportCenterPopup.SupportPage.SUPPORT_MESSAGE);
            }, delegate (Error error)
            {

            });
            return;
        }
        if (com.absolute.data.UserInfo.instance.dailySpinAvailable || com.absolute.data.UserInfo.instance.premiumSpinAvailable)
        {
            // With a spin icon present, the daily spin popup opens and the icon animates to
            // center; without one, all popups close and the collect selection opens.
            if (_dailySpinIcon != null)
            {
                DailySpinPopup.open();
                _dailySpinIcon.animateToCenter();
                SoundManager.instance.playSound(SoundManager.Sound.WOOSH);
            }
            else
            {
                PopupManager.instance.closeAll();
                CollectSelectionPopup.open();
            }
        }
        else
        {
            SoundManager.instance.playSound(SoundManager.Sound.CLICK3);
            PopupManager.instance.closeAll();
            CollectSelectionPopup.open();
        }
    }

    private void onUserInfoUpdated(UserInfo.UserInfoData data)
    {
        if (!_initialized)
        {
            return;
        }

        switch (data)
        {
            case UserInfo.UserInfoData.ALL:
            case UserInfo.UserInfoData.COLLECT:
                updateTimer(true);
                break;
        }
    }

    /// <summary>
    /// hours is the negative whole number of hours since the last collect. Above -26, such as -5,
    /// it calls fixCollectTimeWizard(false), and below -52, such as -60, it calls
    /// fixCollectTimeWizard(true). From -52 to -26, such as -30, it returns false so the warning
    /// state is shown.
    /// </summary>
    private bool fixTimeWizard(int hours)
    {
        if (hours > -26)
        {
            _userInfo.fixCollectTimeWizard(false);
            return true;
        }

        if (hours < -52)
        {
            _userInfo.fixCollectTimeWizard(true);
            return true;
        }
        return false;
    }

    /// <summary>
    /// Only checks when collect is not ready and the last collect time is at least an hour ahead;
    /// the int cast truncates toward zero, so -0.5 hours counts as 0. Returns true whenever
    /// updateTimer should skip its normal refresh, including when fixTimeWizard handled it.
    /// </summary>
    private bool checkTimeWizard(bool collectReady)
    {
        TimeSpan elapsed = DateTime.UtcNow.Subtract(UserInfo.instance.lastCollectDateTime);
        if (!collectReady && (int)elapsed.TotalHours < 0)
        {
            if (fixTimeWizard((int)elapsed.TotalHours))
            {
                return true;
            }
            _isTimeWizard = true;
            if (_timeWizardNotif != null)
            {
                _timeWizardNotif.SetActive(true);
            }
            if (collectText != null)
            {
                collectText.gameObject.SetActive(false);
            }
            if (largeTimerText != null)
            {
                largeTimerText.gameObject.SetActive(false);
            }
            if (ticketAmountText != null)
            {
                ticketAmountText.text = String.Format("{0}/{1}", _userInfo.collectBonusAmount,
                    _userInfo.collectBonusMax);
            }
            if (buttonImage != null && redButtonMaterial != null)
            {
                buttonImage.material = redButtonMaterial;
            }
            return true;
        }
        return false;
    }

    private void updateTimer(bool force = false)
    {
        // ticketChest is refreshed on every call, before the time check can return early.
        bool collectReady = _userInfo.collectReady;

        if (ticketChest != null)
        {
            ticketChest.bindUI();
        }

        if (checkTimeWizard(collectReady))
        {
            return;
        }
        _isTimeWizard = false;
        if (_timeWizardNotif != null)
        {
            _timeWizardNotif.SetActive(false);
        }

        // On the first run or a change in readiness, this switches the material, collect text and
        // shine.
        if (_wasReady != collectReady || !_initialized)
        {
            _initialized = true;
            buttonImage.material = collectReady ? orangeButtonMaterial : redButtonMaterial;
            collectText.gameObject.SetActive(collectReady);
            largeTimerText.gameObject.SetActive(false);
            shine.SetActive(collectReady);

            if (_colorMax)
            {
                ticketAmountText.text = String.Format("{0}/<color=green>{1}</color>", _userInfo.collectBonusAmount,
                _userInfo.collectBonusMax);
            }
            else
            {
                ticketAmountText.text = String.Format("{0}/{1}", _userInfo.collectBonusAmount,
                _userInfo.collectBonusMax);
            }
        }

        // While the bonus is not full, or when forced: at 0, such as 0/3, a centered label and a
        // large Collect In countdown; otherwise, such as 2/3, a small countdown with the label
        // moved left. When full, such as 3/3, the label is centered with no timer.
        if (_userInfo.collectBonusAmount != _userInfo.collectBonusMax || force)
        {
            if (_colorMax)
            {
                ticketAmountText.text = String.Format("{0}/<color=green>{1}</color>", _userInfo.collectBonusAmount,
                    _userInfo.collectBonusMax);
            }
            else
            {
                ticketAmountText.text = String.Format("{0}/{1}", _userInfo.collectBonusAmount,
                    _userInfo.collectBonusMax);
            }
            if (_userInfo.collectBonusAmount == 0)
            {
                timerText.gameObject.SetActive(false);
                largeTimerText.gameObject.SetActive(true);
                ticketAmountText.transform.localPosition = new Vector3(TICKET_AMOUNT_CENTER_X, timerText.transform.localPosition.y, 0);
                largeTimerText.text = String.Format("Collect In:\n<color=yellow>{0}</color>", Utils.convertTimeSpanString(_userInfo.nextCollectTimeSpan));
            }
            else
            {
                timerText.text = String.Format("<color=yellow>{0}</color>", Utils.convertTimeSpanString(_userInfo.nextCollectTimeSpan));

                timerText.gameObject.SetActive(true);
                largeTimerText.gameObject.SetActive(false);
                ticketAmountText.transform.localPosition = new Vector3(TICKET_AMOUNT_LEFT_X, timerText.transform.localPosition.y, 0);
            }
        }
        else
        {
            ticketAmountText.transform.localPosition = new Vector3(TICKET_AMOUNT_CENTER_X, timerText.transform.localPosition.y, 0);
            timerText.gameObject.SetActive(false);
        }
        // Stored so the next call only redraws the ready visuals if readiness changes.
        _wasReady = collectReady;
    }
}
