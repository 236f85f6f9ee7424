using System;
using System.Collections.Generic;
using UnityEngine;

namespace com.absolute.data
{
    /// <summary>
    /// The player profile: currencies, level, collections and the free-ticket collect bank. Saved
    /// as JSON in PlayerPrefs; the serialized field names are also the server's keys
    /// (PlayerMessageResponse.player). restore replaces the instance once, before the lobby opens;
    /// after that the same object is kept for the session.
    /// </summary>
    [Serializable]
    public class UserInfo
    {
        public enum Team
        {
            NONE = 0,
            ABRADOODLE,
            HOOPS
        }

        public enum UserInfoData
        {
            ALL,
            COINS,
            TICKETS,
            POWERUPS,
            UNLOCKS,
            SPIN_TOKENS,
            LEVEL,
            EXPERIENCE,
            COLLECT,
            COLLECTIONS,
            AVATAR,
            AVATAR_COLOR,
            DAUBBER,
            DAUB_COLOR,
            BACKER,
            NAME
        }

        public delegate void OnUserInfoUpdated(UserInfoData data);
        public delegate void OnLevelUp(int level);
        public delegate void OnLowCoins(string message);
        public delegate void OnLowTickets(string message);
        public delegate void OnCheckLowResources();
        public delegate void OnUserLoggedIn();

        private const string PLAYER_PREF_KEY = "UserInfo";

        /// <summary>
        /// XP to finish a level is this many times the level number.
        /// </summary>
        private const int XP_PER_LEVEL = 100;

        /// <summary>
        /// One ticket accrues every 40 minutes; FAST_COLLECT counts its time twice, so one every
        /// 20 (the boost shop text fills in the same 40 and 20).
        /// </summary>
        private const double COLLECT_MINUTES = 40;
        private const int BASE_COLLECT_MAX = 10;
        private const int COLLECT_VIDEOS = 5;
        private const double VIDEO_RESET_HOURS = 24;
        private const double RECENT_PURCHASE_DAYS = 7;

        private static UserInfo _instance = new UserInfo();

        [SerializeField] private string _name = string.Empty;
        [SerializeField] private string _email = string.Empty;
        [SerializeField] private bool _optIn;
        [SerializeField] private int _coins = 500;
        [SerializeField] private int _tickets = 100;
        [SerializeField] private int _powerups = 5;
        [SerializeField] private int _unlocks = 3;
        [SerializeField] private int _spinTokens;
        [SerializeField] private int _level = 1;
        [SerializeField] private int _experience;
        [SerializeField] private int _collects;
        [SerializeField] private int _purchases;
        [SerializeField] private double _loyaltyStart;
        /// <summary>
        /// Last purchase time (Unix ms) per CurrencyContext.CurrencyType.
        /// </summary>
        [SerializeField] private List<double> _purchaseTimes = new List<double>();

        // Collect bank: tickets banked and progress (ms) towards the next one, both as of
        // _collectTime (Unix ms).
        [SerializeField] private double _collectTime;
        [SerializeField] private int _collectBank;
        [SerializeField] private double _collectProgress;
        [SerializeField] private int _videosLeft = COLLECT_VIDEOS;
        [SerializeField] private double _videoReset;

        [SerializeField] private Collections _collections = new Collections();
        [SerializeField] private StampCollection _stamps = new StampCollection();
        [SerializeField] private AchievementManagerContext _achievementStats = new AchievementManagerContext();
        [SerializeField] private LeaderboardGroupContext _leaderboardGroupContext = new LeaderboardGroupContext();

        private bool _firstSession;
        private bool _loggedIn;
        private Dictionary<CurrencyContext.CurrencyType, int> _creditFrames = new Dictionary<CurrencyContext.CurrencyType, int>();

        public event OnUserInfoUpdated UserInfoUpdatedEvent;
        public event OnLevelUp LevelUpEvent;
        public event OnLowCoins LowCoinsEvent;
        public event OnLowTickets LowTicketsEvent;
        public event OnCheckLowResources CheckLowResourcesEvent;
        public event OnUserLoggedIn UserLoggedInEvent;

        public static UserInfo instance
        {
            get { return _instance; }
        }

        //---------------------------------------
        // Profile
        //---------------------------------------
        /// <summary>
        /// Stored in its safe form (quotes and braces swapped out) so it can travel inside JSON.
        /// </summary>
        public string Name
        {
            get { return _name.fromSafeUsernameString(); }
            set
            {
                _name = value.toSafeUsernameString();
                notifyUpdate(UserInfoData.NAME);
            }
        }

        public string Email
        {
            get { return _email; }
            set { _email = value; }
        }

        public bool OptIn
        {
            get { return _optIn; }
            set { _optIn = value; }
        }

        public string Device
        {
            get { return UUIDManager.instance.uuid; }
        }

        /// <summary>
        /// The app version as a number, its dots removed ("1.2.3" is 123).
        /// </summary>
        public int Version
        {
            get
            {
                int version;
                int.TryParse(Application.version.Replace(".", string.Empty), out version);
                return version;
            }
        }

        public int Avatar
        {
            get { return _collections.Avatar; }
            set
            {
                _collections.Avatar = value;
                notifyUpdate(UserInfoData.AVATAR);
            }
        }

        public AvatarContext.Color AvatarColor
        {
            get { return _collections.AvatarColor; }
            set
            {
                _collections.AvatarColor = value;
                notifyUpdate(UserInfoData.AVATAR_COLOR);
            }
        }

        public int Daubber
        {
            get { return _collections.Daubber; }
            set
            {
                _collections.Daubber = value;
                notifyUpdate(UserInfoData.DAUBBER);
            }
        }

        public DaubContext.Color DaubColor
        {
            get { return _collections.DaubColor; }
            set
            {
                _collections.DaubColor = value;
                notifyUpdate(UserInfoData.DAUB_COLOR);
            }
        }

        public int Backer
        {
            get { return _collections.Backer; }
        }

        //---------------------------------------
        // Currencies and progress
        //---------------------------------------
        public int Coins
        {
            get { return _coins; }
            set
            {
                noteCredit(CurrencyContext.CurrencyType.COINS, value > _coins);
                _coins = value;
                notifyUpdate(UserInfoData.COINS);
            }
        }

        public int Tickets
        {
            get { return _tickets; }
            set
            {
                noteCredit(CurrencyContext.CurrencyType.TICKETS, value > _tickets);
                _tickets = value;
                notifyUpdate(UserInfoData.TICKETS);
            }
        }

        public int Powerups
        {
            get { return _powerups; }
            set
            {
                noteCredit(CurrencyContext.CurrencyType.POWERUPS, value > _powerups);
                _powerups = value;
                notifyUpdate(UserInfoData.POWERUPS);
            }
        }

        /// <summary>
        /// The player's keys.
        /// </summary>
        public int Unlocks
        {
            get { return _unlocks; }
            set
            {
                noteCredit(CurrencyContext.CurrencyType.KEYS, value > _unlocks);
                _unlocks = value;
                notifyUpdate(UserInfoData.UNLOCKS);
            }
        }

        public int SpinTokens
        {
            get { return _spinTokens; }
            set
            {
                noteCredit(CurrencyContext.CurrencyType.SPIN_TOKENS, value > _spinTokens);
                _spinTokens = value;
                notifyUpdate(UserInfoData.SPIN_TOKENS);
            }
        }

        public int Level
        {
            get { return _level; }
        }

        /// <summary>
        /// XP inside the current level; it restarts at each level-up.
        /// </summary>
        public int Experience
        {
            get { return _experience; }
        }

        public int requiredXp
        {
            get { return _level * XP_PER_LEVEL; }
        }

        public float experiencePercentage
        {
            get { return (float)_experience / requiredXp; }
        }

        //---------------------------------------
        // Sub-objects
        //---------------------------------------
        public Collections Collections
        {
            get { return _collections; }
        }

        public StampCollection Stamps
        {
            get { return _stamps; }
        }

        public AchievementManagerContext AchievementStats
        {
            get { return _achievementStats; }
            set { _achievementStats = value; }
        }

        public LeaderboardGroupContext LeaderboardGroupContext
        {
            get { return _leaderboardGroupContext; }
            set { _leaderboardGroupContext = value; }
        }

        //---------------------------------------
        // Stats, flags, spins
        //---------------------------------------
        public int Collects
        {
            get { return _collects; }
        }

        /// <summary>
        /// Real-money purchases. The store flow credits the pack and then counts the purchase in
        /// the same frame, so the currencies credited in this frame are recorded as purchased.
        /// </summary>
        public int Purchases
        {
            get { return _purchases; }
            set
            {
                if (value > _purchases)
                {
                    foreach (KeyValuePair<CurrencyContext.CurrencyType, int> credit in _creditFrames)
                    {
                        if (credit.Value != Time.frameCount)
                        {
                            continue;
                        }

                        while (_purchaseTimes.Count <= (int)credit.Key)
                        {
                            _purchaseTimes.Add(0);
                        }
                        _purchaseTimes[(int)credit.Key] = Utils.ConvertToUnixTimestamp(DateTime.UtcNow);
                    }
                }
                _purchases = value;
            }
        }

        public DateTime? LoyaltyStartDate
        {
            get { return Utils.AboutEqual(_loyaltyStart, 0) ? (DateTime?)null : Utils.FromUnixTimeMilliseconds(_loyaltyStart); }
        }

        /// <summary>
        /// True in the session that created the profile.
        /// </summary>
        public bool firstSession
        {
            get { return _firstSession; }
        }

        public bool loggedIn
        {
            get { return _loggedIn; }
        }

        public float winRatio
        {
            get
            {
                if (_collections.CardsPlayed == 0)
                {
                    return 0f;
                }
                return (float)_collections.BingosWon / _collections.CardsPlayed;
            }
        }

        /// <summary>
        /// A daily spin is available once per local calendar day (spins store DateTime.Now).
        /// </summary>
        public bool dailySpinAvailable
        {
            get
            {
                DateTime? lastSpin = _collections.LastBonusLoginDate;
                return lastSpin == null || lastSpin.Value.Date < DateTime.Now.Date;
            }
        }

        public bool premiumSpinAvailable
        {
            get { return _spinTokens > 0; }
        }

        public bool hasRecentlyPurchased(CurrencyContext.CurrencyType type)
        {
            if ((int)type >= _purchaseTimes.Count || Utils.AboutEqual(_purchaseTimes[(int)type], 0))
            {
                return false;
            }
            return DateTime.UtcNow - Utils.FromUnixTimeMilliseconds(_purchaseTimes[(int)type]) < TimeSpan.FromDays(RECENT_PURCHASE_DAYS);
        }

        //---------------------------------------
        // Collect
        //---------------------------------------
        public int collectBonusAmount
        {
            get
            {
                updateCollect();
                return _collectBank;
            }
        }

        public int collectBonusMax
        {
            get { return BASE_COLLECT_MAX + Math.Max(0, _stamps.maxCollectIncrease); }
        }

        public bool collectReady
        {
            get { return collectBonusAmount > 0; }
        }

        public float collectPercentage
        {
            get { return (float)collectBonusAmount / collectBonusMax; }
        }

        /// <summary>
        /// Real time until the next ticket, counting the rest of an active FAST_COLLECT twice.
        /// Zero when the bank is full.
        /// </summary>
        public TimeSpan nextCollectTimeSpan
        {
            get
            {
                updateCollect();
                if (_collectBank >= collectBonusMax)
                {
                    return TimeSpan.Zero;
                }

                double now = Utils.ConvertToUnixTimestamp(DateTime.UtcNow);
                double remaining = TimeSpan.FromMinutes(COLLECT_MINUTES).TotalMilliseconds - _collectProgress;
                double fastLeft = Math.Max(0, _collections.FastCollectTimer - now);
                double real = remaining <= fastLeft * 2 ? remaining / 2 : remaining - fastLeft;
                return TimeSpan.FromMilliseconds(real);
            }
        }

        /// <summary>
        /// When the collect bank was last brought up to date; it lies in the future only if the
        /// device clock was moved back.
        /// </summary>
        public DateTime lastCollectDateTime
        {
            get { return Utils.FromUnixTimeMilliseconds(_collectTime); }
        }

        public int collectVideosLeft
        {
            get
            {
                if (!Utils.AboutEqual(_videoReset, 0) && DateTime.UtcNow >= nextVideoResetDateTime)
                {
                    _videosLeft = COLLECT_VIDEOS;
                    _videoReset = 0;
                }
                return _videosLeft;
            }
            set
            {
                // The first video watched starts the wait for the refill.
                if (value < _videosLeft && Utils.AboutEqual(_videoReset, 0))
                {
                    _videoReset = Utils.ConvertToUnixTimestamp(DateTime.UtcNow.AddHours(VIDEO_RESET_HOURS));
                }
                _videosLeft = value;
            }
        }

        public bool videoCollectReady
        {
            get { return collectVideosLeft > 0; }
        }

        public DateTime nextVideoResetDateTime
        {
            get { return Utils.FromUnixTimeMilliseconds(_videoReset); }
        }

        public void collectBonus()
        {
            int amount = collectBonusAmount;

            _collectBank = 0;
            _collectProgress = 0;
            _collectTime = Utils.ConvertToUnixTimestamp(DateTime.UtcNow);
            _collects++;

            Tickets += amount;
            notifyUpdate(UserInfoData.COLLECT);
            save(false);
        }

        /// <summary>
        /// The clock was moved back behind the last collect. Accrual restarts from now; the harsh
        /// form (clock far behind) also empties the bank.
        /// </summary>
        public void fixCollectTimeWizard(bool harsh)
        {
            _collectTime = Utils.ConvertToUnixTimestamp(DateTime.UtcNow);
            _collectProgress = 0;
            if (harsh)
            {
                _collectBank = 0;
            }

            notifyUpdate(UserInfoData.COLLECT);
            save(false);
        }

        /// <summary>
        /// Every stamp collection turned in adds one ticket to the bank's cap.
        /// </summary>
        public void updateMaxCollect()
        {
            int turnIns = 0;
            foreach (KeyValuePair<int, StampProgressContext> progress in _stamps.stampProgress)
            {
                turnIns += progress.Value.turnInCount;
            }
            _stamps.maxCollectIncrease = turnIns;

            notifyUpdate(UserInfoData.COLLECT);
        }

        /// <summary>
        /// Banks the tickets accrued since _collectTime. Nothing accrues while the clock is behind
        /// _collectTime, nor into a full bank.
        /// </summary>
        private void updateCollect()
        {
            double now = Utils.ConvertToUnixTimestamp(DateTime.UtcNow);
            if (now <= _collectTime)
            {
                return;
            }

            double elapsed = now - _collectTime;
            if (_collections.FastCollectTimer > _collectTime)
            {
                elapsed += Math.Min(now, _collections.FastCollectTimer) - _collectTime;
            }
            _collectTime = now;

            double ticketMs = TimeSpan.FromMinutes(COLLECT_MINUTES).TotalMilliseconds;
            _collectProgress += elapsed;
            int gained = (int)(_collectProgress / ticketMs);
            _collectProgress -= gained * ticketMs;
            _collectBank += gained;

            if (_collectBank >= collectBonusMax)
            {
                _collectBank = collectBonusMax;
                _collectProgress = 0;
            }
        }

        //---------------------------------------
        // XP
        //---------------------------------------
        /// <summary>
        /// Doubled while DOUBLE_XP is active. Raises LevelUpEvent once per level gained (after the
        /// new level and XP are in place), then LEVEL, then EXPERIENCE. Returns the XP credited.
        /// </summary>
        public int gainXp(int amount)
        {
            if (BoostManager.instance.activeByType(BoostManager.BoostType.DOUBLE_XP))
            {
                amount *= 2;
            }

            int oldLevel = _level;
            _experience += amount;
            while (_experience >= requiredXp)
            {
                _experience -= requiredXp;
                _level++;
            }

            for (int level = oldLevel + 1; level <= _level; level++)
            {
                if (LevelUpEvent != null)
                {
                    LevelUpEvent(level);
                }
            }

            if (_level != oldLevel)
            {
                notifyUpdate(UserInfoData.LEVEL);
            }
            notifyUpdate(UserInfoData.EXPERIENCE);

            return amount;
        }

        //---------------------------------------
        // Collections
        //---------------------------------------
        /// <summary>
        /// Duplicates count up: the count is trade inventory.
        /// </summary>
        public void gainAvatar(int id)
        {
            AvatarDictionary avatars = _collections.avatarDictionary;
            if (avatars.ContainsKey(id))
            {
                avatars[id] += 1;
            }
            else
            {
                avatars.Add(id, 1);
            }

            PlayerPrefs.SetInt("newAvatar", id);
            notifyUpdate(UserInfoData.COLLECTIONS);
        }

        /// <summary>
        /// Once per entry; a key left at 0 stays unlocked but is not usable.
        /// </summary>
        public void removeAvatars(List<int> ids)
        {
            AvatarDictionary avatars = _collections.avatarDictionary;
            for (int i = 0; i < ids.Count; i++)
            {
                if (avatars.ContainsKey(ids[i]))
                {
                    avatars[ids[i]] = Math.Max(0, avatars[ids[i]] - 1);
                }
            }

            notifyUpdate(UserInfoData.COLLECTIONS);
        }

        public void gainDaub(int id)
        {
            if (!_collections.UnlockedDaubs.Contains(id))
            {
                _collections.UnlockedDaubs.Add(id);
            }

            PlayerPrefs.SetInt("newDaub", id);
            notifyUpdate(UserInfoData.COLLECTIONS);
        }

        /// <summary>
        /// Saves by itself: the callers do not.
        /// </summary>
        public void setTeam(Team team)
        {
            _collections.Team = team;
            notifyUpdate(UserInfoData.COLLECTIONS);
            save(false);
        }

        //---------------------------------------
        // Events
        //---------------------------------------
        public void notifyUpdate(UserInfoData data)
        {
            if (UserInfoUpdatedEvent != null)
            {
                UserInfoUpdatedEvent(data);
            }
        }

        public void notifyLowCoins(string message)
        {
            if (LowCoinsEvent != null)
            {
                LowCoinsEvent(message);
            }
        }

        public void notifyLowTickets(string message)
        {
            if (LowTicketsEvent != null)
            {
                LowTicketsEvent(message);
            }
        }

        public void checkLowResources()
        {
            if (CheckLowResourcesEvent != null)
            {
                CheckLowResourcesEvent();
            }
        }

        private void noteCredit(CurrencyContext.CurrencyType type, bool credited)
        {
            if (credited)
            {
                _creditFrames[type] = Time.frameCount;
            }
        }

        //---------------------------------------
        // Session
        //---------------------------------------
        /// <summary>
        /// Loads the saved profile, or starts a new one on the first run, then calls back.
        /// </summary>
        public void restore(Action onComplete)
        {
            string json = PlayerPrefs.GetString(PLAYER_PREF_KEY, string.Empty);
            UserInfo user = string.IsNullOrEmpty(json) ? null : JsonUtility.FromJson<UserInfo>(json);

            if (user == null)
            {
                user = new UserInfo();
                user._firstSession = true;
                user._loyaltyStart = Utils.ConvertToUnixTimestamp(DateTime.UtcNow);
                user._collectTime = user._loyaltyStart;
                user._collectBank = user.collectBonusMax;
            }

            _instance = user;

            // Fields are restored directly, so the turn-in setter that keeps the cap did not run.
            user.updateMaxCollect();
            user.updateCollect();
            user.save(false);

            Utils.log(string.Format("USER RESTORED: level {0}, {1} coins, {2} tickets{3}", user._level, user._coins, user._tickets, user._firstSession ? " (new player)" : string.Empty));

            if (onComplete != null)
            {
                onComplete();
            }
        }

        /// <summary>
        /// Writes the profile to PlayerPrefs; a checkpoint (true) also flushes PlayerPrefs to disk.
        /// </summary>
        public void save(bool checkpoint = false)
        {
            _stamps.saveProgress();
            _collections.Avatars = Utils.toStringList(_collections.avatarDictionary);

            PlayerPrefs.SetString(PLAYER_PREF_KEY, JsonUtility.ToJson(this));
            if (checkpoint)
            {
                PlayerPrefs.Save();
            }
        }

        public void finalizeLogin()
        {
            _loggedIn = true;

            if (UserLoggedInEvent != null)
            {
                UserLoggedInEvent();
            }
        }

        /// <summary>
        /// Always calls back once: with the pending operator message, or null when there is none
        /// or the fetch failed.
        /// </summary>
        public void getBroadcast(Action<Broadcast> onComplete)
        {
            AbsoluteWebServices.instance.getBroadcast((BroadcastMessageResponse response) =>
            {
                Broadcast broadcast = response.broadcast;
                if (broadcast != null && string.IsNullOrEmpty(broadcast.Msg))
                {
                    broadcast = null;
                }
                onComplete(broadcast);
            }, (error) =>
            {
                onComplete(null);
            });
        }

        public void checkBroadcasts()
        {
            getBroadcast((Broadcast broadcast) =>
            {
                if (broadcast != null)
                {
                    BroadcastPopup.open(broadcast);
                }
            });
        }
    }
}
