/*
 * Groups the analytics identifiers for several services into one serializable object, with one
 * nested class per service. Every value lives in a private serialized field and is exposed through
 * a getter with no setter, so only Unity's serializer fills it. Callers reach a service's values
 * through the matching top-level property, such as AppsFlier.AppID.
 */
using System;
using UnityEngine;

[ Serializable ]
public class AnalyticsContext
{
    #region Serialized variables

    /// <summary>
    /// Each sub-context reference is itself serialized, so its fields are stored nested inside this
    /// object.
    /// </summary>
    [ SerializeField ]
    private AppsFlierAnalyticsContext _appsFlier;

    [ SerializeField ]
    private AndroidAnalyticsContext _android;

    [ SerializeField ]
    private iOSAnalyticsContext _iOS;

    [ SerializeField ]
    private AmazonAnalyticsContext _amazon;

    #endregion

    #region Getters

    public AppsFlierAnalyticsContext AppsFlier
    {
        get
        {
            return _appsFlier;
        }
    }

    public AndroidAnalyticsContext Android
    {
        get
        {
            return _android;
        }
    }

    public iOSAnalyticsContext IOS
    {
        get
        {
            return _iOS;
        }
    }

    public AmazonAnalyticsContext Amazon
    {
        get
        {
            return _amazon;
        }
    }

    #endregion

    #region Sub-Contexts

    /// <summary>
    /// AppsFlier settings: an app ID, a sender ID and a dev key, all read-only strings.
    /// </summary>
    [ Serializable ]
    public class AppsFlierAnalyticsContext
    {
        #region Serialized variables

        [ SerializeField ]
        private string _appID;

        [ SerializeField ]
        private string _senderID;

        [ SerializeField ]
        private string _devKey;

        #endregion

        #region Getters

        public string AppID
        {
            get
            {
                return _appID;
            }
        }

        public string SenderID
        {
            get
            {
                return _senderID;
            }
        }

        public string DevKey
        {
            get
            {
                return _devKey;
            }
        }

        #endregion
    }

    /// <summary>
    /// Carries only an app ID; the iOS context below has the same shape.
    /// </summary>
    [ Serializable ]
    public class AndroidAnalyticsContext
    {
        #region Serialized variables

        [ SerializeField ]
        private string _appID;

        #endregion

        #region Getters

        public string AppID
        {
            get
            {
                return _appID;
            }
        }

        #endregion
    }

    [ Serializable ]
    public class iOSAnalyticsContext
    {
        #region Serialized variables

        [ SerializeField ]
        private string _appID;

        #endregion

        #region Getters

        public string AppID
        {
            get
            {
                return _appID;
            }
        }

        #endregion
    }

    /// <summary>
    /// Like the AppsFlier context but without a sender ID: it holds an app ID and a dev key.
    /// </summary>
    [ Serializable ]
    public class AmazonAnalyticsContext
    {
        #region Serialized variables

        [ SerializeField ]
        private string _appID;

        [ SerializeField ]
        private string _devKey;

        #endregion

        #region Getters

        public string AppID
        {
            get
            {
                return _appID;
            }
        }

        public string DevKey
        {
            get
            {
                return _devKey;
            }
        }

        #endregion
    }

    #endregion
}
