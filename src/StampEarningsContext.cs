/*
 * Counts stamps earned per rank, one list slot per rank, plus two pending flags; totals are summed
 * on demand.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

[Serializable]
public class StampEarningsContext
{
    [SerializeField]
    private List<int> _stamps;
    [SerializeField]
    private bool _pendingTurnIn;
    [SerializeField]
    private bool _pendingTicketCollect;

    #region Properties
    public List<int> stamps
    {
        get
        {
            return _stamps;
        }
    }
    public bool pendingTurnIn
    {
        get
        {
            return _pendingTurnIn;
        }
        set
        {
            _pendingTurnIn = value;
        }
    }
    public bool pendingTicketCollect
    {
        get
        {
            return _pendingTicketCollect;
        }
        set
        {
            _pendingTicketCollect = value;
        }
    }
    public int totalStamps
    {
        get
        {
            int total = 0;
            for (int i = 0; i < _stamps.Count; i++)
            {
                total += _stamps[i];
            }
            return total;
        }
    }
    #endregion // Properties

    #region Constructors
    /// <summary>
    /// Starts with one zero slot for each of StampProgressContext.stampTypeCount ranks, so
    /// addStamps and getStamps index a list that already has its slots.
    /// </summary>
    public StampEarningsContext()
    {
        _stamps = new List<int>();

        int rankCount = StampProgressContext.stampTypeCount;

        for (int i = 0; i < rankCount; i++)
        {
            _stamps.Add(0);
        }
    }
    public StampEarningsContext(StampEarningsContext copy_)
    {
        // The stamps list is copied, so the new instance counts independently.
        _stamps = new List<int>(copy_.stamps);
        _pendingTicketCollect = copy_._pendingTicketCollect;
        _pendingTurnIn = copy_._pendingTurnIn;
    }
    #endregion // Constructors

    public void addStamps(StampProgressContext.StampRank rank_, int amount_)
    {
        // Rank values start at 1, so a rank whose value is 1 uses slot 0.
        _stamps[(int)rank_ - 1] += amount_;
    }
    public int getStamps(StampProgressContext.StampRank rank_)
    {
        return _stamps[(int)rank_ - 1];
    }
    public void reset()
    {
        // Counts are zeroed, but the slot count and both pending flags stay as they are.
        for (int i = 0; i < _stamps.Count; i++)
        {
            _stamps[i] = 0;
        }
    }
}
