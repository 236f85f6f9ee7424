/*
 * Shows one daily achievement as a row in the achievements popup. init stores the context and a
 * pending turn-in flag, and bindUI sets the animator state, texts, progress bar, panels and button
 * label from them. The Go button does one of two things. It can play the completion sequence,
 * which credits the awardometer, writes the round earnings to PlayerPrefs and then asks the popup
 * to replace the achievement. Otherwise it travels to the achievement's location and logs an
 * analytics event. When the manager generates an achievement for the same difficulty, the row
 * plays a reset animation and calls init with the new context a quarter second later.
 */
using System;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class AchievementDisplayItem : MonoBehaviour {
    /// <summary>
    /// Tells the owner whether a completion still waits to be turned in; animateComplete clears it.
    /// </summary>
    public bool pendingCompleteAnimation {
        get { return _pendingCompleteAnimation; }
    }

    // Unity Lifecycle

    void Awake() {
        // Needs AchievementManager.instance to be set by now; if it is null, the flag is still
        // set, so no later subscribe is tried.
        subscribeToEvents(true);
    }

    void OnDestroy() {
        subscribeToEvents(false);
    }

    // Events

    private void subscribeToEvents(bool subscribe) {
        // The flag turns repeated calls with the same value into no-ops, so the handler is never
        // added twice or removed when it was not added.
        if (_subscribedToEvents == subscribe) return;
        _subscribedToEvents = subscribe;

        if (subscribe) {
            if (AchievementManager.instance != null) AchievementManager.instance.AchievementGeneratedEvent += onAchievementGenerated;
        }
        else {
            if (AchievementManager.instance != null) AchievementManager.instance.AchievementGeneratedEvent -= onAchievementGenerated;
        }
    }

    private void onAchievementGenerated(AchievementContext achievement) {
        // Rows match by difficulty alone, because the manager keeps one daily achievement per
        // difficulty slot.
        if (achievement == null || _context == null) return;
        if (achievement.difficulty != _context.difficulty) return;

        animateReset(achievement);
    }

    // Helpers

    public void init(AchievementContext achievementContext, bool willAnimate = false) {
        // With willAnimate true, bindUI shows the total description, a full bar and "Turn In!" in
        // place of the complete idle state.
        _context = achievementContext;
        _pendingCompleteAnimation = willAnimate;
        bindUI();
    }

    public void bindUI() {
        var complete = _context.complete;

        // Complete and already turned in: only the complete idle animation plays, and the text and
        // bar keep what they had.
        if (complete && !_pendingCompleteAnimation) {
            _animator.Play("Achievement_Complete_Idle");
        }
        else {
            // During a reset the AchievementReset animation is playing, so the incomplete idle
            // state is not forced over it.
            if (!complete && !_pendingCompleteAnimation && !_resetting) {
                _animator.Play("Achievement_Incomplete_Idle");
            }

            if (descriptionText.text != null)
                descriptionText.text = _pendingCompleteAnimation ? _context.fullDescriptionTotal : _context.fullDescription;

            // content
            if (pointsText != null)
                pointsText.text = string.Format("{0}\n<size=60>{1}</size>", _context.points, Utils.pluralize("Point", _context.points, false));

            // A pending turn-in always fills the bar. Otherwise, for example, progressPercentage
            // 0.4 tweens the fill from its present value to 0.4.
            if (_pendingCompleteAnimation) setProgressBar(1f);
            else setProgressBar(complete ? 1f : _context.progressPercentage);
        }

        // state
        if (completePanel != null) completePanel.SetActive(complete);
        // The panels follow completion only, so a pending turn-in shows the complete panel.
        if (incompletePanel != null) incompletePanel.SetActive(!complete);

        // button
        goText.text = _pendingCompleteAnimation ? "Turn In!" : "Go!";
    }

    /// <summary>
    /// Clamps to 0..1; the non-instant path tweens on this gameObject over 0.5 s with no delay.
    /// </summary>
    private void setProgressBar(float percent, bool instant = false) {
        if (progressBarImage == null) return;
        if (instant) progressBarImage.fillAmount = Mathf.Clamp01(percent);
        else LeanTween.ValueTo(gameObject, progressBarImage.fillAmount, Mathf.Clamp01(percent), 0.5f, 0f).setOnUpdate((float value) => { progressBarImage.fillAmount = value; });
    }

    // Clicks

    public void onGoClick() {
        // _pendingCompleteAnimation controls the change in button state
        if (_pendingCompleteAnimation) {
            // The popup replaces this difficulty's achievement only after the 3 s completion
            // sequence ends.
            animateComplete(0f, () => {
                _achievementsPopup.resetDailyAchievement(_context.difficulty);
            });
        }
        else {
            if (_achievementsPopup != null) {
                // NONE, which easy achievements carry, means any location, so a random unlocked
                // one is used.
                _achievementsPopup.goToLocation((_context.location == LocationContext.Location.NONE) ? LocationContext.randomUnlockedLocation.location : _context.location);

                var analyticsParams = new Dictionary<string, string>();
                analyticsParams.Add("Trait", _context.trait);
                AnalyticsManager.instance.LogEvent("AchievementGoClicked", analyticsParams);
            }
        }
    }

    // Animations

    public void animateComplete(float delay = 0f, Action onComplete = null) {
        // This work runs after the delay, but the pending flag at the end is cleared at once.
        Utils.leanSetTimeout(delay, () => {
            _achievementsPopup.awardometer.incrementAwardometer(_context.points);
            // Points are credited and the difficulty is removed from the round's completed list
            // before the round is written as JSON under "gameInProgress".
            _achievementsPopup.roundEarnings.completedAchievements.Remove(_context.difficulty);

            // Marks the round as owning an awardometer collect whenever the manager still reports
            // an uncollected one.
            if (AchievementManager.instance.canCollectAwardometer) {
                _achievementsPopup.roundEarnings.hasAwardometer = true;
            }
            PlayerPrefs.SetString("gameInProgress", JsonUtility.ToJson(_achievementsPopup.roundEarnings));

            _animator.Play("AchievementComplete");

            SoundManager.instance.playSound(SoundManager.Sound.AWARD);
        });

        // onComplete is timed at 3 s after the delay, not from the end of the animator state.
        Utils.leanSetTimeout(delay + 3f, () => { if (onComplete != null) onComplete(); });

        _pendingCompleteAnimation = false;
    }

    private void animateReset(AchievementContext achievement) {
        // Set before the animation so a bindUI in the meantime does not switch to the incomplete
        // idle state.
        _resetting = true;

        _animator.Play("AchievementReset");

        Utils.leanSetTimeout(0.25f, () => {
            // Called without willAnimate, so the new achievement shows as not pending.
            init(achievement);
            _resetting = false;
        });
    }

    // Fields

    private AchievementContext _context;

    [SerializeField] private AchievementsPopup _achievementsPopup;

    [SerializeField] private GameObject completePanel;
    [SerializeField] private GameObject incompletePanel;
    [SerializeField] private GameObject checkmark;
    [SerializeField] private GameObject completedText;

    [SerializeField] private Animator _animator;

    /// <summary>
    /// True between init with willAnimate and the start of animateComplete.
    /// </summary>
    private bool _pendingCompleteAnimation;

    [SerializeField] private Image progressBarImage;
    [SerializeField] private TMP_Text pointsText;
    [SerializeField] private TMP_Text descriptionText;
    [SerializeField] private TMP_Text coinText;
    [SerializeField] private TMP_Text goText;

    private bool _subscribedToEvents;
    /// <summary>
    /// True from the start of animateReset until its delayed init has run.
    /// </summary>
    private bool _resetting;
}
