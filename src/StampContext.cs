/*
 * Describes one stamp of a location and resolves related data on each read by searching
 * DownloadManager's location and avatar lists, so results follow what is currently downloaded.
 */
using System;
using UnityEngine;

[Serializable]
public class StampContext
{
    [SerializeField]
    private int _index;

    [SerializeField]
    private LocationContext.Location _location;

    [SerializeField]
    private int _rewardAvatarIndex;

    private AvatarContext _missingAvatarContex = null;

    public int index
    {
        get
        {
            return _index;
        }
    }

    public LocationContext locationContext
    {
        get
        {
            return DownloadManager.instance.locations.Find(delegate (LocationContext item)
            {
                return item.location == _location;
            });
        }
    }

    public int rewardAvatarIndex
    {
        get
        {
            return _rewardAvatarIndex;
        }
    }
    public string AssetBundleName
    {
        get
        {
            return locationContext.stampsBundleName;
        }
    }
    public string StampAssetName
    {
        get
        {
            // Uses the location's numeric value and a one-based stamp number, so location value 3
            // with index 0 gives 3_1.prefab.
            return Convert.ToInt32(_location) + "_" + (index+1) + ".prefab";
        }
    }
    public AvatarContext rewardAvatar
    {
        get
        {
            AvatarContext actx = DownloadManager.instance.avatars.Find(delegate (AvatarContext avatar)
            {
                return avatar.location == _location && avatar.obtainMethod == ObtainMethod.STAMPS && avatar.stampIndex == index;
            });
            // When no matching avatar exists but the location is a downloaded level, a notice is
            // shown and a placeholder built from _rewardAvatarIndex is returned; the placeholder
            // is created once and reused. Otherwise a missing avatar yields null.
            if (actx == null && LocationContextExtensions.getContext(_location).isDownloadedLevel)
            {
                DownloadNotif.instance.showNotif("<color=yellow><b>Avatar not downloaded!</b></color> Close the app and connect to the internet to try again.");

                if(_missingAvatarContex == null)
                {
                    _missingAvatarContex = new AvatarContext(_rewardAvatarIndex);
                }

                actx = _missingAvatarContex;
            }
            return actx;
        }
    }
}
