/*
 * Holds a player's saved profile state: chosen cosmetics and team, unlocked content lists, stamp
 * progress per location, power-up timers, rating prompts and play statistics. Most members are
 * plain get/set wrappers over serialized fields. A few members derive values, such as timer
 * moments and expiry flags compared against the current UTC time. The avatar list and avatar
 * dictionary are built lazily on first read, and the list is drawn from the dictionary. Stamp
 * progress grows on demand when a later location is read.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using UnityEngine;
using com.absolute.data;

[Serializable]
public class Collections {
    [Header("USER")]
    [SerializeField] private int avatar;
    [SerializeField] private AvatarContext.Color avatarColor;
    [SerializeField] private int daubber;
    [SerializeField] private DaubContext.Color daubColor = DaubContext.Color.RED;
    [SerializeField] private int backer;
    [SerializeField] private UserInfo.Team team;
    /// <summary>
    /// A new instance starts with ids 0 and 1 unlocked. The daub, backer and colour lists below
    /// likewise start with one default entry each.
    /// </summary>
    [SerializeField] private List<int> unlockedAvatars = new List<int>() { 0, 1 };
    [SerializeField] private List<string> avatars;
    /// <summary>
    /// This field is not serialized, so each loaded instance rebuilds it on its first read of
    /// avatarDictionary.
    /// </summary>
    private AvatarDictionary _avatarDictionary;
    /// <summary>
    /// Starts as eight zero counters, one per list position. getStampProgress appends more zeros
    /// when a later location is read.
    /// </summary>
    [SerializeField] private List<int> stampProgress = new List<int>() {0, 0, 0, 0, 0, 0, 0, 0};
    [SerializeField] private List<DaubContext.Color> unlockedDaubColors = new List<DaubContext.Color>() { DaubContext.Color.RED };
    [SerializeField] private List<AvatarContext.Color> unlockedAvatarColors = new List<AvatarContext.Color>() { AvatarContext.Color.NONE };
    [SerializeField] private List<int> unlockedDaubs = new List<int>() { 0 };
    [SerializeField] private List<int> unlockedBackers = new List<int>() { 0 };
    [SerializeField] private bool spinPur;
    [SerializeField] private string lastBonusLoginDate;
    [SerializeField] private int dailySpinMultiplierIndex;

    [Header("TIMERS")]
    [SerializeField] private double doubleXPTimer;
    [SerializeField] private double fastCollectTimer;
    [SerializeField] private double autoDaubTimer;
    [SerializeField] private double unlimitedPowerupTimer;

    [Header("VERSIONING_RATING")]
    [SerializeField] private int lastRatedVersion;
    [SerializeField] private int rateCloses;
    [SerializeField] private int _iosRate;
    [SerializeField] private bool rateRewardCollected;
    [SerializeField] private double lastUpdatePrompt;
    [SerializeField] private bool rewardUpdate;

    [Header("STATS")]
    [SerializeField] private int cardsWon;
    [SerializeField] private int cardsPlayed;
    [SerializeField] private int bingosWon;
    [SerializeField] private int coinsSpent;
    [SerializeField] private int powerupsUsed;
    [SerializeField] private int chestsOpened;

    /* === PUBLIC PROPERTIES === */

    //USER COLLECTIONS
    public int Avatar { get { return avatar; } set { avatar = value; } }

    public AvatarContext.Color AvatarColor { get { return avatarColor; } set { avatarColor = value; } }

    public int Daubber { get { return daubber; } set { daubber = value; } }
    public DaubContext.Color DaubColor { get { return daubColor; } set { daubColor = value; } }
    public int Backer { get { return backer; } set { backer = value; } }
    public UserInfo.Team Team { get { return team; } set { team = value; } }

    public List<int> UnlockedAvatars { get { return unlockedAvatars; } set { unlockedAvatars = value; } }

    public List<string> Avatars { get 
        { 
            // The list is built from avatarDictionary only while it is null, so reading Avatars
            // first also forces the dictionary conversion. A later change to the dictionary does
            // not refresh a list that is already built.
            if (avatars == null) { avatars = Utils.toStringList(avatarDictionary); } 
            return avatars; 
        } 
        set 
        { 
            avatars = value; 
        } 
    }

    public AvatarDictionary avatarDictionary {
        get { 
            if (_avatarDictionary == null) {
                // Filled from Utils.convertLegacyAvatarCollection only while null, so assigning
                // null through the setter makes the next read convert again.
                _avatarDictionary = Utils.convertLegacyAvatarCollection();
            } 
            return _avatarDictionary; }
        set { _avatarDictionary = value; }
    }

    /// <summary>
    /// This getter and the two below return the live lists, so callers update them in place rather
    /// than through a setter.
    /// </summary>
    public List<int> StampProgress { get { return stampProgress; } }

    public List<DaubContext.Color> UnlockedDaubColors { get { return unlockedDaubColors; } }

    public List<AvatarContext.Color> UnlockedAvatarColors { get { return unlockedAvatarColors; } }

    public List<int> UnlockedDaubs { get { return unlockedDaubs; } set { unlockedDaubs = value; } }

    public List<int> UnlockedBackers { get { return unlockedBackers; } set { unlockedBackers = value; } }

    public bool SpinPurchased { get { return spinPur; } set { spinPur = value; } }

    /// <summary>
    /// An empty or missing string reads as null; the value round-trips through DateTime.ToString
    /// and DateTime.Parse in the invariant culture, so a change of region keeps the date.
    /// </summary>
    public DateTime? LastBonusLoginDate { 
        get { 
            return string.IsNullOrEmpty(lastBonusLoginDate) ? (DateTime?)null : DateTime.Parse(lastBonusLoginDate, CultureInfo.InvariantCulture); 
        }
		set {
			lastBonusLoginDate = !value.HasValue ? string.Empty : value.Value.ToString(CultureInfo.InvariantCulture);
			// Unlike the other setters in this class, this one tells UserInfo that the collections
			// changed.
			UserInfo.instance.notifyUpdate (UserInfo.UserInfoData.COLLECTIONS);
		}

    }
    public int DailySpinMultiplierIndex { get { return dailySpinMultiplierIndex; } set { dailySpinMultiplierIndex = value; } }

    //TIMERS
    public double DoubleXPTimer { get { return doubleXPTimer; } set { doubleXPTimer = value; } }
    public double FastCollectTimer { get { return fastCollectTimer; } set { fastCollectTimer = value; } }
    public double AutoDaubTimer { get { return autoDaubTimer; } set { autoDaubTimer = value; } }
    public double UnlimitedPowerupTimer { get { return unlimitedPowerupTimer; } set { unlimitedPowerupTimer = value; } }

    //VERSIONING_RATING
    public int LastRatedVersion { get { return lastRatedVersion; } set { lastRatedVersion = value; } }
    public int RateCloses { get { return rateCloses; } set { rateCloses = value; } }
    public int iosRate { get { return _iosRate; } set { _iosRate = value; } }
    public bool RateRewardCollected { get { return rateRewardCollected; } set { rateRewardCollected = value; } }
    public double LastUpdatePrompt { get { return lastUpdatePrompt; } set { lastUpdatePrompt = value; } }

    public bool RewardUpdate { get { return rewardUpdate; } set { rewardUpdate = value; } }

    //STATS
    public int CardsWon { get { return cardsWon; } set { cardsWon = value; } }
    public int CardsPlayed { get { return cardsPlayed; } set { cardsPlayed = value; } }
    public int BingosWon { get { return bingosWon; } set { bingosWon = value; } }
    public int CoinsSpent { get { return coinsSpent; } set { coinsSpent = value; } }
    public int PowerupsUsed { get { return powerupsUsed; } set { powerupsUsed = value; } }
    public int ChestsOpened { get { return chestsOpened; } set { chestsOpened = value; } }

    //NOT SERIALIZED
    public DateTime lastUpdatePromptDateTime { get { return Utils.FromUnixTimeMilliseconds(lastUpdatePrompt); } }
    /// <summary>
    /// Each timer field is passed to Utils.FromUnixTimeMilliseconds to give the moment the expiry
    /// flags below compare with.
    /// </summary>
    public DateTime doubleXPTimerDateTime { get { return Utils.FromUnixTimeMilliseconds(doubleXPTimer); } }
    public DateTime fastCollectTimerDateTime { get { return Utils.FromUnixTimeMilliseconds(fastCollectTimer); } }
    public DateTime autoDaubTimerDateTime { get { return Utils.FromUnixTimeMilliseconds(autoDaubTimer); } }
    public DateTime unlimitedPowerupTimerDateTime { get { return Utils.FromUnixTimeMilliseconds(unlimitedPowerupTimer); } }

    //FUNCTIONS
    public bool doubleXPExpired { get { return doubleXPTimerDateTime <= DateTime.UtcNow && doubleXPTimer != 0.0d; } }
    public bool autoDaubExpired { get { return autoDaubTimerDateTime <= DateTime.UtcNow && autoDaubTimer != 0.0d; } }
    public bool fastCollectExpired { get { return fastCollectTimerDateTime <= DateTime.UtcNow && fastCollectTimer != 0.0d; } }

    public bool unlimitedPowerupsExpired { get { return unlimitedPowerupTimerDateTime <= DateTime.UtcNow && unlimitedPowerupTimer != 0.0d; } }


    public int getStampProgress(LocationContext location) {
        // The location's integer value minus one is the list position. For example, value 3 reads
        // stampProgress[2].
        int locationIndex = (int)location.location - 1;
        // The resize must come before the read, so a location past the current end returns 0
        // instead of reading outside the list.
        tryResizeStampProgressList(locationIndex);
        return stampProgress[locationIndex];
    }

    private void tryResizeStampProgressList(int locationIndex) {
        // The list is already long enough when its last valid position, Count - 1, reaches
        // locationIndex.
        if (stampProgress.Count - 1 >= locationIndex) { return; }
        // Worked example: Count 8 and locationIndex 10 give 10 - 7 = 3 appended zeros. That makes
        // Count 11, so position 10 exists.
        int sizeToExpand = locationIndex - (stampProgress.Count - 1);
        for (int i = 0; i < sizeToExpand; i++) {
            stampProgress.Add(0);
        }
    }
}
