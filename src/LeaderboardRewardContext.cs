using System;
using UnityEngine;

/// <summary>
/// The prize for one daily leaderboard place; MainGame's list is indexed by rank - 1.
/// </summary>
[Serializable]
public class LeaderboardRewardContext
{
    [SerializeField] private int _coins;
    [SerializeField] private int _tickets;
    [SerializeField] private int _powerups;
    [SerializeField] private int _keys;
    [SerializeField] private int _doubleXPMinutes;
    [SerializeField] private int _fastCollectMinutes;
    /// <summary>
    /// NONE gives no daub; any other method gives a random locked daub of that method.
    /// </summary>
    [SerializeField] private ObtainMethod _daubObtainMethod;

    public int coins { get { return _coins; } }
    public int tickets { get { return _tickets; } }
    public int powerups { get { return _powerups; } }
    public int keys { get { return _keys; } }
    public int doubleXPMinutes { get { return _doubleXPMinutes; } }
    public int fastCollectMinutes { get { return _fastCollectMinutes; } }
    public ObtainMethod daubObtainMethod { get { return _daubObtainMethod; } }
}
