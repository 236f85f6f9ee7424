/*
 * Shows the sprite of an avatar group, chosen by index, on a UI Image. It first uses an
 * AvatarGroup already cached in the content context. When the content is marked missing, it shows
 * a placeholder sprite with its own copy of a fill material and starts, or joins, a download
 * through CacheManager. Once the file arrives, it loads the group from the downloaded bundle or,
 * for built-in content, from Resources. All instances share one request per index through a static
 * table and three static events, and each instance reacts only to the request it holds.
 */
using System.Collections;
using System.Collections.Generic;
using BestHTTP;
using UnityEngine;
using UnityEngine.UI;
using com.absolute.system;
using System;

public class AsyncAvatarImage : MonoBehaviour
{
	public delegate void OnDownloadComplete(HTTPRequest request);
	/// <summary>
	/// Static, so raising it reaches every live instance; each handler compares the request with
	/// its own before acting.
	/// </summary>
	public static event OnDownloadComplete DownloadCompleteEvent;

	public delegate void OnDownloadError(HTTPRequest request);
	public static event OnDownloadComplete DownloadErrorEvent;

	public delegate void OnDownloadStarted(int avatarIndex);
	/// <summary>
	/// Lets other instances showing the same index adopt a download that another instance has just
	/// started.
	/// </summary>
	public static event OnDownloadStarted DownloadStartedEvent;

	private HTTPRequest _currentDownloadRequest;

	private Action<bool> _onComplete;

	private int _avatarIndex;
	private string _bundleName;
	private string _assetName;

	private Material _undownloadedMaterial;

	public Image avatarImage
	{
		get {return _avatarImage;}
	}

	[SerializeField]
	private Image _avatarImage;

	[SerializeField] 
	private Image _containerImage;

	[SerializeField]
	private Image _lockImage;

	public int groupIndex
	{
		get { return _avatarIndex; }
	}

	public int localGroupIndex
	{
		get { return _avatarIndex % 1; }
	}

	/// <summary>
	/// One request per index across all instances, added when a download starts and removed when it
	/// ends.
	/// </summary>
	static Dictionary<int, HTTPRequest> _downloadRequests = new Dictionary<int, HTTPRequest>();

	void Awake()
	{
		// Held for the object's whole life, unlike the complete and error handlers, which are
		// attached only while a download is awaited.
		DownloadStartedEvent += onDownloadStarted;
	}

	void OnDestroy()
	{
		// The events are static and would otherwise keep calling this destroyed component.
		DownloadStartedEvent -= onDownloadStarted;
		DownloadCompleteEvent -= onDownloadComplete;
		DownloadErrorEvent -= onDownloadError;

		_onComplete = null;
	}

	/// <summary>
	/// Execute calls this before changing the index, so the tween it stops is the one named with
	/// the old index.
	/// </summary>
	private void resetDownload()
	{
		if(_undownloadedMaterial != null)
		{
			Destroy(_undownloadedMaterial);
			_avatarImage.material = null;
		}

		// Removing a handler that is not subscribed does nothing, so this can run at any time, and
		// it keeps Execute from subscribing twice.
		DownloadCompleteEvent -= onDownloadComplete;
		DownloadErrorEvent -= onDownloadError;

		LeanTween.StopByName(gameObject, "downloadFill" + _avatarIndex);
	}

	private void onDownloadStarted(int avatarIndex)
	{
		if(_avatarIndex != avatarIndex) return;

		// The instance that started the download already holds the request, so only waiting
		// instances rerun Execute, which now finds the request in the table.
		if(_currentDownloadRequest == null)
		{
			Execute(_avatarIndex, _onComplete);
		}
	}

	private void onDownloadComplete(HTTPRequest request)
	{
		if(_currentDownloadRequest != request) return;

		// finish is reached through the load that follows, not here.
		loadAvatar();
		resetDownload();
		_currentDownloadRequest = null;

		if(_downloadRequests.ContainsKey(_avatarIndex))
		{
			_downloadRequests.Remove(_avatarIndex);
		}
	}

	private void onDownloadError(HTTPRequest request)
	{
		if(_currentDownloadRequest != request) return;

		// Runs while the placeholder material is still on the image, before resetDownload destroys
		// it.
		setDownloadProgress(0f);
		finish(false);
		resetDownload();
		_currentDownloadRequest = null;

		if(_downloadRequests.ContainsKey(_avatarIndex))
		{
			_downloadRequests.Remove(_avatarIndex);
		}
	}

	private void setDownloadProgress(float amount)
	{
		_avatarImage.material.SetFloat("_FillAmount", amount);
	}


	private void loadAvatar()
	{
		// Assumes the index is within DownloadManager's avatar list.
		AvatarContext avatarContext = DownloadManager.instance.avatars[_avatarIndex];

		if(avatarContext.isDownloadedContent)
		{
			asyncLoadAvatarBundle(avatarContext.downloadableAvatarContext);
		}
		else
		{
			// Started on MainGame, so the load carries on if this object is disabled or destroyed;
			// bindUI then does nothing.
			MainGame.instance.StartCoroutine(asyncLoadAvatar());
		}
	}

	public void Execute(int avatarIndex_, Action<bool> onComplete_ = null)
	{
		resetDownload();

		_avatarIndex = avatarIndex_;
		_onComplete = onComplete_;

		if(_avatarImage == null)
		{
			_avatarImage = GetComponent<Image>();
		}

		if (MainGame.instance.contentContext.avatarGroups.ContainsKey(groupIndex))
		{
			bindUI(MainGame.instance.contentContext.avatarGroups [groupIndex]);
			finish(true);
		}
		else
		{
			AvatarContext avatarContext = null;

			// An index past the end of the list leaves no context and is treated as missing
			// content.
			if(_avatarIndex < DownloadManager.instance.avatars.Count)
			{
				avatarContext = DownloadManager.instance.avatars[_avatarIndex];
			}

			if(avatarContext == null || avatarContext.missingDownload)
			{
				_undownloadedMaterial = new Material(MainGame.instance.contentContext.undownloadedMaterial);
				bindUI(MainGame.instance.contentContext.undownloadedSprite, _undownloadedMaterial, Color.white);

				// Another instance is already downloading this index, so this one waits on that
				// request instead of starting a second one.
				if(_downloadRequests.ContainsKey(_avatarIndex))
				{
					_currentDownloadRequest = _downloadRequests[_avatarIndex];
				}
				else
				{
					// With no context to download, or too little disk space, the placeholder stays
					// and the caller is told the load failed.
					if(avatarContext == null || !CacheManager.instance.hasMinimumRequiredDiskSpace)
					{
						finish(false);
						return;
					}

					int avatarIndex = _avatarIndex;
					// Declared before the call so that the two callbacks, which run later, read
					// the request this call returns.
					HTTPRequest request = null;
					request = _currentDownloadRequest = CacheManager.instance.downloadAvatar(avatarContext.downloadableAvatarContext, () => {
						// Reports the request made here, and frees its index, even if this image has
						// since moved on to another index.
						_downloadRequests.Remove(avatarIndex);
						if(DownloadCompleteEvent != null)
							DownloadCompleteEvent(request);

					}, () => {
						_downloadRequests.Remove(avatarIndex);
						if(DownloadErrorEvent != null)
							DownloadErrorEvent(request);
					});
					// Added before DownloadStartedEvent is raised, so instances that rerun Execute
					// from that event join this request instead of starting their own.
					_downloadRequests.Add(_avatarIndex, _currentDownloadRequest);

					if(DownloadStartedEvent != null)
						DownloadStartedEvent(_avatarIndex);
				}

				DownloadCompleteEvent += onDownloadComplete;
				DownloadErrorEvent += onDownloadError;

				// Tweens _FillAmount from its current value to 0.5 over half a second with an
				// ease-out. The name, such as "downloadFill7" for index 7, lets resetDownload stop
				// it.
				LeanTween.ValueTo(gameObject, _avatarImage.material.GetFloat("_FillAmount"), 0.5f, 0.5f, 0f).setOnUpdate((float value) => {
					setDownloadProgress(value);
				})
				.setName("downloadFill" + _avatarIndex)
				.setEase(LeanTweenType.easeOutQuad);
			}
			else
			{
				loadAvatar();
			}
		}
	}

	private void asyncLoadAvatarBundle(DownloadableAvatarContext downloadableAvatarContext)
	{
		// The bundle and the asset inside it are both named by the file name and read from the
		// cache directory.
		AssetBundleManager.instance.loadBundleAsset<AvatarGroup>(downloadableAvatarContext.fileName, CacheManager.instance.cacheDirectoryPath, downloadableAvatarContext.fileName, (avatarGroup) => {

			if(avatarGroup != null)
			{
				// Another load may have cached this group first, and Dictionary.Add would throw on
				// the duplicate.
				if(!MainGame.instance.contentContext.avatarGroups.ContainsKey(groupIndex))
				{
					MainGame.instance.contentContext.avatarGroups.Add(groupIndex, avatarGroup);
				}

				bindUI(avatarGroup);
			}

			finish(avatarGroup != null);
		});
	}

	private IEnumerator asyncLoadAvatar ()
	{
		// For index 3 this loads "Content/Avatars/Avatar3".
		ResourceRequest request = Resources.LoadAsync<AvatarGroup>(string.Format("Content/Avatars/Avatar{0}", groupIndex));
		yield return request;

		bool success = false;

		// Checked after the wait because another instance may have cached the group meanwhile; the
		// cached group wins and the loaded asset is dropped.
		if (MainGame.instance.contentContext.avatarGroups.ContainsKey(groupIndex))
		{
			bindUI(MainGame.instance.contentContext.avatarGroups [groupIndex]);
			success = true;
		}
		else if (request.asset != null)
		{
			AvatarGroup avatarGroup = request.asset as AvatarGroup;

			if (avatarGroup != null)
			{
				MainGame.instance.contentContext.avatarGroups.Add(groupIndex, avatarGroup);
				bindUI(avatarGroup);
				success = true;
			}
		}

		finish(success);
	}

	private void bindUI(Sprite avatarSprite, Material material = null, Color? color = null)
	{
		// Unity reports a destroyed component as null, so late callbacks stop here.
		if(this == null) return;

		// Arguments left null keep the image's current sprite, material or colour.
		if(avatarSprite != null)
		{
			_avatarImage.sprite = avatarSprite;
		}

		if(material != null)
		{
			_avatarImage.material = material;
		}

		if(color != null && color.HasValue)
		{
			_avatarImage.color = color.Value;
		}
	}

	private void bindUI(AvatarGroup avatarGroup)
	{
		if (avatarGroup != null && avatarGroup.sprite != null)
		{
			bindUI(avatarGroup.sprite);
		}
	}

	private void finish(bool success_)
	{
		if(_onComplete != null)
		{
			_onComplete(success_);
		}
	}
}
