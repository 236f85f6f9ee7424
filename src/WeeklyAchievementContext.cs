/*
 * Weekly achievement built on the base achievement context, adding a unique id, objective, reward,
 * icon and go action. It is built either by copying another instance or by rebuilding it from
 * compact save data: progress and completion come from the save, and every other field comes from
 * the template in MainGame's weeklyAchievements that shares the uniqueID. Progress climbs through
 * increment up to progressToComplete. A reward can be claimed once progress reaches the target,
 * and claimReward marks the achievement complete.
 */
using System;
using com.absolute.system;
using UnityEngine;

[Serializable]
public class WeeklyAchievementContext : BaseAchievementContext, IEquatable<WeeklyAchievementContext> {
    [SerializeField] private string _uniqueID;
    [SerializeField] private GoAction _goAction;
    [SerializeField] private ObjectiveType _objectiveType;
    [SerializeField] private RewardType _rewardType;
    [SerializeField] private int _rewardAmount;
    [SerializeField] private IconType _iconType;

    /// <summary>
    /// Copies the template fields and achievement type; current progress and completion are not
    /// copied.
    /// </summary>
    public WeeklyAchievementContext(WeeklyAchievementContext copy) {
        _trait = copy.trait;
        _description = copy.description;
        _showNotifEveryX = copy.showNotifEveryX;
        _progressToComplete = copy.progressToComplete;
        _uniqueID = copy.uniqueID;
        _objectiveType = copy.objectiveType;
        _rewardType = copy.rewardType;
        _rewardAmount = copy.rewardAmount;
        _iconType = copy.iconType;
        _goAction = copy.goAction;
        _achievementType = copy.achievementType;
    }

    public WeeklyAchievementContext(WeeklyAchievementSaveContext copy) {
        // The save record holds only id, progress and completion, so the template with the same
        // uniqueID supplies everything else.
        var template = MainGame.instance.weeklyAchievements.Find(item => item.uniqueID == copy.uniqueID);

        if (template != null) {
            _uniqueID = copy.uniqueID;
            _currentProgress = copy.currentProgress;
            _complete = copy.complete;
            _trait = template.trait;
            _description = template.description;
            _showNotifEveryX = template.showNotifEveryX;
            _progressToComplete = template.progressToComplete;
            _objectiveType = template.objectiveType;
            _rewardType = template.rewardType;
            _rewardAmount = template.rewardAmount;
            _iconType = template.iconType;
            _goAction = template.goAction;
            _achievementType = template.achievementType;
        } else {
            // With no matching template only uniqueID is set, to empty, marking a save entry that
            // has no template.
            _uniqueID = string.Empty;
        }
    }

    public string uniqueID {
        get { return _uniqueID; }
    }

    public GoAction goAction {
        get { return _goAction; }
    }

    public ObjectiveType objectiveType {
        get { return _objectiveType; }
    }

    public RewardType rewardType {
        get { return _rewardType; }
    }

    public int rewardAmount {
        get { return _rewardAmount; }
    }

    public IconType iconType {
        get { return _iconType; }
    }

    public bool Equals(WeeklyAchievementContext copy) {
        // Equality compares uniqueID alone, so a saved copy and its template count as equal.
        return uniqueID == copy.uniqueID;
    }

    public bool canClaimReward {
        // Claimable once progress reaches the target and the reward hasn't been claimed yet.
        get { return _currentProgress >= _progressToComplete && !complete; }
    }

    public override void increment() {
        // Progress stops at progressToComplete and doesn't move once complete; a target of 3
        // leaves progress at 3 after any further calls.
        if (complete || _currentProgress >= _progressToComplete) {
            return;
        }

        _currentProgress++;
    }

    public void claimReward() {
        // Only sets the complete flag, which ends increments and makes canClaimReward false.
        _complete = true;
    }

    public enum GoAction {
        NONE = 0,
        PLAY_GAME = 1,
        LEADERBOARDS = 2,
        BOOST_SHOP = 3
    }

    public enum IconType {
        DEFAULT = 0,
        PATTERN_X = 1,
        PATTERN_T = 2,
        PATTERN_Y = 3,
        PATTERN_PLUS = 4,
        PATTERN_KITE = 5,
        PATTERN_STAMP = 6,
        PATTERN_LUCKY7 = 7,
        PATTERN_CHECKMARK = 8,
        PATTERN_CORNER = 9,
        PATTERN_ARROW = 10
    }

    public enum ObjectiveType {
        STATIC_1 = 0,
        STATIC_2 = 1,
        STATIC_3 = 2,
        STATIC_4 = 3,
        STATIC_5 = 4,
        STATIC_6 = 5,
        STATIC_7 = 6,
        STATIC_8 = 7,
        STATIC_9 = 8,
        STATIC_10 = 9,
        PATTERN = 10
    }

    public enum RewardType {
        COINS = 0,
        TICKETS = 1,
        POWERUPS = 2,
        KEYS = 3
    }
}
