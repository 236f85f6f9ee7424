/*
 * Slides in a toast for achievement progress. Each AchievementIncrementedEvent that passes the
 * opt-out and frequency checks is queued. The head of the queue is bound and slid in, its bar is
 * tweened to the current progress, and it slides out after four seconds. The slide-out's
 * completion removes the head, clears _showing and starts the next item, so one toast shows at a
 * time. A click cancels the panel's pending tweens and closes it at once.
 */
using com.absolute.system;
using System;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class AchievementNotification : MonoBehaviour {
    void Start() {
        subscribeToEvents(true);
    }

    void OnDestroy() {
        subscribeToEvents(false);
    }

    // Events

    private void subscribeToEvents(bool subscribe) {
        if (_subscribedToEvents == subscribe) return;
        _subscribedToEvents = subscribe;

        if (subscribe) {
            if (AchievementManager.instance != null) AchievementManager.instance.AchievementIncrementedEvent += onAchievementIncremented;
        }
        else {
            if (AchievementManager.instance != null) AchievementManager.instance.AchievementIncrementedEvent -= onAchievementIncremented;
        }
    }

    private void onAchievementIncremented(BaseAchievementContext achievement) {
        // check if u wanna see this daily
        if (MainGame.instance.pushNotificationsContext.opt_out) return;

        // check if we should display this
        if (achievement.showNotifEveryX > 0
          && achievement.currentProgress > 0
          && achievement.currentProgress % achievement.showNotifEveryX != 0
          && achievement.currentProgress != achievement.progressToComplete)
            return;

        // Queued even while another toast is showing; showNotif starts only when none is active.
        _queue.Add(achievement);
        if (!_showing)
            showNotif();
    }

    private void showNotif() {
        _showing = true; // lock!

        // Reads without removing; the item stays at the head until its slide-out completes.
        _currentAchievement = _queue[0];
        bindUI();

        // The bar starts one step back, as set in bindUI, and tweens to the current value once the
        // panel is in place.
        slide(true, 0f, () => setProgressBar(_currentAchievement.progressPercentage));
        closeNotif(SECONDS_TO_DISPLAY);
    }

    private void closeNotif(float delay = 0f) {
        // The shown item is removed once it has slid away, so a click's close, which replaces the
        // delayed one, removes it only once.
        slide(false, delay, () => {
            if (_queue.Count > 0) _queue.RemoveAt(0);
            _showing = false; // unlock!

            // process next!
            if (_queue.Count > 0) showNotif();
        });
    }

    // Clicks

    public void onClick() {
        // Only tweens on mainRect are cancelled; the progress bar tween runs on this gameObject
        // and continues.
        LeanTween.cancel(mainRect.gameObject);
        closeNotif(0f);
    }

    // Helpers

    private void slide(bool shouldShow, float delay = 0f, Action onComplete = null) {
        // Showing takes 1 s with ease-out; hiding takes 0.5 s with ease-in-back.
        var x = shouldShow ? SHOWING_X_POS : HIDING_X_POS;
        var duration = shouldShow ? 1f : 0.5f;
        var type = shouldShow ? LeanTweenType.easeOutSine : LeanTweenType.easeInBack;
        LeanTween.moveX(mainRect, x, duration).setDelay(delay).setEase(type).setOnComplete(onComplete);
    }

    private void setProgressBar(float percent, bool instant = false) {
        if (progressBarImage == null) return;
        if (instant) progressBarImage.fillAmount = Mathf.Clamp01(percent);
        else LeanTween.ValueTo(gameObject, progressBarImage.fillAmount, Mathf.Clamp01(percent), 0.5f, 0f).setOnUpdate((float value) => { progressBarImage.fillAmount = value; });
    }

    private void bindUI() {
        if (descriptionText != null) {
            descriptionText.text = _currentAchievement.fullDescriptionTotal;
        }

        dailyIcon.SetActive(_currentAchievement.achievementType == BaseAchievementContext.AchievementType.DAILY);
        weeklyIcon.SetActive(_currentAchievement.achievementType == BaseAchievementContext.AchievementType.WEEKLY);

        // Reaching the goal counts as complete even when the context's own flag is not set.
        var complete = _currentAchievement.complete || _currentAchievement.currentProgress >= _currentAchievement.progressToComplete;

        if (completePanel != null) completePanel.SetActive(complete);
        if (incompletePanel != null) incompletePanel.SetActive(!complete);

        // decrement progress by one because we ++ before this
        var percentage = (_currentAchievement.currentProgress - 1) / (float)_currentAchievement.progressToComplete;
        // For example, progress 3 of 10 sets the bar to 0.2 instantly before showNotif tweens it
        // to the current percentage.
        setProgressBar(percentage, true);
    }

    [SerializeField] private RectTransform mainRect;

    [SerializeField] private GameObject checkmark;
    [SerializeField] private GameObject completePanel;
    [SerializeField] private GameObject incompletePanel;
    [SerializeField] private GameObject dailyIcon;
    [SerializeField] private GameObject weeklyIcon;
    [SerializeField] private Image progressBarImage;
    [SerializeField] private TMP_Text descriptionText;

    private readonly float SHOWING_X_POS = 15f;
    private readonly float HIDING_X_POS = -750f;
    private readonly float SECONDS_TO_DISPLAY = 4f;
    /// <summary>
    /// Pending toasts in arrival order; index 0 is the one showing.
    /// </summary>
    private List<BaseAchievementContext> _queue = new List<BaseAchievementContext>();

    private BaseAchievementContext _currentAchievement;

    private bool _subscribedToEvents;

    /// <summary>
    /// Lock that keeps a second toast from starting while one is on screen.
    /// </summary>
    private bool _showing;
}
