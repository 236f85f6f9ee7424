/*
 * Extends the base achievement with a difficulty and a location. One constructor copies another
 * definition. The other rebuilds a saved LeanAchievementContext by finding the definition with the
 * same trait in MainGame.instance.achievements; it takes the fixed fields from that definition and
 * the progress, completion and location from the saved copy. Both description properties append
 * the location, and points derives a score from the difficulty.
 */
using System;
using UnityEngine;
using com.absolute.system;

[Serializable]
public class AchievementContext : BaseAchievementContext
{
    #region Enums

    public enum Difficulty
    {
        EASY,
        MEDIUM,
        HARD
    }

    #endregion

    #region Serialized fields

    [SerializeField]
    private Difficulty _difficulty;

    [SerializeField]
    private LocationContext.Location _location;

    #endregion

    #region Constructor
    
    /// <summary>
    /// Copies only the definition fields; progress and completion are not copied, so they keep
    /// their defaults of 0 and false.
    /// </summary>
    public AchievementContext( AchievementContext copy )
    {
        _trait = copy.trait;
        _description = copy.description;
        _showNotifEveryX = copy.showNotifEveryX;
        _progressToComplete = copy.progressToComplete;
        _difficulty = copy.difficulty;
        _location = copy.location;
        _achievementType = copy.achievementType;
    }

    public AchievementContext( LeanAchievementContext copy )
    {
        // Takes the first definition whose trait equals the saved trait; with no match the
        // constructor goes to the else branch.
        AchievementContext context = MainGame.instance.achievements.Find( delegate ( AchievementContext item )
        {
            return item.trait == copy.trait;
        } );

        if ( context != null )
        {
            _trait = copy.trait;

            _description = context.description;
            _showNotifEveryX = context.showNotifEveryX;
            _progressToComplete = context.progressToComplete;
            _achievementType = context.achievementType;

            // Progress, completion and location come from the saved copy, while difficulty and the
            // other fixed fields come from the current definition.
            _currentProgress = copy.currentProgress;
            _complete = copy.complete;
            _difficulty = context.difficulty;
            _location = copy.location;
        }
        else
        {
            // something went wrong, don't use this object
            _trait = string.Empty;
        }
    }

    #endregion
    
    #region Getters

    public Difficulty difficulty
    {
        get { return _difficulty; }
    }

    public LocationContext.Location location
    {
        get { return _location; }
        set { _location = value; }
    }

    public override string fullDescription
    {
        get
        {
            string retVal = base.fullDescription;

            // NONE is treated as no restriction; any other value appends its display name.
            if( location == LocationContext.Location.NONE )
            {
                retVal = string.Format( "{0} in any location", retVal );
            }
            else
            {
                retVal = string.Format( "{0} in {1}", retVal, _location.getDisplayName() );
            }

            return retVal;
        }
    }

    public override string fullDescriptionTotal
    {
        get
        {
            string retVal = base.fullDescriptionTotal;

            if( location == LocationContext.Location.NONE )
            {
                retVal = string.Format( "{0} in any location", retVal );
            }
            else
            {
                retVal = string.Format( "{0} in {1}", retVal, _location.getDisplayName() );
            }

            return retVal;
        }
    }

    public int points
    {
        // Ordinal plus one: EASY gives 1, MEDIUM 2, HARD 3.
        get { return ( int )_difficulty + 1; }
    }

    #endregion
}
