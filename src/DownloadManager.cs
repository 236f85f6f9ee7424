using System.Collections.Generic;
using UnityEngine;
using com.absolute.data;

/// <summary>
/// Singleton that keeps the location, avatar and daub lists and merges downloaded content into
/// them. It survives scene loads, and each Awake makes the newest instance the one `instance`
/// returns.
/// </summary>
public class DownloadManager : MonoBehaviour
{
    public delegate void OnLocationsUpdated();
    public event OnLocationsUpdated LocationsUpdatedEvent;
    public delegate void OnAvatarsUpdated();
    public event OnAvatarsUpdated AvatarsUpdatedEvent;
    public delegate void OnDaubsUpdated();
    public event OnDaubsUpdated DaubsUpdatedEvent;

    private static DownloadManager _instance;
    public static DownloadManager instance
    {
        get { return _instance; }
    }

    [SerializeField]
    private DownloadContext _downloadContext;
    public DownloadContext downloadContext
    {
        get { return _downloadContext; }
        set { _downloadContext = value; }
    }

    [SerializeField]
    private List<LocationContext> _locations = new List<LocationContext>() { };
    public List<LocationContext> locations
    {
        get { return _locations; }
        set { _locations = value; }
    }

    [SerializeField]
    private List<AvatarContext> _avatars = new List<AvatarContext>() { };
    public List<AvatarContext> avatars
    {
        get { return _avatars; }
    }

    [SerializeField]
    private List<DaubContext> _daubbers = new List<DaubContext>() { };
    public List<DaubContext> daubbers
    {
        get { return _daubbers; }
    }

    /// <summary>
    /// Builds a new list on every read: locations whose unlockLevel is at or below the player's
    /// level, in the current list order.
    /// </summary>
    public List<LocationContext> unlockedLocations
    {
        get
        {
            List<LocationContext> unlocked = new List<LocationContext>() {};
            for (int i = 0; i < locations.Count; i++)
            {
                if (locations[i].unlockLevel <= UserInfo.instance.Level)
                {
                    unlocked.Add(locations[i]);
                }
            }

            return unlocked;
        }
    }

    private bool _subscribedToEvents;

    private void Awake()
    {
        _instance = this;
        DontDestroyOnLoad(this);

        downloadContext = new DownloadContext();
        downloadContext.load();
    }

    /// <summary>
    /// All three lists are merged before any event fires, so a listener for one list sees the other
    /// two already updated. The events fire even when the download changed nothing.
    /// </summary>
    public void addDownloadedContent()
    {
        addDownloadedLocations();
        addDownloadedDaubs();
        addDownloadedAvatars();

        if (LocationsUpdatedEvent != null)
        {
            LocationsUpdatedEvent();
        }

        if (AvatarsUpdatedEvent != null)
        {
            AvatarsUpdatedEvent();
        }

        if (DaubsUpdatedEvent != null)
        {
            DaubsUpdatedEvent();
        }
    }

    /// <summary>
    /// Downloaded locations are matched to existing ones by name. A match is replaced in place and
    /// a new name is appended. This uses currentDisplayIndex as the list index, so every item's
    /// currentDisplayIndex must equal its position, which sortLocations sets.
    /// </summary>
    private void addDownloadedLocations()
    {
        foreach (KeyValuePair<string, DownloadableLocationContext> downloadedLocationEntry in downloadContext.locations)
        {
            // If the location isn't available to us through the download then we
            // don't need to add it. If it is available, then we need to find the
            // location in our tab and replace it with the downloadable context.
            LocationContext existingLocation = locations.Find((LocationContext location) =>
            {
                return location.name == downloadedLocationEntry.Value.locationContext.name;
            });

            if (existingLocation == null)
            {
                // Location didn't exist. It's a new location!
                locations.Add(downloadedLocationEntry.Value.locationContext);
            }
            else
            {
                // Location did exist. It's an update of an already existing
                // location.
                locations[existingLocation.currentDisplayIndex] = downloadedLocationEntry.Value.locationContext;
            }
        }

        // If a location was downloaded previously but now doesn't exist in
        // the new download then we need to remove it.
        for (int i = locations.Count - 1; i >= 0; i--)
        {

            if (locations[i].isDownloadedLevel
                && !downloadContext.locations.ContainsKey(locations[i].name))
            {
                locations.Remove(locations[i]);
            }
        }
        // Re-sorting also rewrites currentDisplayIndex, which the next merge uses to replace items
        // in place.
        sortLocations();
    }

    /// <summary>
    /// Orders by displayIndex ascending. On a tie, a downloaded location goes ahead of a built-in one,
    /// and two downloaded locations go by downloadedDisplayPriority ascending. List.Sort is not
    /// stable, so entries the comparer calls equal may change places.
    /// </summary>
    private void sortLocations()
    {
        locations.Sort(delegate (LocationContext a, LocationContext b)
        {
            if (a.displayIndex < b.displayIndex)
            {
                return -1;
            }
            else if (a.displayIndex > b.displayIndex)
            {
                return 1;
            }
            else if (a.displayIndex == b.displayIndex)
            {
                if (a.isDownloadedLevel == true && b.isDownloadedLevel == false)
                {
                    return -1;
                }
                else if (a.isDownloadedLevel == false && b.isDownloadedLevel == true)
                {
                    return 1;
                }
                else if (a.isDownloadedLevel == true && b.isDownloadedLevel == true)
                {
                    if (a.downloadedDisplayPriority < b.downloadedDisplayPriority)
                    {
                        return -1;
                    }
                    else if (a.downloadedDisplayPriority > b.downloadedDisplayPriority)
                    {
                        return 1;
                    }
                }
            }

            return 0;
        });

        // For example, after sorting [A, B, C], C gets currentDisplayIndex 2.
        for (int i = 0; i < locations.Count; i++)
        {
            locations[i].currentDisplayIndex = i;
        }
    }

    /// <summary>
    /// Matches by id and replaces by using the id as the list index, so an avatar's id must equal
    /// its position in the list. Avatars missing from the download are never removed.
    /// </summary>
    private void addDownloadedAvatars()
    {
        foreach (KeyValuePair<int, DownloadableAvatarContext> downloadedAvatarEntry in downloadContext.avatars)
        {
            // If the avatar isn't available to us through the download then we
            // don't need to add it. If it is available, then we need to find the
            // avatar in our tab and replace it with the downloadable context.
            AvatarContext existingAvatar = avatars.Find((AvatarContext avatar) =>
            {
                return avatar.id == downloadedAvatarEntry.Value.avatarContext.id;
            });

            if (existingAvatar == null)
            {
                // Avatar didn't exist. It's a new avatar!
                avatars.Add(downloadedAvatarEntry.Value.avatarContext);
            }
            else
            {
                // Avatar did exist. It's an update of an already existing
                // avatar.
                avatars[existingAvatar.id] = downloadedAvatarEntry.Value.avatarContext;
            }
        }

    }

    /// <summary>
    /// Same rule as avatars: a daub's id must be its list position, and daubs absent from the
    /// download stay in the list.
    /// </summary>
    private void addDownloadedDaubs()
    {
        foreach (KeyValuePair<int, DownloadableDaubContext> downloadedDaubEntry in downloadContext.daubs)
        {
            // If the daub isn't available to us through the download then we
            // don't need to add it. If it is available, then we need to find the
            // daub in our tab and replace it with the downloadable context.
            DaubContext existingDaub = daubbers.Find((DaubContext daub) =>
            {
                return daub.id == downloadedDaubEntry.Value.daubContext.id;
            });

            if (existingDaub == null)
            {
                // Daub didn't exist. It's a new daub!
                daubbers.Add(downloadedDaubEntry.Value.daubContext);
            }
            else
            {
                // Daub did exist. It's an update of an already existing
                // daub.
                daubbers[existingDaub.id] = downloadedDaubEntry.Value.daubContext;
            }
        }
    }
}
