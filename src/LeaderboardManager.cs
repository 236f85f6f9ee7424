/*
 * Keeps a 25-entry daily leaderboard made of the user and 24 generated opponents whose scores
 * follow a math model through the UTC day. load takes the group context from UserInfo and,
 * depending on its status, restores the saved opponents or generates a new group; until load has
 * run, updateLeaderboard and the event handlers do nothing. Each hourly refresh recomputes
 * opponent scores, then save sorts, ranks and writes everything to PlayerPrefs and UserInfo. User
 * score changes go through incrementScore and refundLeaderboardScore, and
 * handleLeaderboardComplete records the result and starts a new group.
 */
using UnityEngine;
using System.Collections.Generic;
using System;
using Firebase.Messaging;
using Random = UnityEngine.Random;
using com.absolute.data;
using com.absolute.system;

public class LeaderboardManager : MonoBehaviour {
    private static LeaderboardManager _instance;
    
    public static LeaderboardManager instance {
        get { return _instance; }
    }
    
    /// <summary>
    /// VALID means the group is running, FINISHED that its reset time has passed, FLUSH that the
    /// stored group is unusable and must be regenerated; getLeaderboardStatus never returns NONE.
    /// </summary>
    public enum LeaderboardStatus {
        NONE,
        VALID,
        FINISHED,
        FLUSH
    }
    
    /// <summary>
    /// Every loop over players assumes exactly this many entries, and getLeaderboardStatus reports
    /// FLUSH for any other count.
    /// </summary>
    public readonly int LEADERBOARD_COUNT = 25;
    
    /// <summary>
    /// Setting this in the inspector makes the next Update apply _debugHour once, because
    /// updateHourlyLeaderboardScores clears the flag again.
    /// </summary>
    [SerializeField] private bool _useDebugTime = false;
    [Range(0, 24)]
    [SerializeField] private int _debugHour = 0;
    [SerializeField] private LeaderboardMathContext _math = null;
    [SerializeField] private LeaderboardGroupContext _context = null;
    /// <summary>
    /// -1 means no hour applied yet, so the next hourly update is sure to run; restore and generate
    /// reset it to force a recompute.
    /// </summary>
    [SerializeField] private int _lastUpdateHour = -1;
    
    private bool _initialized = false;
    private bool _subscribedToEvents = false;
    private LeaderboardPlayerContext _user;
    
    public LeaderboardMathContext math {
        get { return _math; }
    }
    
    public LeaderboardGroupContext context {
        get { return _context; }
    }

    public int lastUpdateHour {
        get { return _lastUpdateHour; }
    }
    
    public LeaderboardPlayerContext userData {
        get { return _user; }
    }
    
    private void Update() {
        if (_useDebugTime) {
            updateHourlyLeaderboardScores(_debugHour);
        }
    }

    private void Awake() {
        _instance = this;
    }
    
    private void Start() {
        subscribeToEvents(true);
    }

    private void OnDestroy() {
        subscribeToEvents(false);
    }

    /// <summary>
    /// Resuming the app may cross an hour boundary or the daily reset, so the board is refreshed.
    /// </summary>
    void OnApplicationPause(bool paused) {
        if (!paused) {
            updateLeaderboard();
        }
    }

    #region EVENTS
    
    public delegate void OnLeaderboardInitialized(LeaderboardGroupContext context);
    public event OnLeaderboardInitialized LeaderboardInitializedEvent;
    
    public delegate void OnLeaderboardUpdated(LeaderboardGroupContext context);
    public event OnLeaderboardUpdated LeaderboardUpdatedEvent;
    
    public delegate void OnLeaderboardScoreChanged(LeaderboardGroupContext context);
    public event OnLeaderboardScoreChanged LeaderboardUserScoreChangedEvent;
    
    private void subscribeToEvents(bool subscribe) {
        if (_subscribedToEvents == subscribe) {
            return;
        }
        _subscribedToEvents = subscribe;
        if (subscribe) {
            UserInfo.instance.UserInfoUpdatedEvent += userInfoUpdated;
            MainGame.instance.StateChangedEvent += onGameStateChanged;
        } else {
            UserInfo.instance.UserInfoUpdatedEvent -= userInfoUpdated;
            MainGame.instance.StateChangedEvent -= onGameStateChanged;
        }
    }

    /// <summary>
    /// Every state change refreshes the board. Entering the main lobby at level 3 or above with a
    /// finished group also opens the results popup.
    /// </summary>
    private void onGameStateChanged(MainGame.GameState oldState, MainGame.GameState newState) {
        updateLeaderboard();

        if (!_initialized || _user == null || UserInfo.instance.Level < 3) {
            return;
        }
        
        if (newState != MainGame.GameState.MAIN_LOBBY) {
            return;
        }
        
        var status = getLeaderboardStatus();

        if (status == LeaderboardStatus.FINISHED) {
            LeaderboardPopup.open(null);
        }
    }

    /// <summary>
    /// Profile changes rebuild the user's entry so it shows the current name and looks, keeping the
    /// score from the context.
    /// </summary>
    private void userInfoUpdated(UserInfo.UserInfoData data) {
        if (!_initialized || _user == null) {
            return;
        }
        switch (data) {
            case UserInfo.UserInfoData.AVATAR:
            case UserInfo.UserInfoData.DAUBBER:
            case UserInfo.UserInfoData.DAUB_COLOR:
            case UserInfo.UserInfoData.BACKER:
            case UserInfo.UserInfoData.NAME:
            case UserInfo.UserInfoData.ALL:
                _user.updateUser(UserInfo.instance, _context.currentScore);
                break;
        }
    }
#endregion

	#region API

    /// <summary>
    /// A VALID or FINISHED group is rebuilt from saved data and a FLUSH status builds a new one;
    /// the initialized event fires after either path.
    /// </summary>
    public void load() {
        var userInfo = UserInfo.instance;
        
        _context = userInfo.LeaderboardGroupContext;
        var status = getLeaderboardStatus();
        
        switch (status) {
            case LeaderboardStatus.VALID:
                restoreLeaderboard();
                break;
            case LeaderboardStatus.FINISHED:
                restoreLeaderboard();
                break;
            case LeaderboardStatus.FLUSH:
                generateLeaderboard();
                break;
	    }
	    
	    _initialized = true;
        if (LeaderboardInitializedEvent != null) {
            LeaderboardInitializedEvent(_context);
        }
    }

    /// <summary>
    /// Sorting first keeps ranks current and fixes the order the strings are written in. Player
    /// strings are joined with commas, so a string that contains a comma changes the piece count
    /// and makes restoreLeaderboard discard the data.
    /// </summary>
    private void save() {
        sortAndRankLeaderboard();
        var str = string.Empty;
        for (int i = 0; i < LEADERBOARD_COUNT; ++i) {
            str += _context.players[i].toLocalSaveString();
            if (i < LEADERBOARD_COUNT - 1) {
                str += ",";
            }
        }
        PlayerPrefs.SetString("leaderboardData", str);
        UserInfo.instance.LeaderboardGroupContext = _context;
        UserInfo.instance.save(false);
    }
    
    /// <summary>
    /// With the reset at the next UTC midnight and the time at 18:00 UTC, 6 hours remain, which
    /// gives VALID. A reset more than 24 hours away gives FLUSH, and a reset at or before now gives
    /// FINISHED.
    /// </summary>
    public LeaderboardStatus getLeaderboardStatus() {
        var status = LeaderboardStatus.VALID;
        if (_context.players == null || _context.players.Count != LEADERBOARD_COUNT || Utils.AboutEqual(_context.nextResetTimeStamp, 0)) {
            status = LeaderboardStatus.FLUSH;
        } else if (DateTime.UtcNow < _context.nextResetDateTime) {
            if ((_context.nextResetDateTime - DateTime.UtcNow).TotalHours > 24) {
                status = LeaderboardStatus.FLUSH;
            }
        } else if (DateTime.UtcNow >= _context.nextResetDateTime) {
            status = LeaderboardStatus.FINISHED;
        }
        return status;
    }

    public void updateLeaderboard() {
        if (!_initialized) {
            return;
        }
        var leaderboardStatus = getLeaderboardStatus();
        switch (leaderboardStatus) {
            case LeaderboardStatus.VALID:
                // VALID advances to the current UTC hour and FINISHED uses 24 to apply end-of-day
                // scores; hours not above the last applied one are skipped.
                updateHourlyLeaderboardScores(DateTime.UtcNow.Hour);
                break;
            case LeaderboardStatus.FINISHED:
                updateHourlyLeaderboardScores(24);
                break;
            case LeaderboardStatus.FLUSH:
                generateLeaderboard();
                break;
        }
    }

    /// <summary>
    /// Below level 3 this changes nothing and returns 0; otherwise it returns the points passed in.
    /// The 1500 achievement fires only on the call that crosses the threshold: 1400 plus 200
    /// triggers it, 1600 plus 200 does not.
    /// </summary>
    public int incrementScore(int score) {
        if (UserInfo.instance.Level < 3) {
            return 0;
        }
        var startingScore = _context.currentScore;
        _context.currentScore += score;
        _user.score = _context.currentScore;
        if (_context.currentScore >= 1500 && startingScore < 1500) {
            AchievementManager.instance.tryCompleteAchievement("leaderboard_score_1500");
        }
        save();
        if (LeaderboardUserScoreChangedEvent != null) {
            LeaderboardUserScoreChangedEvent(_context);
        }
        return score;
    }
    
    public void refundLeaderboardScore(int score) {
        if (UserInfo.instance.Level < 3) {
            return;
        }
        // Clamped at zero, so 100 minus 250 leaves 0.
        _context.currentScore = Math.Max(0, _context.currentScore - score);
        _user.score = _context.currentScore;
        save();
        if (LeaderboardUserScoreChangedEvent != null) {
            LeaderboardUserScoreChangedEvent(_context);
        }
    }
    
    /// <summary>
    /// Reads _user.rank as set by the last save. The conversion event fires only when first-place
    /// wins reach exactly 3. A top-3 finish stores lastWinTimeStamp, which generateLeaderboard
    /// passes to the math model when it draws the new opponents' bingo values.
    /// </summary>
    public void handleLeaderboardComplete() {
        switch (_user.rank) {
            case 1:
                _context.firstPlaceWins++;
                if (_context.firstPlaceWins == 3) {
                    Dictionary<string, string> conversionCustomEventValues = new Dictionary<string, string>();
                    conversionCustomEventValues.Add("Total", _context.firstPlaceWins.ToString());
                    AnalyticsManager.instance.LogConversionEvent("3xFirstPlaceLeaderboard", conversionCustomEventValues);
                }
                break;
            case 2:
                _context.secondPlaceWins++;
                break;
            case 3:
                _context.thirdPlaceWins++;
                break;
        }
        Dictionary<string, string> customEventValues = new Dictionary<string, string>();
        customEventValues.Add("Rank", _user.rank.ToString());
        customEventValues.Add("1stPlaceWins", _context.firstPlaceWins.ToString());
        customEventValues.Add("2stPlaceWins", _context.secondPlaceWins.ToString());
        customEventValues.Add("3stPlaceWins", _context.thirdPlaceWins.ToString());
        if (_user.rank <= 3) {
            _context.lastWinTimeStamp = Utils.ConvertToUnixTimestamp(DateTime.UtcNow);
            AchievementManager.instance.tryCompleteAchievement("leaderboard_place");
            AnalyticsManager.instance.LogEvent("LeaderboardWin", customEventValues);
            AnalyticsManager.instance.LogConversionEvent("LeaderboardWin", customEventValues);
        }
        AnalyticsManager.instance.LogEvent("LeaderboardComplete", customEventValues);
        generateLeaderboard();
    }


    /// <summary>
    /// rewardIndex selects an entry in MainGame's reward list. Boost minutes are always added, but
    /// a daub is granted only when the reward names an obtain method and a locked daub is found.
    /// The method returns that daub id, or -1 when none was granted.
    /// </summary>
    public int gainRewards(int rewardIndex) {
        var leaderboardContext = MainGame.instance.leaderboardRewardContexts[rewardIndex];
        BoostManager.instance.addMinutesByType(BoostManager.BoostType.FAST_COLLECT, leaderboardContext.fastCollectMinutes);
        BoostManager.instance.addMinutesByType(BoostManager.BoostType.DOUBLE_XP, leaderboardContext.doubleXPMinutes);
        var daubId = -1;
        if (leaderboardContext.daubObtainMethod != ObtainMethod.NONE) {
            daubId = DaubContext.randomLockedDaubByObtainMethod(leaderboardContext.daubObtainMethod);
            if (daubId != -1) {
                UserInfo.instance.gainDaub(daubId);
            }
        }
        return daubId;
    }

    /// <summary>
    /// Only opponents' bingo counts are tracked, so an unknown id or the user's id changes nothing;
    /// save then re-sorts the list.
    /// </summary>
    public void handleLocalGameBingo(int id) {
        var playerData = _context.players.Find(p => p.id == id);
        if (playerData != null && !playerData.isUser) {
            playerData.incrementTotalBingos(1);
            save();
        }
    }

#region PRIVATE


    /// <summary>
    /// Matches each context id to a saved BingoPlayer index. If the saved data has the wrong count
    /// or lacks an opponent, it is cleared and the method recurses into the branch that looks
    /// opponents up by id. The user slot is always rebuilt from UserInfo.
    /// </summary>
    private void restoreLeaderboard() {
        List<BingoPlayer> restoredPlayers = new List<BingoPlayer>();
        string allPlayersInfo = PlayerPrefs.GetString("leaderboardData", string.Empty);
        if (!string.IsNullOrEmpty(allPlayersInfo)) {
            var playerStrings = allPlayersInfo.Split(new char[] {','});
            if (playerStrings.Length != LEADERBOARD_COUNT) {
                Utils.log("Error restoring leaderboard players data from local saved data, clearing data.");
                PlayerPrefs.SetString("leaderboardData", string.Empty);
                restoreLeaderboard();
                return;
            }
            for (int i = 0; i < LEADERBOARD_COUNT; ++i) {
                restoredPlayers.Add(BingoPlayer.fromSaveString(playerStrings[i]));
            }
        } else {
            for (int i = 0; i < LEADERBOARD_COUNT; ++i) {
                restoredPlayers.Add(BingoPlayer.getUser(_context.players[i].id));
            }
        }

        List<LeaderboardPlayerContext> players = new List<LeaderboardPlayerContext>();
        LeaderboardPlayerContext player = null;
        BingoPlayer bingoPlayer = null;
        for (int i = 0; i < LEADERBOARD_COUNT; ++i) {
            player = _context.players[i];
            if (player.id == LeaderboardPlayerContext.USER_ID) {
                _user = new LeaderboardPlayerContext(UserInfo.instance, _context.currentScore);
                players.Add(_user);
            } else {
                bingoPlayer = restoredPlayers.Find(p => p.index == player.id);
                if (bingoPlayer != null) {
                    players.Add(new LeaderboardPlayerContext(bingoPlayer, player.data));
                } else {
                    Utils.log("Error restoring leaderboard players data from local saved data, clearing data.");
                    PlayerPrefs.SetString("leaderboardData", string.Empty);
                    restoreLeaderboard();
                    return;
                }
            }
        }

        _context.players = players;
        // Forces the following hourly update to run and recompute the opponents; a FLUSH status
        // skips that update.
        _lastUpdateHour = -1;

        var status = getLeaderboardStatus();
        if (status == LeaderboardStatus.VALID) {
            updateHourlyLeaderboardScores(DateTime.UtcNow.Hour);
        } else if (status == LeaderboardStatus.FINISHED) {
            updateHourlyLeaderboardScores(24);
        }
    }
    
    private void generateLeaderboard() {
        _context.id = generateGroupID();
        // The reset is the next UTC midnight, so a group made at 15:00 UTC ends at 00:00 UTC the
        // next day.
        _context.nextResetTimeStamp = Utils.ConvertToUnixTimestamp(DateTime.UtcNow.Date.AddHours(24));
        _context.currentScore = _math.pointsOffset;
        List<LeaderboardPlayerContext> players = new List<LeaderboardPlayerContext>();
        List<int> bingosValues = _math.getRandomBingosValues(_context.lastWinTimeStamp);
        BingoPlayer randomUser = null;
        // Adds 24 distinct opponents, drawing random users again until an unused index appears;
        // bingosValues must hold at least 24 entries.
        for (int i = 0; i < LEADERBOARD_COUNT - 1; ++i) {
            do {
                randomUser = BingoPlayer.randomUser;
            } while (players.Find(player => player.id == randomUser.index) != null);
	    
            players.Add(new LeaderboardPlayerContext(randomUser, bingosValues[i], _math.getRandomWeightedTimeFrameIndex(), _math.getRandomWeightedTimeModelIndex()));
        }
        _user = new LeaderboardPlayerContext(UserInfo.instance, _context.currentScore);
        players.Add(_user);
        _context.players = players;
        _lastUpdateHour = -1;

        updateHourlyLeaderboardScores(DateTime.UtcNow.Hour);
    }

    /// <summary>
    /// Sorts by score descending and puts the user ahead of opponents with an equal score, then
    /// assigns dense ranks: scores 500, 400, 400, 300 get ranks 1, 2, 2, 3.
    /// </summary>
    private void sortAndRankLeaderboard() {
        _context.players.Sort(delegate(LeaderboardPlayerContext p1, LeaderboardPlayerContext p2) {
            if (p1.score > p2.score) {
                return -1;
            }
            if (p1.score < p2.score) {
                return 1;
            }
            if (p1.score == p2.score) {
                if (p1.isUser && p2.isUser) {
                    return 0;
                }
                if (p1.isUser) {
                    return -1;
                }
                if (p2.isUser) {
                    return 1;
                }
            }
            return 0;
        });

        var count = 0;
        var last = -1;
        var current = -1;
        for (int i = 0; i < LEADERBOARD_COUNT; ++i) {
            current = _context.players[i].score;
            if (current != last) {
                last = current;
                count++;
            }
            _context.players[i].displayRank = _context.players[i].rank = count;
        }
    }

    /// <summary>
    /// Runs only for an hour later than the last one applied, or once under debug time. Opponents
    /// get model-interpolated scores for that hour and the user keeps the earned score; the method
    /// then saves and raises LeaderboardUpdatedEvent.
    /// </summary>
    private void updateHourlyLeaderboardScores(int hour) {
        if (hour > _lastUpdateHour || _useDebugTime) {
            _useDebugTime = false;
            _lastUpdateHour = hour;
            LeaderboardPlayerContext player = null;
            for (int i = 0; i < LEADERBOARD_COUNT; ++i) {
                player = _context.players[i];
                if (!player.isUser) {
                    player.displayScore = player.score = _math.getInterpolatedScore(_lastUpdateHour, player);
                }
            }

            save();
	    
            if (LeaderboardUpdatedEvent != null) {
                LeaderboardUpdatedEvent(_context);
            }
        }
    }
    
    /// <summary>
    /// Unity's integer Random.Range excludes its upper bound, so ids fall between 5000 and 19999.
    /// </summary>
    private int generateGroupID() {
        return Random.Range(5000, 20000);
    }

#endregion

#endregion
}
