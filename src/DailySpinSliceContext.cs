/*
 * Read-only serialized description of one wheel slice: its reward type, its amount and a jackpot
 * flag. There is no setter or constructor, so the values come from deserialization.
 */
using System;
using com.absolute.data;
using UnityEngine;
using com.absolute.system;

[Serializable]
public class DailySpinSliceContext {
    [SerializeField] private DailySpinWheel.DailySpinRewardType _rewardType;
    [SerializeField] private int _amount;
    [SerializeField] private bool _isJackpotSlice;

    /* PUBLIC PROPERTIES */
    public DailySpinWheel.DailySpinRewardType rewardType {
        get { return _rewardType; }
    }
    public int amount {
        get { return _amount; }
    }

    public bool isJackpotSlice {
        get{ return _isJackpotSlice; }
    }
    
}
