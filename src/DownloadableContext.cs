/*
 * Base record for downloadable content: source url, checksum, expiration, unavailable text and a
 * runtime downloading flag. The expiration is converted through Utils.FromUnixTimeMilliseconds
 * once and cached until the setter clears it.
 */
using System;
using UnityEngine;

[Serializable]
public class DownloadableContext {
    [SerializeField] protected string _url;
    [SerializeField] protected string _md5;
    /// <summary>
    /// The default of -1 marks content with no expiry, which is neither limited-time nor ever
    /// expired.
    /// </summary>
    [SerializeField] private double _expiration = -1;
    [SerializeField] protected string _unavailableText;
    protected DateTime? _expirationDateTime;
    private bool _downloading;

    /* PUBLIC PROPERTIES */
    public string url {
        get { return _url; }
    }
    public string md5
    {
        get { return _md5; }
    }
    public string unavailableText {
        get { return _unavailableText; }
    }

    public DateTime? expirationDateTime {
        get {
            if (!_expirationDateTime.HasValue) {
                _expirationDateTime = Utils.FromUnixTimeMilliseconds(_expiration);
            }
            return _expirationDateTime.Value;
        }
    }

    public double expiration {
        get { return _expiration; }
        // Clearing the cache first makes the next expirationDateTime read convert the new value.
        set { _expirationDateTime = null; _expiration = value; }
    }

    public bool downloading {
        get { return _downloading; }
        set { _downloading = value; }
    }

    public bool isExpired {
        get {
            // Any negative expiration means never expired. Otherwise the content is expired once
            // UTC now passes the converted moment.
            if (_expiration < 0.0d) {
                return false;
            }
            else {
                return expirationDateTime != null ? DateTime.UtcNow > expirationDateTime : false;
            }
        }
    }

    public bool isLimitedTime {
        get { return _expiration != -1.0d; }

    }

}
