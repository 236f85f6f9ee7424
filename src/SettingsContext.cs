/*
 * Holds inspector-tuned game settings: odds lists, costs, weights, awardometer payouts and avatar
 * trade amounts. Most getters return the stored list itself, so a caller that edits it changes the
 * settings for everyone; stampColorOdds and epicStampColorOdds can also be replaced whole. Some
 * values are computed on each read instead of stored: random chest coin, ticket and XP amounts,
 * and the level-up rewards.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using com.absolute.data;

[System.Serializable]
public class SettingsContext
{
    [SerializeField]
    private int _teamSwitchCost = 0;

    [SerializeField]
    private int _awardometerBonusBoostTime = 0;

    [SerializeField]
    private RewardChestContext _avatarTradeRewardContext = null;

    /// <summary>
    /// Weights follow the tooltip order and sum to 1, and STAMP gets weight 0 by default.
    /// </summary>
    [SerializeField]
    [Tooltip("AVATAR, DAUB, POWERUP, COIN, TICKET, KEY, XP, STAMP")]
    private List<float> _chestOdds = new List<float>() { 0.25f, 0.2f, 0.1f, 0.1f, 0.1f, 0.1f, 0.15f, 0.0f };

    [SerializeField]
    [Tooltip("AVATAR, DAUB, POWERUP, COIN, TICKET, KEY, XP, STAMP")]
    private List<float> _chestEpicOdds = new List<float>() { 0.25f, 0.2f, 0.1f, 0.1f, 0.1f, 0.1f, 0.15f, 0.0f };

    [SerializeField]
    private List<float> _awardometerOdds = new List<float>() { 0.3f, 0.2f, 0.5f };

    [SerializeField]
    private List<float> _chestPowerupOdds = new List<float>() { 0.55f, 0.3f, 0.15f };

    [SerializeField]
    private List<float> _chestKeyOdds = new List<float>() { 0.75f, 0.25f };

    /// <summary>
    /// One amount per colour in tooltip order, so by default Red uses 25 and Gold uses 1.
    /// </summary>
    [SerializeField]
    [Tooltip("Red, Blue, Green, Orange, Purple, Bronze, Silver, Gold")]
    private List<int> _stampCompletionAmounts = new List<int>() { 25, 20, 15, 10, 5, 3, 2, 1 };

    /// <summary>
    /// Each default odds list here sums to 1: 0.9259 + 0.0741, the five colour odds add to 1.0, and
    /// the three epic colour odds add to 1.0.
    /// </summary>
    [SerializeField]
    private List<float> _stampOdds = new List<float>() { 0.9259f, 0.0741f };

    [SerializeField]
    private List<float> _stampColorOdds = new List<float>() { 0.3334f, 0.2666f, 0.2f, 0.1334f, 0.0666f };

    [SerializeField]
    private List<float> _epicStampColorOdds = new List<float>() { 0.5f, 0.3334f, 0.1666f };

    [SerializeField]
    private List<DailySpinWheelContext> _dailySpinWheelContexts = new List<DailySpinWheelContext>();

    /// <summary>
    /// The avatar and daub cost lists share the same 20 defaults, and daubColorWeights also holds
    /// 20 entries, matching those lists in count.
    /// </summary>
    [SerializeField]
    private List<int> _avatarColorCosts = new List<int>() { 2000, 1, 1000, 1000, 1000, 1000, 1000, 2000, 25000, 50000, 5000, 20000, 5000, 15000, 15000, 15000, 30000, 30000, 25000, 10000 };

    [SerializeField]
    private List<int> _daubColorCosts = new List<int>() { 2000, 1, 1000, 1000, 1000, 1000, 1000, 2000, 25000, 50000, 5000, 20000, 5000, 15000, 15000, 15000, 30000, 30000, 25000, 10000 };

    [SerializeField]
    private List<int> _daubColorWeights = new List<int>() { 100, 250, 150, 150, 150, 150, 150, 100, 20, 10, 50, 25, 50, 30, 30, 30, 15, 15, 20, 35 };

    /// <summary>
    /// Empty by default, so entries come only from serialized data.
    /// </summary>
    [SerializeField]
    private List<float> _avatarColorWeights = new List<float>() { };

    [SerializeField]
    private List<float> _contentCategoryWeights = new List<float>() { 1, 1, 1, 1, 1 };
    /// <summary>
    /// By default only the first of the four backers has any weight.
    /// </summary>
    [SerializeField]
    private List<int> _backerWeights = new List<int>() { 1, 0, 0, 0};

    [SerializeField]
    private int _ticketsPerAwardometer = 5;

    [SerializeField]
    private int _coinsPerAwardometer = 1000;

    [SerializeField]
    private List<int> _commonAvatarTradeAmounts = new List<int> { 6, 6, 6 };

    [SerializeField]
    private List<int> _rareAvatarTradeAmounts = new List<int> { 3, 3, 3 };

    [SerializeField]
    private List<int> _epicAvatarTradeAmounts = new List<int> { 1, 1, 1 };

    // Odds
    public List<float> chestOdds
    {
        get
        {
            return _chestOdds;
        }
    }
    public List<float> chestEpicOdds
    {
        get
        {
            return _chestEpicOdds;
        }
    }
    public List<float> awardometerOdds
    {
        get
        {
            return _awardometerOdds;
        }
    }
    public List<float> chestPowerupOdds
    {
        get
        {
            return _chestPowerupOdds;
        }
    }
    public List<float> chestKeyOdds
    {
        get
        {
            return _chestKeyOdds;
        }
    }
    /// <summary>
    /// Each read draws a new value. The integer Random.Range excludes its upper bound, so this
    /// yields 200 to 299 and the next getter yields 50 to 99.
    /// </summary>
    public int chestCoinOdds
    {
        get { return UnityEngine.Random.Range(200, 300); }
    }
    public int chestSecondaryCoinOdds
    {
        get { return UnityEngine.Random.Range(50, 100); }
    }
    public int chestTicketOddsByLocation(LocationContext location)
    {
        // For integer costs, the + 1 makes the first card's ticket cost a possible result, so a
        // cost of 5 gives 1 to 5.
        return UnityEngine.Random.Range(1, location.cardTicketCosts[0] + 1);
    }
    public int chestXpOddsByLocation(LocationContext location)
    {
        // The range scales with the location's XP per daub: with 3 per daub it starts at 30 and,
        // for integer values, stays below 60.
        return UnityEngine.Random.Range(10 * location.xpPerDaub, 20 * location.xpPerDaub);
    }
    public List<int> stampCompletionAmounts
    {
        get
        {
            return _stampCompletionAmounts;
        }
    }
    public List<float> stampOdds
    {
        get
        {
            return _stampOdds;
        }
    }
    public List<float> stampColorOdds
    {
        get
        {
            return _stampColorOdds;
        }
        // Assigning replaces the list object, so references taken earlier keep the old odds.
        set
        {
            _stampColorOdds = value;
        }
    }
    public List<float> epicStampColorOdds
    {
        get
        {
            return _epicStampColorOdds;
        }
        set
        {
            _epicStampColorOdds = value;
        }
    }
    public List<DailySpinWheelContext> dailySpinWheelContexts
    {
        get
        {
            return _dailySpinWheelContexts;
        }
    }

    // Costs
    public int teamSwitchCost
    {
        get
        {
            return _teamSwitchCost;
        }
    }
    public List<int> avatarColorCosts
    {
        get
        {
            return _avatarColorCosts;
        }
    }
    public List<int> daubColorCosts
    {
        get
        {
            return _daubColorCosts;
        }
    }
    public List<int> daubColorWeights
    {
        get
        {
            return _daubColorWeights;
        }
    }
    public List<float> avatarColorWeights
    {
        get
        {
            return _avatarColorWeights;
        }
    }

    public List<float> contentCategoryWeights
    {
        get
        {
            return _contentCategoryWeights;
        }
    }
    public List<int> backerWeights
    {
        get
        {
            return _backerWeights;
        }
    }

    public int ticketsPerAwardometer
    {
        get
        {
            return _ticketsPerAwardometer;
        }
    }

    public int coinsPerAwardometer
    {
        get
        {
            return _coinsPerAwardometer;
        }
    }
    public int awardometerBonusBoostTime
    {
        get
        {
            return _awardometerBonusBoostTime;
        }
    }

    public List<int> commonAvatarTradeAmounts
    {
        get
        {
            return _commonAvatarTradeAmounts;
        }
    }
    public List<int> rareAvatarTradeAmounts
    {
        get
        {
            return _rareAvatarTradeAmounts;
        }
    }
    public List<int> epicAvatarTradeAmounts
    {
        get
        {
            return _epicAvatarTradeAmounts;
        }
    }

    /// <summary>
    /// May be null when no reward context is set, because the field starts null.
    /// </summary>
    public RewardChestContext avatarTradeRewardContext
    {
        get
        {
            return _avatarTradeRewardContext;
        }
    }

    public int levelUpTickets
    {
        get
        {
            // Grows by one ticket every five levels: level 12 gives 12 / 5 + 5 = 7, and levels 0
            // to 4 give 5.
            return Mathf.FloorToInt(UserInfo.instance.Level / 5 + 5);
        }
    }

    public int levelUpCoins
    {
        get
        {
            return 2000;
        }
    }

}
