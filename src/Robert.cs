/*
 * Plays the bingo game without a player. Each time the game returns to the main lobby, it may
 * trade spare avatars, saves the stats of the round just played, picks a location and starts a new
 * round. During the round it daubs every called number, fires powerups and dismisses each results
 * popup, adding what the round earned into a GameMemory. Every action is scheduled through
 * Utils.leanSetTimeout with delays from the RobertTimings asset, so each handler looks its popup
 * up again when the timer fires and does nothing if the popup has gone. When a currency runs
 * short, store pack amounts are credited straight to UserInfo, each kind only if its inspector
 * flag allows it.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using UnityEngine;
using com.absolute.system;
using com.absolute.data;

public class Robert : MonoBehaviour
{
    /// <summary>
    /// Selects how the lobby handles avatars. SKIP_TRADING goes straight to the next round. The
    /// other four values pick two things: whether every tradable avatar or only duplicates count,
    /// and which column (0 or 2) of the settings trade-amount arrays sets the trade threshold.
    /// </summary>
    public enum AvatarTradeParadigms {
        SKIP_TRADING,
        AUTO_TRADE,
        AUTO_TRADE_DUPLICATES_ONLY,
        MAX_CHESTS,
        MAX_CHESTS_DUPLICATES_ONLY 
    }

#pragma warning disable 0414
    /// <summary>
    /// Master switch read by most entry points. It only takes effect from Start if set in the
    /// inspector, because events are subscribed only while it is true. kill clears it.
    /// </summary>
    [SerializeField] private bool _active = false;

    [Header("Location")]
    [SerializeField] private LocationContext.Location _location;
    /// <summary>
    /// When true, the location found from _location is always replaced by the highest unlocked one.
    /// </summary>
    [SerializeField] private bool _playHighestUnlocked = false;

    [Header("Betting")]
    [SerializeField] [Range(0, 3)] private int _ticketBetIndex = 0;

    [Header("Purchasing")]
    [SerializeField] private bool _buyTickets = false;
    [SerializeField] private bool _buyCoins = false;
    [SerializeField] private bool _buyPowerups = false;
    [SerializeField] private bool _buyKeys = false;

    [Header("Powerups")]
    [SerializeField] private bool _usePowerups = false;
    [SerializeField] private bool _smartPowerupUsage = false;
    [SerializeField] private bool _ignoreUnlimitedBooster = false;
    
    [Header("Settings")]
    [SerializeField] private float _timeScale = 1.0f;
    /// <summary>
    /// When false, the chest popup is closed after five seconds without spending keys.
    /// </summary>
    [SerializeField] private bool _openChests = false;
    /// <summary>
    /// Checked against the user's level in openLocation. Reaching this level stops the bot from
    /// starting any further round.
    /// </summary>
    [SerializeField] [Tooltip("Stop playing at this level.  0 = never stop")] private int _bailAtLevel = 0;
    /// <summary>
    /// Number of cards bought per round. It multiplies the bet price when working out the tickets
    /// needed.
    /// </summary>
    [SerializeField] [Range(1, 4)] private int _cardsToPlay = 1;
    [SerializeField] private AvatarTradeParadigms _avatarTradeParadigm = AvatarTradeParadigms.SKIP_TRADING;
    [SerializeField] private RobertTimings _timing;

    [Header("Game History")]
    [SerializeField] private float _daubsPerBoard = 0.0f;
    [SerializeField] private int _cardsPlayed = 0;
    /// <summary>
    /// Not serialized and never reset. It keeps growing across rounds together with _cardsPlayed.
    /// </summary>
    int _totalDaubs = 0;
    /// <summary>
    /// Holds at most ten GameMemory entries; saveCurrentGame drops the oldest first.
    /// </summary>
    [SerializeField] private List<GameMemory> _games = new List<GameMemory>();
    /// <summary>
    /// Replaced with a fresh GameMemory in openLocation. Every event and popup handler adds its
    /// counts into whichever instance is current.
    /// </summary>
    [SerializeField] private GameMemory _currentGame;
#pragma warning restore 0414

    /// <summary>
    /// Guards subscribeToEvents so MainGame and PopupManager handlers are added or removed only
    /// once.
    /// </summary>
    private bool _subscribedToEvents = false;
    /// <summary>
    /// Stays false until openLocation first builds a round record, so saveCurrentGame skips saving
    /// before the first round.
    /// </summary>
    private bool _currentGameInitialized = false;

    public bool active {
        get { return _active; }
    }

    private static Robert _instance = null;
    public static Robert instance {
        get { return _instance; }
    }

    void Awake() {
        // Each Awake overwrites the static reference, so the last Robert to wake is the one
        // returned by instance.
        _instance = this;
    }

    void Start() {
        // Only the average is zeroed here; _totalDaubs and _cardsPlayed still carry their old
        // values.
        _daubsPerBoard = 0.0f;
        subscribeToEvents(true);

        if (active) {
            Time.timeScale = _timeScale;
        }
    }

    void OnDestroy() {
        subscribeToEvents(false);
    }

    #region Event Handlers
    private void subscribeToEvents(bool subscribe) {
        // Nothing is subscribed when inactive, but a bot killed since is still unsubscribed. The
        // flag stops a repeat subscribe or unsubscribe from adding or removing handlers twice.
        if (subscribe && !active) return;

        // Called with true from Start and false from OnDestroy. Repeated calls with the same value
        // return here.
        if (_subscribedToEvents == subscribe) return;
        _subscribedToEvents = subscribe;

        if (subscribe) {
            MainGame.instance.StateChangedEvent += onGameStateChanged;
            PopupManager.instance.PopupOpenedEvent += onPopupOpened;
        } else {
            MainGame.instance.StateChangedEvent -= onGameStateChanged;
            PopupManager.instance.PopupOpenedEvent -= onPopupOpened;
        }
    }

    /// <summary>
    /// Drives the round loop. MAIN_LOBBY starts the next cycle, IN_GAME attaches the bot to the new
    /// BingoGame, and ROUND_RESULTS detaches it. Other states are ignored. The IN_GAME and
    /// ROUND_RESULTS branches act on whichever BingoGame.instance exists at that moment, so each
    /// round's handlers are added and removed as a pair.
    /// </summary>
    private void onGameStateChanged(MainGame.GameState oldState, MainGame.GameState newState) {
        if (!active) return;

        switch(newState) {
            case MainGame.GameState.MAIN_LOBBY:
                handleMainLobbyState();
                break;
            case MainGame.GameState.IN_GAME:
                if (BingoGame.instance != null) {
                    BingoGame.instance.InitEvent += onBingoGameInit;
                    BingoGame.instance.PowerupUsedEvent += onPowerupUsed;
                    BingoGame.instance.NumberCalledEvent += onNumberCalled;
                    BingoGame.instance.NumberWonEvent += onNumberSelected;
                    BingoGame.instance.SpecialSquareWonEvent += onSpecialSquareWon;
                    BingoGame.instance.BingoIncrementedEvent += onBingoIncremented;
                    BingoGame.instance.RoundEndCountdownTickEvent += onRoundEndCountdown;
                }
                break;
            case MainGame.GameState.ROUND_RESULTS:
                if (BingoGame.instance != null) {
                    BingoGame.instance.InitEvent -= onBingoGameInit;
                    BingoGame.instance.PowerupUsedEvent -= onPowerupUsed;
                    BingoGame.instance.NumberCalledEvent -= onNumberCalled;
                    BingoGame.instance.NumberWonEvent -= onNumberSelected;
                    BingoGame.instance.SpecialSquareWonEvent -= onSpecialSquareWon;
                    BingoGame.instance.BingoIncrementedEvent -= onBingoIncremented;
                    BingoGame.instance.RoundEndCountdownTickEvent -= onRoundEndCountdown;
                }
                break;
        }
    }

    private void handleMainLobbyState() {
        // With trading off, the round is saved and the next location is opened after
        // selectLocationDelay. Otherwise handleAvatarTrading decides whether to trade first or do
        // the same save and open itself.
        if (_avatarTradeParadigm == AvatarTradeParadigms.SKIP_TRADING) {
            saveCurrentGame();
            Utils.leanSetTimeout(_timing.selectLocationDelay, () => {
                openLocation();
            }, gameObject);
        } else {
            handleAvatarTrading();
        }
    }

    private void onBingoGameInit() {
        // Counts cards over all rounds. It is the divisor of _daubsPerBoard, so the average stays
        // at zero daubs only until the first round has set it.
        _cardsPlayed += BingoGame.instance.numberOfCards;
    }

    private void onPowerupUsed(PowerupManager.Powerup powerupUsed) {
        // When the unlimited booster is active and the bot is told to ignore it, a powerup is
        // taken off the count by hand, so usage is charged as if the booster were off.
        if (_ignoreUnlimitedBooster && BoostManager.instance.activeByType(BoostManager.BoostType.UNLIMITED_POWERUPS)) {
            UserInfo.instance.Powerups --;
        }

        switch (powerupUsed) {
            case PowerupManager.Powerup.CHEST:
                _currentGame._powerupChest ++;
                break;
            case PowerupManager.Powerup.COIN:
                _currentGame._powerupCoins ++;
                break;
            case PowerupManager.Powerup.DAUB:
                _currentGame._powerupDaub ++;
                // A daub powerup counts as one daub on every board, and a double daub as two.
                // Example: a double daub with 4 boards adds 8 to _totalDaubs.
                _totalDaubs += BingoGame.instance.boards.Count;
                _daubsPerBoard = _totalDaubs / (float) _cardsPlayed;
                break;
            case PowerupManager.Powerup.DOUBLE_DAUB:
                _currentGame._powerupDoubleDaub ++;
                _totalDaubs += (2 * BingoGame.instance.boards.Count);
                _daubsPerBoard = _totalDaubs / (float) _cardsPlayed;
                break;
            case PowerupManager.Powerup.INSTA_WIN:
                _currentGame._powerupInstantWin ++;
                break;
            case PowerupManager.Powerup.TICKET:
                _currentGame._powerupTicket ++;
                break;
            case PowerupManager.Powerup.XP:
                _currentGame._powerupXp ++;
                break;
        }
    }

    private void onNumberCalled(int number) {
        // Each call is daubed on all boards after daubDelay. A powerup is then tried
        // usePowerupDelay later, so one usePowerup attempt follows every called number.
        _currentGame._ballsCalled ++;

        Utils.leanSetTimeout(_timing.daubDelay, () => {
            BingoGame.instance.selectNumberAllBoards(number);

            Utils.leanSetTimeout(_timing.usePowerupDelay, () => {
                usePowerup();
            }, gameObject);
        }, gameObject);
    }

    private void onNumberSelected() {
        // Raised for each number won on a board. This adds ordinary daubs to the same total that
        // the daub powerups feed.
        _totalDaubs ++;
        _daubsPerBoard = _totalDaubs / (float) _cardsPlayed;
    }

    private void onSpecialSquareWon(BingoSquare.SpecialSquareType type) {
        switch(type) {
            case BingoSquare.SpecialSquareType.CHEST:
                _currentGame._specialSquareChest ++;
                break;
            case BingoSquare.SpecialSquareType.EPIC_CHEST:
                _currentGame._specialSquareEpicChest ++;
                break;
            case BingoSquare.SpecialSquareType.COIN:
                _currentGame._specialSquareCoin ++;
                break;
            case BingoSquare.SpecialSquareType.TICKET:
                _currentGame._specialSquareTicket ++;
                break;
            case BingoSquare.SpecialSquareType.STAMP:
                _currentGame._specialSquareStamp ++;
                break;
            case BingoSquare.SpecialSquareType.XP:
                _currentGame._specialSquareXp ++;
                break;
        }
    }

    private void onBingoIncremented(bool localUserBingo, int place, int boardIndex) {
        // Only the local user's bingos are recorded, under the board index 0 to 3. Any other index
        // is ignored.
        if (!localUserBingo) return;

        switch (boardIndex) {
            case 0:
                _currentGame._card1Bingos ++;
                break;
            case 1:
                _currentGame._card2Bingos ++;
                break;
            case 2:
                _currentGame._card3Bingos ++;
                break;
            case 3:
                _currentGame._card4Bingos ++;
                break;
        }
    }

    private void onRoundEndCountdown(int tick) {
        // On the first countdown tick the round is forced to GAME_OVER instead of waiting out the
        // timer.
        BingoGame.instance.switchState(BingoGame.BingoGameState.GAME_OVER);
    }

    private void onPopupOpened(int popupId) {
        // Each known popup gets its handler after the delay for that popup; other ids are ignored.
        // FTUX uses the round-earnings close delay. Each handler fetches the popup by id again and
        // does nothing if it has already closed.
        switch (popupId) {
            case (int) PopupManager.PopupId.FTUX:
                Utils.leanSetTimeout(_timing.roundEarningsCloseDelay, () => {
                    handleFtuxPopup();
                }, gameObject);
                break;
            case (int) PopupManager.PopupId.ROUND_EARNINGS:
                Utils.leanSetTimeout(_timing.roundEarningsCloseDelay, () => {
                    handleEarningsPopup();
                }, gameObject);
                break;
            case (int) PopupManager.PopupId.LEVELUP:
                Utils.leanSetTimeout(_timing.levelUpCloseDelay, () => {
                    handleLevelUpPopup();
                }, gameObject);
                break;
            case (int) PopupManager.PopupId.LEADERBOARD:
                Utils.leanSetTimeout(_timing.leaderboardCloseDelay, () => {
                    handleLeaderboardPopup();
                }, gameObject);
                break;
            case (int) PopupManager.PopupId.CHEST:
                Utils.leanSetTimeout(_timing.chestCloseDelay, () => {
                    handleChestPopup();
                }, gameObject);
                break;
            case (int) PopupManager.PopupId.STAMPS:
                Utils.leanSetTimeout(_timing.stampCloseDelay, () => {
                    handleStampPopup();
                }, gameObject);
                break;
            case (int) PopupManager.PopupId.ACHIEVEMENTS:
                Utils.leanSetTimeout(_timing.achievementCloseDelay, () => {
                    handleAchievementPopup();
                }, gameObject);
                break;
            case (int) PopupManager.PopupId.CHEST_SPIN:
                Utils.leanSetTimeout(_timing.chestSpinOpenDelay, () => {
                    handleChestSpinPopup();
                }, gameObject);
                break;
            case (int) PopupManager.PopupId.CHEST_REWARD:
                Utils.leanSetTimeout(_timing.chestRewardOpenDelay, () => {
                    handleChestRewardPopup();
                }, gameObject);
                break;
        }
    }

    #region Pop-Up Handlers
    private void handleFtuxPopup() {
        Ftux popup = PopupManager.instance.getOpenPopup<Ftux>(PopupManager.PopupId.FTUX);
        if (popup != null) popup.onSkipClick();
    }

    private void handleEarningsPopup() {
        RoundEarningsPopup popup = PopupManager.instance.getOpenPopup<RoundEarningsPopup>(PopupManager.PopupId.ROUND_EARNINGS);
        if (popup == null) return;

        // When this popup appears, its earnings are the round's record; saveCurrentGame only falls
        // back to the BingoGame totals when this stayed null.
        _currentGame._roundEarnings = popup.roundEarnings;
    
        popup.close();
    }

    private void handleLevelUpPopup() {
        LevelupPopup popup = PopupManager.instance.getOpenPopup<LevelupPopup>(PopupManager.PopupId.LEVELUP);
        if (popup == null) return;

        // The level-up rewards are read from the game settings rather than from the popup itself.
        _currentGame._levelUpCoins = MainGame.instance.settingsContext.levelUpCoins;
        _currentGame._levelUpTickets = MainGame.instance.settingsContext.levelUpTickets;

        popup.close();
    }

    private void handleLeaderboardPopup() {
        LeaderboardPopup popup = PopupManager.instance.getOpenPopup<LeaderboardPopup>(PopupManager.PopupId.LEADERBOARD);
        if (popup == null) return;

        _currentGame._leaderboardPoints = popup.roundEarnings.leaderboard_score_delta;

        // The popup stays open two more seconds before closing.
        Utils.leanSetTimeout(2f, () => {
            popup.close();
        }, gameObject);
    }

    private void handleAchievementPopup() {
        AchievementsPopup popup = PopupManager.instance.getOpenPopup<AchievementsPopup>(PopupManager.PopupId.ACHIEVEMENTS);
        if (popup == null) return;

        // Counts completed achievements by difficulty. Difficulties other than easy, medium and
        // hard are ignored.
        for (int i=0; i < popup.roundEarnings.completedAchievements.Count; i++) {
            switch(popup.roundEarnings.completedAchievements[i]) {
                case AchievementContext.Difficulty.EASY:
                    _currentGame._easyAchievementReset ++;
                    break;
                case AchievementContext.Difficulty.MEDIUM:
                    _currentGame._mediumAchievementReset ++;
                    break;
                case AchievementContext.Difficulty.HARD:
                    _currentGame._hardAchievementReset ++;
                    break;
            }
        }

        WeeklyAchievementContext achievement = null;
        // Adds the reward amount of every weekly achievement that can currently be claimed, by
        // reward type. This only reads the values; nothing is claimed here.
        for (int i=0; i < AchievementManager.instance.currentWeeklyAchievements.Count; i++) {
            achievement = AchievementManager.instance.currentWeeklyAchievements[i];

            if (!achievement.canClaimReward) continue;

            switch(achievement.rewardType) {
                case WeeklyAchievementContext.RewardType.COINS:
                    _currentGame._weeklyAchievementCoins += achievement.rewardAmount;
                    break;
                case WeeklyAchievementContext.RewardType.TICKETS:
                    _currentGame._weeklyAchievementTickets += achievement.rewardAmount;
                    break;
                case WeeklyAchievementContext.RewardType.KEYS:
                    _currentGame._weeklyAchievementKeys += achievement.rewardAmount;
                    break;
                case WeeklyAchievementContext.RewardType.POWERUPS:
                    _currentGame._weeklyAchievementPowerups += achievement.rewardAmount;
                    break;
            }
        }

        popup.close();

        // Eight seconds after closing, if the popup is still showing with its awardometer reward
        // panel active, the reward type is recorded and the panel is dismissed. Coin and ticket
        // amounts come from the game settings.
        Utils.leanSetTimeout(8f, () => {
            if (popup.showing && popup.awardometer.rewardPopup.gameObject.activeSelf) {

                switch(popup.awardometer.rewardPopup.rewardType) {
                    case Awardometer.AwardometerReward.AVATAR:
                        _currentGame._awardometerAvatars ++;
                        break;
                    case Awardometer.AwardometerReward.DAUB:
                        _currentGame._awardometerDaubs ++;
                        break;
                    case Awardometer.AwardometerReward.COINS_AND_TICKETS:
                        _currentGame._awardometerCoins += MainGame.instance.settingsContext.coinsPerAwardometer;
                        _currentGame._awardometerTickets += MainGame.instance.settingsContext.ticketsPerAwardometer;
                        break;
                }

                popup.awardometer.rewardPopup.onThanksClick();
            }
        }, null);
    }

    /// <summary>
    /// Decides whether to trade avatars. If so, it runs a timed sequence against the trade popup;
    /// if not, it saves the round and opens the next location. A completed trade leads to the chest
    /// reward popup, whose handler calls this method again. Trading therefore repeats until no
    /// category reaches its threshold, and only then does play resume.
    /// </summary>
    private void handleAvatarTrading() {
        bool commonTrade = false;
        bool rareTrade = false;
        bool epicTrade = false;

        AvatarDictionary avatars = new AvatarDictionary();
        // A copy is counted so that removing the equipped avatar does not touch the user's real
        // collection.
        avatars.copyDictionaryFrom(UserInfo.instance.Collections.avatarDictionary);
        // The equipped avatar is not counted as a spare. Example: two copies of the worn avatar
        // count as one.
        if (avatars.ContainsKey(UserInfo.instance.Avatar)) avatars[UserInfo.instance.Avatar] -= 1;

        int commonDuplicates = 0;
        int rareDuplicates = 0;
        int epicDuplicates = 0;

        // An avatar counts only when its adjusted copy count is above this threshold. With 0, any
        // remaining copy counts. With 1, at least two spare copies are needed.
        int dupeThreshold = 1;
        switch(_avatarTradeParadigm) {
            case AvatarTradeParadigms.AUTO_TRADE:
            case AvatarTradeParadigms.MAX_CHESTS:
                dupeThreshold = 0;
                break;
            case AvatarTradeParadigms.AUTO_TRADE_DUPLICATES_ONLY:
            case AvatarTradeParadigms.MAX_CHESTS_DUPLICATES_ONLY:
                dupeThreshold = 1;
                break;
        }

        // This counts distinct tradable avatars per category, not the number of copies. Categories
        // other than common, rare and epic are not counted.
        foreach(KeyValuePair<int, int> item in avatars) {
            if (item.Value <= dupeThreshold) continue;
            if (!DownloadManager.instance.avatars[item.Key].isTradable) continue;

            switch(DownloadManager.instance.avatars[item.Key].category) {
                case ContentCategory.COMMON:
                    commonDuplicates++;
                    break;
                case ContentCategory.RARE:
                    rareDuplicates++;
                    break;
                case ContentCategory.EPIC:
                    epicDuplicates++;
                    break;
            }
        }

        // Column 0 serves the auto-trade modes and column 2 the max-chest modes. It indexes all
        // three trade-amount arrays below.
        int tradeParadigm = 0;
        switch(_avatarTradeParadigm) {
            case AvatarTradeParadigms.AUTO_TRADE:
            case AvatarTradeParadigms.AUTO_TRADE_DUPLICATES_ONLY:
                tradeParadigm = 0;
                break;
            case AvatarTradeParadigms.MAX_CHESTS:
            case AvatarTradeParadigms.MAX_CHESTS_DUPLICATES_ONLY:
                tradeParadigm = 2;
                break;
        }

        // A category can trade once its count of qualifying avatars reaches the configured amount.
        // Example: 5 spare commons against a requirement of 5 gives true.
        commonTrade = (commonDuplicates >= MainGame.instance.settingsContext.commonAvatarTradeAmounts[tradeParadigm]);
        rareTrade = (rareDuplicates >= MainGame.instance.settingsContext.rareAvatarTradeAmounts[tradeParadigm]);
        epicTrade = (epicDuplicates >= MainGame.instance.settingsContext.epicAvatarTradeAmounts[tradeParadigm]);

        if (commonTrade || rareTrade || epicTrade) {
            // The three timers all start now and fire at 2, 5 and 7 seconds. The popup is opened
            // if needed, then switched to a category, then trades are picked and submitted. Each
            // step gives up if the popup is not open by then.
            Utils.leanSetTimeout(2f, () => {
                AvatarTradePopup popup = PopupManager.instance.getOpenPopup<AvatarTradePopup>(PopupManager.PopupId.AVATAR_TRADE);

                if (popup == null) {
                    AvatarTradePopup.open();
                }
            }, gameObject);

            Utils.leanSetTimeout(5f, () => {
                AvatarTradePopup popup = PopupManager.instance.getOpenPopup<AvatarTradePopup>(PopupManager.PopupId.AVATAR_TRADE);

                if (popup != null) {
                    // Only one category is traded per pass. Common comes first, then rare, then
                    // epic. The remaining categories are left for the next pass after the chest
                    // reward.
                    if (commonTrade) {
                        popup.switchCategory((int) ContentCategory.COMMON);
                    } else if (rareTrade) {
                        popup.switchCategory((int) ContentCategory.RARE);
                    } else if (epicTrade) {
                        popup.switchCategory((int) ContentCategory.EPIC);
                    }
                }
            }, gameObject);

            Utils.leanSetTimeout(7f, () => {
                AvatarTradePopup popup = PopupManager.instance.getOpenPopup<AvatarTradePopup>(PopupManager.PopupId.AVATAR_TRADE);

                if (popup != null) {
                    bool onlyPickDuplicates = true;
                    switch(_avatarTradeParadigm) {
                        case AvatarTradeParadigms.AUTO_TRADE:
                        case AvatarTradeParadigms.MAX_CHESTS:
                            onlyPickDuplicates = false;
                            break;
                        case AvatarTradeParadigms.AUTO_TRADE_DUPLICATES_ONLY:
                        case AvatarTradeParadigms.MAX_CHESTS_DUPLICATES_ONLY:
                            onlyPickDuplicates = true;
                            break;
                    }
                    
                    popup.autoPick(onlyPickDuplicates);
                    popup.clearExtraTrades();

                    // The trade count is recorded under the category the popup actually shows when
                    // trading.
                    switch(popup.currentCategory) {
                        case ContentCategory.COMMON:
                            _currentGame._avatarsTradedCommon += popup.currentTradesCount;
                            break;
                        case ContentCategory.RARE:
                            _currentGame._avatarsTradedRare += popup.currentTradesCount;
                            break;
                        case ContentCategory.EPIC:
                            _currentGame._avatarsTradedEpic += popup.currentTradesCount;
                            break;
                    }

                    popup.onTradeClick();
                }
            }, gameObject);
        } else {
            saveCurrentGame();

            Utils.leanSetTimeout(_timing.selectLocationDelay, () => {
                openLocation();
            }, gameObject);
        }
    }

    private void handleChestSpinPopup() {
        ChestSpinPopup popup = PopupManager.instance.getOpenPopup<ChestSpinPopup>(PopupManager.PopupId.CHEST_SPIN);
        if (popup != null) popup.onSpinClick();
    }

    private void handleChestRewardPopup() {
        ChestRewardPopup popup = PopupManager.instance.getOpenPopup<ChestRewardPopup>(PopupManager.PopupId.CHEST_REWARD);
        if (popup != null) {
            // Adds the coin and ticket rewards shown by the trade's chest. Other reward types are
            // not recorded here.
            for (int i=0; i < popup.chestRewards.Count; i++) {
                switch (popup.chestRewards[i].rewardType) {
                    case ChestRewardType.COIN: 
                        _currentGame._avatarTradeCoins += popup.chestRewards[i].amount;
                        break;
                    case ChestRewardType.TICKET: 
                        _currentGame._avatarTradeTickets += popup.chestRewards[i].amount;
                        break;
                }
            }

            popup.onThanksClick();
        }

        // Called even when the popup was already gone, so another trading check, or the next
        // round, still follows.
        handleAvatarTrading();
    }

    private void handleChestPopup() {
        ChestPopup popup = PopupManager.instance.getOpenPopup<ChestPopup>(PopupManager.PopupId.CHEST);
        if (popup == null) return;

        _currentGame._chests = popup.roundEarnings.chests;
        _currentGame._epicChests = popup.roundEarnings.epicChests;

        // An epic chest costs two keys and a normal chest one. Example: 3 chests and 1 epic need 5
        // keys.
        int keysNeeded = popup.roundEarnings.chests + (popup.roundEarnings.epicChests * 2);
        if (_openChests) {
            // Only the shortfall is bought. If key buying is off, chests are still opened with the
            // keys the user already has.
            if (UserInfo.instance.Unlocks < keysNeeded) {
                buyKeys(keysNeeded - UserInfo.instance.Unlocks);
            }

            // Either event ends the opening. chests_handlePopupClose removes both handlers, so the
            // pair cannot leave stale subscriptions on a later chest popup.
            popup.UsedAllKeysEvent += chests_onUsedAllKeysEvent;
            popup.AllChestsOpenedEvent += chests_onAllChestsOpenedEvent;

            popup.openAllChests();
        } else {
            Utils.leanSetTimeout(5f, () => {
                popup.close();
            }, gameObject);
        }
    }

    private void chests_onUsedAllKeysEvent() {
        chests_handlePopupClose();
    }

    private void chests_onAllChestsOpenedEvent() {
        chests_handlePopupClose();
    }

    private void chests_handlePopupClose() {
        ChestPopup popup = PopupManager.instance.getOpenPopup<ChestPopup>(PopupManager.PopupId.CHEST);
        if (popup == null) return;

        popup.UsedAllKeysEvent -= chests_onUsedAllKeysEvent;
        popup.AllChestsOpenedEvent -= chests_onAllChestsOpenedEvent;

        // Tallying waits one second, then counts only the chests that were opened. Avatar and daub
        // chests also add their secondary coin amount.
        Utils.leanSetTimeout(1f, () => {
            for (int i=0; i < popup.chests.Count; i++) {
                if (popup.chests[i].opened) {
                    switch (popup.chests[i].rewardType) {
                        case ChestRewardType.AVATAR: 
                            _currentGame._chestAvatars ++;
                            _currentGame._chestCoins += popup.chests[i].secondaryAmount;
                            break;
                        case ChestRewardType.DAUB:
                            _currentGame._chestDaubs ++;
                            _currentGame._chestCoins += popup.chests[i].secondaryAmount;
                            break;

                        case ChestRewardType.COIN:
                            _currentGame._chestCoins += popup.chests[i].amount;
                            break;
                        case ChestRewardType.TICKET:
                            _currentGame._chestTickets += popup.chests[i].amount;
                            break;
                        case ChestRewardType.KEY:
                            _currentGame._chestKeys += popup.chests[i].amount;
                            break;
                        case ChestRewardType.POWERUP:
                            _currentGame._chestPowerups += popup.chests[i].amount;
                            break;
                        case ChestRewardType.XP:
                            int xpAmount = popup.chests[i].amount;
                            // XP is doubled when the double XP boost is active.
                            if (BoostManager.instance.activeByType(BoostManager.BoostType.DOUBLE_XP)) xpAmount *= 2;

                            _currentGame._chestXp += xpAmount;
                            break;
                        case ChestRewardType.STAMP:
                            _currentGame._chestStamps += popup.chests[i].amount;
                            break;
                    }
                }
            }

            popup.close();
        }, gameObject);
    }

    private void handleStampPopup() {
        StampPopup popup = PopupManager.instance.getOpenPopup<StampPopup>(PopupManager.PopupId.STAMPS);
        if (popup == null) return;

        // These five events drive the stamp sequence. Each path ends in cleanStampsPopup, which
        // removes all five handlers again.
        popup.AddedPendingStampsEvent += stamps_onAddedPendingStampsEvent;
        popup.StampsCompleteOpenEvent += stamps_onStampsCompleteOpenEvent;
        popup.StampsCompleteCloseEvent += stamps_onStampsCompleteCloseEvent;
        popup.PostcardUnlockedEvent += stamps_onPostcardUnlockedEvent;
        popup.TicketCollectReadyEvent += stamps_onTicketCollectReadyEvent;

        // Stamps are counted before addPendingStamps starts the popup's animation flow.
        _currentGame._stampsGained += popup.roundEarnings.stampEarningsContext.totalStamps;
        popup.addPendingStamps();
    }

    private void stamps_onAddedPendingStampsEvent() {
        cleanStampsPopup(true);
    }

    private void stamps_onStampsCompleteOpenEvent() {
        Utils.leanSetTimeout(2f, () => {
            StampPopup popup = PopupManager.instance.getOpenPopup<StampPopup>(PopupManager.PopupId.STAMPS);
            if (popup == null) return;

            for (int i=0; i < popup.stamps.Count; i++) {
                // Sums the avatar pieces gained across every stamp shown on the completion panel,
                // two seconds after it opened.
                _currentGame._stampAvatars += popup.stamps[i].totalPiecesGained;
            }

            popup.stampsCompletePanel.close();
        }, gameObject);
    }

    private void stamps_onStampsCompleteCloseEvent() {
        StampPopup popup = PopupManager.instance.getOpenPopup<StampPopup>(PopupManager.PopupId.STAMPS);
        if (popup != null) {
            // A pending turn-in hands the collection in and waits for the ticket event. Otherwise
            // the stamp sequence ends here and the popup is closed.
            if (popup.roundEarnings.stampEarningsContext.pendingTurnIn) {
                popup.turnInCollection();
            } else {
                cleanStampsPopup(true);
            }
        }
    }

    private void stamps_onPostcardUnlockedEvent() {
        StampPopup popup = PopupManager.instance.getOpenPopup<StampPopup>(PopupManager.PopupId.STAMPS);
        if (popup != null) popup.animatePostcardClose();
    }

    private void stamps_onTicketCollectReadyEvent() {
        StampPopup popup = PopupManager.instance.getOpenPopup<StampPopup>(PopupManager.PopupId.STAMPS);
        if (popup != null) {
            // The turn-in ticket amount comes from the popup's location. Handlers are removed
            // without closing because collectTurnInTickets still needs the popup.
            _currentGame._stampTickets += popup.location.stampTurnInTickets;
            cleanStampsPopup(false);
            popup.collectTurnInTickets();
        }

        // Runs even if the stamp popup was gone. It closes a ticket reward popup that is open two
        // seconds later.
        Utils.leanSetTimeout(2f, () => {
            TicketRewardPopup ticketPopup = PopupManager.instance.getOpenPopup<TicketRewardPopup>(PopupManager.PopupId.TICKET_REWARD);
            if (ticketPopup != null) ticketPopup.close();
        }, gameObject);
    }

    /// <summary>
    /// Detaches all stamp handlers so later events from this popup no longer reach the bot. When
    /// closePopup is true, the popup is also closed after one second.
    /// </summary>
    private void cleanStampsPopup(bool closePopup = true) {
        StampPopup popup = PopupManager.instance.getOpenPopup<StampPopup>(PopupManager.PopupId.STAMPS);
        if (popup == null) return;

        popup.AddedPendingStampsEvent -= stamps_onAddedPendingStampsEvent;
        popup.StampsCompleteOpenEvent -= stamps_onStampsCompleteOpenEvent;
        popup.StampsCompleteCloseEvent -= stamps_onStampsCompleteCloseEvent;
        popup.PostcardUnlockedEvent -= stamps_onPostcardUnlockedEvent;
        popup.TicketCollectReadyEvent -= stamps_onTicketCollectReadyEvent;

        if (closePopup) {
            Utils.leanSetTimeout(1f, () => {
                popup.close();
            }, gameObject);
        }
    }
    #endregion
    #endregion

    #region Purchasing
    /// <summary>
    /// Credits coins in store-pack amounts until the request is met. Each pass takes the first coin
    /// IAP in list order whose denomination covers the rest, or the last IAP if none does. Example:
    /// packs 100, 500, 2000 and a need of 3000 take 2000 twice, ending 1000 over. The total
    /// credited can exceed the request. The method returns true even when nothing was needed.
    /// </summary>
    private bool buyCoins(int amount_) {
        if (!active || !_buyCoins) return false;

        int amount = amount_;
        IAPContext iap = null;
        int denomination = 0;

        while (amount > 0) {
            for (int i=0, c=MainGame.instance.getIapsByType(CurrencyContext.CurrencyType.COINS).Count; i < c; i++) {
                iap = MainGame.instance.getIapsByType(CurrencyContext.CurrencyType.COINS)[i];
                denomination = iap.currencies[0].denomination;

                if (denomination >= amount || i == c-1) {
                    amount -= denomination;
                    UserInfo.instance.Coins += denomination;
                    _currentGame._coinsPurchased += denomination;
                    break;
                }
            }
        }

        return true;
    }

    /*
     * amount_  = ticket count needed
     * onComplete = callback function to execute after the purchase has been successfully made
     */
    private bool buyTickets(int amount_, Action onComplete = null) {
        // Same pack selection as buyCoins, applied to tickets. onComplete is scheduled after
        // buyTicketsOnCompleteDelay, and only once the purchase loop has finished.
        if (!active || !_buyTickets) return false;

        int amount = amount_;
        IAPContext iap = null;
        int denomination = 0;

        while (amount > 0) {
            for (int i=0, c=MainGame.instance.getIapsByType(CurrencyContext.CurrencyType.TICKETS).Count; i < c; i++) {
                iap = MainGame.instance.getIapsByType(CurrencyContext.CurrencyType.TICKETS)[i];
                denomination = iap.currencies[0].denomination;

                if (denomination >= amount || i == c-1) {
                    amount -= denomination;
                    UserInfo.instance.Tickets += denomination;
                    _currentGame._ticketsPurchased += denomination;
                    break;
                }
            }
        }

        if (onComplete != null) Utils.leanSetTimeout(_timing.buyTicketsOnCompleteDelay, onComplete, gameObject);
        return true;
    }

    /// <summary>
    /// Same pack selection, but each pack also costs its conversion cost in coins. Any coin
    /// shortfall is bought first. If that coin purchase is refused, the method returns false, while
    /// packs credited in earlier passes stay credited.
    /// </summary>
    private bool buyPowerups(int amount_) {
        if (!active || !_buyPowerups) return false;

        int amount = amount_;
        IAPContext iap = null;
        int denomination = 0;
        int coinConversions = 0;

        while (amount > 0) {
            for (int i=0, c=MainGame.instance.getIapsByType(CurrencyContext.CurrencyType.POWERUPS).Count; i < c; i++) {
                iap = MainGame.instance.getIapsByType(CurrencyContext.CurrencyType.POWERUPS)[i];
                denomination = iap.currencies[0].denomination;

                if (denomination >= amount || i == c-1) {
                    coinConversions = iap.conversionCost.denomination;
                    if (UserInfo.instance.Coins < coinConversions) {
                        if (!buyCoins(coinConversions - UserInfo.instance.Coins)) return false;
                    }

                    amount -= denomination;
                    UserInfo.instance.Powerups += denomination;
                    UserInfo.instance.Coins -= coinConversions;
                    _currentGame._powerupsPurchased += denomination;
                    break;
                }
            }
        }

        return true;
    }

    /// <summary>
    /// Same flow as buyPowerups, applied to keys, which are stored in UserInfo.Unlocks.
    /// </summary>
    private bool buyKeys(int amount_) {
        if (!active || !_buyKeys) return false;

        int amount = amount_;
        IAPContext iap = null;
        int denomination = 0;
        int coinConversions = 0;

        while (amount > 0) {
            for (int i=0, c=MainGame.instance.getIapsByType(CurrencyContext.CurrencyType.KEYS).Count; i < c; i++) {
                iap = MainGame.instance.getIapsByType(CurrencyContext.CurrencyType.KEYS)[i];
                denomination = iap.currencies[0].denomination;

                if (denomination >= amount || i == c-1) {
                    coinConversions = iap.conversionCost.denomination;
                    if (UserInfo.instance.Coins < coinConversions) {
                        if (!buyCoins(coinConversions - UserInfo.instance.Coins)) return false;
                    }

                    amount -= denomination;
                    UserInfo.instance.Unlocks += denomination;
                    UserInfo.instance.Coins -= coinConversions;
                    _currentGame._keysPurchased += denomination;
                    break;
                }
            }
        }

        return true;
    }
    #endregion

    #region Game Actions
    public void openLocation() {
        if (!active) return;

        // Once the bail level is reached, nothing further is scheduled, so the bot stays in the
        // lobby.
        if (_bailAtLevel > 0 && UserInfo.instance.Level >= _bailAtLevel) {
            Utils.log("Robert aborting, have reached bailAtLevel");
            return;
        }

        // Starts a fresh record for the coming round. The previous one was saved by the caller
        // before this runs.
        _currentGame = new GameMemory();
        _currentGameInitialized = true;

        LocationContext locationToPlay = DownloadManager.instance.locations.Find(loc => loc.location == _location);
        // A missing location falls back to a random unlocked one. The next line then replaces a
        // locked choice. Example: unlockLevel 20 at user level 12 gives the highest unlocked
        // location.
        if (locationToPlay == null) locationToPlay = LocationContext.randomUnlockedLocation;

        if (_playHighestUnlocked || locationToPlay.unlockLevel > UserInfo.instance.Level) locationToPlay = LocationContext.highestUnlockedLocation;

        Utils.leanSetTimeout(_timing.playLocationDelay, () => {
            playLocation(locationToPlay);
        }, gameObject);
    }

    public void playLocation(LocationContext locationToPlay) {
        if (!active) return;

        // Example: bet index 1 costing 10 tickets, with 3 cards, needs 30 tickets.
        int betPrice = locationToPlay.cardTicketCosts[_ticketBetIndex];
        int requiredTickets = _cardsToPlay * betPrice;

        if (requiredTickets > UserInfo.instance.Tickets) {
            // A shortfall buys exactly the missing tickets, then calls this method again after the
            // purchase delay, where the balance now suffices. Without ticket buying, nothing is
            // started and the bot stops.
            if (_buyTickets) {
                buyTickets(requiredTickets - UserInfo.instance.Tickets, () => {
                    playLocation(locationToPlay);
                });
            }
        } else {
            _currentGame._locationTickets += requiredTickets;
            MainGame.instance.startBingoGame(locationToPlay, _cardsToPlay, betPrice, _ticketBetIndex == 3);
        }
    }

    private void saveCurrentGame() {
        if (!_currentGameInitialized) return;

        UnityEngine.Debug.Log("Saving game to CSV");

        _currentGame.setCurrentUserStats(UserInfo.instance);
        // A round that earned nothing opens no results popup, so its earnings are taken from the round itself.
        if (_currentGame._roundEarnings == null && BingoGame.instance != null) _currentGame._roundEarnings = new RoundEarningsContext(BingoGame.instance.roundEarnings);

        // Keeps only the ten most recent rounds in the inspector list; the record is still saved
        // on the next line.
        if (_games.Count >= 10) _games.RemoveAt(0);
        _games.Add(_currentGame);

        _currentGame.save();
    }
    #endregion

    #region Powerups
    private void usePowerup() {
        if (!_usePowerups) return;
        // These checks use Unity's object truth test, so a missing or destroyed manager returns
        // early.
        if (!BingoGame.instance || !PowerupManager.instance || !BoostManager.instance) return;

        if (UserInfo.instance.Powerups < 1) {
            // With no powerups left, one is bought unless the unlimited booster is active and not
            // being ignored. In that case the click goes ahead without a purchase.
            if ((_ignoreUnlimitedBooster || !BoostManager.instance.activeByType(BoostManager.BoostType.UNLIMITED_POWERUPS)) && !buyPowerups(1)) return;
        }

        if (_smartPowerupUsage) {
            // Smart mode always fires during the first 14 calls. After that it fires only with
            // fewer than two bingos remaining, and only when the selected powerup is a chest or
            // double daub.
            if (BingoGame.instance.currentCall < 15) {
                PowerupManager.instance.onClick();
            } else if (BingoGame.instance.bingosRemaining < 2) {
                if (PowerupManager.instance.currentPowerup == PowerupManager.Powerup.CHEST || PowerupManager.instance.currentPowerup == PowerupManager.Powerup.DOUBLE_DAUB) {
                    PowerupManager.instance.onClick();
                }
            }
        } else {
            PowerupManager.instance.onClick();
        }   
    }
    #endregion

    #region Utilities
    public void kill(string reason="unknown") {
        if (!active) return;
        // Only clears the flag. Event subscriptions stay until OnDestroy, and the handlers that
        // check active stop acting.
        _active = false;

        UnityEngine.Debug.Log("~ Robert Killed: " + reason);
    }

    public void logStats() {
        Utils.log("Daubs Per Board: " + _daubsPerBoard.ToString());
    }
    #endregion
}
