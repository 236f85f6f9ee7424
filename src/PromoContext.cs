/*
 * Holds serialized promo settings and exposes them read-only. shouldShow combines them with the
 * last promo checksum stored by DownloadManager to decide whether the promo should open on its
 * own.
 */
using UnityEngine;

[System.Serializable]
public class PromoContext
{
    [SerializeField]
    private bool _autoOpen = false;

    [SerializeField]
    private string _url = string.Empty;

    [SerializeField]
    private string _md5 = string.Empty;

    public string url
    {
        get
        {
            return _url;
        }
    }

    public string md5
    {
        get
        {
            return _md5;
        }
    }

    public bool autoOpen
    {
        get
        {
            return _autoOpen;
        }
    }
    public bool shouldShow
    {
        get
        {
            // An unchanged checksum means this promo was already seen, so it stays hidden even
            // with autoOpen set.
            return !string.IsNullOrEmpty(_url) 
                && _autoOpen
                && _md5 != DownloadManager.instance.downloadContext.lastPromoMd5;
        }
    }
}
