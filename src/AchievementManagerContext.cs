/*
 * Holds the serializable save state for achievements: the current achievement list, the
 * awardometer points, collect count and timestamp, and the weekly achievement list with its own
 * timestamp. Every member is a plain get/set pass-through with no validation.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

[Serializable]
public class AchievementManagerContext
{
    #region Members

    /// <summary>
    /// Both lists start empty, so a fresh object never exposes null lists unless a setter assigns
    /// null.
    /// </summary>
    [SerializeField]
    private List< LeanAchievementContext > _currentAchievements = new List< LeanAchievementContext >();

    [SerializeField]
    private int _totalAwardometerPoints;

    [SerializeField]
    private int _awardometerCurrentCollects;

    [SerializeField]
    private double _awardometerTimestamp;

    [SerializeField]
    private List< WeeklyAchievementSaveContext > _weeklyAchievements = new List< WeeklyAchievementSaveContext >();

    [SerializeField]
    private double _weeklyTimestamp;
    
    #endregion

    #region Getters

    /// <summary>
    /// Returns the live list, so callers that add or remove items change the saved state directly;
    /// the setter replaces the reference rather than copying it.
    /// </summary>
    public List < LeanAchievementContext > currentAchievements
    {
        get
        {
            return _currentAchievements;
        }

        set
        {
            _currentAchievements = value;
        }
    }

    public int totalAwardometerPoints
    {
        get
        {
            return _totalAwardometerPoints;
        }

        set
        {
            _totalAwardometerPoints = value;
        }
    }

    public int awardometerCurrentCollects
    {
        get
        {
            return _awardometerCurrentCollects;
        }

        set
        {
            _awardometerCurrentCollects = value;
        }
    }

    public double awardometerTimestamp
    {
        get
        {
            return _awardometerTimestamp;
        }

        set
        {
            _awardometerTimestamp = value;
        }
    }

    public List< WeeklyAchievementSaveContext > weeklyAchievements
    {
        get
        {
            return _weeklyAchievements;
        }

        set
        {
            _weeklyAchievements = value;
        }
    }

    public double weeklyTimestamp
    {
        get
        {
            return _weeklyTimestamp;
        }

        set
        {
            _weeklyTimestamp = value;
        }
    }
    #endregion
}
