/*
 * Keeps the player's daily achievements, one per difficulty slot, and fifteen weekly achievements.
 * load restores them from UserInfo.AchievementStats and fills gaps by random draws from MainGame's
 * catalogues. In-game actions call tryCompleteAchievement, which advances matching entries, raises
 * increment, completion and claimable events, and persists through saveDailyAchievements or
 * saveWeeklyAchievements. Weekly achievements expire at the next UTC Monday midnight stored in the
 * context, and a random display order for them is kept in PlayerPrefs. load must run first:
 * tryCompleteAchievement and onLocationsUpdated do nothing until it sets _initialized.
 */
using com.absolute.data;
using com.absolute.system;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

[Serializable]
public class AchievementManager : MonoBehaviour {
    /// <summary>
    /// Set in Awake; the most recently woken instance wins.
    /// </summary>
    public static AchievementManager instance {
        get { return _instance; }
    }
    public AchievementManagerContext context {
        get { return _context; }
    }
    public List<AchievementContext> currentDailyAchievements {
        get { return _currentAchievements; }
    }

    public List<WeeklyAchievementContext> currentWeeklyAchievements {
        get { return _currentWeeklyAchievements; }
    }

    public List<WeeklyAchievementContext> scrambledWeeklyAchievements {
        get {
            // The stored order is a comma-separated permutation of the weekly indices; if none is
            // stored, one is made and saved now.
            var order = PlayerPrefs.GetString("WeeklyAchievementScrambleOrder", string.Empty);
            if (string.IsNullOrEmpty(order)) order = updateWeeklyScrambleOrder();

            var orderedIndices = order.Split(',');
            _scrambledWeeklyAchievements.Clear();
            // Slot i takes the weekly entry named by the i-th number, so "3,0,..." puts entry 3
            // first. The shared list is rebuilt on every read.
            for (var i = 0; i < NUM_WEEKLY_ACHIEVEMENTS; i++) {
                _scrambledWeeklyAchievements.Add(currentWeeklyAchievements[Convert.ToInt32(orderedIndices[i])]);
            }

            return _scrambledWeeklyAchievements;
        }
    }

    public bool initialized {
        get { return _initialized; }
    }

    /// <summary>
    /// Each 10 points earns one collect; for example, 37 points give 3 collects plus 7 points
    /// toward the next, shown as 0.7 progress.
    /// </summary>
    public int awardometerTotalCollects {
        get { return _context.totalAwardometerPoints / 10; }
    }

    public bool canCollectAwardometer {
        // True while the earned collects exceed those already taken through awardometerRewarded.
        get { return _context.awardometerCurrentCollects < awardometerTotalCollects; }
    }

    public int currentAwardometerPoints {
        get { return _context.totalAwardometerPoints % 10; }
    }

    public float awardometerProgressPercentage {
        get { return Mathf.Clamp01(currentAwardometerPoints / 10f); }
    }

    public bool awardometerBonusAvailable {
        get {
            var now = DateTime.UtcNow;
            var timestamp = Utils.FromUnixTimeMilliseconds(_context.awardometerTimestamp);
            var dif = now - timestamp;
            // awardometerRewarded stores a UTC midnight, so after a collect this turns true at the
            // following UTC midnight.
            return dif.Days >= 1;
        }
    }

    /// <summary>
    /// Time that weekly achievements will next reset (aka "now" on the next Monday at 00:00:00)
    /// </summary>
    public DateTime nextWeeklyAchievementsReset {
        get { return Utils.FromUnixTimeMilliseconds(_context.weeklyTimestamp); }
    }

    /// <summary>
    /// Timespan string of time left until all weekly achievements refresh | "4 days" OR "15:30:21"
    /// </summary>
    public string weeklyAchievementsTimer {
        get {
            var timespan = nextWeeklyAchievementsReset - DateTime.UtcNow;
            // More than a day left shows whole days only, so 4 days 3 h reads "4 days". Less than
            // a day shows a clock string, and a time already past shows zero.
            if (timespan.Days > 0) return $"{timespan.Days} {Utils.pluralize("day", timespan.Days)}";
            if (timespan.Ticks < 0) return Utils.convertTimeSpanString(TimeSpan.Zero);
            return Utils.convertTimeSpanString(timespan);
        }
    }

    public bool weeklyAchievementsExpired {
        get {
            // Once true, tryCompleteAchievement stops advancing weekly entries until they are
            // regenerated.
            return DateTime.UtcNow >= nextWeeklyAchievementsReset;
        }
    }

    public bool weeklyAchievementsHasClaimableReward {
        get {
            // Returns false rather than indexing a list that is not fully filled.
            if (currentWeeklyAchievements.Count != NUM_WEEKLY_ACHIEVEMENTS) return false;

            for (var i = 0; i < NUM_WEEKLY_ACHIEVEMENTS; i++) {
                if (currentWeeklyAchievements[i].canClaimReward) return true;
            }

            return false;
        }
    }

    // Unity Lifecycle

    void Awake() {
        // Set in Awake so that components subscribing in Start, such as AchievementNotification
        // and AchievementsButton, find it.
        _instance = this;
    }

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
            if (BoostManager.instance != null) BoostManager.instance.BoostActivatedEvent += onBoostActivated;
            DownloadManager.instance.LocationsUpdatedEvent += onLocationsUpdated;
        }
        else {
            if (BoostManager.instance != null) BoostManager.instance.BoostActivatedEvent -= onBoostActivated;
            DownloadManager.instance.LocationsUpdatedEvent -= onLocationsUpdated;
        }
    }

    private void onBoostActivated(BoostManager.BoostType type) {
        // Only the achievement-reset boost matters here; each daily slot is rerolled to a
        // different trait.
        if (type == BoostManager.BoostType.ACHIEVEMENT_RESET) resetAllDailyAchievements();
    }

    private void onLocationsUpdated() {
        // Before load the daily list is not filled yet; load checks the locations itself.
        if (!_initialized) return;

        // Fills slots that are missing or null. Otherwise it replaces a slot whose location is not
        // NONE and is no longer in the downloaded list; each replacement raises
        // AchievementGeneratedEvent and saves.
        for (var i = 0; i < NUM_DAILY_ACHIEVEMENTS; i++) {
            if (_currentAchievements.Count <= i || _currentAchievements[i] == null) {
                generateAchievement((AchievementContext.Difficulty)i);
            }
            else {
                var levelDeleted = _currentAchievements[i].location != LocationContext.Location.NONE && DownloadManager.instance.locations.Find(loc => loc.location == _currentAchievements[i].location) == null;
                if (levelDeleted) {
                    generateAchievement((AchievementContext.Difficulty)i);
                }
            }
        }
    }

    // Helpers

    /// <summary>
    /// Loads all currently active achievements & generate new ones as needed
    /// </summary>
    public void load() {
        // The manager edits the UserInfo stats object directly, and each save assigns it back.
        _context = UserInfo.instance.AchievementStats;

        // daily achievements
        if (_context.currentAchievements.Count == NUM_DAILY_ACHIEVEMENTS) {
            // The list is cleared and given null placeholders so that generateAchievement can
            // write by index.
            currentDailyAchievements.Clear();
            AchievementContext restoredContext = null;
            for (int i = 0; i < NUM_DAILY_ACHIEVEMENTS; i++) {
                currentDailyAchievements.Add(null);

                // reestablish context
                if (i < _context.currentAchievements.Count) restoredContext = new AchievementContext(_context.currentAchievements[i]);

                // Location deleted on client
                var levelDeleted = restoredContext.location != LocationContext.Location.NONE && DownloadManager.instance.locations.Find(loc => loc.location == restoredContext.location) == null;
                // An entry is kept only when its trait is non-empty and its location still exists;
                // otherwise the slot is regenerated, which also saves.
                if (restoredContext != null && restoredContext.trait != string.Empty && !levelDeleted) {
                    // add to current achievement pool
                    currentDailyAchievements[i] = restoredContext;
                }
                else {
                    // generate new one
                    generateAchievement((AchievementContext.Difficulty)i);
                }
            }

            // check to see if there are any goals that completed at the start of the session
            checkForCompletedDailyAchievements();
        }
        else {
            // generate new achievements
            for (int i = 0; i < NUM_DAILY_ACHIEVEMENTS; i++) {
                // The placeholder gives generateAchievement an index to write into; each call
                // saves, so the full set is stored after the last one.
                currentDailyAchievements.Add(null);

                generateAchievement((AchievementContext.Difficulty)i);
            }
        }

        // weekly achievements
        if (_context.weeklyAchievements.Count == NUM_WEEKLY_ACHIEVEMENTS) {
            // The same placeholder pattern lets generateWeeklyAchievement assign by index.
            currentWeeklyAchievements.Clear();
            var outdatedAchievements = new List<int>();
            WeeklyAchievementContext restoredContext = null;
            for (int i = 0; i < NUM_WEEKLY_ACHIEVEMENTS; i++) {
                currentWeeklyAchievements.Add(null);

                restoredContext = new WeeklyAchievementContext(_context.weeklyAchievements[i]);
                // An empty uniqueID marks an outdated saved entry; its slot is redrawn below with
                // the same objective type.
                if (restoredContext.uniqueID != string.Empty) {
                    // add to current weekly achievement pool
                    currentWeeklyAchievements[i] = restoredContext;
                }
                else {
                    // add outdated weekly achievement
                    outdatedAchievements.Add(i);
                }
            }

            // replace weekly achievements with outdated patterns
            if (outdatedAchievements.Count > 0) {
                for (int i = 0; i < outdatedAchievements.Count; i++) {
                    generateWeeklyAchievement(outdatedAchievements[i]);
                }
                // Only the redrawn slots change; the reset timestamp and display order are kept.
                saveWeeklyAchievements();
            }

            // check to see if there are any goals that completed at the start of the session
            checkForCompletedWeeklyAchievements();
        }
        else {
            // generate new weekly achievements
            generateWeeklyAchievements();
        }

        // Set only after both sets are filled; InitializedEvent lets listeners such as
        // AchievementsButton refresh.
        _initialized = true;
        if (InitializedEvent != null) InitializedEvent();
    }

    /// <summary>
    /// Writes LeanAchievementContext copies of up to three slots and saves; it does nothing when
    /// there is no UserInfo.
    /// </summary>
    private void saveDailyAchievements() {
        if (UserInfo.instance != null) {
            // save current achievements
            _context.currentAchievements.Clear();
            for (int i = 0; i < NUM_DAILY_ACHIEVEMENTS; i++) {
                if (currentDailyAchievements.Count > i) {
                    _context.currentAchievements.Add(new LeanAchievementContext(currentDailyAchievements[i]));
                }
            }
            UserInfo.instance.AchievementStats = _context;

            UserInfo.instance.save(false);
        }
    }

    private void saveWeeklyAchievements() {
        // Saving is skipped unless all 15 weekly slots exist, so a partly built list is never
        // stored.
        if (UserInfo.instance != null && currentWeeklyAchievements.Count == NUM_WEEKLY_ACHIEVEMENTS) {
            _context.weeklyAchievements.Clear();
            for (int i = 0; i < NUM_WEEKLY_ACHIEVEMENTS; i++) {
                _context.weeklyAchievements.Add(new WeeklyAchievementSaveContext(currentWeeklyAchievements[i]));
            }
            UserInfo.instance.AchievementStats = _context;

            UserInfo.instance.save(false);
        }
    }

    // Evvents

    public void awardometerRewarded() {
        // Takes one collect and stamps today's UTC midnight; canCollectAwardometer and
        // awardometerBonusAvailable both read these.
        _context.awardometerCurrentCollects += 1;
        _context.awardometerTimestamp = Utils.ConvertToUnixTimestamp(DateTime.UtcNow.Date);
        if (AwardometerRewardedEvent != null) AwardometerRewardedEvent();
    }

    // Achievements

    public void checkForCompletedDailyAchievements() {
        for (int i = 0; i < NUM_DAILY_ACHIEVEMENTS; i++) {
            // A completed slot is replaced by one of the same difficulty, with its trait passed as
            // traitSkip so the replacement has a different trait.
            if (_currentAchievements[i].complete) generateAchievement((AchievementContext.Difficulty)i, _currentAchievements[i].trait);
        }
    }

    public void checkForCompletedWeeklyAchievements() {
        // An expired week is replaced only when no reward is waiting to be claimed, so an
        // unclaimed reward outlives the reset time.
        if (weeklyAchievementsExpired && !weeklyAchievementsHasClaimableReward) {
            generateWeeklyAchievements();
        }
    }

    public void generateAchievement(AchievementContext.Difficulty difficulty, string traitSkip = null) {
        var achievements = new List<AchievementContext>(MainGame.instance.achievements);
        // traitSkip removes one trait from the candidates so a reroll differs from the achievement
        // it replaces.
        var matches = achievements.FindAll((achievement) => { return achievement.difficulty == difficulty && achievement.trait != traitSkip; });

        // The integer Range excludes the max value, so the index stays below matches.Count.
        var newAchievement = matches[UnityEngine.Random.Range(0, matches.Count)];
        // Draws again while the pick is already among the current dailies, as judged by the list's
        // equality check.
        while (_currentAchievements.Contains(newAchievement))
            newAchievement = matches[UnityEngine.Random.Range(0, matches.Count)];

        AchievementContext achievement = new AchievementContext(newAchievement);
        // Easy achievements carry no location and count anywhere; the others are bound to one
        // random unlocked location.
        achievement.location = ((difficulty == AchievementContext.Difficulty.EASY) ? LocationContext.Location.NONE : LocationContext.randomUnlockedLocation.location);

        // Writes by index, so the list must already hold this slot, as load ensures with its null
        // placeholders.
        _currentAchievements[(int)difficulty] = achievement;

        // Raised before saving; AchievementDisplayItem uses it to swap the row for this
        // difficulty.
        if (AchievementGeneratedEvent != null) AchievementGeneratedEvent(achievement);

        saveDailyAchievements();
    }

    private void generateWeeklyAchievements() {
        _currentWeeklyAchievements.Clear();

        for (int i = 0; i < NUM_WEEKLY_ACHIEVEMENTS; i++) {
            _currentWeeklyAchievements.Add(null);
            generateWeeklyAchievement(i);
        }

        // All 15 slots are filled before the next Monday is set, the display order reshuffled and
        // the set saved once.
        updateWeeklyAchievementTimestamp();
        updateWeeklyScrambleOrder();
        saveWeeklyAchievements();
    }

    private void generateWeeklyAchievement(int index) {
        // set specific weekly achievement by category
        var objective = WeeklyAchievementContext.ObjectiveType.PATTERN;
        // Slots 0 to 9 take the objective type with the same numeric value; slots 10 to 14 all
        // draw PATTERN objectives and differ only through the duplicate check.
        switch (index) {
            case 0:
            case 1:
            case 2:
            case 3:
            case 4:
            case 5:
            case 6:
            case 7:
            case 8:
            case 9:
                objective = (WeeklyAchievementContext.ObjectiveType)index;
                break;
            default:
                objective = WeeklyAchievementContext.ObjectiveType.PATTERN;
                break;
        }

        var achievements = new List<WeeklyAchievementContext>(MainGame.instance.weeklyAchievements);
        var matches = achievements.FindAll((achievement) => { return achievement.objectiveType == objective; });

        WeeklyAchievementContext newAchievement;
        do {
            // Draws again until the pick is not already in the weekly list.
            newAchievement = matches[UnityEngine.Random.Range(0, matches.Count)];
        } while (_currentWeeklyAchievements.Contains(newAchievement));

        WeeklyAchievementContext weeklyAchievement = new WeeklyAchievementContext(newAchievement);
        _currentWeeklyAchievements[index] = weeklyAchievement;

        // Does not save; callers save after all their slots are generated.
        if (WeeklyAchievementGeneratedEvent != null) WeeklyAchievementGeneratedEvent(weeklyAchievement);
    }

    /// <summary>
    /// Triggered by in-game actions. Updates achievement progress!
    /// </summary>
    /// <param name="trait"></param>
    /// <param name="location"></param>
    public void tryFullCompleteAchievement(string trait, LocationContext location) {
        // Tries the base trait and its "_1", "_2" and "_3" variants, so one action advances every
        // tier at that location.
        tryCompleteAchievement(trait, location);
        tryCompleteAchievement(trait + "_1", location);
        tryCompleteAchievement(trait + "_2", location);
        tryCompleteAchievement(trait + "_3", location);
    }

    /// <summary>
    /// Triggered by in-game actions. Updates achievement progress!
    /// </summary>
    /// <param name="trait"></param>
    /// <param name="location"></param>
    public void tryCompleteAchievement(string trait, LocationContext location = null) {
        // Before load the lists are not filled, so progress is ignored.
        if (!_initialized) return;

        // daily achievements
        for (var i = 0; i < NUM_DAILY_ACHIEVEMENTS; i++) {
            // handle all incomplete achievements
            if (_currentAchievements[i].trait == trait) {
                // A daily counts when its location equals the given one or is NONE; with a null
                // location only NONE dailies match.
                if ((location != null && _currentAchievements[i].location == location.location) || _currentAchievements[i].location == LocationContext.Location.NONE) {
                    var wasCompleteAlready = _currentAchievements[i].complete;
                    // Already complete dailies are incremented too, but nothing is raised or saved
                    // for them.
                    _currentAchievements[i].increment();
                    // don't update a completed achievement (pending collect)
                    if (!wasCompleteAlready) {
                        if (AchievementIncrementedEvent != null) AchievementIncrementedEvent(_currentAchievements[i]);
                        // check if complete for complete event
                        if (_currentAchievements[i].complete && AchievementCompletedEvent != null) AchievementCompletedEvent(_currentAchievements[i]);
                        // save to disk
                        saveDailyAchievements();
                    }
                }
            }
        }

        // weekly achievements
        if (!weeklyAchievementsExpired) {
            // Weekly entries ignore location; only those neither complete nor claimable advance,
            // and each one that does saves.
            for (var i = 0; i < NUM_WEEKLY_ACHIEVEMENTS; i++) {
                if (_currentWeeklyAchievements[i].trait == trait && !_currentWeeklyAchievements[i].complete && !_currentWeeklyAchievements[i].canClaimReward) {
                    _currentWeeklyAchievements[i].increment();
                    if (AchievementIncrementedEvent != null) AchievementIncrementedEvent(_currentWeeklyAchievements[i]);
                    // Becoming claimable fires WeeklyAchievementClaimableEvent, which
                    // AchievementsButton uses to show its alert.
                    if (_currentWeeklyAchievements[i].canClaimReward && WeeklyAchievementClaimableEvent != null) WeeklyAchievementClaimableEvent(_currentWeeklyAchievements[i]);
                    // save to disk
                    saveWeeklyAchievements();
                }
            }
        }
    }

    public void claimCompleteWeeklyAchievement(WeeklyAchievementContext context) {
        // KEYS adds to Unlocks; any other reward type grants nothing but is still logged,
        // announced and saved.
        switch (context.rewardType) {
            case WeeklyAchievementContext.RewardType.COINS:
                UserInfo.instance.Coins += context.rewardAmount;
                break;
            case WeeklyAchievementContext.RewardType.TICKETS:
                UserInfo.instance.Tickets += context.rewardAmount;
                break;
            case WeeklyAchievementContext.RewardType.POWERUPS:
                UserInfo.instance.Powerups += context.rewardAmount;
                break;
            case WeeklyAchievementContext.RewardType.KEYS:
                UserInfo.instance.Unlocks += context.rewardAmount;
                break;
        }

        Dictionary<string, string> analyticsParams = new Dictionary<string, string>();
        analyticsParams.Add("UniqueID", context.uniqueID);
        analyticsParams.Add("Trait", context.trait);
        AnalyticsManager.instance.LogEvent("WeeklyAchievement", analyticsParams);

        if (WeeklyAchievementCompletedEvent != null) WeeklyAchievementCompletedEvent(context);

        saveWeeklyAchievements();
    }

    /// <summary>
    /// Existing slots are rerolled with their trait excluded; missing slots are generated with no
    /// exclusion.
    /// </summary>
    private void resetAllDailyAchievements() {
        for (int i = 0; i < NUM_DAILY_ACHIEVEMENTS; i++) {
            if (i < _currentAchievements.Count) generateAchievement((AchievementContext.Difficulty)i, _currentAchievements[i].trait);
            else generateAchievement((AchievementContext.Difficulty)i);
        }
    }

    private void updateWeeklyAchievementTimestamp() {
        // set date on this manager (smaller set of values than player context)
        DateTime now = DateTime.UtcNow.Date;
        // Always advances at least one day, so from a Monday the reset is seven days ahead and
        // from a Sunday one day ahead, at 00:00 UTC.
        do {
            now = now.AddDays(1);
        } while (now.DayOfWeek != DayOfWeek.Monday);
        _context.weeklyTimestamp = Utils.ConvertToUnixTimestamp(now);
    }

    /// <summary>
    /// Scrambles the weekly achievement order and returns the result as a string
    /// </summary>
    /// <returns></returns>
    private string updateWeeklyScrambleOrder() {
        // Each round picks a random remaining index and removes it, giving a permutation such as
        // "4,11,0,...".
        var indices = new List<int>();
        for (var i = 0; i < NUM_WEEKLY_ACHIEVEMENTS; i++) {
            indices.Add(i);
        }

        var result = string.Empty;
        var randomNum = 0;
        for (var i = 0; i < NUM_WEEKLY_ACHIEVEMENTS; i++) {
            // The integer Range excludes the max value, so any remaining index can be picked.
            randomNum = UnityEngine.Random.Range(0, indices.Count);
            result += indices[randomNum];
            indices.RemoveAt(randomNum);

            // No trailing comma, so Split(',') in scrambledWeeklyAchievements yields exactly one
            // part per weekly slot.
            if (i < NUM_WEEKLY_ACHIEVEMENTS - 1) result += ",";
        }

        PlayerPrefs.SetString("WeeklyAchievementScrambleOrder", result);
        return result;
    }

    // Events
    public delegate void OnAwardometerRewarded();
    public event OnAwardometerRewarded AwardometerRewardedEvent;

    /// <summary>
    /// Takes the base context because both daily and weekly progress raise it.
    /// </summary>
    public delegate void OnAchievementIncremented(BaseAchievementContext context);
    public event OnAchievementIncremented AchievementIncrementedEvent;

    public delegate void OnAchievementGenerated(AchievementContext context);
    public event OnAchievementGenerated AchievementGeneratedEvent;

    public delegate void OnAchievementCompleted(AchievementContext context);
    public event OnAchievementCompleted AchievementCompletedEvent;

    public delegate void OnWeeklyAchievementGenerated(WeeklyAchievementContext context);
    public event OnWeeklyAchievementGenerated WeeklyAchievementGeneratedEvent;

    public delegate void OnWeeklyAchievementClaimable(WeeklyAchievementContext context);
    public event OnWeeklyAchievementClaimable WeeklyAchievementClaimableEvent;

    public delegate void OnWeeklyAchievementCompleted(WeeklyAchievementContext context);
    public event OnWeeklyAchievementCompleted WeeklyAchievementCompletedEvent;

    public delegate void OnInitialized();
    public event OnInitialized InitializedEvent;

    // Fields

    private static AchievementManager _instance;

    [SerializeField] private AchievementManagerContext _context;

    private bool _initialized;

    /// <summary>
    /// Slot i of the daily list holds the achievement whose Difficulty value is i.
    /// </summary>
    public const int NUM_DAILY_ACHIEVEMENTS = 3;

    /// <summary>
    /// Slots 0 to 9 map to objective types; the rest use PATTERN.
    /// </summary>
    public const int NUM_WEEKLY_ACHIEVEMENTS = 15;

    // currently active daily achievements
    [SerializeField] private List<AchievementContext> _currentAchievements = new List<AchievementContext>();

    // currently active weekly achievements
    [SerializeField] private List<WeeklyAchievementContext> _currentWeeklyAchievements = new List<WeeklyAchievementContext>();

    /// <summary>
    /// Buffer that scrambledWeeklyAchievements clears and refills on each read.
    /// </summary>
    private List<WeeklyAchievementContext> _scrambledWeeklyAchievements = new List<WeeklyAchievementContext>();

    private bool _subscribedToEvents;
}
