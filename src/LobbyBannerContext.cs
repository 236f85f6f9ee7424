using System;
using UnityEngine;
using com.absolute.system;

/// <summary>
/// The lobby banner from the content manifest. An empty url means there is no banner.
/// </summary>
[Serializable]
public class LobbyBannerContext
{
    /// <summary>
    /// NONE is 0, so a banner sent without an action does nothing when tapped.
    /// </summary>
    public enum ClickAction
    {
        NONE,
        GO_TO_LOCATION,
        OPEN_POPUP
    }

    [SerializeField] private string _url = string.Empty;
    [SerializeField] private ClickAction _clickAction;
    /// <summary>
    /// Holds a LocationContext.Location value, not a list index.
    /// </summary>
    [SerializeField] private int _locationIndex;
    [SerializeField] private PopupManager.PopupId _popupId;

    public string url { get { return _url; } }
    public ClickAction clickAction { get { return _clickAction; } }
    public int locationIndex { get { return _locationIndex; } }
    public PopupManager.PopupId popupId { get { return _popupId; } }
}
