/*
 * Shows one text notification at a time by sliding a panel to its shown x position and, after a
 * fixed delay, back out; messages arriving while one is showing wait in a first-in first-out
 * queue. Awake subscribes to DownloadContext's location-changed and location-expired events and
 * turns them into messages, and the last instance to wake is exposed as the static instance. The
 * slide-out's completion clears _showing and starts the next queued message, so _showing stays
 * true as long as a panel is on screen.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class DownloadNotif: MonoBehaviour
{
    private const float SHOWING_X_POS = 0f;
    private const float HIDING_X_POS = 750f;

    /// <summary>
    /// The delay goes on the slide-out tween, which is scheduled at the same moment as the
    /// slide-in.
    /// </summary>
    private const float SECONDS_TO_DISPLAY = 12f;

    [SerializeField]
    private RectTransform mainRect;

    [SerializeField]
    private TMPro.TMP_Text messageText;

    private static DownloadNotif _instance;
    public static DownloadNotif instance { get { return _instance; } }

    private bool _subscribedToEvents;
    private bool _showing = false;
    private List<string> _queue = new List<string>();

    void Awake()
    {
        _instance = this;
        subscribeToEvents(true);
    }

    void OnDestroy()
    {
        subscribeToEvents(false);
    }

    private void subscribeToEvents(bool subscribe)
    {
        // The guard keeps handlers from being added or removed twice.
        if (_subscribedToEvents == subscribe)
        {
            return;
        }

        _subscribedToEvents = subscribe;

        if (subscribe)
        {
            DownloadContext.LocationChangesFoundEvent += onLocationChangesFound;
            DownloadContext.LocationExpiredEvent += onLocationExpired;
        }
        else
        {
            DownloadContext.LocationChangesFoundEvent -= onLocationChangesFound;
            DownloadContext.LocationExpiredEvent -= onLocationExpired;
        }
    }

    private void onLocationChangesFound(string message)
    {
        // Empty update text shows nothing and isn't queued.
        if (string.IsNullOrEmpty(message)) return;
        showNotif(message);
    }

    private void onLocationExpired(string locationName)
    {
        showNotif(string.Format("<color=yellow><size=+5><b>Event Ended!</b></size></color>\n{0}", locationName));
    }

    // Public

    public void showNotif(string message)
    {
        if (_showing)
        {
            _queue.Add(message);
            return;
        }

        _showing = true;
        messageText.text = message;

        slide(true);

        // Example: the slide-in takes 0.5 s, the slide-out starts 12 s after this call and takes
        // 0.25 s, so the panel is fully hidden about 12.25 s after showNotif.
        closeNotif(SECONDS_TO_DISPLAY);
    }

    private void closeNotif(float delay = 0)
    {
        slide(false, delay, () =>
        {
            _showing = false;

            if (_queue.Count > 0)
            {
                // The head of the queue leaves it as it is shown. showNotif runs while _showing is
                // false, so it shows the message straight away rather than queueing it.
                string message = _queue[0];
                _queue.RemoveAt(0);
                showNotif(message);
            }
        });
    }

    // Calls from Inspector

    public void onClick()
    {
        // The click's slide-out replaces the delayed one, so that can't hide the next message early.
        LeanTween.cancel(mainRect.gameObject);
        closeNotif();
    }

    private void slide(bool shouldShow, float delay = 0, Action onComplete = null)
    {
        var newX = shouldShow ? SHOWING_X_POS : HIDING_X_POS;
        // Showing is slower and eases out; hiding is faster and eases in.
        var timeToSlide = shouldShow ? 0.5f : 0.25f;
        var leanTweenType = shouldShow ? LeanTweenType.easeOutQuad : LeanTweenType.easeInQuad;

        LeanTween.moveX(mainRect, newX, timeToSlide).setDelay(delay).setEase(leanTweenType).setOnComplete(onComplete);
    }
}
