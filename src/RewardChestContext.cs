/*
 * Rolls chest rewards by weighted odds and caches each roll in PlayerPrefs as JSON, one key per
 * chest type, so later calls for that type return the stored rewards instead of rolling again.
 * PlayerPrefChestReward wraps the list, since JsonUtility serializes objects rather than a bare
 * List.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

[System.Serializable]
public class PlayerPrefChestReward
{
    public List<ChestReward> rewards;
}

[System.Serializable]
public class ChestReward
{
    public ChestRewardType rewardType;
    public int amount;
}

[System.Serializable]
public class RewardChestContext
{
    private const string PLAYER_PREF_KEY = "cSpin";

    [SerializeField]
    private List<ChestReward> _normalRewards = new List<ChestReward>();
    [SerializeField]
    private List<ChestReward> _rareRewards = new List<ChestReward>();
    [SerializeField]
    private List<ChestReward> _epicRewards = new List<ChestReward>();

    /// <summary>
    /// Each odds list is passed to Utils.weightedRandom and its result indexes the matching rewards
    /// list, so the two lists must stay aligned in length.
    /// </summary>
    [SerializeField]
    private List<float> _normalOdds = new List<float>();
    [SerializeField]
    private List<float> _rareOdds = new List<float>();
    [SerializeField]
    private List<float> _epicOdds = new List<float>();

    /// <summary>
    /// Appends the enum name to the prefix, so RARE gives the key cSpinRARE.
    /// </summary>
    public static string playerPrefKeyByType(Chest.ChestType chestType)
    {
        return string.Format("{0}{1}", PLAYER_PREF_KEY, chestType.ToString());
    }

    public List<ChestReward> normalRewards
    {
        get
        {
            return _normalRewards;
        }
    }

    public List<ChestReward> rareRewards
    {
        get
        {
            return _rareRewards;
        }
    }

    public List<ChestReward> epicRewards
    {
        get
        {
            return _epicRewards;
        }
    }

    public List<ChestReward> generateRewards(Chest.ChestType type)
    {
        List<ChestReward> rewards = new List<ChestReward>();

        // A stored roll takes priority over the configured lists and is returned unchanged until
        // the key is removed.
        if (PlayerPrefs.HasKey(playerPrefKeyByType(type)))
        {
            return JsonUtility.FromJson<PlayerPrefChestReward>(PlayerPrefs.GetString(playerPrefKeyByType(type))).rewards;
        }
        else
        {
            // Higher tiers add draws: NORMAL takes one normal reward, RARE adds a rare one, and
            // EPIC adds a rare and an epic one. Any other type saves and returns an empty list.
            switch (type)
            {
                case Chest.ChestType.NORMAL:
                    rewards.Add(_normalRewards[Utils.weightedRandom(_normalOdds)]);
                    break;
                case Chest.ChestType.RARE:
                    rewards.Add(_normalRewards[Utils.weightedRandom(_normalOdds)]);
                    rewards.Add(_rareRewards[Utils.weightedRandom(_rareOdds)]);
                    break;
                case Chest.ChestType.EPIC:
                    rewards.Add(_normalRewards[Utils.weightedRandom(_normalOdds)]);
                    rewards.Add(_rareRewards[Utils.weightedRandom(_rareOdds)]);
                    rewards.Add(_epicRewards[Utils.weightedRandom(_epicOdds)]);
                    break;
            }
            PlayerPrefChestReward savedRewards = new PlayerPrefChestReward();
            savedRewards.rewards = new List<ChestReward>(rewards);
            PlayerPrefs.SetString(playerPrefKeyByType(type), JsonUtility.ToJson(savedRewards));

            return rewards;
        }
    }
}
