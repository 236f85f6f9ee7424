/*
 * Keeps a persistent record of downloadable content (lobby particle URL, banner, promo, and
 * dictionaries of locations, daubs and avatars), saved to PlayerPrefs as JSON and read back into
 * the same object. load restores the record, clears the asset cache when the stored Unity version
 * differs from the running one, and then drops expired locations. updateDownloadableContent
 * applies a server content response. It clears cached lobby and promo textures and replaces those
 * contexts, then merges locations, daubs and avatars in that order, deleting cached assets whose
 * md5 changed. Static events report location, daub and avatar changes and expired locations to
 * listeners such as the notification UI.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

[Serializable]
public class DownloadContext
{
    /// <summary>
    /// PlayerPrefs key under which save stores the whole object as JSON and load reads it back.
    /// </summary>
    private const string PLAYER_PREF_KEY = "DownloadContext";
    
    //v Properties

    public delegate void OnLocationChangesFound(string message);
    /// <summary>
    /// The events are static, so handlers attach to the class rather than to one instance and must
    /// remove themselves when they go away.
    /// </summary>
    public static event OnLocationChangesFound LocationChangesFoundEvent;

    public delegate void OnDaubChangesFound();
    public static event OnDaubChangesFound DaubChangesFoundEvent;

    public delegate void OnAvatarChangesFound();
    public static event OnAvatarChangesFound AvatarChangesFoundEvent;

    /// <summary>
    /// Raised by removeLocation with the location's name while the entry is still in _locations.
    /// </summary>
    public delegate void OnLocationExpired(string locationName);
    public static event OnLocationExpired LocationExpiredEvent; 

    // Serialized
    [SerializeField]
    private string _lobbyParticleURL;
    public string lobbyParticleURL
    {
        get { return _lobbyParticleURL; }
    }

    [SerializeField]
    private PromoContext _promo = new PromoContext();
    public PromoContext promo
    {
        get { return _promo; }
    }

    [SerializeField]
    private LobbyBannerContext _lobbyBanner = new LobbyBannerContext();
    public LobbyBannerContext lobbyBanner
    {
        get { return _lobbyBanner; }
    }

    [SerializeField]
    private DownloadedLocationDictionary _locations = new DownloadedLocationDictionary();
    public DownloadedLocationDictionary locations
    {
        get { return _locations; }
    }

    [SerializeField]
    private DownloadedDaubDictionary _daubs = new DownloadedDaubDictionary();
    public DownloadedDaubDictionary daubs
    {
        get { return _daubs; }
    }

    [SerializeField]
    private DownloadedAvatarDictionary _avatars = new DownloadedAvatarDictionary();
    public DownloadedAvatarDictionary avatars
    {
        get { return _avatars; }
    }

    [SerializeField]
    private string _unityVersion = string.Empty;
    public string unityVersion
    {
        get { return _unityVersion; }
    }

    [SerializeField]
    private string _contentMd5 = string.Empty;
    public string contentMd5
    {
        get { return _contentMd5; }
        set { _contentMd5 = value; }
    }

    [SerializeField]
    private string _lastPromoMd5;
    public string lastPromoMd5
    {
        get { return _lastPromoMd5; }
        set { _lastPromoMd5 = value; }
    }
    //^

    public void load()
    {
        // FromJsonOverwrite fills this object's serialized fields in place; with no stored key,
        // the field initializers' defaults stay.
        if (PlayerPrefs.HasKey(PLAYER_PREF_KEY))
        {
            JsonUtility.FromJsonOverwrite(PlayerPrefs.GetString(PLAYER_PREF_KEY), this);
        }

        // With no saved version (first run, or after clear) this also clears the cache, not only
        // on a real version change.
        if (string.IsNullOrEmpty(_unityVersion) || _unityVersion != Application.unityVersion)
        {
            Utils.log("Detected different unity version than last used. Deleting cache for safety!");
            CacheManager.instance.clear();
        }

        // load can therefore raise LocationExpiredEvent and call save.
        checkLocationExpirations();
    }

    public void save()
    {
        // Stamped on every save, so the next load with the same Unity version keeps the cache.
        _unityVersion = Application.unityVersion;
        PlayerPrefs.SetString(PLAYER_PREF_KEY, JsonUtility.ToJson(this));
    }

    // Only resets cache.
    public static void clear()
    {
        // Removes only the stored PlayerPrefs entry; in-memory fields and files held by
        // CacheManager are left as they are.
        PlayerPrefs.DeleteKey(PLAYER_PREF_KEY);
    }

    public void updateDownloadableContent(ContentMessageResponse contentMessageResponse, string md5, Action onComplete = null)
    {
        // The old textures are deleted before the new particle URL, banner and promo replace the
        // stored ones.
        _contentMd5 = md5;

        // Delete Lobby Particle
        CacheManager.instance.deleteLobbyParticleTexture();

        // Delete Lobby Banner
        CacheManager.instance.deleteLobbyBannerTexture();

        // Delete Promo Image
        CacheManager.instance.deletePromoTexture();

        // Set the lobby particle URL
        _lobbyParticleURL = contentMessageResponse.lobbyParticleUrl;

        // Update Banner.
        _lobbyBanner = contentMessageResponse.lobbyBanner;

        // Update Promo.
        _promo = contentMessageResponse.promo;

        // Update Locations
        updateLocations(contentMessageResponse.locations, (updatedLocations) =>
        {
            // Daubs start only inside this callback and avatars only inside the daub callback.
            // Each update calls its onComplete synchronously, so the whole chain ends before
            // updateDownloadableContent returns.
            if (updatedLocations)
            {
                Utils.log("Found location changes. Updated!");

                if (LocationChangesFoundEvent != null)
                {
                    LocationChangesFoundEvent(contentMessageResponse.updateText);
                }
            }

            // Update Daubs
            updateDaubs(contentMessageResponse.daubs, (updatedDaubs) =>
            {
                if (updatedDaubs)
                {
                    Utils.log("Found daub changes. Updated!");
                    // The "newContent" flag is set for daub and avatar changes but not for
                    // location changes.
                    PlayerPrefs.SetInt("newContent", 1);

                    if (DaubChangesFoundEvent != null)
                    {
                        DaubChangesFoundEvent();
                    }
                }

                // Update Avatars
                updateAvatars(contentMessageResponse.avatars, (updatedAvatars) =>
                {
                    if (updatedAvatars)
                    {
                        Utils.log("Found avatar changes. Updated!");
                        PlayerPrefs.SetInt("newContent", 1);

                        if (AvatarChangesFoundEvent != null)
                        {
                            AvatarChangesFoundEvent();
                        }
                    }
                    
                    // Runs after all three steps whether or not anything changed, and just before
                    // the caller's onComplete.
                    com.absolute.data.UserInfo.instance.notifyUpdate(com.absolute.data.UserInfo.UserInfoData.ALL);
                    
                    if (onComplete != null) onComplete();
                });
            });
        });
    }

    /// <summary>
    /// Returns true only when at least one location was removed, which also triggers a save.
    /// </summary>
    private bool checkLocationExpirations()
    {
        bool changes = false;

        // Names are gathered first and removed afterwards, so _locations is not changed while the
        // foreach is still enumerating it.
        var locationsToDelete = new List<string>();
        foreach (var keyValuePair in _locations)
        {
            var location = keyValuePair.Value;

            if (location.isExpired)
            {
                locationsToDelete.Add(location.locationContext.name);
            }
        }

        if (locationsToDelete.Count > 0)
        {
            changes = true;

            for (int i = 0; i < locationsToDelete.Count; i++)
            {
                removeLocation(_locations[locationsToDelete[i]]);
            }

            save();
        }

        return changes;
    }

    /// <summary>
    /// Cached level assets are deleted and the event raised before the entry is removed, so
    /// handlers can still look it up by name.
    /// </summary>
    private void removeLocation(DownloadableLocationContext location)
    {
        // Delete images and audio
        CacheManager.instance.deleteLevel(location);

        if (LocationExpiredEvent != null)
        {
            LocationExpiredEvent(location.locationContext.name);
        }

        _locations.Remove(location.locationContext.name);
    }

    /// <summary>
    /// Merges the server's location list into _locations and reports through onComplete whether
    /// anything changed; locations must not be null, since Find is called on it.
    /// </summary>
    public void updateLocations(List<DownloadableLocationContext> locations, Action<bool> onComplete = null)
    {
        // Check if anything needs to be removed.
        foreach (var location in _locations)
        {
            var locationToMatch = location.Value;

            var matchingLocation = locations.Find((item) => item.locationContext.name == location.Key);
            if (matchingLocation == null)
            {
                // A stored location missing from the server list gets expiration 1 before the
                // expiration check below runs.
                locationToMatch.expiration = 1;
            }
        }

        bool changes = false;

        // Check for expired locations.
        if (checkLocationExpirations())
        {
            changes = true;
        }

        // Update current locations, add new ones.
        for (int i = 0; i < locations.Count; i++)
        {
            // Example: stored B has a different md5 than incoming B and was downloaded, so it is
            // flagged updated and its cache deleted. New C is added if not expired. Both report a
            // change.
            if (updateLocation(locations[i]))
            {
                changes = true;
            }
        }

        // Saves even when nothing changed.
        save();

        if (onComplete != null) onComplete(changes);
    }

    private bool updateLocation(DownloadableLocationContext location)
    {
        bool changes = false;

        // Entries are keyed by locationContext.name; if the incoming list repeats a name, the
        // later entry replaces the earlier one.
        if (_locations.ContainsKey(location.locationContext.name))
        {
            // Existing location.
            var oldLocation = _locations[location.locationContext.name];

            if (oldLocation.md5 != location.md5)
            {
                // updated is set only when the previous version had been downloaded, so
                // never-downloaded locations aren't marked as updated.
                if (oldLocation.downloaded)
                {
                    location.updated = true;
                }

                // Delete in case there are oudated textures / audio.
                CacheManager.instance.deleteLevel(location);

                changes = true;
            }

            // The incoming object replaces the stored one even when md5 matches, refreshing its
            // other fields without counting as a change.
            _locations[location.locationContext.name] = location;
        }
        else
        {
            // New location.
            if (!location.isExpired)
            {
                _locations.Add(location.locationContext.name, location);
                changes = true;
            }
        }

        return changes;
    }

    /// <summary>
    /// Same merge as locations, but with no removal pass: daubs absent from the server list stay
    /// stored.
    /// </summary>
    private void updateDaubs(List<DownloadableDaubContext> daubs_, Action<bool> onComplete = null)
    {
        bool changes = false;

        for (int i = 0; i < daubs_.Count; i++)
        {
            if (updateDaub(daubs_[i]))
            {
                changes = true;
            }
        }

        save();

        if (onComplete != null) onComplete(changes);
    }

    private bool updateDaub(DownloadableDaubContext daub)
    {
        bool changes = false;

        // Keyed by daubContext.id; an unknown id is always added and counts as a change.
        if (_daubs.ContainsKey(daub.daubContext.id))
        {
            // Existing daub.
            var oldDaub = _daubs[daub.daubContext.id];

            if (oldDaub.md5 != daub.md5)
            {
                // Delete in case there are oudated textures / audio.
                CacheManager.instance.deleteDaub(daub);
                changes = true;
            }

            _daubs[daub.daubContext.id] = daub;
        }
        else
        {
            _daubs.Add(daub.daubContext.id, daub);
            changes = true;
        }

        return changes;
    }

    /// <summary>
    /// Same merge as daubs, again without removing avatars the server no longer lists.
    /// </summary>
    private void updateAvatars(List<DownloadableAvatarContext> avatars_, Action<bool> onComplete = null)
    {
        bool changes = false;

        for (int i = 0; i < avatars_.Count; i++)
        {
            if (updateAvatar(avatars_[i]))
            {
                changes = true;
            }
        }

        save();

        if (onComplete != null) onComplete(changes);
    }

    private bool updateAvatar(DownloadableAvatarContext avatar_)
    {
        bool changes = false;

        // Goes through the avatars property, which returns _avatars.
        if (avatars.ContainsKey(avatar_.avatarContext.id))
        {
            // Existing avatar.
            var oldAvatar = avatars[avatar_.avatarContext.id];
            
            if (oldAvatar.md5 != avatar_.md5)
            {
                // Delete in case there are oudated textures / audio.
                CacheManager.instance.deleteAvatar(avatar_);
                changes = true;
            }

            avatars[avatar_.avatarContext.id] = avatar_;
        }
        else
        {
            avatars.Add(avatar_.avatarContext.id, avatar_);
            changes = true;
        }

        return changes;
    }
}
