/*
 * Runs the achievements popup, which has a daily tab (three daily achievements plus the
 * awardometer chest) and a weekly tab (a grid of weekly achievement items). open() checks that
 * AchievementManager is initialized and then calls init(). init() builds or rebinds the weekly
 * items, chooses which tab to show, and binds the progress bars. close(), handleGoAction() and
 * goToLocation() all pass through the same chain of guards. That chain first plays any pending
 * daily completion, then the awardometer chest, then weekly claims, and each step calls the
 * original action again when it finishes. The popup is hidden only once nothing is left to
 * animate. The _animating flag is shared by all these steps and blocks input while any of them
 * runs.
 */
using com.absolute.data;
using com.absolute.system;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class AchievementsPopup : Popup
{
    /// <summary>
    /// Vertical distance the weekly grid scrolls for each item index; scrollToWeeklyIndex
    /// multiplies it by the index.
    /// </summary>
    private const float WEEKLY_SCROLL_STEP = 262f;
    /// <summary>
    /// Gap between the staggered creation of weekly items; item i is created i * 0.1 s after init,
    /// so item 5 appears at 0.5 s.
    /// </summary>
    private const float WEEKLY_CREATE_DELAY_SECONDS = 0.1f;

    [Header("Daily Achievements")]
    [SerializeField]
    private Canvas _dailyAchievementsPanel = null;
    [SerializeField]
    private Image _dailyProgressBarImage = null;
    [SerializeField]
    private TMP_Text _dailyProgressBarText = null;
    [SerializeField]
    private Awardometer _awardometer = null;
    [SerializeField]
    private GameObject _awardometerDailyBonusPanel = null;

    [Header("Weekly Achievements")]
    [SerializeField]
    private Canvas _weeklyAchievementsPanel = null;
    [SerializeField]
    private GameObject _weeklyDisplayItemPrefab = null;
    [SerializeField]
    private Image _weeklyProgressBarImage = null;
    [SerializeField]
    private TMP_Text _weeklyProgressBarText = null;
    [SerializeField]
    private RectTransform _weeklyGridRect = null;
    [SerializeField]
    private TMP_Text _weeklyTimerText = null;



    [SerializeField]
    private List<CategoryButton> _categoryButtons = new List<CategoryButton>();
    [SerializeField]
    private List<AchievementDisplayItem> _displayItemsDaily = new List<AchievementDisplayItem>();
    [SerializeField]
    private List<WeeklyAchievementDisplayItem> _displayItemsWeekly = new List<WeeklyAchievementDisplayItem>();
    [SerializeField]
    private List<Sprite> _weeklyRewardTypeSprites = new List<Sprite>();

    private RoundEarningsContext _roundEarnings = null;

    /// <summary>
    /// 0 is the daily tab and 1 is the weekly tab, as handled in showCategory.
    /// </summary>
    private int _currentCategory = 0;
    private bool _subscribedToEvents = false;
    private bool _animating = false;
    /// <summary>
    /// Set only after the last weekly item has been created; until then _displayItemsWeekly is
    /// incomplete.
    /// </summary>
    private bool _weeklyInitialized = false;
    /// <summary>
    /// Index of the first weekly achievement with a claimable reward, or -1 if there is none; only
    /// the first one found is kept, and reset() clears it.
    /// </summary>
    private int _claimableIndex = -1;

    public Awardometer awardometer
    {
        get { return _awardometer; }
    }

    public List<Sprite> weeklyRewardTypeSprites
    {
        get { return _weeklyRewardTypeSprites; }
    }

    public RoundEarningsContext roundEarnings { get { return _roundEarnings; } }

    public bool animating { get { return _animating; } }

    /// <summary>
    /// The optional round earnings come from a finished game round; passing null opens the popup
    /// from the lobby.
    /// </summary>
    public static void open(RoundEarningsContext roundEarnings_ = null)
    {
        // If the manager has not initialized, the game returns to the lobby instead of opening the
        // popup.
        if (!AchievementManager.instance.initialized)
        {
            MainGame.instance.switchState(MainGame.GameState.MAIN_LOBBY);
            return;
        }

        PopupManager.instance.openPopup<AchievementsPopup>(PopupManager.PopupId.ACHIEVEMENTS, (popup) =>
        {
            popup.init(roundEarnings_);
            popup.show(true);
        });
    }

    /// <summary>
    /// Clearing _claimableIndex makes the next init() search for a claimable weekly reward again.
    /// </summary>
    public override void reset()
    {
        _dailyAchievementsPanel.enabled = false;
        _weeklyAchievementsPanel.enabled = false;
        _claimableIndex = -1;

        base.reset();
    }

    public override void close()
    {
        // While weekly items are still being created and one of them is claimable, the weekly
        // auto-claim would index items that do not exist yet, so the request is ignored.
        if (!_weeklyInitialized && _claimableIndex != -1)
            return;
        if (_animating || _awardometer.animating)
            return;
        // Each try step starts its animation and returns true, then calls close() again when it
        // ends; the popup hides only after all three steps return false.
        if (tryAutoCompleteDailyAchievements(() => close()))
            return;
        if (tryAutoCollectAwardometer(() => close()))
            return;
        if (tryAutoCompleteWeeklyAchievements(() => close()))
            return;

        show(false, () =>
        {
            // A popup opened after a round clears the in-progress marker and saves the user before
            // it returns to the lobby.
            if (_roundEarnings != null)
            {
                PlayerPrefs.DeleteKey("gameInProgress");
                UserInfo.instance.save(true);
            }

            _awardometer.reset();

            AchievementManager.instance.checkForCompletedWeeklyAchievements();

            MainGame.instance.switchState(MainGame.GameState.MAIN_LOBBY);
            base.close();
        });
    }

    /// <summary>
    /// Subscribing in Awake means the handlers also run while the popup is hidden.
    /// </summary>
    void Awake()
    {
        subscribeToEvents(true);
    }

    void OnDestroy()
    {
        subscribeToEvents(false);
    }

    public void Update()
    {
        // The weekly countdown text is refreshed every frame, but only while the popup is showing.
        if (showing)
            _weeklyTimerText.text = AchievementManager.instance.weeklyAchievementsTimer;
    }

    private void subscribeToEvents(bool subscribe)
    {
        // The flag stops the handlers from being added twice or removed when they were never
        // added.
        if (_subscribedToEvents == subscribe)
            return;

        _subscribedToEvents = subscribe;

        if (subscribe)
        {
            AchievementManager.instance.AwardometerRewardedEvent += awardometerRewarded;
            AchievementManager.instance.AchievementGeneratedEvent += dailyAchievementChanged;
            AchievementManager.instance.AchievementCompletedEvent += dailyAchievementChanged;
            AchievementManager.instance.WeeklyAchievementGeneratedEvent += weeklyAchievementGenerated;
            AchievementManager.instance.WeeklyAchievementCompletedEvent += weeklyAchievementCompleted;
        }
        else
        {
            AchievementManager.instance.AwardometerRewardedEvent -= awardometerRewarded;
            AchievementManager.instance.AchievementGeneratedEvent -= dailyAchievementChanged;
            AchievementManager.instance.AchievementCompletedEvent -= dailyAchievementChanged;
            AchievementManager.instance.WeeklyAchievementGeneratedEvent -= weeklyAchievementGenerated;
            AchievementManager.instance.WeeklyAchievementCompletedEvent -= weeklyAchievementCompleted;
        }
    }

    private void awardometerRewarded()
    {
        // The bonus panel is refreshed because a reward can change whether the awardometer bonus
        // is still available.
        _awardometerDailyBonusPanel.SetActive(AchievementManager.instance.awardometerBonusAvailable);
        bindUI();
    }

    private void dailyAchievementChanged(AchievementContext context_)
    {
        bindUI();
    }

    private void weeklyAchievementGenerated(WeeklyAchievementContext context_)
    {
        bindUI();
    }

    /// <summary>
    /// The weekly items are rebound directly because completing one changes what they display.
    /// </summary>
    private void weeklyAchievementCompleted(WeeklyAchievementContext context_)
    {
        bindUI();

        // Only the items created so far: on the first open they are still being created.
        for (int i = 0; i < _displayItemsWeekly.Count; i++)
            _displayItemsWeekly[i].bindUI();
    }

    /// <summary>
    /// Weekly items must be set up first, because that step sets _claimableIndex, which the tab
    /// choice and the scroll below depend on.
    /// </summary>
    private void init(RoundEarningsContext roundEarnings_ = null)
    {
        _roundEarnings = roundEarnings_;

        initWeeklyItems();

        // With no round earnings, daily completions are checked here; the weekly tab is shown only
        // if a claimable weekly reward was found.
        if (_roundEarnings == null)
        {
            AchievementManager.instance.checkForCompletedDailyAchievements();

            if (_claimableIndex == -1)
                showCategory(0);
            else
                showCategory(1);
        }
        else
        {
            // After a round, results that include completed dailies or awardometer progress keep
            // the daily tab in front, even when a weekly reward is claimable.
            if (_roundEarnings.completedAchievements.Count > 0 || _roundEarnings.hasAwardometer)
                showCategory(0);
            else if (_claimableIndex != -1)
                showCategory(1);
            else
                showCategory(0);
        }

        _awardometer.init();

        _awardometerDailyBonusPanel.SetActive(AchievementManager.instance.awardometerBonusAvailable);

        for (int i = 0; i < AchievementManager.NUM_DAILY_ACHIEVEMENTS; ++i)
        {
            // Daily slot i is matched to the Difficulty whose underlying value is i; the bonus
            // flag is set only for difficulties that were completed in this round.
            bool canBonus = (_roundEarnings != null && _roundEarnings.completedAchievements.Contains((AchievementContext.Difficulty)i)) ? true : false;

            _displayItemsDaily[i].init(AchievementManager.instance.currentDailyAchievements[i], canBonus);
        }

        // With nothing to claim, the grid returns to the top. On later opens it jumps straight to
        // the claimable item. On the first open the scroll is left to createAllWeeklyItems, which
        // scrolls once the last item exists.
        if (_claimableIndex == -1)
            _weeklyGridRect.anchoredPosition = new Vector2(_weeklyGridRect.anchoredPosition.x, 0f);
        else if(_weeklyInitialized)
            scrollToWeeklyIndex(_claimableIndex, true);

        bindUI();
    }

    private void initWeeklyItems(System.Action onComplete = null)
    {
        // Completed weekly achievements are checked before the canClaimReward flags are read
        // below.
        AchievementManager.instance.checkForCompletedWeeklyAchievements();

        // On later opens the existing items are rebound in place rather than created again.
        if (_weeklyInitialized)
        {
            List<WeeklyAchievementContext> weeklyAchievements = AchievementManager.instance.scrambledWeeklyAchievements;

            for (int i = 0; i < AchievementManager.NUM_WEEKLY_ACHIEVEMENTS; i++)
            {
                if (weeklyAchievements[i].canClaimReward && _claimableIndex == -1)
                    _claimableIndex = i;

                _displayItemsWeekly[i].init(this, weeklyAchievements[i]);
            }

            onComplete?.Invoke();
        }
        else
            createAllWeeklyItems(onComplete);
    }

    /// <summary>
    /// Claimable detection runs at once inside the loop, while each item is created later by a
    /// timeout; so _claimableIndex is already known when init() continues, even though the items
    /// are not.
    /// </summary>
    private void createAllWeeklyItems(System.Action onComplete = null)
    {
        List<WeeklyAchievementContext> weeklyAchievements = AchievementManager.instance.scrambledWeeklyAchievements;

        for (int i = 0; i < AchievementManager.NUM_WEEKLY_ACHIEVEMENTS; ++i)
        {
            // A copy of i is made so each timeout lambda keeps its own index and does not see the
            // final loop value.
            int index = i;

            if (weeklyAchievements[i].canClaimReward && _claimableIndex == -1)
                _claimableIndex = i;

            Utils.leanSetTimeout(WEEKLY_CREATE_DELAY_SECONDS * index, () =>
            {
                createWeeklyItem(weeklyAchievements[index], index);

                // Only the timeout for the last index completes initialization, sets the flag and
                // scrolls to the claimable item with an animation.
                if (index == AchievementManager.NUM_WEEKLY_ACHIEVEMENTS - 1)
                {
                    onComplete?.Invoke();
                    _weeklyInitialized = true;

                    if (_claimableIndex != -1)
                        scrollToWeeklyIndex(_claimableIndex);
                }
            }, this.gameObject);
        }
    }

    private void createWeeklyItem(WeeklyAchievementContext weeklyContext, int index)
    {
        GameObject newDisplayItem = Instantiate(_weeklyDisplayItemPrefab, _weeklyGridRect);
        WeeklyAchievementDisplayItem displayItem = newDisplayItem.GetComponent<WeeklyAchievementDisplayItem>();

        displayItem.init(this, weeklyContext);

        // Only the first three items start their content coroutine when they are created.
        if (index < 3)
            StartCoroutine(displayItem.showContent(true));

        _displayItemsWeekly.Add(displayItem);
    }

    private void bindUI()
    {
        _dailyProgressBarImage.fillAmount = Mathf.Clamp01(AchievementManager.instance.awardometerProgressPercentage);
        // The denominator shown is fixed at 10, while the bar fill comes from the manager's
        // percentage, clamped to 0..1.
        _dailyProgressBarText.text = string.Format("{0} / {1}", AchievementManager.instance.currentAwardometerPoints, 10);

        // The weekly bar is updated only when the full set of weekly achievements exists; null
        // entries count as not complete.
        if (AchievementManager.instance.currentWeeklyAchievements.Count == AchievementManager.NUM_WEEKLY_ACHIEVEMENTS)
        {
            int completedAchievements = 0;

            for (int i = 0; i < AchievementManager.NUM_WEEKLY_ACHIEVEMENTS; i++)
            {
                if (AchievementManager.instance.currentWeeklyAchievements[i] != null && AchievementManager.instance.currentWeeklyAchievements[i].complete)
                    completedAchievements++;
            }

            _weeklyProgressBarImage.fillAmount = Mathf.Clamp01(completedAchievements / (float)AchievementManager.NUM_WEEKLY_ACHIEVEMENTS);
            _weeklyProgressBarText.text = string.Format("{0} / {1}", completedAchievements, AchievementManager.NUM_WEEKLY_ACHIEVEMENTS);
        }
    }

    /// <summary>
    /// This runs through the same guard and auto-animation chain as close() before it jumps
    /// anywhere.
    /// </summary>
    public void handleGoAction(WeeklyAchievementContext.GoAction action)
    {
        if (!_weeklyInitialized && _claimableIndex != -1)
            return;
        if (action == WeeklyAchievementContext.GoAction.NONE)
            return;
        if (_animating || _awardometer.animating)
            return;
        if (tryAutoCompleteDailyAchievements(() => handleGoAction(action)))
            return;
        if (tryAutoCollectAwardometer(() => handleGoAction(action)))
            return;
        if (tryAutoCompleteWeeklyAchievements(() => handleGoAction(action)))
            return;

        // Main game jump
        MainGame.instance.switchState(MainGame.GameState.MAIN_LOBBY);

        show(false, () =>
        {
            if (_roundEarnings != null)
            {
                PlayerPrefs.DeleteKey("gameInProgress");
                UserInfo.instance.save(true);
            }

            _awardometer.reset();

            AchievementManager.instance.checkForCompletedWeeklyAchievements();

            switch (action)
            {
                case WeeklyAchievementContext.GoAction.PLAY_GAME:
                    // The last location saved in PlayerPrefs is used if there is one; otherwise
                    // the highest unlocked location is used.
                    LocationContext.Location location = PlayerPrefs.HasKey("lastLocation") ? (LocationContext.Location)PlayerPrefs.GetInt("lastLocation") : LocationContext.highestUnlockedLocation.location;

                    MainLobby.instance.scrollRectSnap.scrollToLocation(location, false);

                    // Card select opens 0.5 s later, for the downloaded location entry that
                    // matches.
                    Utils.leanSetTimeout(0.5f, () => CardSelect.open(DownloadManager.instance.locations.Find(item => item.location == location)));
                    break;

                case WeeklyAchievementContext.GoAction.LEADERBOARDS:
                    Utils.leanSetTimeout(0.5f, () => LeaderboardPopup.open());
                    break;

                case WeeklyAchievementContext.GoAction.BOOST_SHOP:
                    Utils.leanSetTimeout(0.5f, () => BoostShop.open());
                    break;
            }

            base.close();
        });
    }

    /// <summary>
    /// This is the same exit path as handleGoAction's PLAY_GAME case, but for a location chosen by
    /// the caller; it also plays a click sound before the animation checks.
    /// </summary>
    public void goToLocation(LocationContext.Location location)
    {
        if (!_weeklyInitialized && _claimableIndex != -1)
            return;
        if (_animating || _awardometer.animating)
            return;

        SoundManager.instance.playSound(SoundManager.Sound.CLICK3);

        if (tryAutoCompleteDailyAchievements(() => goToLocation(location)))
            return;
        if (tryAutoCollectAwardometer(() => goToLocation(location)))
            return;
        if (tryAutoCompleteWeeklyAchievements(() => goToLocation(location)))
            return;

        // Main game jump
        MainGame.instance.switchState(MainGame.GameState.MAIN_LOBBY);

        show(false, () =>
        {
            if (_roundEarnings != null)
            {
                PlayerPrefs.DeleteKey("gameInProgress");
                UserInfo.instance.save(true);
            }

            _awardometer.reset();

            AchievementManager.instance.checkForCompletedWeeklyAchievements();

            MainLobby.instance.scrollRectSnap.scrollToLocation(location, false);

            Utils.leanSetTimeout(0.5f, () => CardSelect.open(DownloadManager.instance.locations.Find(item => item.location == location)));
            base.close();
        });
    }

    /// <summary>
    /// Every scroll also switches to the weekly tab.
    /// </summary>
    private void scrollToWeeklyIndex(int index, bool instant = false, float delay = 0f, System.Action onComplete = null)
    {
        showCategory(1);

        // Example: index 3 gives 262 * 3 = 786. Index 20 gives 5240, which is clamped to 3930.
        float yPos = Mathf.Clamp(WEEKLY_SCROLL_STEP * index, 0f, 3930f);

        // Any running tween with the same name is stopped first, so scrolling to the same index
        // twice does not stack tweens.
        LeanTween.StopByName(string.Format("weeklyScroll{0}", index));

        if (instant)
        {
            _weeklyGridRect.anchoredPosition = new Vector2(0f, yPos);
            onComplete?.Invoke();
        }
        else
        {
            LeanTween
                .moveY(_weeklyGridRect, yPos, 1f)
                .setOnStart(() => SoundManager.instance.playSound(SoundManager.Sound.WOOSH))
                .setDelay(delay)
                .setEase(LeanTweenType.easeOutQuad)
                .setOnComplete(onComplete)
                .setName(string.Format("weeklyScroll{0}", index));
        }
    }

    /// <summary>
    /// A fresh achievement of this difficulty is generated, and the user is saved at once.
    /// </summary>
    public void resetDailyAchievement(AchievementContext.Difficulty diff)
    {
        SoundManager.instance.playSound(SoundManager.Sound.BONUS);

        AchievementManager.instance.generateAchievement(diff);

        UserInfo.instance.save(false);
    }

    public void onCategoryButtonClick(int category)
    {
        // Clicks are ignored during animations and on the tab that is already shown.
        if (_animating || _awardometer.animating)
            return;
        if (_currentCategory == category)
            return;

        SoundManager.instance.playSound(SoundManager.Sound.CLICK3);

        showCategory(category);
    }

    private void showCategory(int category)
    {
        for (int i = 0; i < _categoryButtons.Count; ++i)
            _categoryButtons[i].enable(i == category);

        _currentCategory = category;

        switch (_currentCategory)
        {
            case 0:
                _dailyAchievementsPanel.enabled = true;
                _weeklyAchievementsPanel.enabled = false;
                break;

            case 1:
                _dailyAchievementsPanel.enabled = false;
                _weeklyAchievementsPanel.enabled = true;
                break;
        }
    }

    /// <summary>
    /// Returns true when the chest animation has started; _animating stays set until the chest
    /// finishes, and then onComplete runs.
    /// </summary>
    private bool tryAutoCollectAwardometer(System.Action onComplete = null)
    {
        bool animateSomthing = false;

        if (AchievementManager.instance.canCollectAwardometer)
        {
            animateSomthing = true;

            _animating = true;

            showCategory(0);
            _awardometer.openChest(() =>
            {
                _animating = false;
                onComplete?.Invoke();
            });
        }

        return animateSomthing;
    }

    private bool tryAutoCompleteDailyAchievements(System.Action onComplete = null)
    {
        bool animateSomthing = false;

        // _animating is set before the checks and cleared again below if no daily item needed an
        // animation.
        _animating = true;

        // Animations are chained 2 s apart, starting at 0.5 s. If EASY and HARD are pending, EASY
        // starts at 0.5 s and HARD at 2.5 s, and onComplete runs at 4.5 s.
        float delay = 0.5f;

        // Only a popup opened after a round can auto-complete dailies, and only for difficulties
        // completed in that round whose item still has a completion animation pending.
        if (_roundEarnings != null)
        {
            bool canBonusEasy = _roundEarnings.completedAchievements.Contains(AchievementContext.Difficulty.EASY);
            bool canBonusMedium = _roundEarnings.completedAchievements.Contains(AchievementContext.Difficulty.MEDIUM);
            bool canBonusHard = _roundEarnings.completedAchievements.Contains(AchievementContext.Difficulty.HARD);

            if (canBonusEasy && _displayItemsDaily[0].pendingCompleteAnimation)
            {
                _displayItemsDaily[0].animateComplete(delay, () => resetDailyAchievement(AchievementContext.Difficulty.EASY));
                delay += 2f;
                animateSomthing = true;
            }

            if (canBonusMedium && _displayItemsDaily[1].pendingCompleteAnimation)
            {
                _displayItemsDaily[1].animateComplete(delay, () => resetDailyAchievement(AchievementContext.Difficulty.MEDIUM));
                delay += 2f;
                animateSomthing = true;
            }

            if (canBonusHard && _displayItemsDaily[2].pendingCompleteAnimation)
            {
                _displayItemsDaily[2].animateComplete(delay, () => resetDailyAchievement(AchievementContext.Difficulty.HARD));
                delay += 2f;
                animateSomthing = true;
            }
        }

        if (!animateSomthing)
            _animating = false;
        else
        {
            showCategory(0);

            Utils.leanSetTimeout(delay, () =>
            {
                _animating = false;
                onComplete?.Invoke();
            }, this.gameObject);
        }

        return animateSomthing;
    }

    /// <summary>
    /// Each claimable weekly item scrolls into view and then plays its completion, spaced 4.5 s
    /// apart. With two claimable items the scrolls start at 0 s and 4.5 s, and onComplete runs at 9
    /// s.
    /// </summary>
    private bool tryAutoCompleteWeeklyAchievements(System.Action onComplete = null)
    {
        bool animatingSomthing = false;

        if (AchievementManager.instance.weeklyAchievementsHasClaimableReward)
        {
            showCategory(1);

            _animating = true;

            float delay = 0f;

            List<WeeklyAchievementContext> weeklyAchievements = AchievementManager.instance.scrambledWeeklyAchievements;

            for (int i = 0; i < AchievementManager.NUM_WEEKLY_ACHIEVEMENTS; i++)
            {
                if (weeklyAchievements[i].canClaimReward)
                {
                    int index = i;
                    // The copied index makes each completion callback animate the item it scrolled
                    // to.
                    scrollToWeeklyIndex(index, false, delay, () => _displayItemsWeekly[index].animateComplete());
                    delay += 4.5f;
                }
            }

            Utils.leanSetTimeout(delay, () =>
            {
                _animating = false;
                onComplete?.Invoke();
            }, this.gameObject);

            animatingSomthing = true;
        }

        return animatingSomthing;
    }
}
