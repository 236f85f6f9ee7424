/*
 * Loads Unity asset bundles from disk once per name and hands single assets from them to
 * callbacks. A request for a bundle already in the cache is answered at once. Otherwise each
 * request starts a coroutine: the first coroutine for a name opens the file, and later ones queue
 * their callbacks until it ends. The open request, the running coroutines and the waiting
 * callbacks are kept per bundle name, so Unload can stop a load, drop its callers and close a file
 * that is still opening.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using UnityEngine;

public class AssetBundleManager : MonoBehaviour
{
    public enum BundleStatus
    {
        LOADING,
        LOADED
    }

	/// <summary>
	/// Set in Awake, so instance is null until this component has awoken, and a later Awake
	/// replaces it.
	/// </summary>
	private static AssetBundleManager _instance;
    public static AssetBundleManager instance
    {
        get {return _instance;}
    }

    /// <summary>
    /// Every coroutine started for a bundle name, kept only so Unload can stop them.
    /// </summary>
    private Dictionary<string, List<Coroutine>> _activeBundleRoutines = new Dictionary<string, List<Coroutine>>();
    /// <summary>
    /// Holds a null value for a bundle whose file failed to open, so later requests for it get a
    /// null asset without a retry.
    /// </summary>
    private Dictionary<string, AssetBundle> _assetBundles = new Dictionary<string, AssetBundle>();
    /// <summary>
    /// Present for a name only while its file is opening; its presence tells a new coroutine to
    /// queue instead of opening the file again.
    /// </summary>
    private Dictionary<string, List<Action<AssetBundle>>> _assetCallbacks = new Dictionary<string, List<Action<AssetBundle>>>();
    /// <summary>
    /// The in-flight open request per name, handed to unloadWhenOpen if the load is cancelled.
    /// </summary>
    private Dictionary<string, AssetBundleCreateRequest> _bundleRequests = new Dictionary<string, AssetBundleCreateRequest>();
    //--------------------------------------------------------------------
    #region SPECIAL FUNCTIONS

    void Awake()
    {
        _instance = this;
    }

    private string getGameObjectName(string bundleName)
    {
        return bundleName.Replace('/','_');
    }

    /// <summary>
    /// A cached bundle is used synchronously, so onComplete runs before this returns, with null
    /// when the bundle is null or the asset is missing or not a T. Otherwise the answer comes on a
    /// later frame.
    /// </summary>
    public void loadBundleAsset<T>(string bundleName, string path, string assetName, Action<T> onComplete) where T : class
    {
        if (_assetBundles.ContainsKey(bundleName))
        {
            AssetBundle assetBundle = _assetBundles[bundleName];
            T asset = null;
            if (assetBundle != null)
            {
                asset = assetBundle.LoadAsset(assetName) as T;
              
            }

            onComplete(asset);
        }
        else
        {
            if (!_activeBundleRoutines.ContainsKey (bundleName)) {
				// StartCoroutine runs the coroutine up to its first yield before returning, so
				// when the next request arrives the callback list for this name already exists.
				_activeBundleRoutines.Add(bundleName, new List<Coroutine> { StartCoroutine(loadBundleAssetAsync(bundleName, path, assetName, onComplete)) });
			}
			else {
				_activeBundleRoutines [bundleName].Add(StartCoroutine (loadBundleAssetAsync (bundleName, path, assetName, onComplete)));
			}
        }
    }

    private IEnumerator loadBundleAssetAsync<T>(string bundleName, string path, string assetName, Action<T> onComplete) where T : class
    {
        // A later request only queues a closure and ends at once; the closure loads that request's
        // own asset from whatever bundle the first coroutine gets.
        if (_assetCallbacks.ContainsKey(bundleName))
        {
            _assetCallbacks[bundleName].Add(bundle => { 
                T asset = null;
                if (bundle != null)
                {
                    asset = bundle.LoadAsset(assetName) as T;
                }

                onComplete(asset); 
            });
        }
        else
        {
            // Created before the yield so that requests arriving while the file opens are queued
            // here.
            _assetCallbacks.Add(bundleName, new List<Action<AssetBundle>>());
			string bundlePath = Path.Combine(path, bundleName);
            AssetBundle assetBundle = null;

            AssetBundleCreateRequest assetBundleCreateRequest = AssetBundle.LoadFromFileAsync(bundlePath);
            _bundleRequests.Add(bundleName, assetBundleCreateRequest);

            yield return assetBundleCreateRequest;

            _bundleRequests.Remove(bundleName);
            assetBundle = assetBundleCreateRequest.assetBundle;

            // From here new requests take the cached path in loadBundleAsset, and the queued
            // callbacks are answered below in the same frame.
            _assetBundles.Add(bundleName, assetBundle);

            // handle original caller's callback
            T asset = null;
            if (assetBundle != null)
            {
                asset = assetBundle.LoadAsset(assetName) as T;
            }

            onComplete(asset);
            // handle all other loadBundle callbacks
            List<Action<AssetBundle>> callbackActions = _assetCallbacks[bundleName];

            // Runs the queued callbacks last-queued first: requests queued as B then C are
            // answered C then B, all after the first caller.
            for (int i = callbackActions.Count - 1; i >= 0; --i)
            {
                callbackActions[i](assetBundle);
                callbackActions[i] = null;
                callbackActions.RemoveAt(i);
            }

            _assetCallbacks.Remove(bundleName);
        }
    }

    public BundleStatus getBundleStatus(string bundleName)
    {
        // A name whose file failed to open still counts as LOADED, and a name never requested or
        // already unloaded reads as LOADING.
        if(_assetBundles.ContainsKey(bundleName)) return BundleStatus.LOADED;
        return BundleStatus.LOADING;
    }

    public void Unload(string bundleName_, bool unloadAllLoadedObjects_ = true)
    {
        // A null or empty name does nothing.
        if(string.IsNullOrEmpty(bundleName_))
        {
            return;
        }

        // Stopped routines never reach their callbacks, so callers waiting on this bundle are
        // never answered. Their callback list goes with them, so a later request starts a fresh
        // load, and a file still opening is unloaded once it opens.
        if (_activeBundleRoutines.ContainsKey(bundleName_))
        {
            List<Coroutine> routines = _activeBundleRoutines[bundleName_];
            for (int i = 0; i < routines.Count; ++i)
            {
                if (routines[i] != null)
                {
                    StopCoroutine(routines[i]);
                }
            }
            routines.Clear();
            _activeBundleRoutines[bundleName_] = null;
            _activeBundleRoutines.Remove(bundleName_);
            _assetCallbacks.Remove(bundleName_);
            if (_bundleRequests.ContainsKey(bundleName_))
            {
                // An open that is under way is not cancelled, so a separate coroutine on this
                // manager waits for it and closes whatever it opens. The request is dropped from
                // the table so nothing else finds it.
                StartCoroutine(unloadWhenOpen(_bundleRequests[bundleName_], unloadAllLoadedObjects_));
                _bundleRequests.Remove(bundleName_);
            }
        }

        if(_assetBundles.ContainsKey(bundleName_))
        {
            AssetBundle bundle = _assetBundles[bundleName_];
            // Only a non-null bundle is unloaded and removed from the cache.
            if(bundle != null)
            {
                bundle.Unload(unloadAllLoadedObjects_);
                _assetBundles.Remove(bundleName_);
                bundle = null;
            }
        }

        // Also destroys a child of this manager named after the bundle with slashes turned into
        // underscores: "ui/icons" looks for "ui_icons".
        Transform assetBundleParent = transform.Find(getGameObjectName(bundleName_));
        if(assetBundleParent != null)
        {
            GameObject.Destroy(assetBundleParent.gameObject);
            assetBundleParent = null;
        }
    }

    private IEnumerator unloadWhenOpen(AssetBundleCreateRequest request, bool unloadAllLoadedObjects)
    {
        // Waiting on the request resumes this coroutine once the open ends, whether or not it
        // succeeded.
        yield return request;

        if (request.assetBundle != null)
        {
            request.assetBundle.Unload(unloadAllLoadedObjects);
        }
    }
    #endregion
}
