/*
 * Shows a 25-row leaderboard for the user's group with a countdown to the next reset, plus a chest
 * reward flow for ranks 1 to 3 once the period is finished. The static open refreshes the
 * leaderboard, opens the popup and, after its show animation, sets the round earnings and calls
 * init. init waits for player data, copies the list and calls load, which builds or rebinds the
 * rows and then scrolls to the user and animates their row from its old rank when round earnings
 * were given. Update drives updateTimer once per second, and the chest steps are gated by
 * _animating, _rewardReady and _chestOpened. reset returns every element and flag to its starting
 * state.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using UnityEngine.Events;
using System.Collections.Generic;
using com.absolute.data;
using com.absolute.system;

public class LeaderboardPopup : Popup
{
    #region Private Constants

    /// <summary>
    /// Number of rows built, and the upper bound applied to the user's old display rank;
    /// createAllItems reads _players at every index below this count.
    /// </summary>
    private const int ITEM_COUNT = 25;
    /// <summary>
    /// Stagger between the first five rows: rows 0 to 4 are created at 0, 0.05, 0.1, 0.15 and 0.2
    /// seconds.
    /// </summary>
    private const float CREATE_DELAY_SECONDS = 0.05f;
    /// <summary>
    /// Seconds init waits before trying again while the leaderboard context has no players.
    /// </summary>
    private const float RETRY_LOAD_DELAY = 0.25f;
    /// <summary>
    /// Local Y of the first row inside the grid; row n sits at -117.5 - 190 * n, so row 2 is at
    /// -497.5.
    /// </summary>
    private const float ITEM_START_Y_POS = -117.5f;
    /// <summary>
    /// Height of one row, used for row targets, for shifting rows down and for the scroll offset in
    /// scrollToIndex.
    /// </summary>
    private const float ITEM_STEP = 190f;

    #endregion

    #region Private Member Data

    /// <summary>
    /// Its speed is eased from -10 to -0.5 when a chest moves to the center.
    /// </summary>
    [SerializeField]
    private RotateZ _sunburstRotateZ;

    [SerializeField]
    private GameObject _leaderBoardItemPrefab;

    [SerializeField]
    private GameObject _loadingSpinner;

    [SerializeField]
    private GameObject _collectRewardButton;

    [SerializeField]
    private GameObject _dayEndTitle;

    [SerializeField]
    private GameObject _scrollBlockingPanel;

    [SerializeField]
    private GameObject _chestRewardText;

    [SerializeField]
    private GameObject _rewardTitleText;

    [SerializeField]
    private GameObject _chestEarningsPanel;

    [SerializeField]
    private GameObject _chestEarningsThanksButton;

    [SerializeField]
    private GameObject _rewardMainPanel;

    [SerializeField]
    private GameObject _internetPanel;

    [SerializeField]
    private GameObject _niceButton;

    [SerializeField]
    private GameObject _timerLabelText;

    [SerializeField]
    private GameObject _timerInfoButton;

    [SerializeField]
    private GridLayoutGroup _playerGrid;

    [SerializeField]
    private CanvasGroup _loadingSpinnerCanvasGroup;

    [SerializeField]
    private CanvasGroup _timerCanvasGroup;

    [SerializeField]
    private CanvasGroup _rewardInfoPanelCanvasGroup;

    [SerializeField]
    private CanvasGroup _chestRewardCanvasGroup;

    [SerializeField]
    private CanvasGroup _leaderboardGridCanvasGroup;

    [SerializeField]
    private Image _sunburstImage;

    [SerializeField]
    private TMP_Text _timerText;

    [SerializeField]
    private TMP_Text _groupNumberText;

    [SerializeField]
    private TMP_Text _rankedText;

    [SerializeField]
    private Material _goldCrownMaterial;

    [SerializeField]
    private Material _bronzeCrownMaterial;

    [SerializeField]
    private InformationBubble _infoBubble;

    [SerializeField]
    private Color _localPlayerColor;

    [SerializeField]
    private Color _itemBackingColor1;

    [SerializeField]
    private Color _itemBackingColor2;

    [SerializeField]
    private RectTransform _itemGridRect;

    [SerializeField]
    private RectTransform _rewardsPanelRect;

    [SerializeField]
    private RectTransform _chestCenterPosRect;

    [SerializeField]
    private RectTransform _tempPlayerRect;

    [SerializeField]
    private ScrollRect _itemScrollRect;

    /// <summary>
    /// Indexed by rank minus one, so entry 0 belongs to rank 1; close, bindFinishedUI and
    /// onCollectRewardClick all rely on this mapping.
    /// </summary>
    [SerializeField]
    private List<Chest> _chests = new List<Chest>();

    /// <summary>
    /// Parallel to _chests; animateChestToCenter picks the sunburst colour by the chest's index.
    /// </summary>
    [SerializeField]
    private List<Color> _chestSunburstColors = new List<Color>();

    [SerializeField]
    private List<ChestEarningsItem> _chestEarningItems = new List<ChestEarningsItem>();

    /// <summary>
    /// The manager's context; its player order is the current ranking and is compared with _players
    /// to find where the user ends up.
    /// </summary>
    private LeaderboardGroupContext _leaderboardContext;
    /// <summary>
    /// Set only by open; when non-null the popup uses the post-round layout, animates the rank
    /// change and hands off to follow-up popups on close instead of running the chest flow.
    /// </summary>
    private RoundEarningsContext _roundEarnings;
    /// <summary>
    /// Status seen on the previous timer tick, so updateTimer can spot the change from VALID to
    /// FINISHED.
    /// </summary>
    private LeaderboardManager.LeaderboardStatus _lastLeaderboardStatus;

    /// <summary>
    /// Copy of the context's players that may be re-sorted by old display scores, so the user's
    /// index here can differ from their index in the context list.
    /// </summary>
    private List<LeaderboardPlayerContext> _players = new List<LeaderboardPlayerContext>();
    /// <summary>
    /// Row components in creation order; row i shows _players[i].
    /// </summary>
    private List<LeaderboardItem> _items = new List<LeaderboardItem>();

    private Coroutine _scrollAudioCoroutine;

    /// <summary>
    /// Set by a drag; scrollToIndex then does nothing until reset clears it.
    /// </summary>
    private bool _dragged;
    private bool _initialized;
    private bool _chestOpened;
    /// <summary>
    /// True once a chest has moved to the center, so the next click on it opens it.
    /// </summary>
    private bool _rewardReady;
    /// <summary>
    /// Blocks close while a chest moves or earnings animate.
    /// </summary>
    private bool _animating;
    private bool _hasInternet;

    /// <summary>
    /// Set only after init in open's callback and cleared when closing, so the timer stops ticking
    /// during the hide animation.
    /// </summary>
    private bool _runUpdate;

    #endregion

    #region Private Properties

    /// <summary>
    /// Starts at -1 so the first Update, where the whole-second part of Time.time is 0 or more,
    /// always runs updateTimer.
    /// </summary>
    private float _lastSecond = -1f;

    /// <summary>
    /// LeanTween id of the current scroll tween; -1 until a scroll has been started.
    /// </summary>
    private int _scrollToLocalTweenId = -1;

    /// <summary>
    /// Manager's last update hour at the time the rows were bound; load compares it to decide
    /// whether to show the spinner.
    /// </summary>
    private int _lastUpdatedHour = -1;

    #endregion

    public RoundEarningsContext roundEarnings
    {
        get { return _roundEarnings; }
    }

    public Material goldCrownMaterial
    {
        get { return _goldCrownMaterial; }
    }

    public Material bronzeCrownMaterial
    {
        get { return _bronzeCrownMaterial; }
    }

    private void Update()
    {
        // Nothing runs until init has finished and open has set _runUpdate.
        if (!_active || !_initialized || !_runUpdate) return;
        //Update once every second
        if ((int)Time.time != (int)_lastSecond)
        {
            // Only the whole-second parts are compared, so Time.time going from 4.98 to 5.01
            // triggers one update.
            _lastSecond = Time.time;
            updateTimer();
        }
    }

    /// <summary>
    /// A null roundEarnings selects the normal layout. The refresh is requested before opening, and
    /// init runs in show's completion callback so _roundEarnings is set before init reads it.
    /// </summary>
    public static void open(RoundEarningsContext roundEarnings = null)
    {
        LeaderboardManager.instance.updateLeaderboard();

        PopupManager.instance.openPopup<LeaderboardPopup>(PopupManager.PopupId.LEADERBOARD, popup =>
        {
            popup.show(true, () =>
            {
                popup._roundEarnings = roundEarnings;
                popup.init();
                popup._runUpdate = true;
            });
        });
    }

    #region Popup Overrides

    public override void close()
    {
        // Ignored while a chest or earnings animation runs; callers must wait for _animating to
        // clear.
        if (_animating) return;

        LeaderboardManager.LeaderboardStatus leaderboardStatus = LeaderboardManager.instance.getLeaderboardStatus();

        if (leaderboardStatus == LeaderboardManager.LeaderboardStatus.FINISHED)
        {
            // The chest flow is only run when no onClose is pending, no round earnings are shown
            // and the device had internet at init.
            if (onClose == null && _roundEarnings == null && _hasInternet)
            {
                int rank = LeaderboardManager.instance.userData.rank;

                // Ranks 1 to 3 map to chest indices 0 to 2; the first close centers the chest, the
                // second opens it, and only once it is opened does close go on to hide.
                if (rank < 4)
                {
                    if (!_rewardReady)
                    {
                        animateChestToCenter(_chests[rank - 1]);
                        return;
                    }
                    else if (!_chestOpened)
                    {
                        onChestClick(rank - 1);
                        return;
                    }
                }
                else
                {
                    // Ranks of 4 or more have no chest, so the period is marked complete right
                    // away before hiding.
                    LeaderboardManager.instance.handleLeaderboardComplete();
                }
            }
        }

        // Set before the hide animation so repeated close calls and timer ticks stop while it
        // runs.
        _animating = true;
        canClose = false;
        _runUpdate = false;

        show(false, delegate ()
        {
            if (_roundEarnings != null)
            {
                // Clearing the rank change means the stored state carries no score delta, so a
                // later load shows the user at their real score and rank.
                _roundEarnings.leaderboard_rank_old = 0;
                _roundEarnings.leaderboard_score_old = 0;
                _roundEarnings.leaderboard_score_delta = 0;

                // The round state stays under the gameInProgress key while a stamp or achievements
                // popup follows; only the lobby branch deletes it.
                PlayerPrefs.SetString("gameInProgress", JsonUtility.ToJson(_roundEarnings));

                LocationContext locationContext = _roundEarnings.location.getContext();

                // Follow-ups are chosen in order: stamp popup, then achievements popup, otherwise
                // back to the main lobby.
                if (_roundEarnings.shouldShowStampPopup)
                {
                    StampPopup.open(locationContext, _roundEarnings);
                }
                else if (_roundEarnings.shouldShowAchievementsPopup)
                {
                    AchievementsPopup.open(_roundEarnings);
                }
                else
                {
                    UserInfo.instance.save();
                    PlayerPrefs.DeleteKey("gameInProgress");
                    MainGame.instance.switchState(MainGame.GameState.MAIN_LOBBY);
                }

                UserInfo.instance.save();
            }

            canClose = true;

            // The base close runs only after the hide animation finishes.
            base.close();
        });
    }

    /// <summary>
    /// reset does not clear _initialized or _items, so a later open skips row creation and load
    /// rebinds the existing rows through initItems.
    /// </summary>
    public override void reset()
    {
        if (LeanTween.isTweening(_scrollToLocalTweenId))
        {
            LeanTween.Stop(_scrollToLocalTweenId);
        }

        if (_scrollAudioCoroutine != null)
        {
            StopCoroutine(_scrollAudioCoroutine);
        }

        //Reset Chests
        for (int i = 0; i < _chests.Count; i++)
        {
            // Undoes animateChestToCenter, which hides the other chests, scales the chosen one to
            // 1 and moves it to the center.
            _chests[i].show(true, true, 0.5f);
            _chests[i].switchState(Chest.ChestState.NORMAL);
            _chests[i].rect.localScale = Vector3.one * 0.6f;
            _chests[i].rect.localPosition = Vector3.zero;
        }

        // 450 is the collapsed width; animateChestToCenter widens the panel to 1242.
        _rewardsPanelRect.sizeDelta = new Vector2(450f, _rewardsPanelRect.sizeDelta.y);
        _rewardInfoPanelCanvasGroup.alpha = 1f;
        _chestRewardCanvasGroup.alpha = 0f;

        _collectRewardButton.SetActive(false);
        _dayEndTitle.SetActive(false);

        // Undoes bindFinishedUI, which hides the timer and shows the day-end title, ranked text or
        // collect button.
        _timerCanvasGroup.gameObject.SetActive(true);
        _rankedText.gameObject.SetActive(false);
        _scrollBlockingPanel.SetActive(false);
        _chestRewardText.SetActive(false);
        _sunburstImage.gameObject.SetActive(false);

        _chestEarningsPanel.SetActive(false);
        _niceButton.SetActive(false);
        _timerLabelText.SetActive(true);
        _timerInfoButton.SetActive(true);
        _leaderboardGridCanvasGroup.alpha = 0f;

        // Restores the timer layout that init shrinks to size 60 at y 16.6 for the post-round
        // view.
        _timerText.fontSize = 129.6f;
        _timerText.transform.localPosition = new Vector3(0f, -75.8f, 0f);

        // Group 0 is hidden by animateChestToCenter and group 1 is shown when rows are bound, so
        // both return to their starting visibility.
        showGroup(_groups[0], true, 0.1f);
        showGroup(_groups[1], false, 0.1f);

        _dragged = false;
        // Re-enabled so the grid lays rows out again; initItems and createAllItems disable it
        // afterwards so manual row moves are not overridden.
        _playerGrid.enabled = true;
        _chestOpened = false;
        _rewardReady = false;
        _animating = false;
        _itemScrollRect.verticalNormalizedPosition = 1f;

        // Also returns the user's row from _tempPlayerRect to the grid at its original sibling
        // position.
        killPlayerRankAnimation();

        base.reset();
    }

    #endregion

    #region Initialization

    private void init()
    {
        _leaderboardContext = LeaderboardManager.instance.context;

        // Blocks scrolling until rows are ready; it is cleared when rows finish binding, or by
        // animatePlayerToNewRank in the post-round view.
        _scrollBlockingPanel.SetActive(true);

        if (_leaderboardContext.players.Count < 1)
        {
            // Retries every 0.25 seconds, tied to this gameObject, until the manager has players.
            Utils.leanSetTimeout(RETRY_LOAD_DELAY, delegate ()
            {
                init();
            }, gameObject);

            return;
        }

        // Reachability is checked once per init; without it the internet panel replaces the reward
        // panel, and both close and bindFinishedUI skip the chest flow.
        _hasInternet = (Application.internetReachability != NetworkReachability.NotReachable);
        _internetPanel.SetActive(!_hasInternet);
        _rewardMainPanel.SetActive(_hasInternet);

        // Copied so that sortLocalPlayerList reorders only this popup's list and not the
        // manager's.
        _players = new List<LeaderboardPlayerContext>(_leaderboardContext.players);

        LeaderboardManager.LeaderboardStatus leaderboardStatus = LeaderboardManager.instance.getLeaderboardStatus();
        load(delegate ()
        {
            if (_active)
            {
                // Rows 0 and 1 need no scroll; otherwise the grid scrolls with tick sounds after
                // 0.5 seconds, e.g. index 7 scrolls to 190 * 6 = 1140.
                int index = _players.FindIndex(player => player.isUser);

                if (index < 2)
                {
                    if (_roundEarnings != null)
                    {
                        animatePlayerToNewRank();
                    }
                }
                else
                {
                    scrollToIndex(index, 0.5f, true, delegate ()
                    {
                        if (_roundEarnings != null)
                        {
                            animatePlayerToNewRank();
                        }
                    });
                }
            }
        });

        if (_roundEarnings != null)
        {
            // Post-round layout: the Nice button replaces the timer label and info button, and the
            // timer text is smaller, so the finished UI is never bound in this mode.
            _niceButton.SetActive(true);
            _timerLabelText.SetActive(false);
            _timerInfoButton.SetActive(false);

            _timerText.fontSize = 60f;
            _timerText.transform.localPosition = new Vector3(0f, 16.6f, 0f);
        }

        //Finished has to happen here so that leaderboardStatus is only considered for the initial UI
        else if (leaderboardStatus == LeaderboardManager.LeaderboardStatus.FINISHED)
        {
            bindFinishedUI();
        }

        _initialized = true;

        // Stored so the next load can tell whether the manager has updated since these rows were
        // bound.
        _lastUpdatedHour = LeaderboardManager.instance.lastUpdateHour;
    }

    /// <summary>
    /// Hides the timer and shows the day-end title, then either pops in the collect button for
    /// ranks 1 to 3 with internet or shows the ranked text for other ranks. Only the chest at index
    /// rank minus one becomes READY; a rank beyond the chest count leaves every chest disabled.
    /// </summary>
    private void bindFinishedUI()
    {
        _timerCanvasGroup.gameObject.SetActive(false);
        _dayEndTitle.SetActive(true);

        // Ranks 1 to 3 without internet get neither the collect button nor the ranked text.
        if (_leaderboardContext.user.rank < 4)
        {
            if (_hasInternet)
            {
                _collectRewardButton.transform.localScale = Vector3.zero;
                _collectRewardButton.SetActive(true);
                LeanTween.ScaleTo(_collectRewardButton, Vector3.one, 0.5f, 0f).setEase(LeanTweenType.easeOutElastic);
            }
        }
        else
        {
            _rankedText.gameObject.SetActive(true);
            _rankedText.text = string.Format("You ranked <color=yellow>#{0}</color> !", _leaderboardContext.user.rank);
        }

        for (int i = 0; i < _chests.Count; i++)
        {
            if ((_leaderboardContext.user.rank - 1) == i)
            {
                _chests[i].switchState(Chest.ChestState.READY);
            }
            else
            {
                _chests[i].switchState(Chest.ChestState.DISABLED);
            }
        }
    }

    #endregion

    #region Leaderboard Grid Animations and Utility

    private void load(Action onComplete = null)
    {
        _groupNumberText.text = string.Format("Group #{0}", _leaderboardContext.id);

        // Find user in the current list and set their display score/rank if 
        // the user has no completed a game recently (leaderboard_score_delta is 0)
        LeaderboardPlayerContext localUser = _players.Find(player => player.isUser);
        // After a round with a positive score delta the user starts at their old score and rank
        // and the list is re-sorted; otherwise display values equal the real ones.
        if (_roundEarnings != null && _roundEarnings.leaderboard_score_delta > 0)
        {
            sortLocalPlayerList(localUser);
        }
        else
        {
            localUser.displayScore = localUser.score;
            localUser.displayRank = localUser.rank;
        }

        // The first load creates the rows; later loads only rebind them, showing the spinner for
        // one second first if the manager has updated since the last bind.
        if (_initialized)
        {
            if (_lastUpdatedHour != LeaderboardManager.instance.lastUpdateHour)
            {
                showLoadingSpinner(true, true);

                Utils.leanSetTimeout(1f, delegate ()
                {
                    showLoadingSpinner(false, false, delegate ()
                    {
                        initItems(onComplete);

                        LeanTween.alphaCanvas(_leaderboardGridCanvasGroup, 1f, 0.5f);
                    });
                }, gameObject);
            }
            else
            {
                LeanTween.alphaCanvas(_leaderboardGridCanvasGroup, 1f, 0.5f);
                initItems(onComplete);
            }
        }
        else
        {
            // On the first load the timer fades in and the spinner is faded out before rows are
            // created.
            LeanTween.alphaCanvas(_timerCanvasGroup, 1f, 0.5f).setEase(LeanTweenType.easeOutQuad);

            showLoadingSpinner(false, false, delegate ()
            {
                createAllItems(onComplete);
            });
        }
    }

    /// <summary>
    /// Old score is floored at 0 and old rank clamped to 1..25, so an old rank of 0 becomes 1. The
    /// list is sorted by display score, highest first, and the user goes ahead of anyone they tie
    /// with. Example: others at 500, 300 and 200 with the user at an old 300 gives 500, user, 300,
    /// 200, putting the user at index 1.
    /// </summary>
    private void sortLocalPlayerList(LeaderboardPlayerContext localUser)
    {
        localUser.displayScore = Mathf.Max(0, _roundEarnings.leaderboard_score_old);
        localUser.displayRank = Mathf.Clamp(_roundEarnings.leaderboard_rank_old, 1, ITEM_COUNT);

        //Sort List to validate correct rankings
        _players.Sort((p1, p2) =>
        {
            //p1 wins
            if (p1.displayScore > p2.displayScore)
            {
                return -1;
            }
            //p2 wins
            if (p1.displayScore < p2.displayScore)
            {
                return 1;
            }
            //tie
            else if (p1.displayScore == p2.displayScore)
            {
                if (p1.isUser && p2.isUser)
                {
                    return 0;
                }
                else if (p1.isUser)
                {
                    return -1;
                }
                else if (p2.isUser)
                {
                    return 1;
                }
            }

            return 0;
        });

    }

    /// <summary>
    /// Rebinds existing rows to _players by index; the user's row gets the local colour and the
    /// info bubble, and other rows alternate colours by even and odd index.
    /// </summary>
    private void initItems(Action onComplete = null)
    {
        for (int i = 0; i < _items.Count; i++)
        {
            if (_players[i].isUser)
            {
                _items[i].init(this, _players[i], _localPlayerColor, i, _infoBubble);
            }
            else
            {
                Color backingColor = ((i % 2) == 0) ? _itemBackingColor1 : _itemBackingColor2;
                _items[i].init(this, _players[i], backingColor, i);
            }
        }

        // Disabled after binding so the grid does not undo later manual row moves.
        _playerGrid.enabled = false;

        showGroup(_groups[1], true, 0.5f);

        // In the post-round view scrolling stays blocked until animatePlayerToNewRank finishes.
        if (_roundEarnings == null)
        {
            _scrollBlockingPanel.SetActive(false);
        }

        if (onComplete != null)
        {
            onComplete();
        }
    }

    /// <summary>
    /// Schedules one timeout per row: the first five are staggered by 0.05 seconds and every later
    /// row waits 0.25 seconds. The timeout for the last index, 24, unblocks scrolling, runs
    /// onComplete and disables the grid 0.25 seconds later so the layout has frames to place the
    /// rows first.
    /// </summary>
    private void createAllItems(Action onComplete = null)
    {
        showGroup(_groups[1], true, 0.5f);

        for (int i = 0; i < ITEM_COUNT; i++)
        {
            // Copied so each timeout closure keeps its own index instead of the shared loop
            // variable.
            int iter = i;
            Color backingColor = ((i % 2) == 0) ? _itemBackingColor1 : _itemBackingColor2;

            if (_players[i].isUser)
            {
                backingColor = _localPlayerColor;
            }

            //Space out first few items to avoid a big rendering hit
            float createItemDelay = (i < 5) ? (CREATE_DELAY_SECONDS * i) : 0.25f;

            Utils.leanSetTimeout(createItemDelay, delegate ()
            {
                createItem(_players[iter], backingColor, iter);

                if (iter == ITEM_COUNT - 1)
                {
                    if (_roundEarnings == null)
                    {
                        _scrollBlockingPanel.SetActive(false);
                    }

                    if (onComplete != null)
                    {
                        onComplete();
                    }

                    Utils.leanSetTimeout(0.25f, delegate ()
                    {
                        _playerGrid.enabled = false;
                    }, gameObject);
                }
            }, gameObject);
        }
    }

    /// <summary>
    /// Instantiates a row, shows its content at once for ranks 1 to 4 with a pop sound while the
    /// popup is active, appends it to _items and binds it. Only the user's row gets the info
    /// bubble.
    /// </summary>
    private void createItem(LeaderboardPlayerContext leaderBoardPlayer, Color backingColor, int index)
    {
        GameObject leaderboardItemObject = Instantiate(_leaderBoardItemPrefab);
        LeaderboardItem leaderboardItem = leaderboardItemObject.GetComponent<LeaderboardItem>();

        if (leaderBoardPlayer.rank < 5)
        {
            leaderboardItem.contentContainer.SetActive(true);
            if (_active)
            {
                SoundManager.instance.playSound(SoundManager.Sound.POP);
            }
        }

        _items.Add(leaderboardItem);

        // Parented under the grid at the origin; the enabled grid layout then places it.
        leaderboardItem.rectTransform.SetParent(_itemGridRect);
        leaderboardItem.rectTransform.localPosition = Vector3.zero;

        leaderboardItem.init(this, leaderBoardPlayer, backingColor, index, leaderBoardPlayer.isUser ? _infoBubble : null);
    }

    /// <summary>
    /// With instant set, the spinner's active state and alpha change at once and onComplete runs
    /// synchronously. Otherwise the spinner is activated before fading in, faded over 0.5 seconds,
    /// deactivated after fading out, and then onComplete runs.
    /// </summary>
    private void showLoadingSpinner(bool shouldShow, bool instant = false, Action onComplete = null)
    {
        float alpha = shouldShow ? 1f : 0f;

        if (instant)
        {
            _loadingSpinner.SetActive(shouldShow);
            _loadingSpinnerCanvasGroup.alpha = alpha;

            if (onComplete != null)
            {
                onComplete();
            }
        }
        else
        {
            if (shouldShow)
            {
                _loadingSpinner.SetActive(true);
            }

            LeanTween.alphaCanvas(_loadingSpinnerCanvasGroup, alpha, 0.5f).setEase(LeanTweenType.easeOutQuad).setOnComplete(delegate ()
            {
                if (!shouldShow)
                {
                    _loadingSpinner.SetActive(false);
                }

                if (onComplete != null)
                {
                    onComplete();
                }
            });
        }
    }

    /// <summary>
    /// Fills each earnings item from the reward context chosen by chest index and scales it in with
    /// an elastic tween. The shared delay grows by 0.15 seconds only when an item's init returns
    /// true, so with coins, tickets and keys set they start at 0, 0.15 and 0.3, and the thanks
    /// button at 0.45.
    /// </summary>
    private void animateChestEarnings(int chestIndex, int daubIndex, Action onComplete = null)
    {
        LeaderboardRewardContext context = MainGame.instance.leaderboardRewardContexts[chestIndex];

        if (_active)
        {
            SoundManager.instance.playSound(SoundManager.Sound.GAIN_SOMETHING);
        }

        _chestEarningsPanel.SetActive(true);
        _chestEarningsThanksButton.transform.localScale = Vector3.zero;

        float delay = 0f;

        for (int i = 0; i < _chestEarningItems.Count; i++)
        {
            // Copied so each completion callback animates its own item's particles.
            int index = i;

            _chestEarningItems[i].rect.localScale = Vector3.zero;
            LeanTween.ScaleTo(_chestEarningItems[i].rect.gameObject, Vector3.one, 0.75f, delay).
                setEase(LeanTweenType.easeOutElastic).setOnStart(() =>
                {
                    if (_active)
                    {
                        SoundManager.instance.playSound(SoundManager.Sound.POP);
                    }
                }).setOnComplete(() =>
                {
                    _chestEarningItems[index].animateParticles();
                });

            switch (_chestEarningItems[i].type)
            {
                case ChestEarningsItem.ChestEarningsType.COINS:
                    if (_chestEarningItems[i].init(context.coins))
                    {
                        delay += 0.15f;
                        // Coins, tickets, powerups and keys are added to the user's balances here;
                        // the double XP, fast collect and daub cases only fill their items.
                        UserInfo.instance.Coins += context.coins;
                    }
                    break;
                case ChestEarningsItem.ChestEarningsType.TICKETS:
                    if (_chestEarningItems[i].init(context.tickets))
                    {
                        delay += 0.15f;
                        UserInfo.instance.Tickets += context.tickets;
                    }
                    break;
                case ChestEarningsItem.ChestEarningsType.POWERUPS:
                    if (_chestEarningItems[i].init(context.powerups))
                    {
                        delay += 0.15f;
                        UserInfo.instance.Powerups += context.powerups;
                    }
                    break;
                case ChestEarningsItem.ChestEarningsType.KEYS:
                    if (_chestEarningItems[i].init(context.keys))
                    {
                        delay += 0.15f;
                        UserInfo.instance.Unlocks += context.keys;
                    }
                    break;
                case ChestEarningsItem.ChestEarningsType.DOUBLE_XP:
                    if (_chestEarningItems[i].init(context.doubleXPMinutes))
                    {
                        delay += 0.15f;
                    }
                    break;
                case ChestEarningsItem.ChestEarningsType.FAST_COLLECT:
                    if (_chestEarningItems[i].init(context.fastCollectMinutes))
                    {
                        delay += 0.15f;
                    }
                    break;
                case ChestEarningsItem.ChestEarningsType.DAUB:
                    if (_chestEarningItems[i].init(daubIndex))
                    {
                        delay += 0.15f;
                    }
                    break;
            }
        }

        // Saved once after every balance has been added.
        UserInfo.instance.save(false);

        // onComplete runs when the thanks button finishes its scale, the last tween started here.
        LeanTween.ScaleTo(_chestEarningsThanksButton, Vector3.one, 0.75f, delay).setEase(LeanTweenType.easeOutElastic).setOnComplete(onComplete);
    }

    /// <summary>
    /// Sets _rewardReady so the next click opens this chest, and sets _animating until the reward
    /// text finishes at 0.75 + 1 = 1.75 seconds. Meanwhile the collect button and other chests
    /// shrink or hide, the rewards panel widens to 1242, and the chest moves to the center and
    /// scales to 1.
    /// </summary>
    private void animateChestToCenter(Chest chest)
    {
        SoundManager.instance.playSound(SoundManager.Sound.CLICK3);
        SoundManager.instance.playSound(SoundManager.Sound.SUCCESS_3);

        LeanTween.ScaleTo(_collectRewardButton, Vector3.zero, 0.5f, 0f).setEase(LeanTweenType.easeInBack);
        _animating = true;
        _rewardReady = true;

        //Hide non-selected chests
        for (int i = 0; i < _chests.Count; i++)
        {
            if (_chests[i] != chest)
            {
                _chests[i].show(false, false, 0.5f);
            }
        }

        //Animate rewards panel to larger size
        LeanTween.ValueTo(this.gameObject, _rewardsPanelRect.sizeDelta.x, 1242f, 1f, 0f).setOnUpdate(delegate (float value)
        {
            _rewardsPanelRect.sizeDelta = new Vector2(value, _rewardsPanelRect.sizeDelta.y);
        }).setEase(LeanTweenType.easeOutQuad);

        //Animate reward info panel to fade out
        LeanTween.alphaCanvas(_rewardInfoPanelCanvasGroup, 0f, 0.5f);

        //Move chest to center
        LeanTween.MoveTo(chest.gameObject, _chestCenterPosRect.position, 1f, 0f).setEase(LeanTweenType.easeOutQuad);

        //Scale & color animate sunburst
        _sunburstImage.transform.localScale = Vector3.zero;
        _chestRewardText.transform.localScale = Vector3.zero;
        // The colour comes from the chest's index in _chests.
        _sunburstImage.color = _chestSunburstColors[_chests.IndexOf(chest)];
        _chestRewardText.SetActive(true);
        _sunburstImage.gameObject.SetActive(true);

        LeanTween.alphaCanvas(_chestRewardCanvasGroup, 1f, 0.5f);

        //Animate reward title text scale offscreen
        LeanTween.ScaleTo(_rewardTitleText, Vector3.zero, 0.25f, 0f).setEase(LeanTweenType.easeInBack);

        //Slow down rotation of sunburst
        LeanTween.ValueTo(this.gameObject, -10f, -0.5f, 1f, 0f).setDelay(0.25f).setEase(LeanTweenType.easeOutCirc).setOnUpdate(delegate (float value)
        {
            _sunburstRotateZ.speed = value;
        });

        //Animate sunburst in
        LeanTween.ScaleTo(_sunburstImage.gameObject, new Vector3(1.46f, 1.2f, 1f), 1f, 0f).setDelay(0.25f).setEase(LeanTweenType.easeOutBack);

        //Animate Reward Text In
        LeanTween.ScaleTo(_chestRewardText, Vector3.one, 1f, 0f).setDelay(0.75f).setEase(LeanTweenType.easeOutElastic).setOnComplete(delegate ()
        {
            _animating = false;
        });

        //Scale chest up
        LeanTween.scale(chest.rect, Vector3.one, 1f);

        showGroup(_groups[0], false, 0.5f);
    }

    /// <summary>
    /// Stops the scroll tween and the named rank tweens, returns the user's row to the grid at its
    /// original sibling index while keeping its world position, unblocks scrolling and stops every
    /// tween on the rows.
    /// </summary>
    private void killPlayerRankAnimation()
    {
        if (LeanTween.isTweening(_scrollToLocalTweenId))
        {
            LeanTween.Stop(_scrollToLocalTweenId);
        }

        LeanTween.StopByName("PlayerRankAnimationScale");
        LeanTween.StopByName("PlayerRankAnimationMove");

        int index = _players.FindIndex(player => player.isUser);

        // Guards against no user in the list or the user's row not having been created yet.
        if (index != -1 && _items.Count > index)
        {
            LeaderboardItem playerItem = _items[index];

            playerItem.rectTransform.SetParent(_itemGridRect, true);
            playerItem.rectTransform.SetSiblingIndex(playerItem.index);
        }

        _scrollBlockingPanel.SetActive(false);

        for (int i = 0; i < _items.Count; i++)
        {
            LeanTween.Stop(_items[i].gameObject);
        }
    }

    /// <summary>
    /// index is the user's row in the old-order list and realIndex their place in the current
    /// order. When the rank changed, the row is lifted into _tempPlayerRect and scaled to 1.1, the
    /// rows between shift down, the grid scrolls to realIndex, and the row moves to y -117.5 - 190
    /// * realIndex before returning to the grid. Example: old index 6, new index 2 moves rows 2 to
    /// 5 down and the user's row to -497.5.
    /// </summary>
    private void animatePlayerToNewRank()
    {
        int index = _players.FindIndex(player => player.isUser);
        int realIndex = _leaderboardContext.players.FindIndex(player => player.isUser);
        LeaderboardItem playerItem = _items[index];

        // A zero difference between the current rank and the old rank skips the move and only
        // animates the score.
        bool shouldAnimateRank = (LeaderboardManager.instance.userData.rank - _roundEarnings.leaderboard_rank_old) != 0;

        if (shouldAnimateRank)
        {
            // The world position is kept so the row does not jump when it leaves the grid.
            playerItem.rectTransform.SetParent(_tempPlayerRect, true);
            LeanTween.ScaleTo(playerItem.gameObject, Vector3.one * 1.1f, 0.5f, 0f).setName("PlayerRankAnimationScale").setEase(LeanTweenType.easeOutQuad);
            LeanTween.move(playerItem.rectTransform, new Vector2(playerItem.rectTransform.anchoredPosition.x, 0f), 0.5f).setName("PlayerRankAnimationMove");

            shiftPlayersFromIndex(index);

            if (_active)
            {
                SoundManager.instance.playSound(SoundManager.Sound.RISE);
            }

            scrollToIndex(realIndex, 0f, false, delegate ()
            {
                LeanTween.ScaleTo(playerItem.gameObject, Vector3.one, 0.5f, 0f).setName("PlayerRankAnimationScale").setEase(LeanTweenType.easeOutBounce);
                float newYPos = ITEM_START_Y_POS - (ITEM_STEP * realIndex);

                playerItem.animateScore();
                LeanTween.MoveTo(playerItem.gameObject, _itemGridRect.TransformPoint(new Vector2(0f, newYPos)), 0.5f, 0f).setName("PlayerRankAnimationMove").setOnComplete(delegate ()
                {
                    _scrollBlockingPanel.SetActive(false);

                    playerItem.rectTransform.SetParent(_itemGridRect, true);
                    playerItem.rectTransform.SetSiblingIndex(playerItem.index);
                });
            });
        }

        else
        {
            playerItem.animateScore();
            _scrollBlockingPanel.SetActive(false);
        }
    }

    /// <summary>
    /// Moves each row from the user's current index up to oldIndex - 1 down one step over 0.5
    /// seconds, calling onComplete after the last one. If the user did not move up, the loop runs
    /// zero times.
    /// </summary>
    private void shiftPlayersFromIndex(int oldIndex, Action onComplete = null)
    {
        int playerIndex = _leaderboardContext.players.FindIndex(player => player.isUser);

        for (int i = playerIndex; i < oldIndex; i++)
        {
            int iter = i;
            LeanTween.move(_items[i].rectTransform, _items[i].rectTransform.anchoredPosition - new Vector2(0f, ITEM_STEP), 0.5f).setEase(LeanTweenType.easeOutQuad).setOnComplete(delegate ()
            {
                if (iter == (oldIndex - 1))
                {
                    if (onComplete != null)
                    {
                        onComplete();
                    }
                }

            });
        }
    }

    #endregion

    #region Scrollrect Scroll Utility

    /// <summary>
    /// A drag stops the automatic scroll and its tick sounds, and _dragged keeps later automatic
    /// scrolls off until reset.
    /// </summary>
    public void onScrollRectDragStart()
    {
        _dragged = true;

        if (LeanTween.isTweening(_scrollToLocalTweenId))
        {
            LeanTween.Stop(_scrollToLocalTweenId);
        }

        if (_scrollAudioCoroutine != null)
        {
            StopCoroutine(_scrollAudioCoroutine);
        }
    }

    /// <summary>
    /// Target offset is 190 * (clamp(index, 1, 23) - 1): index 0 or 1 gives 0, index 10 gives 1710,
    /// and index 24 clamps to 23 and gives 4180. The tween lasts one second after the delay, plays
    /// one tick per row scrolled when play_sfx is set, and stores its id so drags and reset can
    /// stop it.
    /// </summary>
    private void scrollToIndex(int index, float delay = 0f, bool play_sfx = false, Action onComplete = null)
    {
        if (_dragged) return;

        Vector2 start = _itemGridRect.anchoredPosition;
        Vector2 end = new Vector2(_itemGridRect.anchoredPosition.x, (ITEM_STEP) * (Mathf.Clamp(index, 1, 23) - 1));

        _scrollToLocalTweenId = LeanTween.ValueTo(this.gameObject, start, end, 1f).setOnStart(delegate ()
        {
            if (play_sfx)
            {
                int ticks = Mathf.Clamp(index, 1, 23) - 1;
                _scrollAudioCoroutine = StartCoroutine(scollingAudioCoroutine(ticks, 1f));
            }
        }).setDelay(delay).setOnUpdate(delegate (Vector2 value)
        {
            _itemGridRect.anchoredPosition = value;
        }, null).setEase(LeanTweenType.easeOutQuad).setOnComplete(onComplete).uniqueId;
    }

    #endregion

    #region Scrolling Audio

    /// <summary>
    /// Spreads the ticks evenly over total_time, e.g. 9 ticks over 1 second gives one about every
    /// 0.111 seconds; with 0 ticks the loop never runs.
    /// </summary>
    private IEnumerator<YieldInstruction> scollingAudioCoroutine(int ticks, float total_time)
    {
        for (int i = 0; i < ticks; i++)
        {
            if (_active)
            {
                SoundManager.instance.playSound(SoundManager.Sound.SCROLL);
            }
            yield return new WaitForSeconds(total_time / ticks);
        }
    }

    #endregion

    #region Timer

    /// <summary>
    /// Shows the countdown while the period is valid, and always in the post-round view. On the
    /// first tick that sees FINISHED after VALID, it sets onClose to call open and closes, and
    /// because onClose is now set, close skips the chest flow and hides at once.
    /// </summary>
    private void updateTimer()
    {
        LeaderboardManager.LeaderboardStatus currentStatus = LeaderboardManager.instance.getLeaderboardStatus();

        if (currentStatus == LeaderboardManager.LeaderboardStatus.VALID || _roundEarnings != null)
        {
            _timerText.text = Utils.convertTimerString(_leaderboardContext.nextResetDateTime, false);
        }
        else if (currentStatus == LeaderboardManager.LeaderboardStatus.FINISHED)
        {
            //Reload popup in "Day Ended" state
            if (_lastLeaderboardStatus == LeaderboardManager.LeaderboardStatus.VALID && _roundEarnings == null)
            {
                onClose = delegate ()
                {
                    open();
                };

                close();
            }
        }

        _lastLeaderboardStatus = currentStatus;
    }

    #endregion

    #region Button Callbacks

    /// <summary>
    /// Ignored once a chest is centered; the chest is picked by rank minus one.
    /// </summary>
    public void onCollectRewardClick()
    {
        if (_rewardReady) return;

        int index = LeaderboardManager.instance.userData.rank;

        animateChestToCenter(_chests[index - 1]);
    }

    /// <summary>
    /// Only READY chests respond, and bindFinishedUI marks only the user's chest READY. The first
    /// click centers it. The second grants the rewards through the manager, marks the period
    /// complete and, after one second, fades the reward text, hides the chest and shows the
    /// earnings, with _animating cleared when they finish.
    /// </summary>
    public void onChestClick(int chestIndex)
    {
        if (_chests[chestIndex].state != Chest.ChestState.READY)
        {
            return;
        }

        if (!_rewardReady)
        {
            animateChestToCenter(_chests[chestIndex]);
        }
        else
        {
            _animating = true;
            _chests[chestIndex].switchState(Chest.ChestState.OPEN);
            SoundManager.instance.playSound(SoundManager.Sound.CHEST);

            int newDaubIndex = LeaderboardManager.instance.gainRewards(chestIndex);
            LeaderboardManager.instance.handleLeaderboardComplete();

            _chestOpened = true;

            Utils.leanSetTimeout(1f, delegate ()
            {
                LeanTween.alphaCanvas(_chestRewardCanvasGroup, 0f, 0.5f);

                animateChestEarnings(chestIndex, newDaubIndex, delegate ()
                {
                    _animating = false;
                });

                _chests[chestIndex].show(false, false, 0.5f);
            }, gameObject);
        }
    }

    public void onRewardsThanksClick()
    {
        SoundManager.instance.playSound(SoundManager.Sound.CLICK3);
        // _chestOpened is true by now, so close hides the popup instead of repeating a chest step.
        close();
    }

    #endregion
}
