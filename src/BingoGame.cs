/*
 * Runs one round of a 75-ball bingo game for the local player against simulated opponents. `init`
 * charges tickets and lays out the cards. It then picks the round's bingo total and per-board
 * forced-win flags, and generates each board by rejection until it meets its target, before
 * switching to PLAYING after a short delay. PLAYING seeds special squares and starts a
 * self-rescheduling `callNextBall` loop. Each call may schedule opponent bingos through
 * `checkBingos`, and `incrementBingos` counts both those and the player's own bingos, paying
 * rewards by place. When the count runs out, sudden death moves the round to ENDING, whose
 * countdown leads to GAME_OVER; there the results are routed or the tickets refunded, and `reset`
 * clears the round. Round results accumulate in `_roundEarnings`, which `saveProgress` writes to
 * the PlayerPrefs key "gameInProgress", and other components follow the round through the public
 * events and the static `instance`.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using com.absolute.data;
using com.absolute.system;
using UnityEngine.UI;
using UnityEngine.SceneManagement;
using Firebase.Analytics;
using System.Linq;

/// <summary>
/// Singleton MonoBehaviour: Awake publishes it as `instance` and hides its canvas until `init`
/// enables it.
/// </summary>
public class BingoGame : MonoBehaviour
{

    // starting number of bingos remaining
    private const int BASE_TOTAL_BINGOS = 17;

    /// <summary>
    /// `startState` has no branch for PAUSED, so switching to it only records the state and raises
    /// the change event; pausing is done with the `_paused` flag instead.
    /// </summary>
    public enum BingoGameState
    {
        WAITING = 0,
        PAUSED = 1,
        PLAYING = 2,
        ENDING = 3,
        GAME_OVER = 4,
    }

    public delegate void OnInit();
    public event OnInit InitEvent;

    public delegate void OnNumberCalled(int number);
    public event OnNumberCalled NumberCalledEvent;

    /// <summary>
    /// `place` is zero-based (0 is first). `boardIndex` stays -1 for opponent bingos, because
    /// `scheduleBingos` calls `incrementBingos` without one.
    /// </summary>
    public delegate void OnBingoIncremented(bool localUserBingo, int place, int boardIndex);
    public event OnBingoIncremented BingoIncrementedEvent;

    public delegate void OnNumberWon();
    public event OnNumberWon NumberWonEvent;

    public delegate void OnSpecialSqaureWon(BingoSquare.SpecialSquareType type);
    public event OnSpecialSqaureWon SpecialSquareWonEvent;
    
    public delegate void OnPowerupUsed(PowerupManager.Powerup powerupUsed);
    public event OnPowerupUsed PowerupUsedEvent;

    public delegate void OnRoundStatsGained();
    public event OnRoundStatsGained RoundStatsGainedEvent;

    public delegate void OnBingoGameStateChanged(BingoGameState newState);
    public event OnBingoGameStateChanged BingoGameStateChangedEvent;

    /// <summary>
    /// Raised with the whole seconds left whenever the truncated countdown value changes.
    /// </summary>
    public delegate void OnRoundEndCountdownTick(int tick);
    public event OnRoundEndCountdownTick RoundEndCountdownTickEvent;

    public delegate void OnReset();
    public event OnReset ResetEvent;

    /// <summary>
    /// Set in Awake and cleared in OnDestroy only if it still points to this object, so destroying
    /// an older copy leaves a newer one registered.
    /// </summary>
    private static BingoGame _instance;

    private LocationContext _currentLocation;

    [SerializeField] private BingoSettings _bingoSettings;
    [SerializeField] private Canvas canvas;

    [SerializeField] private GameObject centerBoardPos;
    [SerializeField] private GameObject boardsContainer1;
    [SerializeField] private GameObject boardsContainer2;
    [SerializeField] private GameObject swapButton;
    [SerializeField] private GameObject fourUpButton;
    [SerializeField] private RectTransform _rightPanelContainerRect;
    [SerializeField] private Image roundOverMessage;
    [SerializeField] private BingoBallManager _ballManager;
    [SerializeField] private BingoLeaderboard _leaderboard;
    [SerializeField] private BingosLeftBoard _bingosLeftBoard;
    [SerializeField] private Swapper _swapContainer;
    [SerializeField] private CanvasGroup canvasGroup;

    [SerializeField] private List<BingoBoard> _boards = new List<BingoBoard>();
    [SerializeField] private List<int> _calledNumbers = new List<int>();
    /// <summary>
    /// Ball call order: `shuffleBalls` shuffles it in place and `callNextBall` reads it at index
    /// `_currentCall`.
    /// </summary>
    private List<int> _currentBalls = new List<int>() { 1, 2, 3, 4, 5, 6, 7, 8, 9, 10, 11, 12, 13, 14, 15, 16, 17, 18, 19, 20, 21, 22, 23, 24, 25, 26, 27, 28, 29, 30, 31, 32, 33, 34, 35, 36, 37, 38, 39, 40, 41, 42, 43, 44, 45, 46, 47, 48, 49, 50, 51, 52, 53, 54, 55, 56, 57, 58, 59, 60, 61, 62, 63, 64, 65, 66, 67, 68, 69, 70, 71, 72, 73, 74, 75 };
    /// <summary>
    /// Fixed call order that replaces the shuffled list when `ftux` is set.
    /// </summary>
    private List<int> ftuxBalls = new List<int> { 9, 62, 49, 18, 31, 71, 22, 13, 66, 59, 42, 56, 16, 57, 23, 14, 50, 60, 29, 26, 30, 5, 43, 6, 73, 68, 11, 19, 72, 40, 1, 27, 46, 63, 75, 35, 52, 3, 54, 7, 41, 36, 12, 32, 47, 55, 61, 37, 17, 8, 28, 34, 48, 10, 44, 67, 51, 4, 45, 24, 20, 15, 25, 58, 70, 74, 64, 69, 33, 2, 65, 21, 53, 39, 38 };
    
    /// <summary>
    /// Per-board flags, one slot per board index 0 to 3; 1 forces that board to be generated as an
    /// early winner. Rebuilt by `reset`.
    /// </summary>
    private List<int> _forceEarlyWin = new List<int> { 0, 0, 0, 0 };
    /// <summary>
    /// Same layout as `_forceEarlyWin`, but 1 forces a normal (not early) winner.
    /// </summary>
    private List<int> _forceNormalWin = new List<int> { 0, 0, 0, 0 };

    /// <summary>
    /// Column pools for B, I, N, G and O, 15 numbers each. `generateBoard` shuffles each pool and
    /// takes its first five entries, so numbers never repeat within a column.
    /// </summary>
    private List<int> bNumbers = new List<int> { 1, 2, 3, 4, 5, 6, 7, 8, 9, 10, 11, 12, 13, 14, 15 };
    private List<int> iNumbers = new List<int> { 16, 17, 18, 19, 20, 21, 22, 23, 24, 25, 26, 27, 28, 29, 30 };
    private List<int> nNumbers = new List<int> { 31, 32, 33, 34, 35, 36, 37, 38, 39, 40, 41, 42, 43, 44, 45 };
    private List<int> gNumbers = new List<int> { 46, 47, 48, 49, 50, 51, 52, 53, 54, 55, 56, 57, 58, 59, 60 };
    private List<int> oNumbers = new List<int> { 61, 62, 63, 64, 65, 66, 67, 68, 69, 70, 71, 72, 73, 74, 75 };
    /// <summary>
    /// Zero-based places of the local player's bingos this round.
    /// </summary>
    private List<int> _bingoPlaces = new List<int>();

    /// <summary>
    /// Fixed 25-number card in row-major order, with 0 at index 12 as the free centre, matching the
    /// layout `generateBoard` builds.
    /// </summary>
    private List<int> ftuxBoard = new List<int> { 13, 18, 38, 46, 72, 2, 27, 42, 51, 63, 9, 22, 0, 49, 71, 5, 16, 33, 60, 66, 11, 30, 35, 57, 65 };


    /// <summary>
    /// Indexed by `Mathf.Min(15, bingosRemaining)`, so it needs at least 16 entries.
    /// </summary>
    [SerializeField] private List<SoundManager.Sound> _countdownSounds = new List<SoundManager.Sound>();

    public BingoGameState state { get { return _state; } }
    public BingoGameState lastState { get { return _lastState; } }

    public BingoSettings bingoSettings { get { return _bingoSettings; } }
    public BingoBallManager ballManager { get { return _ballManager; } }

    public LocationContext currentLocation { get { return _currentLocation; } }

    public static BingoGame instance { get { return _instance; } }

    public int bingosRemaining { get { return _bingosRemaining; } }
    public int numberOfCards { get { return _numberOfCards; } }
    public int betPerCard { get { return _betPerCard; } }

    public List<int> calledNumbers { get { return _calledNumbers; } }
    public List<BingoBoard> boards { get { return _boards; } }
    public List<int> currentBalls { get { return _currentBalls; } }
    public RoundEarningsContext roundEarnings { get { return _roundEarnings; } }
    public int currentCall { get { return _currentCall; } }
    /// <summary>
    /// True once either daub powerup has been used this round.
    /// </summary>
    public bool DaubUsed
    {
        get {
            if (_freeDaubUsed || _doubleDaubUsed) { return true; }
            return false;
        }
    }
    public bool paused { get{ return _paused; } }
    public bool gameOver { get{ return _gameOver; } }

    private BingoGameState _state;
    private BingoGameState _lastState;

    /// <summary>
    /// Decremented on every bingo, local or opponent, so it can go below zero; at zero or below,
    /// sudden death starts.
    /// </summary>
    private int _bingosRemaining;
    [SerializeField] private int _numberOfCards;
    [SerializeField] private int _betPerCard;
    [SerializeField] private bool _maxBetBonus;
    [SerializeField] private RoundEarningsContext _roundEarnings;
    private int _powerupsUsed;
    private int _regenerateAttempts;
    /// <summary>
    /// Count of all bingos so far this round, which is also the 1-based place of the latest one.
    /// </summary>
    private int _bingoPlace;
    private int _chestsPlaced;
    [SerializeField] private int _currentCall;

    /// <summary>
    /// When true, the bingo total, the ball order and every card's numbers come from the fixed
    /// values above. Cleared by `reset`.
    /// </summary>
    private bool ftux;

    //ft stats
    private bool _decreasedOdds;
    private bool _superDecreasedOdds;
    private bool _swapped;
    private bool _fourUp;
    private bool _animatingSwap;
    /// <summary>
    /// Polled by `callNextBall` (retried every 2 s) and by opponent bingos (retried every 1 s). Set
    /// through `pause` by tutorial messages and the no-powerups popup.
    /// </summary>
    private bool _paused;
    private bool _freeDaubUsed;
    private bool _doubleDaubUsed;
    /// <summary>
    /// Any achievement progress this round sets this, and that blocks the quit refund in
    /// `showGameOver`.
    /// </summary>
    private bool _achievementIncremented;
    /// <summary>
    /// Captured at the end of `init`. Leaderboard points are added only when the board was valid at
    /// the start, even if its status changes later.
    /// </summary>
    private bool _startedWithValidLeaderboard;

    /// <summary>
    /// Index of the bet in `cardTicketCosts`, or -1 if `FindIndex` finds no match. Used as the key
    /// for saved generation data.
    /// </summary>
    private int _betIndex;

    /// <summary>
    /// Once set, opponent bingos are ignored and the next `callNextBall` switches to ENDING instead
    /// of calling a ball.
    /// </summary>
    private bool _suddenDeath;
    private bool _gameOver;
    /// <summary>
    /// Spacing between bingos: while set, opponent bingos are retried later. Local bingos ignore it
    /// but still set it.
    /// </summary>
    private bool _bingoDelay;

    /// <summary>
    /// Makes `subscribeToEvents` idempotent, so repeated calls never add a handler twice.
    /// </summary>
    private bool _subscribedToEvents;

    /// <summary>
    /// Hides the canvas at once; only `init` shows it again through `activate(true)`.
    /// </summary>
    void Awake ()
    {
        _instance = this;
        activate (false);
    }

    /// <summary>
    /// Each manager is null-checked in `subscribeToEvents`, so a missing one is skipped rather than
    /// throwing.
    /// </summary>
    private void Start ()
    {
        subscribeToEvents (true);

        // kind of weird, but seems to be the only way we can properly snap this container to the right side screen based on the hack we have going on
        if (Utils.isWideScreen && Utils.hasNotch) {
            _rightPanelContainerRect.offsetMax = new Vector2 (-112, 0);
        }
    }
    
    /// <summary>
    /// Unsubscribes before clearing `instance`, so manager events never call into a destroyed
    /// object.
    /// </summary>
    void OnDestroy ()
    {
        subscribeToEvents (false);
        if (_instance == this) {
            _instance = null;
        }
    }

    /// <summary>
    /// Only shows or hides the canvas; round logic and timers keep running either way.
    /// </summary>
    public void activate (bool shouldActivate)
    {
        canvas.enabled = shouldActivate;
	}

    /// <summary>
    /// Removing a handler that was never added is a no-op in C#, so unsubscribing is harmless even
    /// if a manager was null when subscribing.
    /// </summary>
    void subscribeToEvents (bool subscribe)
    {
        if (_subscribedToEvents == subscribe) return;
        _subscribedToEvents = subscribe;

        if (subscribe) {
            if (UserInfo.instance != null) {
                UserInfo.instance.LevelUpEvent += onLevelup;
            }

            if (AchievementManager.instance != null) {
                AchievementManager.instance.AchievementCompletedEvent += onAchievementCompleted;
                AchievementManager.instance.AchievementIncrementedEvent += onAchievementIncremented;
                AchievementManager.instance.WeeklyAchievementCompletedEvent += onWeeklyAchievementCompleted;
            }

            if (PopupManager.instance != null) {
                PopupManager.instance.PopupClosedEvent += onPopupClosed;
            }
        } else {
            if (UserInfo.instance != null) {
                UserInfo.instance.LevelUpEvent -= onLevelup;
            }

            if (AchievementManager.instance != null) {
                AchievementManager.instance.AchievementCompletedEvent -= onAchievementCompleted;
                AchievementManager.instance.AchievementIncrementedEvent -= onAchievementIncremented;
                AchievementManager.instance.WeeklyAchievementCompletedEvent -= onWeeklyAchievementCompleted;
            }

            if (PopupManager.instance != null) {
                PopupManager.instance.PopupClosedEvent -= onPopupClosed;
            }
        }
    }

    /// <summary>
    /// Any achievement progress marks the round as worth keeping, which makes it non-refundable at
    /// game over.
    /// </summary>
    void onAchievementIncremented (BaseAchievementContext achievement)
    {
        _achievementIncremented = true;
    }

    void onAchievementCompleted (AchievementContext achievement)
    {
        // Stores the difficulty of each completed achievement for the results screen.
        _roundEarnings.completedAchievements.Add (achievement.difficulty);
    }

    void onWeeklyAchievementCompleted (WeeklyAchievementContext context)
    {
        _roundEarnings.completedWeeklyAchievements.Add (context.uniqueID);
    }

    void onLevelup (int level)
    {
        _roundEarnings.levelup = true;
    }

    /// <summary>
    /// Only the NO_POWERUPS popup resumes play, pairing with the `pause(true)` in `usePowerup`.
    /// </summary>
    void onPopupClosed (int popupId)
    {
        switch (popupId) {
            case (int)PopupManager.PopupId.NO_POWERUPS:
                pause(false);
                break;
        }
    }

    /// <summary>
    /// Called when a daub is correct. The PlayerPrefs key is set before the tutorial is queued, so
    /// the message shows at most once per saved profile. Progress is saved before `NumberWonEvent`
    /// is raised.
    /// </summary>
    public void notifyNumberWonEvent ()
    {
        if (!PlayerPrefs.HasKey ("inGameFtuxFirstDaub")) {
            PlayerPrefs.SetInt ("inGameFtuxFirstDaub", 1);

            Utils.leanSetTimeout (0.5f, () => {
                Ftux.queueMessage (new FtuxMessage () {
                    message = string.Format ("Every correctly daubed ball charges your <color=yellow>powerup meter</color>!"),
                    pos = Ftux.FtuxPosition.BOTTOM,
                    arrowPos = PowerupManager.instance.transform,
                    hasSkipButton = true,
                    onStart = () => {
                        // Tutorial messages pause ball calls and opponent bingos while they are on
                        // screen.
                        pause(true);
                    },
                    onComplete = () => {
                        pause(false);
                    },
                }, true);
            }, gameObject);
        }
        
        saveProgress ();

        if (NumberWonEvent != null) {
            NumberWonEvent ();
        }
    }

    /// <summary>
    /// Every gain and bingo method ends by calling this, so earnings listeners refresh after each
    /// change.
    /// </summary>
    public void notifyEarningsUpdated ()
    {
        if (RoundStatsGainedEvent != null) {
            RoundStatsGainedEvent ();
        }
    }
    
    /// <summary>
    /// Order matters here: tickets are deducted before `generateGame`, which reads the ticket
    /// balance for its odds tiers, and the win flags are set before `generateBoards` reads them.
    /// For example, 4 cards at 10 tickets each deducts 40.
    /// </summary>
    public void init (LocationContext location, int numberOfCards, int betPerCard, bool maxBet)
    {
        _currentLocation = location;
        _numberOfCards = numberOfCards;
        _betPerCard = betPerCard;
        _maxBetBonus = maxBet;
        // `FindIndex` returns -1 when the bet is not in the location's cost list.
        _betIndex = _currentLocation.cardTicketCosts.FindIndex (cost => cost == betPerCard);

        applyCustomUI();

        // Downloaded levels load from `persistentDataPath`; built-in ones load from
        // `streamingAssetsPath`.
        string assetLoadingBaseDir = _currentLocation.isDownloadedLevel ? Application.persistentDataPath : Application.streamingAssetsPath;
        if (BingoBackground.instance != null)
        {
            BingoBackground.instance.setBackground (_currentLocation.background, _currentLocation.backgroundBundleName, assetLoadingBaseDir);
        }
        SoundManager.instance.playMusic(MainGame.instance.currentSoundContext);
        if (Curtain.instance != null) {
            Curtain.instance.openCurtain(null);
        }

        UserInfo.instance.Tickets -= _numberOfCards * _betPerCard;

        // `shuffleBalls` runs before board generation, and `generateBoard` may reshuffle after
        // many rejected candidates.
        setupCards();
        generateGame ();
        shuffleBalls ();
        generateBoards ();

        // PLAYING, and with it `startGame`, begins 0.5 s later, so `_startedWithValidLeaderboard`
        // set at the end of `init` is already in place when `startGame` reads it.
        Utils.leanSetTimeout (0.5f, () => {
            switchState (BingoGameState.PLAYING);
            LocationVoice voice = MainGame.instance.currentSoundContext.voices[(int)LocationSoundContext.Voice.READY];
            // The integer `Random.Range(1,10)` returns 1 to 9, so the alternate voice is chosen
            // with about a 1 in 9 chance when one exists.
            bool alternate = voice.alternateSound != null && UnityEngine.Random.Range(1,10) >= 9 ? true : false;
            SoundManager.instance.playVoice (MainGame.instance.currentSoundContext, LocationSoundContext.Voice.READY, alternate);
        }, null);

        Dictionary<string, string> param = new Dictionary<string, string>();
        param.Add("Location", _currentLocation.name);
        param.Add("CardsPlayed", _numberOfCards.ToString());
        param.Add("MaxBet", _maxBetBonus.ToString());
        param.Add("FirstSession", UserInfo.instance.firstSession.ToString());
        AnalyticsManager.instance.LogEvent ("PlayLocation", param);
        
        AnalyticsManager.instance.LogEvent (string.Format("Play_{0}", _currentLocation.name), null);

        // The same dictionary is cleared and reused for the max-bet event.
        if (_maxBetBonus) {
            param.Clear();
            param.Add("Location", _currentLocation.name);
            param.Add("CardsPlayed", _numberOfCards.ToString());
            AnalyticsManager.instance.LogEvent ("MaxBet", param);
        }

        if (InitEvent != null) {
            InitEvent ();
        }
        
        // Shows the canvas only after setup, so the player never sees half-built cards.
        activate(true);
        _startedWithValidLeaderboard = LeaderboardManager.instance.getLeaderboardStatus () == LeaderboardManager.LeaderboardStatus.VALID;
    }

    /// <summary>
    /// Enables only the first `_numberOfCards` boards. The second container, the swap button and
    /// the four-up button exist only with 3 or more cards. A single card is laid out at scale 0.9
    /// with no screen scaling.
    /// </summary>
    void setupCards ()
    {
        for (int i = 0; i < _boards.Count; i++)
        {
            _boards[i].gameObject.SetActive (i < _numberOfCards);
        }

        float delta = Utils.scaleDelta;
       
        if (_numberOfCards == 1)
        {
            delta = 1;
        }       

        float boardCenterX = centerBoardPos.transform.position.x;

        boardsContainer1.transform.localScale = new Vector3 (0.9f, 0.9f, 0.9f) * delta;
        boardsContainer2.SetActive (_numberOfCards > 2);
        swapButton.SetActive (_numberOfCards > 2);
        fourUpButton.SetActive (_numberOfCards > 2);
        boardsContainer2.transform.localScale = new Vector3 (0.25f, 0.25f, 0.25f);

        // Repositions only when the screen scale differs from 1; otherwise the scene's own layout
        // stands.
        if (!Utils.AboutEqual(1, delta))
        {
            // The main container sits higher (-45) when a second container must fit below at -693,
            // and at -98 otherwise. Both are snapped to `centerBoardPos` on x.
            boardsContainer1.transform.localPosition = new Vector3(boardsContainer1.transform.localPosition.x, (_numberOfCards > 2 ? -45 : -98), 0);
            boardsContainer1.transform.position = new Vector3(boardCenterX, boardsContainer1.transform.position.y, 0);
            swapButton.transform.position = new Vector3(boardCenterX, swapButton.transform.position.y, 0);

            boardsContainer2.transform.localPosition = new Vector3(boardsContainer2.transform.localPosition.x, -693f, 0);
            boardsContainer2.transform.position = new Vector3(boardCenterX, boardsContainer2.transform.position.y, 0);
        }

        // Restores the four-up preference saved by `toggleFourUp`; it is ignored with fewer than 3
        // cards.
        int fourUp = PlayerPrefs.GetInt ("four_up", 0);
        if (_numberOfCards > 2 && fourUp == 1) {
            setFourUp ();
        }
    }

    /// <summary>
    /// Builds a board by rejection sampling through recursion. A loser must fail
    /// `checkPossibleWin(35)`. An early winner must pass it at 20. A normal winner must pass at 30
    /// but fail at 20. `_regenerateAttempts` counts tries across recursive calls: at 300 the balls
    /// are reshuffled, above 500 the force flags are dropped, and it resets to 0 only when a board
    /// is accepted.
    /// </summary>
    void generateBoard (int board)
    {
        BingoBoard bingoBoard = _boards[board];

        // Because the counter resets only on acceptance, attempt 1 is always the first try for
        // each board.
        _regenerateAttempts++;
        if (_regenerateAttempts == 300) {
            Utils.log ("Regeneration at capacity -300-, re-shuffling balls");
            shuffleBalls ();
        }

        if (_regenerateAttempts > 500)
        {
            if (_forceEarlyWin [board] != 1 && _forceNormalWin [board] != 1) {
                Utils.log ("Hit regenerate wall -500- failed to set board " + board + " as a fun loser");
            }
            if (_forceEarlyWin [board] == 1) {
                Utils.log ("Hit regenerate wall -500- failed to set board " + board + " as a EARLY win");
            }
            if (_forceNormalWin [board] == 1) {
                Utils.log ("Hit regenerate wall -500- failed to set board " + board + " as a NORMAL win");
            }
            _forceEarlyWin [board] = 0;
            _forceNormalWin [board] = 0;
        }

        Utils.shuffle (bNumbers);
        Utils.shuffle (iNumbers);
        Utils.shuffle (nNumbers);
        Utils.shuffle (gNumbers);
        Utils.shuffle (oNumbers);

        // Rows of five in B-I-N-G-O column order; index 12 is 0, the free centre.
        List<int> tempBoardNumbers = new List<int>() {
            bNumbers[0], iNumbers[0], nNumbers[0], gNumbers[0], oNumbers[0],
            bNumbers[1], iNumbers[1], nNumbers[1], gNumbers[1], oNumbers[1],
            bNumbers[2], iNumbers[2], 0, gNumbers[2], oNumbers[2],
            bNumbers[3], iNumbers[3], nNumbers[3], gNumbers[3], oNumbers[3],
            bNumbers[4], iNumbers[4], nNumbers[4], gNumbers[4], oNumbers[4]
        };

        // On the first try for a board, logs its target and counts forced winners in `shouldWin`.
        if (_regenerateAttempts == 1)
        {
            if (_forceEarlyWin [board] != 1 && _forceNormalWin [board] != 1) {
                Utils.log ("Board should be a loser.");
            }
            if (_forceNormalWin [board] == 1) {
                Utils.log ("Board should be a regular winner.");
            }
            if (_forceEarlyWin [board] == 1) {
                Utils.log ("Board should be an early winner.");
            }
            if (_forceNormalWin [board] == 1 || _forceEarlyWin [board] == 1) {
                roundEarnings.shouldWin++;
            }
        }

        // Every candidate must first pass `isFunBoard` with 30, whatever its win target.
        if (!BingoBoard.isFunBoard (tempBoardNumbers, 30))
        {
            generateBoard (board);
            return;
        }

        if (_forceEarlyWin [board] != 1 && _forceNormalWin [board] != 1)
        {
            // `tempSetNumbers` loads the candidate only for checking; `init` commits it once
            // accepted.
            bingoBoard.tempSetNumbers (tempBoardNumbers);
            if (bingoBoard.checkPossibleWin (35, false, false))
            {
                generateBoard (board);
                return;
            }
        }

        if (_forceEarlyWin [board] == 1)
        {
            bingoBoard.tempSetNumbers (tempBoardNumbers);
            if (!bingoBoard.checkPossibleWin (20, false, false))
            {
                generateBoard (board);
                return;
            }
        }

        if (_forceNormalWin [board] == 1)
        {
            bingoBoard.tempSetNumbers (tempBoardNumbers);
            if (!bingoBoard.checkPossibleWin (30, false, false) || bingoBoard.checkPossibleWin (20, false, false))
            {
                generateBoard (board);
                return;
            }
        }

        _regenerateAttempts = 0;
        
        // On the ftux path the fixed card replaces the accepted candidate after all checks have
        // run.
        if (ftux)
        {
            tempBoardNumbers = ftuxBoard;
        }
        
        bingoBoard.init (board, tempBoardNumbers);
    }

    /// <summary>
    /// Bingo total = 17 plus a weighted random offset from `oddsTotalBingos`.
    /// </summary>
    void generateGame ()
    {
        // decide number of bingos
        _bingosRemaining = BASE_TOTAL_BINGOS + Utils.weightedRandom (_bingoSettings.oddsTotalBingos);

        if (ftux) {
            _bingosRemaining = BASE_TOTAL_BINGOS;
        }

        // The streak grows by the card count every round and drops to 0 on any local bingo. Above
        // 5, one board is forced to win normally.
        int loserBoard = -1;
        int loses = PlayerPrefs.GetInt ("loseStreak", 0);

        if (loses > 5)
        {
            // The integer upper bound is exclusive, so with 4 cards the pick is 0, 1 or 2; with 1
            // card, `Range(0,0)` returns 0.
            loserBoard = UnityEngine.Random.Range (0, _numberOfCards - 1);
            Utils.log ("Forcing a win on board " + loserBoard.ToString () + " due to " + loses.ToString () + " losses in a row.");
        }

        loses += _numberOfCards;
        PlayerPrefs.SetInt ("loseStreak", loses);

        UserInfo.instance.Collections.CardsPlayed += _numberOfCards;
        UserInfo.instance.save (true);

        // Index 1 is the default tier. Index 2 applies above `forceWinThresholds[1]`. Index 3
        // applies above `forceWinThresholds[2]`, or with 800+ tickets and no recent ticket
        // purchase; it is checked later, so it overrides tier 2. Index 0 applies only below
        // `forceWinThresholds[0]` when neither reduced tier applied.
        float earlyForce = _bingoSettings.earlyForce[1];
        float normalForce = _bingoSettings.normalForce[1];
        
        float winRatio = UserInfo.instance.winRatio;
        Utils.log (string.Format("Current win ratio: {0}", winRatio));
        if (winRatio > _bingoSettings.forceWinThresholds[1]) {
            earlyForce = _bingoSettings.earlyForce[2];
            normalForce = _bingoSettings.normalForce[2];
            _decreasedOdds = true;
            Utils.log("Reduced odds");
        }

        if (winRatio > _bingoSettings.forceWinThresholds[2] || (UserInfo.instance.Tickets >= 800 && !UserInfo.instance.hasRecentlyPurchased (CurrencyContext.CurrencyType.TICKETS))) {
            earlyForce = _bingoSettings.earlyForce[3];
            normalForce = _bingoSettings.normalForce[3];
            _superDecreasedOdds = true;
            Utils.log("Extremely reduced odds");
        }

        if (winRatio < _bingoSettings.forceWinThresholds[0] && !_decreasedOdds && !_superDecreasedOdds) {
            earlyForce = _bingoSettings.earlyForce[0];
            normalForce = _bingoSettings.normalForce[0];
            Utils.log("Increased odds");
        }

        // cycle through board and decide wins
        for (int board = 0; board < _numberOfCards; board++)
        {
            // One draw per board splits [0,1]: the top `earlyForce` slice gives an early win, and
            // the `normalForce` slice just below gives a normal win. With 0.1 and 0.2, a draw of
            // 0.95 is early, 0.8 is normal and 0.5 is a loser.
            float earlyFunWinSelect = UnityEngine.Random.value;

            if (earlyFunWinSelect > 1 - earlyForce)
            {
                _forceEarlyWin [board] = 1;
                Utils.log ("forcing early win on board " + board);
            }

            if ((earlyFunWinSelect > 1 - earlyForce - normalForce && earlyFunWinSelect < 1 - earlyForce) || loserBoard == board)
            {
                _forceNormalWin [board] = 1;
                Utils.log ("forcing normal win on board " + board);
            }
        }

        // Checked after `CardsPlayed` has been raised by this round's cards, so it holds for a
        // single card when nothing has been played before; board 0 is then forced to an early win.
        if (UserInfo.instance.Collections.CardsPlayed <= 1)
        {
            _forceEarlyWin [0] = 1;
            _forceNormalWin [0] = 0;
        }
    }

    /// <summary>
    /// Boards are generated in order and share `_regenerateAttempts`.
    /// </summary>
    void generateBoards ()
    {
        for (int i = 0; i < _numberOfCards; i++) {
            generateBoard (i);
        }
    }

    /// <summary>
    /// On the ftux path the shuffled list is replaced by the fixed order, so the shuffle has no
    /// effect.
    /// </summary>
    void shuffleBalls ()
    {
        Utils.shuffle (_currentBalls);
        if (ftux) {
            _currentBalls = ftuxBalls;
        }
    }

    /// <summary>
    /// Sets WAITING directly rather than through `switchState`, so only `ResetEvent` fires and no
    /// state-change event. Called from the game-over curtain callback.
    /// </summary>
    void reset ()
    {
        ftux = false;
        _decreasedOdds = false;
        _superDecreasedOdds = false;
        _swapped = false;
        _fourUp = false;
        _animatingSwap = false;
        _paused = false;
        _freeDaubUsed = false;
        _doubleDaubUsed = false;
        _achievementIncremented = false;
        _powerupsUsed = 0;
        _regenerateAttempts = 0;
        _bingoPlace = 0;
        _chestsPlaced = 0;
        roundEarnings.reset ();
        _currentCall = 0;
        _suddenDeath = false;
        _gameOver = false;
        _bingoPlaces.Clear ();
        _calledNumbers.Clear ();
        // New lists rather than cleared ones, sized again for four boards.
        _forceEarlyWin = new List<int> () { 0, 0, 0, 0 };
        _forceNormalWin = new List<int> () { 0, 0, 0, 0 };

        _state = BingoGameState.WAITING;
        
        if (ResetEvent != null) {
            ResetEvent ();
        }
    }

    /// <summary>
    /// Exit logic for the old state runs, then entry logic for the new one, and only then is the
    /// event raised, so listeners see the state after it has been set up.
    /// </summary>
    public void switchState (BingoGameState stateToSet)
    {
        endState ();
        _lastState = _state;
        _state = stateToSet;
        startState ();

        if (BingoGameStateChangedEvent != null) {
            BingoGameStateChangedEvent (stateToSet);
        }
    }

    /// <summary>
    /// Each entry action runs once per switch into that state; WAITING and PAUSED do nothing.
    /// </summary>
    void startState ()
    {
        switch (_state) {
        case BingoGameState.WAITING:
            break;
        case BingoGameState.PLAYING:
            startGame ();
            break;
        case BingoGameState.ENDING:
            startRoundEnd ();
            break;
        case BingoGameState.GAME_OVER:
            showGameOver ();
            break;

        }
    }

    /// <summary>
    /// Every branch only breaks, so leaving a state runs no code.
    /// </summary>
    void endState ()
    {
        switch (_state) {
        case BingoGameState.WAITING:
            break;
        case BingoGameState.PLAYING:
            break;
        case BingoGameState.ENDING:
            break;
        }
    }

    /// <summary>
    /// Keeps the screen awake until `showGameOver` restores the system setting. Copies location
    /// payouts into the round's earnings. When the leaderboard was valid, it adds points for the
    /// total stake, e.g. `incrementScore(40)` for 4 cards at 10.
    /// </summary>
    void startGame ()
    {
        Screen.sleepTimeout = SleepTimeout.NeverSleep;
        _roundEarnings.location = _currentLocation.location;
        _roundEarnings.locationCoinsPerCoinSquare = _currentLocation.coinsPerCoinSquare;
        _roundEarnings.locationCoinsPerBingoPlace = new List<int>(_currentLocation.coinsPerBingoPlace);
        _roundEarnings.betPerCard = _betPerCard;
        _roundEarnings.cardsPlayed = _numberOfCards;

        if (LeaderboardManager.instance.userData != null) {
            _roundEarnings.leaderboard_rank_old = LeaderboardManager.instance.userData.rank;
            _roundEarnings.leaderboard_score_old = LeaderboardManager.instance.userData.score;

            if (_startedWithValidLeaderboard) {
                _roundEarnings.leaderboard_score_delta += LeaderboardManager.instance.incrementScore (_betPerCard * _numberOfCards);
            }
        }

        // Progress is saved before squares are placed and the first call is scheduled.
        saveProgress ();
        setSpecialSquares ();

        // Unity's overloaded null check skips the coroutine if this component was destroyed during
        // the `init` delay.
        if (this != null) {
            StartCoroutine (firstCallDelay ());
        }
    }

    /// <summary>
    /// Only sets the flag; the ball loop and opponent bingos poll it and retry later.
    /// </summary>
    public void pause (bool on)
    {
        _paused = on;
    }

    /// <summary>
    /// Ignored with fewer than 3 cards, after game over, or while a tween is running. It toggles
    /// which container is large (scale 0.9 at y -45) and which is small (0.25 at -693), and always
    /// leaves four-up mode.
    /// </summary>
    public void swapCards ()
    {
        if (_numberOfCards < 3) {
            return;
        }

        if (_state == BingoGameState.GAME_OVER) {
            return;
        }

        if (_animatingSwap) {
            return;
        }

        SoundManager.instance.playSound (SoundManager.Sound.WOOSH);
        _animatingSwap = true;
        _swapped = !_swapped;
        _fourUp = false;
        swapButton.SetActive (true);

        // In Unity UI the first sibling draws behind later ones, so this sets which container
        // renders underneath during the tween.
        if (_swapped) {
            boardsContainer2.transform.SetAsFirstSibling ();
        } else {
            boardsContainer1.transform.SetAsFirstSibling ();
        }

        float scaleDelta = Utils.scaleDelta;

        LeanTween.MoveYToLocal (boardsContainer1, _swapped ? -693 : -45, 0.25f).setEase (LeanTweenType.easeOutQuad);
        LeanTween.MoveYToLocal (boardsContainer2, _swapped ? -45 : -693, 0.25f).setEase (LeanTweenType.easeOutQuad);
        LeanTween.MoveXTo (boardsContainer1, centerBoardPos.transform.position.x, 0.25f, 0).setEase (LeanTweenType.easeOutQuad);
        LeanTween.MoveXTo (boardsContainer2, centerBoardPos.transform.position.x, 0.25f, 0).setEase (LeanTweenType.easeOutQuad);

        LeanTween.ScaleTo (boardsContainer1, _swapped ? new Vector3 (0.25f, 0.25f, 0.25f) : new Vector3 (0.9f, 0.9f, 0.9f) * scaleDelta, 0.25f, 0).setEase (LeanTweenType.easeOutQuad);

        // The second container uses the screen scale only with 4 cards, and scale 1 with 3.
        if (_numberOfCards < 4) {
            scaleDelta = 1f;         
        }

        // The swap lock clears when this last 0.25 s tween completes.
        LeanTween.ScaleTo (boardsContainer2, _swapped ? new Vector3 (0.9f, 0.9f, 0.9f) * scaleDelta : new Vector3 (0.25f, 0.25f, 0.25f), 0.25f, 0).setEase (LeanTweenType.easeOutQuad)
            .setOnComplete (() => {
                _animatingSwap = false;
            });

    }
    /// <summary>
    /// Instant four-up layout with no tween, used by `setupCards` to restore the saved preference:
    /// both containers at 0.47 scale, at y 155 and -360.
    /// </summary>
    void setFourUp ()
    {
        //버튼 누르지 않아도 fourup 상태 유지, 강제세팅

        _fourUp = true;
        _swapped = false;
        _animatingSwap = false;
        swapButton.SetActive (false);

        boardsContainer1.transform.localPosition = new Vector3 (boardsContainer1.transform.localPosition.x, 155f, 0);
        boardsContainer1.transform.position = new Vector3(centerBoardPos.transform.position.x, boardsContainer1.transform.position.y, 0);
        boardsContainer1.transform.localScale = new Vector3 (0.47f, 0.47f, 0.47f);

        boardsContainer2.transform.localPosition = new Vector3(boardsContainer2.transform.localPosition.x, (-360f), 0);
        boardsContainer2.transform.localScale = new Vector3 (0.47f, 0.47f, 0.47f);
    }

    /// <summary>
    /// Ignored while a tween runs; otherwise the preference is saved. Turning four-up off calls
    /// `swapCards`, which flips `_swapped` from false to true, so the second container ends up
    /// large at -45 and the first small at -693.
    /// </summary>
    public void toggleFourUp ()
    {
        if (_animatingSwap) {
            return;
        }

        _fourUp = !_fourUp;
        PlayerPrefs.SetInt("four_up", _fourUp ? 1 : 0);

        if (!_fourUp) {
            swapCards ();
            swapButton.SetActive (true);

            return;
        }

        swapButton.SetActive (false);
        _swapped = false;
        _animatingSwap = true;
        SoundManager.instance.playSound (SoundManager.Sound.WOOSH);

        LeanTween.MoveYToLocal (boardsContainer1, 155, 0.25f).setEase (LeanTweenType.easeOutQuad);
        // The first container moves over 0.25 s, but the lock clears when the 0.1 s scale tween on
        // the second container completes.
        LeanTween.MoveYToLocal (boardsContainer2, -360, 0.1f).setEase (LeanTweenType.easeOutQuad);
        LeanTween.MoveXTo (boardsContainer1, centerBoardPos.transform.position.x, 0.1f, 0).setEase (LeanTweenType.easeOutQuad);
        LeanTween.MoveXTo (boardsContainer2, centerBoardPos.transform.position.x, 0.1f, 0).setEase (LeanTweenType.easeOutQuad);

        LeanTween.ScaleTo (boardsContainer1, new Vector3 (0.47f, 0.47f, 0.47f), 0.1f, 0).setEase (LeanTweenType.easeOutQuad);
        LeanTween.ScaleTo (boardsContainer2, new Vector3 (0.47f, 0.47f, 0.47f), 0.1f, 0).setEase (LeanTweenType.easeOutQuad)
            .setOnComplete(() => {
                _animatingSwap = false;
            });
    }

    /// <summary>
    /// Runs after `_currentCall` is incremented, so opponent bingos can start from the 8th call.
    /// The odds row index is capped at the last row.
    /// </summary>
    void checkBingos ()
    {
        int lastIndex = Mathf.Min (_currentCall - 8, _bingoSettings.bingoOdds.Count - 1);

        if (lastIndex < 0) {
            return;
        }

        // The row holds rising thresholds; the first index whose value is at least the random draw
        // is the number of bingos to schedule. With [0.9, 0.97, 1.0], a draw of 0.5 schedules
        // none, 0.95 schedules one and 0.99 schedules two.
        List<float> currentOdds = _bingoSettings.bingoOdds [lastIndex];
        float bingoGenerator = UnityEngine.Random.value;

        for (int i = 0; i < currentOdds.Count; i++)
        {
            if (bingoGenerator > currentOdds [i])
            {
                continue;
            }

            if (i > 0)
            {          
                scheduleBingos (i);
            }

            break;
        }
    }

    /// <summary>
    /// Each opponent bingo lands after its own delay; the integer `Random.Range(3,7)` gives 3 to 6
    /// whole seconds.
    /// </summary>
    void scheduleBingos (int amt)
    {
        for (int i = 0; i < amt; i++)
        {
            float fakeTime = UnityEngine.Random.Range (3, 7);
            Utils.leanSetTimeout (fakeTime, () => {
                incrementBingos (false);
            }, gameObject);
        }
    }

    /// <summary>
    /// Handles both the player's bingos (`self` true) and simulated ones. Sudden death blocks only
    /// opponents, so the player can still score during the ENDING countdown. Opponent bingos that
    /// arrive during the spacing delay or a pause are retried every second rather than dropped.
    /// </summary>
    public void incrementBingos (bool self, int boardIndex = -1)
    {
        if (MainGame.instance.state != MainGame.GameState.IN_GAME) {
            return;
        }

        if (_suddenDeath && !self) {
            return;
        }
        
        if (_gameOver) {
            return;
        }

        if ((!self && _bingoDelay) || (!self && _paused)) {
            float retryDelay = 1f;
            Utils.leanSetTimeout (retryDelay, () => {
                incrementBingos (false);
            }, gameObject);
            return;
        }
        _bingoDelay = true;

        // Place counts every bingo, so the player's reward depends on the overall order: after two
        // opponent bingos, the player's bingo is place index 2 and pays `coinsPerBingoPlace[2]`.
        _bingosRemaining --;
        _bingoPlace ++;

        // Counts down with a sound per bingo, capped at the 16th entry; with 20 left it plays
        // entry 15.
        if (_bingosRemaining >= 0 && MainGame.instance.playerSettingsContext.countSound) {
            SoundManager.instance.playSound (_countdownSounds [Mathf.Min (15, bingosRemaining)]);
        }

        if (BingoIncrementedEvent != null) {
            BingoIncrementedEvent (self, _bingoPlace - 1, boardIndex);
        }

        // Only local bingos pay out and reset the lose streak. Leaderboard points are the bet
        // times the leaderboard's `pointsMultiplier`.
        if (self)
        {
            _roundEarnings.bingos ++;
            
            if (_startedWithValidLeaderboard) {
                _roundEarnings.leaderboard_score_delta += LeaderboardManager.instance.incrementScore (_betPerCard * LeaderboardManager.instance.math.pointsMultiplier);
            }

            PlayerPrefs.SetInt ("loseStreak", 0);
            UserInfo.instance.Collections.BingosWon ++;
            _roundEarnings.places.Add (_bingoPlace - 1);
            _bingoPlaces.Add (_bingoPlace - 1);
            
            // Places 1 to 3 pay `coinsPerBingoPlace[0..2]`, and every later place pays index 3.
            // Each local bingo also returns one card's bet in tickets, whatever its place.
            if (_bingoPlace == 1) {
                _roundEarnings.coins += _currentLocation.coinsPerBingoPlace[0];
                UserInfo.instance.Coins += _currentLocation.coinsPerBingoPlace[0];

                _roundEarnings.tickets += _betPerCard;
                UserInfo.instance.Tickets += _betPerCard;
            }

            if (_bingoPlace == 2) {
                _roundEarnings.coins += _currentLocation.coinsPerBingoPlace[1];
                UserInfo.instance.Coins += _currentLocation.coinsPerBingoPlace[1];

                _roundEarnings.tickets += _betPerCard;
                UserInfo.instance.Tickets += _betPerCard;
            }

            if (_bingoPlace == 3) {
                _roundEarnings.coins += _currentLocation.coinsPerBingoPlace[2];
                UserInfo.instance.Coins += _currentLocation.coinsPerBingoPlace[2];

                _roundEarnings.tickets += _betPerCard;
                UserInfo.instance.Tickets += _betPerCard;
            }

            if (_bingoPlace > 3) {
                _roundEarnings.coins += _currentLocation.coinsPerBingoPlace[3];
                UserInfo.instance.Coins += _currentLocation.coinsPerBingoPlace[3];

                _roundEarnings.tickets += _betPerCard;
                UserInfo.instance.Tickets += _betPerCard;
            }

            notifyEarningsUpdated ();
            
            // Place index 0 to 2 means one of the first three bingos of the round.
            if (_bingoPlace - 1 <= 2) {
                AchievementManager.instance.tryCompleteAchievement("earlybingo", _currentLocation);
            }

            if (_freeDaubUsed) {
                AchievementManager.instance.tryCompleteAchievement("freedaub_win", _currentLocation);
            }

            if (_doubleDaubUsed) {
                AchievementManager.instance.tryCompleteAchievement("doubledaub_win", _currentLocation);
            }

            if (_freeDaubUsed || _doubleDaubUsed) {
                AchievementManager.instance.tryCompleteAchievement ("daub_win", _currentLocation);
            }
        }
        
        // From here on `callNextBall` ends the round at its next tick.
        if (_bingosRemaining <= 0) {
            _suddenDeath = true;
        }

        // Delay = (weighted pick + guaranteed) / modifier; a pick of 2, a guaranteed value of 1
        // and a modifier of 1.5 give 2 s. Near the end, with chance `overrideChance`, a float
        // between the low and high amounts is used instead.
        float delay = (Utils.weightedRandom(_bingoSettings.bingoDelayOdds) + _bingoSettings.guaranteedDelay) / _bingoSettings.delayModifier;

        if (_bingosRemaining <= _bingoSettings.bingosLeftBeforeOverride && UnityEngine.Random.value > (1 - _bingoSettings.overrideChance)) {
            delay = UnityEngine.Random.Range(_bingoSettings.lowDelayAmount, _bingoSettings.highDelayAmount);
        }

        Utils.leanSetTimeout(delay, () => {
            _bingoDelay = false;
        }, gameObject);

        // First-bingo tutorial: shows the leaderboard page, then queues two messages that each
        // pause play while shown.
        if (!PlayerPrefs.HasKey ("inGameFtuxFirstBingo")) {
            PlayerPrefs.SetInt ("inGameFtuxFirstBingo", 1);

            _swapContainer.setPage (0);

            Utils.leanSetTimeout (0.5f, () => {
                Ftux.queueMessage (new FtuxMessage () {
                    message = string.Format ("Someone got a bingo!  See who got bingos here!  1st, 2nd, and 3rd place bingos get bonus rewards!"),
                    pos = Ftux.FtuxPosition.BOTTOM,
                    arrowPos = _leaderboard.DisplayItems [0].transform,
                    hasSkipButton = true,
                    onStart = () => {
                        pause(true);
                    },
                    onComplete = () => {
                        pause(false);
                    },
                }, true);

                Ftux.queueMessage (new FtuxMessage () {
                    message = string.Format ("Here are the bingos left this round.  Get your bingos before they are gone! You also have extra time at the end to daub anything you missed!"),
                    pos = Ftux.FtuxPosition.BOTTOM,
                    arrowPos = _bingosLeftBoard.transform,
                    onStart = () => {
                        pause(true);
                    },
                    onComplete = () => {
                        pause(false);
                    },
                }, true);
            }, gameObject);
        }
    }

    /// <summary>
    /// Scores a pattern like a bingo on the leaderboard, but pays no coins or tickets here.
    /// </summary>
    public void incrementPatterns (BingoBoard.SpecialPatterns pattern)
    {
        _roundEarnings.patterns ++;
        _roundEarnings.wonPatterns.Add (pattern);

        if (_startedWithValidLeaderboard) {
            _roundEarnings.leaderboard_score_delta += LeaderboardManager.instance.incrementScore (_betPerCard * LeaderboardManager.instance.math.pointsMultiplier);
        }

        notifyEarningsUpdated ();
    }

    /// <summary>
    /// Tweens from the countdown length down to 0 over that many seconds. `lastSecond` starts at 0,
    /// so the first update already emits the full value: with 10, the ticks run 10, 9, … 0. If
    /// GAME_OVER is reached first, the tween is stopped and its completion does not switch again.
    /// </summary>
    void startRoundEnd ()
    {
        int lastSecond = 0;
        LeanTween.ValueTo (gameObject, _bingoSettings.roundEndCountdownLength, 0, _bingoSettings.roundEndCountdownLength, 0).setOnUpdate ((float value) => {
            
            if (_state == BingoGameState.GAME_OVER) {
                value = 0;
                LeanTween.StopByName ("EndRoundCounter");
            }

            if ((int)value != lastSecond) {
                if (RoundEndCountdownTickEvent != null) {
                    RoundEndCountdownTickEvent ((int)value);
                }

                lastSecond = (int)value;
            }
        }).setOnComplete(() => {

            if (_state == BingoGameState.GAME_OVER) {
                return;
            }

            switchState (BingoGameState.GAME_OVER);
        }).setName ("EndRoundCounter");
    }


    /// <summary>
    /// Restores the screen-sleep setting, stops music and pops in the round-over message. Play
    /// achievements count only if something was earned or at least 11 balls were called. The
    /// routing and `reset()` below run only inside the `closeCurtain` callback, 0.5 s later.
    /// </summary>
    void showGameOver ()
    {
        Screen.sleepTimeout = SleepTimeout.SystemSetting;
        SoundManager.instance.stopMusic ();
        roundOverMessage.gameObject.SetActive (true);
        roundOverMessage.transform.localScale = Vector3.one;
        roundOverMessage.color = Color.white;
        LeanTween.FadeFrom (roundOverMessage.gameObject, 0, 0.25f, 0);
        LeanTween.ScaleFrom(roundOverMessage.gameObject, Vector3.zero, 0.25f, 0).setEase (LeanTweenType.easeOutBack);
        SoundManager.instance.playVoice (MainGame.instance.currentSoundContext, LocationSoundContext.Voice.OVER, false);
        
        if (!_roundEarnings.isEmpty || _currentCall >= 11) {
            AchievementManager.instance.tryFullCompleteAchievement("play", _currentLocation);

            if (_numberOfCards >= 2) {
                AchievementManager.instance.tryFullCompleteAchievement("multi_card", _currentLocation);
            }

            if (_maxBetBonus) {
                AchievementManager.instance.tryFullCompleteAchievement("maxbet", _currentLocation);
            }
        }
        
        if (Curtain.instance != null) {
            Utils.leanSetTimeout (0.5f, () => {
                Curtain.instance.closeCurtain (() => {
                    // Earnings go to the results popup. If there are none but achievement news
                    // exists, the leaderboard popup opens when points were gained, and the
                    // achievements popup otherwise.
                    if (!_roundEarnings.isEmpty)
                    {
                        MainGame.instance.switchState (MainGame.GameState.ROUND_RESULTS);
                        RoundEarningsPopup.open (new RoundEarningsContext (_roundEarnings));
                        MainGame.instance.setGameGeneratedSaveData (_numberOfCards, _betIndex, null);
                    }
                    else if (_roundEarnings.shouldShowAchievementsPopup)
                    {
                        if (_roundEarnings.leaderboard_score_delta > 0) {
                            MainGame.instance.switchState (MainGame.GameState.ROUND_RESULTS);
                            LeaderboardPopup.open (new RoundEarningsContext (_roundEarnings));
                        } else {
                            MainGame.instance.switchState (MainGame.GameState.ROUND_RESULTS);
                            AchievementsPopup.open (new RoundEarningsContext (_roundEarnings));
                        }
                        
                        MainGame.instance.setGameGeneratedSaveData (_numberOfCards, _betIndex, null);
                    }
                    else
                    {
                        MainGame.instance.switchState (MainGame.GameState.MAIN_LOBBY);

                        // refund for quit
                        if (_currentCall < 11 && !_achievementIncremented) {
                            UserInfo.instance.Collections.CardsPlayed -= _numberOfCards;
                            UserInfo.instance.Tickets += _betPerCard * _numberOfCards;
                            UserInfo.instance.save (false);

                            LeaderboardManager.instance.refundLeaderboardScore (_roundEarnings.leaderboard_score_delta);
                            _roundEarnings.leaderboard_score_delta = 0;

                            Error.showMessage ("Refunded!", "\n Since you didn't daub anything, we've gone ahead and refunded your tickets (:", "Thanks!", "Cancel", null, null, true);
                            PlayerPrefs.DeleteKey ("gameInProgress");
                        }
                        
                        else {
                            MainGame.instance.setGameGeneratedSaveData (_numberOfCards, _betIndex, null);
                        }
                    }
                    
                    // The message is hidden and the round reset only after routing, so the popups
                    // receive their earnings before they are cleared.
                    roundOverMessage.gameObject.SetActive (false);
                    reset ();
                });
            }, gameObject);
        }

        // Runs right away, before the curtain callback and its reset.
        saveProgress ();
    }

    public void gainXp (int? amount = null)
    {
        // Without an amount, the location's per-daub XP is used; the round records what
        // `UserInfo.gainXp` reports as gained, not the amount asked for.
        int amtToAward = amount != null ? (int)amount : _currentLocation.xpPerDaub;
        int gained = UserInfo.instance.gainXp (amtToAward);
        
        _roundEarnings.xp += gained;

        // the special square event only fires when an explicit amount is awarded
        if (amount != null && SpecialSquareWonEvent != null) {
            SpecialSquareWonEvent (BingoSquare.SpecialSquareType.XP);
        }

        notifyEarningsUpdated ();
    }

    /// <summary>
    /// Credits the location's coin-square value both to the player and to the round's earnings.
    /// </summary>
    public void gainCoins ()
    {
        int coins = _currentLocation.coinsPerCoinSquare;
        UserInfo.instance.Coins += coins;
        _roundEarnings.coins += coins;
        
        if (SpecialSquareWonEvent != null) {
            SpecialSquareWonEvent (BingoSquare.SpecialSquareType.COIN);
        }

        notifyEarningsUpdated ();
    }

    /// <summary>
    /// Tickets come from the bingo settings, not from the location.
    /// </summary>
    public void gainTickets ()
    {
        int tickets = _bingoSettings.ticketsPerTicketSquare;
        UserInfo.instance.Tickets += tickets;
        _roundEarnings.tickets += tickets;
        
        if (SpecialSquareWonEvent != null) {
            SpecialSquareWonEvent (BingoSquare.SpecialSquareType.TICKET);
        }

        notifyEarningsUpdated ();
    }
    
    /// <summary>
    /// Chests are only counted in the round's earnings here; nothing is granted to the player in
    /// this method.
    /// </summary>
    public void gainChest ()
    {
        _roundEarnings.chests ++;
        
        if (SpecialSquareWonEvent != null) {
            SpecialSquareWonEvent (BingoSquare.SpecialSquareType.CHEST);
        }

        notifyEarningsUpdated ();
    }
    
    public void gainEpicChest ()
    {
        _roundEarnings.epicChests ++;
        
        if (SpecialSquareWonEvent != null) {
            SpecialSquareWonEvent (BingoSquare.SpecialSquareType.EPIC_CHEST);
        }

        notifyEarningsUpdated ();
    }

    /// <summary>
    /// The stamp rank and amount go to the round's stamp earnings.
    /// </summary>
    public void gainStampPiece (StampProgressContext.StampRank rank, int amount = 1)
    {
        _roundEarnings.stampEarningsContext.addStamps (rank, amount);
 
        if (SpecialSquareWonEvent != null) {
            SpecialSquareWonEvent (BingoSquare.SpecialSquareType.STAMP);
        }

        notifyEarningsUpdated ();
    }

    /// <summary>
    /// Only the active cards are daubed, up to `numberOfCards`.
    /// </summary>
    public void selectNumberAllBoards (int number)
    {
        for (int i = 0; i < numberOfCards; i++) {
            _boards [i].selectNumber (number, true);
        }
    }

    /// <summary>
    /// Ignored after game over. With no powerups and no unlimited boost, it opens the popup and
    /// pauses until `onPopupClosed` resumes. `PowerupUsedEvent` fires before the stock is reduced;
    /// the unlimited boost skips the reduction.
    /// </summary>
    public void usePowerup (PowerupManager.Powerup powerupToUse)
    {
        if (gameOver) {
            return;
        }

        bool boost = BoostManager.instance.activeByType (BoostManager.BoostType.UNLIMITED_POWERUPS);

        if (UserInfo.instance.Powerups <= 0 && !boost) {
            NoPowerupsPopup.open ();
            pause(true);
            return;
        }

        if (PowerupUsedEvent != null) {
            PowerupUsedEvent (powerupToUse);
        }

        if (!boost) {
            UserInfo.instance.Powerups --;
        }

        UserInfo.instance.Collections.PowerupsUsed ++;
        _powerupsUsed ++;

        if (powerupToUse == PowerupManager.Powerup.DAUB)
        {
            _freeDaubUsed = true;
        }

        if (powerupToUse == PowerupManager.Powerup.DOUBLE_DAUB)
        {
            _doubleDaubUsed = true;
        }

        AchievementManager.instance.tryFullCompleteAchievement("powerup", _currentLocation);
        
        if (powerupToUse == PowerupManager.Powerup.TICKET) {
            AchievementManager.instance.tryCompleteAchievement("powerup_ticket", _currentLocation);
        }

        if (powerupToUse == PowerupManager.Powerup.COIN) {
            AchievementManager.instance.tryCompleteAchievement("powerup_coin", _currentLocation);
        }

        // free daub half daub effect
        if (powerupToUse == PowerupManager.Powerup.DAUB || powerupToUse == PowerupManager.Powerup.DOUBLE_DAUB)
        {
            // Daubs are staggered per card: DAUB waits `i*0.25` s, and DOUBLE_DAUB daubs twice at
            // `i*0.5` and `i*0.5+0.25`, so card 2 gets 1.0 and 1.25.
            for (int i = 0; i < _numberOfCards; i++)
            {
                if (powerupToUse == PowerupManager.Powerup.DOUBLE_DAUB)
                {
                    _boards[i].freeDaub (i * 0.5f, false);
                    _boards[i].freeDaub (i * 0.5f + 0.25f, false);
                }
                else
                {
                    _boards[i].freeDaub (i * 0.25f, false);
                }
            }
        }

        if (powerupToUse != PowerupManager.Powerup.DAUB && powerupToUse != PowerupManager.Powerup.DOUBLE_DAUB)
        {
            // Other powerups place one special square per card. A draw at or above the usefulness
            // odds asks the board for a "useless" square, e.g. odds of 0.7 make 30% useless.
            for (int i = 0; i < _numberOfCards; i++)
            {
                bool useless = false;
                float useGenerator = UnityEngine.Random.value;

                if (powerupToUse == PowerupManager.Powerup.CHEST) {
                    _chestsPlaced ++;

                    if (useGenerator >= _bingoSettings.oddsUsefulChests) {
                        useless = true;
                    }
                }

                if (powerupToUse == PowerupManager.Powerup.TICKET && useGenerator >= _bingoSettings.oddsUsefulTicketSquares) {
                    useless = true;
                }

                if (powerupToUse == PowerupManager.Powerup.INSTA_WIN && useGenerator >= _bingoSettings.oddsUsefulInstantWin) {
                    useless = true;
                }

                BingoSquare square = _boards[i].pickRandomPowerupSquare (useless);
                // COIN is the default, so the COIN powerup and any type without a case below place
                // a coin square.
                BingoSquare.SpecialSquareType squareType = BingoSquare.SpecialSquareType.COIN;

                switch (powerupToUse) {
                    case PowerupManager.Powerup.CHEST:
                        // An epic chest is placed when the draw is below `oddsEpicChest`.
                        if (UnityEngine.Random.value >= _bingoSettings.oddsEpicChest) {
                            squareType = BingoSquare.SpecialSquareType.CHEST;
                        } else {
                            squareType = BingoSquare.SpecialSquareType.EPIC_CHEST;
                        }
                        break;
                    case PowerupManager.Powerup.TICKET:
                        squareType = BingoSquare.SpecialSquareType.TICKET;
                        break;
                    case PowerupManager.Powerup.INSTA_WIN:
                        squareType = BingoSquare.SpecialSquareType.INSTA_WIN;
                        break;
                    case PowerupManager.Powerup.XP:
                        squareType = BingoSquare.SpecialSquareType.XP;
                        break;
                }
                // A board can return no square, and then that card gets nothing.
                if (square != null) {
                    square.setSpecialSquare (squareType, i * 0.25f, false);
                }
            }
        }
    }

    /// <summary>
    /// Bet tier = index in `cardTicketCosts` + 1, clamped to 1–3; with costs [5,10,25,50], a bet of
    /// 25 gives 3 and 50 is clamped to 3, and an unknown bet gives 1. Each card gets one stamp per
    /// tier, starting XP and coin squares, team bonuses, and under max bet a chest. Epic counts
    /// saved for this card count and bet are reused; otherwise they are rolled and stored.
    /// </summary>
    void setSpecialSquares()
    {
        if (this == null) {
            return;
        }
        
        int? epicStampsForRound = null;
        int? epicChestsForRound = null;

        GameGeneratedSaveContext savedGen = MainGame.instance.getGameGeneratedSaveData (_numberOfCards, _betIndex);
        if (savedGen != null) {
            epicStampsForRound = savedGen.epicStamps;
            epicChestsForRound = savedGen.epicChests;
        }
        
        int cardBetMod = Mathf.Clamp (_currentLocation.cardTicketCosts.IndexOf (_betPerCard) + 1, 1, 3);
        int squaresToSet = cardBetMod * _numberOfCards;

        //generate stamps, either from saved round or from scratch
        List<bool> isEpicStamp = new List<bool>();
        if (epicStampsForRound != null) {
            for (int i = 0; i < squaresToSet; i++) {
                // Replaying saved data marks the first N flags as epic before the shuffle; with 2
                // saved and 6 squares that is [T,T,F,F,F,F], then shuffled.
                isEpicStamp.Add ((epicStampsForRound != null && i < epicStampsForRound));
            }
        } else {
            for (int i = 0; i < squaresToSet; i++) {
                isEpicStamp.Add (Utils.weightedRandom (MainGame.instance.settingsContext.stampOdds) > 0);
            }
        }
        Utils.shuffle (isEpicStamp);

        //if max bet bonus, similar stuff for chests
        List<bool> isEpicChest = new List<bool>();
        if (_maxBetBonus) {
            if (epicChestsForRound != null) {
                for (int i = 0; i < _numberOfCards; i++) {
                    isEpicChest.Add ((epicChestsForRound != null && i < epicChestsForRound));
                }
            } else {
                for (int i = 0; i < _numberOfCards; i++) {
                    isEpicChest.Add (UnityEngine.Random.value < _bingoSettings.oddsEpicChest);
                }
            }
            Utils.shuffle (isEpicChest);
        }

        int stampsSpawned = 0;
        int epicStampsSpawned = 0;
        int epicChestsSpawned = 0;
        for (int card = 0; card < _numberOfCards; card++)
        {
            //spawn stamps
            for (int i = 0; i < cardBetMod; i++)
            {
                BingoSquare square = _boards[card].pickRandomPowerupSquare (false);
                if (square != null) {
                    // Flags are read at `card * tier + i`, so each card uses its own slice of the
                    // shuffled list.
                    if (isEpicStamp [card * cardBetMod + i]) {
                        square.setSpecialSquare (BingoSquare.SpecialSquareType.EPIC_STAMP, 0.75f + stampsSpawned * 0.2f, false); // Offset them to make them look jumble up
                        epicStampsSpawned++;
                    } else {
                        square.setSpecialSquare (BingoSquare.SpecialSquareType.STAMP, 0.75f + stampsSpawned * 0.2f, true); // Offset them to make them look jumble up
                    }
                    stampsSpawned++;
                }
            }

            // starting xp and coin squares
            for (int xp = 0; xp < _bingoSettings.startingXpSquares; xp++) {

                BingoSquare square = _boards[card].pickRandomPowerupSquare (false);
                if (square != null) {
                    square.setSpecialSquare (BingoSquare.SpecialSquareType.XP, 0.75f + stampsSpawned * 0.2f, true);
                    stampsSpawned++;
                }

            }
            for (int coin = 0; coin < _bingoSettings.startingCoinSquares; coin++) {

                BingoSquare square = _boards[card].pickRandomPowerupSquare (false);
                if (square != null) {
                    square.setSpecialSquare (BingoSquare.SpecialSquareType.COIN, 0.75f + stampsSpawned * 0.2f, true);
                    stampsSpawned++;
                }

            }
            

            // team specific bonuses
            if (UserInfo.instance.Collections.Team == UserInfo.Team.HOOPS)
            {
                if (UnityEngine.Random.value > 0.5f)
                {
                    BingoSquare coinSquare = _boards[card].pickRandomPowerupSquare (true);
                    if (coinSquare != null) {
                        coinSquare.setSpecialSquare (BingoSquare.SpecialSquareType.COIN, 1.5f + stampsSpawned * 0.2f, true);
                    }
                }

                if (UnityEngine.Random.value > 0.5f)
                {
                    BingoSquare xpSquare = _boards[card].pickRandomPowerupSquare (true);
                    if (xpSquare != null) {
                        xpSquare.setSpecialSquare (BingoSquare.SpecialSquareType.XP, 1.5f + stampsSpawned * 0.2f, true); // Offset them to make them look jumble up
                    }
                }
            }

            if (UserInfo.instance.Collections.Team == UserInfo.Team.ABRADOODLE)
            {
                if (UnityEngine.Random.value > 0.5f)
                {
                    // Free-daub delays grow at 0.06 s per spawned item, against 0.2 s for squares.
                    _boards[card].freeDaub (0.75f + stampsSpawned * 0.06f, true);
                }
            }

            // max bet chest
            if (_maxBetBonus) {
                _chestsPlaced ++;

                BingoSquare square = _boards[card].pickRandomPowerupSquare (false);
                if (square != null) {
                    if (isEpicChest [card]) {
                        square.setSpecialSquare (BingoSquare.SpecialSquareType.EPIC_CHEST, 0.75f + stampsSpawned * 0.2f, true); // Offset them to make them look jumble up
                        epicChestsSpawned++;
                    } else {
                        square.setSpecialSquare (BingoSquare.SpecialSquareType.CHEST, 0.75f + stampsSpawned * 0.2f, true); // Offset them to make them look jumble up
                    }
                    stampsSpawned++;
                }
            }

            // Halved (integer division) after each card, so the stagger restarts lower on the next
            // card: five items on card 0 leave 2, and card 1 then starts at 1.15 s.
            stampsSpawned = stampsSpawned / 2;
        }

        //if unseeded gen, save the spawned epic info off
        if (MainGame.instance.getGameGeneratedSaveData(_numberOfCards, _betIndex) == null) {
            MainGame.instance.setGameGeneratedSaveData (_numberOfCards, _betIndex, new GameGeneratedSaveContext (epicStampsSpawned, epicChestsSpawned));
        }
    }

    /// <summary>
    /// The first call waits 2.3 s plus 1 s per card, e.g. 6.3 s for 4 cards.
    /// </summary>
    IEnumerator firstCallDelay ()
    {
        yield return new WaitForSeconds (2.3f + (1 * _numberOfCards));
        callNextBall ();
    }

    /// <summary>
    /// Serialises the whole earnings context; the refund path deletes this key.
    /// </summary>
    void saveProgress ()
    {
        PlayerPrefs.SetString ("gameInProgress", JsonUtility.ToJson (_roundEarnings));
    }

    /// <summary>
    /// Self-rescheduling call loop. It stops when the main game leaves IN_GAME, polls every 2 s
    /// while paused, and ends on sudden death by switching to ENDING and then returning at the
    /// state check.
    /// </summary>
    void callNextBall ()
    {
        if (MainGame.instance.state != MainGame.GameState.IN_GAME) {
            return;
        }
        
        if (_paused) {
            Utils.leanSetTimeout (2f, () => {
                callNextBall();
            }, gameObject);
            return;
        }

        if (_suddenDeath) {
            switchState (BingoGameState.ENDING);
            SoundManager.instance.playSound (SoundManager.Sound.SUDDEN_DEATH);
        }

        if (_state == BingoGameState.GAME_OVER || _state == BingoGameState.ENDING) {
            return;
        }

        // Ball index is the count already called; the counter advances only after auto-daub and
        // the tutorial are scheduled.
        int currentBall = _currentBalls [_currentCall];
        _calledNumbers.Add (currentBall);

        if (NumberCalledEvent != null) {
            NumberCalledEvent (currentBall);
        }

        if (!PlayerPrefs.HasKey ("inGameFtuxFirstBall")) {
            PlayerPrefs.SetInt ("inGameFtuxFirstBall", 1);

            Utils.leanSetTimeout (1f, () => {
                Ftux.queueMessage (new FtuxMessage () {
                    message = string.Format ("Numbers are called here!  Daub your board by tapping the matching number!"),
                    pos = Ftux.FtuxPosition.BOTTOM,
                    arrowPos = ballManager.Balls[0].transform,
                    hasSkipButton = true,
                    onStart = () => {
                        pause(true);
                    },
                    onComplete = () => {
                        pause(false);
                    },
                }, true);
            }, gameObject);
        }

        // Auto-daub needs both the boost to be active and its toggle on, and fires 1 s after the
        // call.
        if (BoostManager.instance.activeByType (BoostManager.BoostType.AUTO_DAUB) && BoostManager.instance.autoDaubOn)
        {
            Utils.leanSetTimeout (1.0f, () => {
                selectNumberAllBoards (currentBall);
            }, gameObject);
        }

        _currentCall ++;

        _roundEarnings.ballsCalled = _currentCall;
        saveProgress ();

        if(MainGame.instance.currentSoundContext.voices.Count > 0)
        {
            // Voices are indexed by ball number minus one, so ball 1 uses entry 0.
            LocationVoice voice = MainGame.instance.currentSoundContext.voices[currentBall-1];
            bool alternate = voice.alternateSound != null && UnityEngine.Random.Range(1,10) >= 9 ? true : false;
            SoundManager.instance.playVoice (MainGame.instance.currentSoundContext, (LocationSoundContext.Voice)(currentBall-1), alternate);
        }
       
        checkBingos ();

        // No further call is scheduled once 74 balls have been called; the delay depends on the
        // card count through `ballDelaySeconds[_numberOfCards - 1]`.
        if (_currentCall < 74) {
            Utils.leanSetTimeout (_currentLocation.ballDelaySeconds [_numberOfCards - 1], () => {
                callNextBall ();
            }, gameObject);
        }
    }

    /// <summary>
    /// Loads asynchronously, so boards keep their default art until the bundle arrives; only the
    /// active cards get the sprite.
    /// </summary>
    void applyCustomUI()
    {
        if(!_currentLocation.hasCustomUI){
            return; 
        }
        string loadingBaseDir = _currentLocation.isDownloadedLevel ? Application.persistentDataPath : Application.streamingAssetsPath;
        AssetBundleManager.instance.loadBundleAsset<LocationUIContext>(_currentLocation.customUIBundleName, loadingBaseDir, "LocationUIContext.asset", (LocationUIContext UIContext) =>
        {
            if(UIContext.boardSprite!=null){
                for (int i = 0; i < _numberOfCards; ++i) {
                    _boards[i].setBoardUI(UIContext.boardSprite);
                }
            }
        });
    }
}
