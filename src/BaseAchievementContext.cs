/*
 * Base state for an achievement: a trait, a description template, a type, a completion flag,
 * current progress and a target. increment advances progress and sets completion. The description
 * properties fill the {x} placeholder in the template with either the remaining count or the total
 * count.
 */
using System;
using UnityEngine;

[Serializable]
public class BaseAchievementContext
{
    #region Enums

    public enum AchievementType
    {
        DAILY,
        WEEKLY
    }

    #endregion

    #region Serialized fields

    [SerializeField]
    protected string _trait;

    [SerializeField]
    protected string _description;

    [SerializeField]
    protected AchievementType _achievementType;
    
    [SerializeField]
    protected bool _complete;

    [SerializeField]
    protected int _currentProgress;

    [SerializeField]
    protected int _progressToComplete;

    [SerializeField]
    protected int _showNotifEveryX;

    #endregion

    #region Getters

    public string trait
    {
        get { return _trait; }
    }

    public string description
    {
        get { return _description; }
    }

    public AchievementType achievementType
    {
        get
        {
            return _achievementType;
        }
    }

    public bool complete
    {
        get { return _complete; }
    }

    public int currentProgress
    {
        get { return _currentProgress; }
    }

    public int progressToComplete
    {
        get { return _progressToComplete; }
    }

    public int showNotifEveryX
    {
        get { return _showNotifEveryX; }
    }

    public float progressPercentage
    {
        // Clamped to 0..1: 3 of 4 gives 0.75, and 5 of 4 gives 1.
        get { return Mathf.Clamp01( ( float )_currentProgress / ( float )_progressToComplete ); }
    }

    public virtual string fullDescription
    {
        get
        {
            string retVal = _description;

            string plural = "time";

            // Any progress switches the wording to "more time" before pluralizing.
            if( currentProgress > 0 )
            {
                plural = "more time";
            }

            // Remaining count, forced to 0 once complete: progress 3 of 10 gives 7.
            int amount = complete ? 0 : _progressToComplete - currentProgress;
            
            retVal = retVal.Replace( "{x}", string.Format( "{0} {1}", amount.ToString( "n0" ), Utils.pluralize( plural, amount, false ) ) );

            return retVal;
        }
    }

    public virtual string fullDescriptionTotal
    {
        get
        {
            string retVal = _description;
            // Uses the full target regardless of progress.
            retVal = retVal.Replace( "{x}", string.Format( "{0} {1}", _progressToComplete, Utils.pluralize( "time", _progressToComplete, false ) ) );

            return retVal;
        }
    }

    #endregion

    #region Public functions

    public virtual void increment()
    {
        // Calls after completion change nothing, so this method never pushes progress past the
        // target.
        if ( _complete )
        {
            return;
        }

        // A zero target completes on the first call without recording progress.
        if ( _progressToComplete == 0 )
        {
            _complete = true;
            return;
        }

        _currentProgress += 1;

        // With a target of 3, the third call reaches 3 and marks the achievement complete.
        if ( _currentProgress >= _progressToComplete )
        {
            _complete = true;
        }
    }

    #endregion
}
