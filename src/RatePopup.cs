/*
 * Asks for an app rating across ask, contact, reward and no-reward pages, which are held as canvas
 * groups indexed by the page enum. open decides whether to show the popup and which page, and
 * stores that page for Start, which fades it in and logs the view. The button handlers grant a
 * one-time coin reward, count dismissals, record the rated version or send the user to support,
 * saving user data as they go.
 */
using System.Collections.Generic;
using UnityEngine;

using com.absolute.system;
using com.absolute.data;

public class RatePopup : Popup
{
    /// <summary>
    /// Each value's integer is its index into _pages, so this order must match the list.
    /// </summary>
    public enum RatePage
    {
        ASK,
        CONTACT,
        RATE_REWARD,
        RATE_NO_REWARD
    }

    /// <summary>
    /// Defaults to ASK, so asking to show ASK first returns early and leaves page visibility as it
    /// already is.
    /// </summary>
    private RatePage _currentPage;
    private RatePage _pageToShowOnStart;

    [SerializeField]
    private List<CanvasGroup> _pages = new List<CanvasGroup> ();

    [SerializeField]
    private Transform plosionTarget;

    public static void open (bool forceLastPage = false)
    {
        bool showPopup = false;
        RatePage pageToShow = RatePage.RATE_NO_REWARD;

        // The first matching check wins: forced, already rated this version, or reward collected
        // with three or more dismissals. Otherwise the popup shows on the 5th collect and on every
        // multiple of 15 (15, 30, 45…), with the ASK page only until the reward is taken.
        if (forceLastPage)
        {
            showPopup = true;
            pageToShow = RatePage.RATE_NO_REWARD;
        } else if (UserInfo.instance.Collections.LastRatedVersion >= UserInfo.instance.Version)
        {
            showPopup = false;
        } else if (UserInfo.instance.Collections.RateRewardCollected && UserInfo.instance.Collections.RateCloses >= 3)
        {
            showPopup = false;
        } else if ((UserInfo.instance.Collects == 5) || ((UserInfo.instance.Collects > 5) && (UserInfo.instance.Collects % 15 == 0)))
        {
            showPopup = true;
            if (!UserInfo.instance.Collections.RateRewardCollected)
            {
                pageToShow = RatePage.ASK;
            } else
            {
                pageToShow = RatePage.RATE_NO_REWARD;
            }
        }

        if (showPopup)
        {
            PopupManager.instance.openPopup<RatePopup> (PopupManager.PopupId.RATE, (popup) => {
                popup._pageToShowOnStart = pageToShow;
            });
        }
    }

    private void Start ()
    {
        showPage (_pageToShowOnStart);

        var analyticsParams = new Dictionary<string, string> ();
        analyticsParams.Add ("Page", _pageToShowOnStart.ToString ());
        AnalyticsManager.instance.LogEvent ("RaterShown", analyticsParams);

        show (true, null);
    }

    public override void close ()
    {
        show (false, delegate {
            base.close ();
        });
    }

    public void onYesClick ()
    {
        showPage (RatePage.RATE_REWARD);
        // The flag set here moves all later prompts to the no-reward page.
        int rewardCoins = 500;
        UserInfo.instance.Coins += rewardCoins;
        UserInfo.instance.Collections.RateRewardCollected = true;
        UserInfo.instance.save (true);

        GameObject plosion = Instantiate (Resources.Load ("Plosions/Coinplosion"), gameObject.transform) as GameObject;
        plosion.transform.position = plosionTarget.position;
        plosion.GetComponent<ParticleSystem> ().Emit (25);

        var analyticsParams = new Dictionary<string, string> ();
        analyticsParams.Add ("Reward", rewardCoins.ToString ());
        AnalyticsManager.instance.LogEvent ("RaterAwarded", analyticsParams);
    }

    public void onNoClick ()
    {
        showPage (RatePage.CONTACT);
    }

    public void onLaterClick ()
    {
        // Only dismissals after the reward count toward the three-close limit that stops prompts.
        if (UserInfo.instance.Collections.RateRewardCollected)
        {
            UserInfo.instance.Collections.RateCloses += 1;
            UserInfo.instance.save (false);

            var analyticsParams = new Dictionary<string, string> ();
            analyticsParams.Add ("CloseCount", UserInfo.instance.Collections.RateCloses.ToString ());
            AnalyticsManager.instance.LogEvent ("RaterIgnored", analyticsParams);
        }

        close ();
    }

    public void onRateClick ()
    {
        // The popup stays suppressed until Version rises above this stored value.
        UserInfo.instance.Collections.LastRatedVersion = UserInfo.instance.Version;
        UserInfo.instance.save (true);
        AbsoluteWebServices.instance.openRateURL ();

        var analyticsParams = new Dictionary<string, string> ();
        analyticsParams.Add ("Version", UserInfo.instance.Version.ToString ());
        AnalyticsManager.instance.LogEvent ("RaterClicked", analyticsParams);

        close ();
    }

    public void onContactClick ()
    {
        SupportCenterPopup.open (SupportCenterPopup.SupportPage.SUPPORT_MESSAGE, null, true);
        close ();
    }

    private void showPage (RatePage page)
    {
        if (page == _currentPage)
        {
            return;
        }

        // The old index is captured before _currentPage changes, so the fade-out closure targets
        // the outgoing page. Both pages fade over 0.25 seconds together, and the old page is
        // deactivated when its fade ends.
        int lastPage = (int)_currentPage;
        _currentPage = page;

        LeanTween.ValueTo (gameObject, 1f, 0f, 0.25f, 0f).setOnUpdate((value) => {
            _pages[lastPage].alpha = value;
        }).setOnComplete(() => {
            _pages[lastPage].gameObject.SetActive(false);
        });

        _pages [(int)page].gameObject.SetActive (true);
        LeanTween.ValueTo (gameObject, 0f, 1f, 0.25f, 0f).setOnUpdate((value) => {
            _pages[(int)page].alpha = value;
        });
    }
}
