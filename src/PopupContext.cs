using System;
using UnityEngine;

/// <summary>
/// One entry of PopupManager's popup table, also held by each popup as its context. popupId stays
/// at -1 (not set) until the table gives it the id of its PopupId.
/// </summary>
[Serializable]
public class PopupContext
{
    [SerializeField] private int _popupId = -1;
    [SerializeField] private string _filePath = string.Empty;
    [SerializeField] private bool _closeAllOnOpen;
    [SerializeField] private bool _destroyOnClose;
    [SerializeField] private int _minSystemMemory;
    [SerializeField] private bool _ignoreCloseAll;
    [SerializeField] private bool _setActiveOnActivate = true;
    [SerializeField] private float _groupDelaySeconds;

    public int popupId { get { return _popupId; } }
    public string filePath { get { return _filePath; } }
    public int minSystemMemory { get { return _minSystemMemory; } }
    public bool ignoreCloseAll { get { return _ignoreCloseAll; } }
    public bool setActiveOnActivate { get { return _setActiveOnActivate; } }
    public float groupDelaySeconds { get { return _groupDelaySeconds; } }

    public bool closeAllOnOpen
    {
        get { return _closeAllOnOpen; }
        set { _closeAllOnOpen = value; }
    }

    public bool destroyOnClose
    {
        get { return _destroyOnClose; }
        set { _destroyOnClose = value; }
    }
}
