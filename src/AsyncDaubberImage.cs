/*
 * Puts a daub group's sprite, chosen by index, on a UI Image. A DaubGroup already cached in the
 * content context is bound at once. For content that DownloadManager marks as missing, a
 * placeholder sprite and a per-instance copy of the fill material are shown while CacheManager
 * downloads the file. After that, the group is loaded from the downloaded bundle or, for built-in
 * daubs, from Resources. A static table holds one request per index, and three static events carry
 * start, completion and failure to every instance, each acting only on the request it holds. The
 * callback passed to Execute receives the final success or failure.
 */
using System.Collections;
using System.Collections.Generic;
using BestHTTP;
using UnityEngine;
using UnityEngine.UI;
using com.absolute.system;
using System;

public class AsyncDaubberImage : MonoBehaviour
{
	public delegate void OnDownloadComplete(HTTPRequest request);
	/// <summary>
	/// Raised once per finished request for all live instances; handlers ignore requests that are
	/// not theirs.
	/// </summary>
	public static event OnDownloadComplete DownloadCompleteEvent;

	public delegate void OnDownloadError(HTTPRequest request);
	public static event OnDownloadComplete DownloadErrorEvent;

	public delegate void OnDownloadStarted(int daubIndex);
	/// <summary>
	/// Carries the index of a newly started download so that idle instances on that index can join
	/// it.
	/// </summary>
	public static event OnDownloadStarted DownloadStartedEvent;

	/// <summary>
	/// Shared across instances so a running download for an index is reused rather than started
	/// again; entries are removed when the download ends.
	/// </summary>
	private static Dictionary<int, HTTPRequest> _downloadRequests = new Dictionary<int, HTTPRequest>();



	private HTTPRequest _currentDownloadRequest;

	private Action<bool> _onComplete;

	private int _daubberIndex;
	private string _bundleName;
	private string _assetName;

	private Material _undownloadedMaterial;

	[SerializeField]
	private Image _daubImage;

	public int groupIndex
	{
		get { return _daubberIndex; }
	}

	public int localGroupIndex
	{
		get { return _daubberIndex % 1; }
	}

	void Awake()
	{
		// Subscribed for the component's lifetime; the completion and error handlers are attached
		// only while a download is pending.
		DownloadStartedEvent += onDownloadStarted;
	}

	void OnDestroy()
	{
		// Handlers left on the static events would keep calling into this destroyed component.
		DownloadStartedEvent -= onDownloadStarted;
		DownloadCompleteEvent -= onDownloadComplete;
		DownloadErrorEvent -= onDownloadError;

		_onComplete = null;
	}

	public void Execute(int daubberIndex_, Action<bool> onComplete_ = null)
	{
		// Must run before the index changes, since it stops the tween by a name built from the
		// current index.
		resetDownload();

		_daubberIndex = daubberIndex_;
		_onComplete = onComplete_;

		if(_daubImage == null)
		{
			_daubImage = GetComponent<Image>();
		}

        if (MainGame.instance.contentContext.daubGroups.ContainsKey(groupIndex))
        {
            bindUI(MainGame.instance.contentContext.daubGroups [groupIndex]);
            finish(true);
        }
        else
        {
            DaubContext daubContext = null;

			// An index beyond the daubber list gets no context and is handled as missing content.
			if(_daubberIndex < DownloadManager.instance.daubbers.Count)
			{
				daubContext = DownloadManager.instance.daubbers[_daubberIndex];
			}

			if(daubContext == null || daubContext.missingDownload)
            {
				_undownloadedMaterial = new Material(MainGame.instance.contentContext.undownloadedMaterial);
				bindUI(MainGame.instance.contentContext.undownloadedSprite, _undownloadedMaterial, Color.white);

                // This instance waits on the download that another instance already started for
                // the index.
                if(_downloadRequests.ContainsKey(_daubberIndex))
                {
                    _currentDownloadRequest = _downloadRequests[_daubberIndex];
                }
                else
                {
					// If there is nothing to download or not enough disk space, the caller hears
					// failure and the placeholder stays.
					if(daubContext == null || !CacheManager.instance.hasMinimumRequiredDiskSpace)
					{
						finish(false);
						return;
					}

					int daubberIndex = _daubberIndex;
					// Assigned from the call's result so that the callbacks, which run later,
					// report this exact request.
					HTTPRequest request = null;
					request = _currentDownloadRequest = CacheManager.instance.downloadDaub(daubContext.downloadableDaubContext, () => {
						// Reports the request made here, and frees its index, even if this image has
						// since moved on to another index.
						_downloadRequests.Remove(daubberIndex);
						if(DownloadCompleteEvent != null)
							DownloadCompleteEvent(request);

					}, () => {
						_downloadRequests.Remove(daubberIndex);
						if(DownloadErrorEvent != null)
                        	DownloadErrorEvent(request);
					});
                    // Stored before DownloadStartedEvent fires, so instances that rerun Execute
                    // from it find the request and do not start another.
                    _downloadRequests.Add(_daubberIndex, _currentDownloadRequest);

                    if(DownloadStartedEvent != null)
                        DownloadStartedEvent(_daubberIndex);
				}

                // Removed again by resetDownload, which Execute and both handlers call, so at most
                // one subscription exists.
                DownloadCompleteEvent += onDownloadComplete;
                DownloadErrorEvent += onDownloadError;

				// Fills the placeholder from its current _FillAmount to 0.5 in 0.5 seconds, easing
				// out. It is named per index, such as "downloadFill12", so resetDownload can stop
				// it.
				LeanTween.ValueTo(gameObject, _daubImage.material.GetFloat("_FillAmount"), 0.5f, 0.5f, 0f).setOnUpdate((float value) => {
					setDownloadProgress(value);
				})
				.setName("downloadFill" + _daubberIndex)
				.setEase(LeanTweenType.easeOutQuad);
            }
			else
			{
				loadDaub();
			}
		}
	}

    private void resetDownload()
	{
		// The material copy belongs to this instance, so it is destroyed here and the image is set
		// back to no custom material.
		if(_undownloadedMaterial != null)
		{
			Destroy(_undownloadedMaterial);
			_daubImage.material = null;
		}

		DownloadCompleteEvent -= onDownloadComplete;
		DownloadErrorEvent -= onDownloadError;

		LeanTween.StopByName(gameObject, "downloadFill" + _daubberIndex);
    }

    private void onDownloadStarted(int daubIndex)
    {
        if(_daubberIndex != daubIndex) return;

		// The starting instance already holds the request; only idle instances rerun Execute,
		// which finds the request in the table.
		if(_currentDownloadRequest == null)
		{
			Execute(_daubberIndex, _onComplete);
		}
    }

    private void onDownloadComplete(HTTPRequest request)
    {
		if(_currentDownloadRequest != request) return;

		// loadDaub ends in finish, so success is reported from there.
		loadDaub();
		resetDownload();
		_currentDownloadRequest = null;

        if(_downloadRequests.ContainsKey(_daubberIndex))
        {
            _downloadRequests.Remove(_daubberIndex);
        }
    }

    private void onDownloadError(HTTPRequest request)
    {
		if(_currentDownloadRequest != request) return;

		// Zeroes the fill on the placeholder material before resetDownload destroys it.
		setDownloadProgress(0f);
		finish(false);
		resetDownload();
		_currentDownloadRequest = null;


        if(_downloadRequests.ContainsKey(_daubberIndex))
        {
            _downloadRequests.Remove(_daubberIndex);
        }
    }

    private void setDownloadProgress(float amount)
    {
		_daubImage.material.SetFloat("_FillAmount", amount);
    }
    private void loadDaub()
    {
		// The index must be inside DownloadManager's daubber list.
		DaubContext daubContext = DownloadManager.instance.daubbers[_daubberIndex];

		if(daubContext.isDownloadedContent)
		{
			asyncLoadDaubBundle(daubContext.downloadableDaubContext);
		}
		else
		{
			// Runs on MainGame, so the load outlives this object; bindUI ignores the result if
			// this object was destroyed.
			MainGame.instance.StartCoroutine(asyncLoadDaub());
		}
    }

	private void asyncLoadDaubBundle(DownloadableDaubContext downloadableDaubContext)
	{
		// The bundle and the asset are both named by the file name and looked up in the cache
		// directory.
		AssetBundleManager.instance.loadBundleAsset<DaubGroup>(downloadableDaubContext.fileName, CacheManager.instance.cacheDirectoryPath, downloadableDaubContext.fileName, (daubGroup) => {

			if(daubGroup != null)
			{
				// Another load may have cached this group already, and Dictionary.Add throws on
				// duplicates.
				if(!MainGame.instance.contentContext.daubGroups.ContainsKey(groupIndex))
				{
					MainGame.instance.contentContext.daubGroups.Add(groupIndex, daubGroup);
				}

				bindUI(daubGroup);
			}

			finish(daubGroup != null);
		});
	}

	private IEnumerator asyncLoadDaub ()
	{
		// For index 5 this reads "Content/Daubs/Daub5".
		ResourceRequest loadRequest = Resources.LoadAsync<DaubGroup>(string.Format("Content/Daubs/Daub{0}", groupIndex));
		yield return loadRequest;

		bool loaded = false;

		// Checked again after the wait because the group may have been cached meanwhile; in that
		// case the cached group is used instead of the loaded one.
		if (MainGame.instance.contentContext.daubGroups.ContainsKey(groupIndex))
		{
			bindUI(MainGame.instance.contentContext.daubGroups [groupIndex]);
			loaded = true;
		}
		else if (loadRequest.asset != null)
		{
			DaubGroup loadedGroup = loadRequest.asset as DaubGroup;

			if (loadedGroup != null)
			{
				MainGame.instance.contentContext.daubGroups.Add(groupIndex, loadedGroup);
				bindUI(loadedGroup);
				loaded = true;
			}
		}

		finish(loaded);
	}

	private void bindUI(Sprite daubSprite, Material material = null, Color? color = null)
	{
		// A destroyed component compares equal to null in Unity, so late results are dropped.
		if(this == null) return;

		if(daubSprite != null)
		{
			_daubImage.sprite = daubSprite;
		}

		// Null arguments leave that part of the image unchanged.
		if(material != null) 
		{
			_daubImage.material = material;
		}

		if(color != null && color.HasValue)
		{
			_daubImage.color = color.Value;
		}
	}

	private void bindUI(DaubGroup daubGroup)
	{
		if (daubGroup != null && daubGroup.sprite != null)
		{
			bindUI(daubGroup.sprite);
		}
	}

	/// <summary>
	/// Without a callback, the result is simply dropped.
	/// </summary>
	private void finish(bool success_)
	{
		if(_onComplete != null)
		{
			_onComplete(success_);
		}
	}
}
