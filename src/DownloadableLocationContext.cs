/*
 * Holds serializable data for a downloadable location: its LocationContext, an updated flag, frame
 * title and preview URLs, and update text. downloaded asks CacheManager whether a file named after
 * the location exists, and hasFrameTitle requires a non-empty URL.
 */
using System;
using UnityEngine;

[System.Serializable]
public class DownloadableLocationContext : DownloadableContext
{
    [SerializeField]
    private LocationContext _locationContext;
    [SerializeField]
    private bool _updated;
    [SerializeField]
    private string _frameTitleUrl = string.Empty;
    [SerializeField]
    private string _previewUrl = string.Empty;
    [SerializeField]
    private string _updateText = string.Empty;
    
    public LocationContext locationContext => _locationContext;
    public string frameTitleUrl => _frameTitleUrl;
    public string previewUrl => _previewUrl;
    public string updateText => _updateText;
    public bool updated
    {
        get { return _updated; }
        // Unlike the other fields, updated can be set from outside the class.
        set { _updated =value; }
    }
    public bool downloaded => CacheManager.instance.hasFile(_locationContext.name);
    public bool hasFrameTitle => !string.IsNullOrEmpty(_frameTitleUrl);
}
