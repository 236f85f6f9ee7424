/*
 * Wraps the Heyzap SDK for incentivized (rewarded) and interstitial ads, through a singleton set
 * in Awake. requestRewarded stores a callback, then either shows an ad that is ready or fetches
 * one. The display listener registered in Start shows the fetched ad when it becomes available,
 * but only if a watch was requested. Completion runs the stored callback once, raises
 * OnAdCompleteRewardedEvent and then calls finishVideoWatch. finishVideoWatch clears the request,
 * hides the loading overlay and fetches the next ad while the user still has videos left. Music is
 * muted while ad audio plays and restored afterwards.
 */
using com.absolute.data;
using com.absolute.system;
using System;
using UnityEngine;

/// <summary>
/// Manages HeyZap
/// </summary>
public class AdManager : MonoBehaviour 
{        
    private static AdManager _instance;
    private readonly string _appId = "YOUR_HEYZAP_PUBLISHER_ID";

    public delegate void OnAdStartedDelegate();
    public OnAdStartedDelegate OnAdStartedEvent = null;

    public delegate void OnAdFinishedDelegate();
    public OnAdFinishedDelegate OnAdFinishedEvent = null;

    public delegate void OnAdCompleteRewardedDelegate();
    public OnAdCompleteRewardedDelegate OnAdCompleteRewardedEvent = null;

    /// <summary>
    /// Holds the music mute setting from before the ad audio started, so it can be restored when
    /// the audio finishes.
    /// </summary>
    private bool _wasMuted = false;

    private Action _adCompletedCallback = null;

    /// <summary>
    /// Set by requestRewarded and cleared by finishVideoWatch; it separates a real watch request
    /// from a background pre-fetch.
    /// </summary>
    private bool _wantsToWatch = false;

    public static AdManager instance
    {
        get { return _instance; }
    }

    private void Awake()
    {
        _instance = this;
    }

    private void Start()
    {
        if (_appId != string.Empty)
        {            
            // Start Heyzap plugin
            Heyzap.HeyzapAds.Start(_appId, 1);

            // Listen for HeyZap events
            Heyzap.HZIncentivizedAd.AdDisplayListener listener = delegate (string adState, string adTag)
            {
                Utils.log("HeyZap Ad Listener: " + adState);

                // Both the "failed" state and "incentivized_result_complete" run the full
                // completion path, including the stored callback and the rewarded event.
                if (adState.Equals("failed"))
                {
                    handleAdCompletedEvents();
                }

                if (adState.Equals("available"))
                {
                    if (_wantsToWatch)
                        Heyzap.HZIncentivizedAd.Show();                    
                }

                // A failed fetch ends the request only while the user is waiting to watch; a
                // failed pre-fetch is otherwise ignored.
                if (adState.Equals("fetch_failed"))
                {
                    if (_wantsToWatch)
                        handleAdCompletedEvents();
                }

                if (adState.Equals("audio_starting"))
                {
                    _wasMuted = MainGame.instance.playerSettingsContext.musicMuted;
                    MainGame.instance.playerSettingsContext.musicMuted = true;
                }

                if (adState.Equals("audio_finished"))
                    MainGame.instance.playerSettingsContext.musicMuted = _wasMuted;

                if (adState.Equals("incentivized_result_complete"))
                {
                    handleAdCompletedEvents();
                }

                // An incomplete view ends the watch without running the callback or the rewarded
                // event.
                if (adState.Equals("incentivized_result_incomplete"))
                {
                    finishVideoWatch();
                }
            };

            Heyzap.HZIncentivizedAd.SetDisplayListener(listener);
        }
    }

    /// <summary>
    /// Debug menu for heyzap
    /// </summary>
    public void showTestSuite()
    {
        Heyzap.HeyzapAds.ShowMediationTestSuite();
    }
    
    public void preFetchRewarded()
    {
        if (Heyzap.HZIncentivizedAd.IsAvailable())
        {
            Utils.log("Ad already available, no need to pre-fetch.");
        }
        else
        {
            Utils.log("Pre-Fetching rewarded video.");
            Heyzap.HZIncentivizedAd.Fetch();
        }
    }

    /// <summary>
    /// Plays a video ad. Will automatically re-fetch when needed.
    /// </summary>
    /// <param name="onComplete"></param>
    public void requestRewarded(Action onComplete = null)
    {
        // The flag must be set before Fetch, so that the listener's "available" state knows to
        // show the ad.
        _wantsToWatch = true;

        _adCompletedCallback = onComplete;
        if (Heyzap.HZIncentivizedAd.IsAvailable())
        {
            Utils.log("Showing rewarded video.");
            Heyzap.HZIncentivizedAd.Show();
        }
        else
        {
            Utils.log("Fetching rewarded video.");
            Heyzap.HZIncentivizedAd.Fetch();
        }
        LoadingAd.show(true);

        // safe guard against the video not playing at all, which blocks the user from interaction.
        Utils.leanSetTimeout(30f, () => LoadingAd.show(false));       
    }


    /// <summary>
    /// Plays an Interstitial ad.
    /// </summary>
    public void requestInterstitial()
    {
        // The stored rewarded callback is cleared, so a later completion event cannot run it for
        // this ad.
        _adCompletedCallback = null;

        LoadingAd.show(true);

        // safe guard against the regular ad not playing at all, which blocks the user from interaction.
        // this event merely hides the loading screen. We don't want to continue the game
        Utils.leanSetTimeout(10f, () => LoadingAd.show(false));

        Heyzap.HZInterstitialAd.Show();
    }

    private void finishVideoWatch()
    {
        _wantsToWatch = false;    

        LoadingAd.show(false);

        if (UserInfo.instance.collectVideosLeft > 0)
            Heyzap.HZIncentivizedAd.Fetch();
    }

    /// <summary>
    /// The callback is cleared after it runs, so repeated completion states call it at most once;
    /// the event has no such guard.
    /// </summary>
    private void handleAdCompletedEvents()
    {
        if (_adCompletedCallback != null)
        {
            _adCompletedCallback();
            _adCompletedCallback = null;
        }

        if (OnAdCompleteRewardedEvent != null)
            OnAdCompleteRewardedEvent();

        finishVideoWatch();
    }
}
