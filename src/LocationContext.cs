using System;
using System.Collections.Generic;
using UnityEngine;
using com.absolute.data;

/// <summary>
/// One playable location. Built-in locations come from DownloadManager's inspector list, downloaded
/// ones from the server JSON, so the serialized fields below are both formats.
/// </summary>
[Serializable]
public class LocationContext
{
    /// <summary>
    /// Stored as a number everywhere (server content, PlayerPrefs, saved rounds). NONE must stay 0:
    /// the stamp progress index is the value minus one. Values without a name still work.
    /// </summary>
    public enum Location
    {
        NONE = 0,
        HOTSPRINGS = 1
    }

    [SerializeField] private string _name = string.Empty;
    [SerializeField] private Location _location;
    [SerializeField] private int _unlockLevel;
    [SerializeField] private int _displayIndex;
    [SerializeField] private int _downloadedDisplayPriority;
    [SerializeField] private bool _isDownloadedLevel;
    [SerializeField] private Color _frameColor = Color.white;
    [SerializeField] private Color _frameBottomColor = Color.white;
    [SerializeField] private string _bannerText = string.Empty;
    [SerializeField] private bool _hasBanner;
    [SerializeField] private Sprite _background;
    [SerializeField] private string _backgroundBundleName = string.Empty;
    [SerializeField] private string _stampsBundleName = string.Empty;
    [SerializeField] private string _postcardBundleName = string.Empty;
    [SerializeField] private string _audioBundleName = string.Empty;
    [SerializeField] private string _customUIBundleName = string.Empty;
    [SerializeField] private bool _hasCustomUI;
    [SerializeField] private Location _alternateSoundContext;
    [SerializeField] private Location _alternateSoundContextFallback;
    [SerializeField] private List<int> _cardTicketCosts = new List<int>();
    [SerializeField] private List<int> _coinsPerBingoPlace = new List<int>();
    [SerializeField] private int _coinsPerCoinSquare;
    [SerializeField] private int _xpPerDaub;
    [SerializeField] private int _xpPerXpSquare;
    [SerializeField] private List<float> _ballDelaySeconds = new List<float>();
    [SerializeField] private List<StampContext> _stamps = new List<StampContext>();
    [SerializeField] private int _stampTurnInTickets;
    [SerializeField] private int _baseStampCompletionIndex;
    [SerializeField] private PostcardContext _postcardContext = new PostcardContext();
    /// <summary>
    /// Must equal the position in DownloadManager.locations; built-in entries hold it from the
    /// start because the first merge replaces by this index before any sort.
    /// </summary>
    [SerializeField] private int _currentDisplayIndex;

    private Sprite _frameTitleSprite;
    private string _currentBannerText = string.Empty;

    public string name { get { return _name; } }
    public Location location { get { return _location; } }
    public int unlockLevel { get { return _unlockLevel; } }
    public int displayIndex { get { return _displayIndex; } }
    public int downloadedDisplayPriority { get { return _downloadedDisplayPriority; } }
    public bool isDownloadedLevel { get { return _isDownloadedLevel; } }
    public Color frameColor { get { return _frameColor; } }
    public Color frameBottomColor { get { return _frameBottomColor; } }
    public string bannerText { get { return _bannerText; } }
    public bool hasBanner { get { return _hasBanner; } }
    public string backgroundBundleName { get { return _backgroundBundleName; } }
    public string stampsBundleName { get { return _stampsBundleName; } }
    public string postcardBundleName { get { return _postcardBundleName; } }
    public string audioBundleName { get { return _audioBundleName; } }
    public string customUIBundleName { get { return _customUIBundleName; } }
    public bool hasCustomUI { get { return _hasCustomUI; } }
    public Location alternateSoundContext { get { return _alternateSoundContext; } }
    public Location alternateSoundContextFallback { get { return _alternateSoundContextFallback; } }
    public List<int> cardTicketCosts { get { return _cardTicketCosts; } }
    public List<int> coinsPerBingoPlace { get { return _coinsPerBingoPlace; } }
    public int coinsPerCoinSquare { get { return _coinsPerCoinSquare; } }
    public int xpPerDaub { get { return _xpPerDaub; } }
    public int xpPerXpSquare { get { return _xpPerXpSquare; } }
    public List<float> ballDelaySeconds { get { return _ballDelaySeconds; } }
    public List<StampContext> stamps { get { return _stamps; } }
    public int stampTurnInTickets { get { return _stampTurnInTickets; } }
    public int baseStampCompletionIndex { get { return _baseStampCompletionIndex; } }
    public PostcardContext postcardContext { get { return _postcardContext; } }

    public Sprite background
    {
        get { return _background; }
        set { _background = value; }
    }

    public Sprite frameTitleSprite
    {
        get { return _frameTitleSprite; }
        set { _frameTitleSprite = value; }
    }

    public int currentDisplayIndex
    {
        get { return _currentDisplayIndex; }
        set { _currentDisplayIndex = value; }
    }

    public string currentBannerText
    {
        get { return _currentBannerText; }
        set { _currentBannerText = value; }
    }

    public bool isLocked
    {
        get { return _unlockLevel > UserInfo.instance.Level; }
    }

    /// <summary>
    /// The download entry stored under this location's name, or null when there is none.
    /// </summary>
    public DownloadableLocationContext downloadableLocationContext
    {
        get
        {
            if (!DownloadManager.instance.downloadContext.locations.ContainsKey(_name))
            {
                return null;
            }
            return DownloadManager.instance.downloadContext.locations[_name];
        }
    }

    /// <summary>
    /// Built-in locations ship with the game, so only downloaded levels can be missing.
    /// </summary>
    public bool isDownloaded
    {
        get
        {
            if (!_isDownloadedLevel)
            {
                return true;
            }
            DownloadableLocationContext downloadable = downloadableLocationContext;
            return downloadable != null && downloadable.downloaded;
        }
    }

    /// <summary>
    /// A chest avatar of this location that the player does not own yet; -1 when none is left.
    /// </summary>
    public int randomUnlockedAvatar
    {
        get
        {
            List<AvatarContext> avatars = DownloadManager.instance.avatars.FindAll(avatar =>
                avatar.location == _location && avatar.obtainMethod == ObtainMethod.CHEST &&
                avatar.isLocked && !avatar.isExpired && !avatar.missingDownload);
            if (avatars.Count == 0)
            {
                return ContentItemContext.CONTENT_NOT_FOUND;
            }
            return avatars[UnityEngine.Random.Range(0, avatars.Count)].id;
        }
    }

    /// <summary>
    /// A chest daub of this location that the player does not own yet; -1 when none is left.
    /// </summary>
    public int randomUnlockedDaub
    {
        get
        {
            List<DaubContext> daubs = DownloadManager.instance.daubbers.FindAll(daub =>
                daub.location == _location && daub.obtainMethod == ObtainMethod.CHEST &&
                daub.isLocked && !daub.isExpired && !daub.missingDownload);
            if (daubs.Count == 0)
            {
                return ContentItemContext.CONTENT_NOT_FOUND;
            }
            return daubs[UnityEngine.Random.Range(0, daubs.Count)].id;
        }
    }

    /// <summary>
    /// Tween names are built from this, so each location gives its own name.
    /// </summary>
    public override string ToString()
    {
        return _name;
    }

    /* STATIC FUNCTIONS */
    public static LocationContext randomUnlockedLocation
    {
        get
        {
            List<LocationContext> unlocked = DownloadManager.instance.unlockedLocations;
            return unlocked[UnityEngine.Random.Range(0, unlocked.Count)];
        }
    }

    public static LocationContext highestUnlockedLocation
    {
        get
        {
            List<LocationContext> unlocked = DownloadManager.instance.unlockedLocations;
            LocationContext highest = unlocked[0];
            for (int i = 1; i < unlocked.Count; i++)
            {
                if (unlocked[i].unlockLevel > highest.unlockLevel)
                {
                    highest = unlocked[i];
                }
            }
            return highest;
        }
    }
}
