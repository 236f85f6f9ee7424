/*
 * Describes one avatar and answers questions about it by combining two sources. One is the
 * download data in DownloadManager.instance.downloadContext.avatars, keyed by id. The other is the
 * player's owned counts in UserInfo.instance.Collections.avatarDictionary, which maps avatar id to
 * count. Static helpers search, filter or index the DownloadManager.instance.avatars list by
 * category, obtain method or id. Several lookups index that list directly by id, so they rely on
 * each avatar sitting at the position equal to its id.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using com.absolute.data;

[Serializable]
public class AvatarContext : ContentItemContext
{
    #region Enums

    /// <summary>
    /// The ordinal doubles as an index into MainGame.instance.avatarMaterials in applyAvatarColor,
    /// so reordering the values changes which material is applied.
    /// </summary>
    public enum Color
    {
        NONE,
        HOLOGRAM,
        INVERT_GHOST_WARP,
        SPARKLES,
        GLITCH,
        GRADIENT_1,
        GRADIENT_2,
        GRADIENT_3,
        RAINBOW_OUTLINE,
        RAINBOW_AURA,
        RAINBOW_PIXELS,
        SPARKLY_RAINBOW,
        HEAT_DISTORTION,
    }

    #endregion

    #region Constructors

    public AvatarContext( int id )
    {
        _id = id;
    }

    #endregion

    #region Getters

    public DownloadableAvatarContext downloadableAvatarContext
    {
        get
        {
            // Returns null when no download entry exists for this id.
            if( !DownloadManager.instance.downloadContext.avatars.ContainsKey( id ) )
            {
                return null;
            }
            else
            {
                return DownloadManager.instance.downloadContext.avatars[ id ];
            }
        }
    }

    public bool isExpired
    {
        get
        {
            // The && short-circuit means the download entry is only read for downloaded content,
            // which is expected to have one.
            return isDownloadedContent && downloadableAvatarContext.isExpired;
        }
    }

    public bool missingDownload
    {
        get
        {
            return isDownloadedContent && !downloadableAvatarContext.downloaded;
        }
    }

    public bool missingLocation
    {
        get
        {
            // True only for downloaded shop or stamps avatars whose location has no match in
            // DownloadManager.instance.locations.
            return isDownloadedContent && ( obtainMethod == ObtainMethod.SHOP || obtainMethod == ObtainMethod.STAMPS ) &&
                DownloadManager.instance.locations.Find( delegate ( LocationContext loc )
                {
                    return loc.location == location;
                } ) == null;
        }
    }

    public bool isTradable
    {
        get
        {
            bool isLimitedTimeContent = DownloadManager.instance.avatars[ _id ].isDownloadedContent && DownloadManager.instance.avatars[ _id ].downloadableAvatarContext.isLimitedTime;

            // Ids 0 and 1 are never tradable, and neither is limited-time downloaded content.
            return _id != 0 && _id != 1 && !isLimitedTimeContent;
        }
    }

    public bool isLocked
    {
        get
        {
            // Locked means there is no entry at all; canUse also needs a count above zero, so an
            // entry with count 0 is unlocked but unusable.
            return !UserInfo.instance.Collections.avatarDictionary.ContainsKey( id );
        }
    }

    public bool canUse
    {
        get
        {
            bool retVal = false;

            if( UserInfo.instance.Collections.avatarDictionary.ContainsKey( _id ) )
            {
                retVal = UserInfo.instance.Collections.avatarDictionary[ _id ] > 0;
            }

            return retVal;
        }
    }

    public static bool hasNewAvatar
    {
        get
        {
            bool retVal = false;

            if ( PlayerPrefs.HasKey( "newAvatar" ) )
            {
                int newAvatarIndex = PlayerPrefs.GetInt( "newAvatar" );
                // The stored value counts as a new avatar only while it is below the current
                // avatar count.
                if ( newAvatarIndex < DownloadManager.instance.avatars.Count )
                {
                    retVal = true;
                }
            }

            return retVal;
        }
    }

    #endregion

    #region Public functions

    public static bool isCategoryEmpty( ContentCategory category )
    {
        return DownloadManager.instance.avatars.Find( delegate ( AvatarContext avatar )
        {
            return avatar.category == category;
        } ) == null;
    }

    public static int randomAvatarByCategory( ContentCategory category )
    {
        int retVal = -1;

        List< AvatarContext > avatarsFromCategory = DownloadManager.instance.avatars.FindAll( delegate ( AvatarContext avatar )
        {
            return avatar.category == category;
        } );

        if ( avatarsFromCategory.Count > 0 )
        {
            // The int overload excludes the upper bound: with 3 matches the index is 0, 1 or 2.
            int randomIndex = UnityEngine.Random.Range( 0, avatarsFromCategory.Count );

            retVal = avatarsFromCategory[ randomIndex ].id;
        }

        return retVal;
    }

    public static ContentCategory categoryById( int idToCheck )
    {
        // Indexes the list by id rather than searching it.
        return DownloadManager.instance.avatars[ idToCheck ].category;
    }

    /// <summary>
    /// Returns -1 when every avatar of the method is owned, or none has it.
    /// </summary>
    public static int randomLockedAvatarByObtainMethod( ObtainMethod method )
    {
        List< AvatarContext > avatarsFromObtainMethod = DownloadManager.instance.avatars.FindAll( delegate ( AvatarContext avatar )
        {
            return avatar.obtainMethod == method && avatar.isLocked;
        } );

        if ( avatarsFromObtainMethod.Count == 0 )
        {
            return -1;
        }

        int randomIndex = UnityEngine.Random.Range( 0, avatarsFromObtainMethod.Count );

        return avatarsFromObtainMethod[ randomIndex ].id;
    }

    public static int getCurrentlyOwnedAmount( int avatarId )
    {
        int retVal = 0;

        // Avatars with no entry count as 0 owned.
        if( UserInfo.instance.Collections.avatarDictionary.ContainsKey( avatarId ) )
        {
            retVal = UserInfo.instance.Collections.avatarDictionary[ avatarId ];
        }

        return retVal;
    }
    #endregion
}
