/*
 * Drives one location card in a horizontally scrolling lobby list. init stores the
 * LocationContext, works out the card's own normalized scroll position and then binds the UI.
 * bindUI rebuilds the card from that context: lock state, stamp, frame colors, download notice,
 * textures and banner. The card rescales itself on each scroll change by comparing the live scroll
 * position with its own. It rebinds when the user's level changes, when an expiring banner runs
 * out and when CardSelect calls back. A tap either scrolls the list to this card or acts on it.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using com.absolute.data;
using com.absolute.system;

public class LocationDisplayItem: MonoBehaviour
{
	[SerializeField] private GameObject lockIcon;
	[SerializeField] private GameObject lockNotif;
	[SerializeField] private GameObject previewLoadingSpinner;
	[SerializeField] private GameObject banner;
	[SerializeField] private GameObject downloadNotif;
	[SerializeField] private Image _pawStamp;
	[SerializeField] private TMP_Text lockNotifText;
	[SerializeField] private TMP_Text bannerText;
	[SerializeField] private TMP_Text levelRequirementText;
	[SerializeField] private Image backgroundImage;
	[SerializeField] private Image frameImage;
	[SerializeField] private Image titleImage;
	[SerializeField] private TMP_Text locationNameText;
	[SerializeField] private TMP_Text updateText;
	/// <summary>
	/// Replaced in Awake by a per-card copy, so the SetColor calls in bindUI tint only this card's
	/// frame.
	/// </summary>
	[SerializeField] private Material _gradientMaterial;
	/// <summary>
	/// Disabled at the start of every bindUI and enabled again only for a banner whose expiry has
	/// not yet passed.
	/// </summary>
	[SerializeField] private UpdateComponent _expireTimerUpdate;
	[SerializeField] private LocationContext _locationContext;
	[SerializeField] private StampProgressDisplay _stampProgressDisplay;

	[SerializeField] private ScrollRect scrollRectContainer;
	[SerializeField] private ScrollRectSnap snapScript;

	/// <summary>
	/// Normalized horizontal scroll position at which this card is centred, set in init from its
	/// display index and compared with the live position in horizonScale.
	/// </summary>
	private float _myHorizPos = 0;

	/// <summary>
	/// Guards subscribeToEvents so repeated init calls attach each handler once, and OnDestroy
	/// removes them only if they were attached.
	/// </summary>
	private bool _subscribedToEvents = false;
	/// <summary>
	/// True from the moment the lock notice appears until its fade-out completes, so taps during
	/// the animation don't restart it.
	/// </summary>
	private bool _notifShowing = false;

	public LocationContext locationContext
	{
		get { return _locationContext; }
	}

	/// <summary>
	/// Scale peaks when the scroll position equals _myHorizPos and shrinks linearly with distance,
	/// floored at .6 before the 1.2 multiplier. With 5 locations, centred gives 5 * (.2 - 0) = 1,
	/// so 1.2; a distance of .1 gives 5 * .1 = .5, raised to .6, so .72.
	/// </summary>
	public float horizonScale
	{
		get
		{ 
			int length = DownloadManager.instance.locations.Count;
			float currentPos = scrollRectContainer.horizontalNormalizedPosition;

			return Mathf.Max(.6f, length * ((1f / length) - Mathf.Abs(currentPos - _myHorizPos))) * 1.2f;
		}
	}

	//---------------------------------------
	// MonoBehaviour Functions
	//---------------------------------------
	private void Awake()
	{
		// new Material copies the serialized asset; without the copy, every card sharing it would
		// show the last bound card's frame colors.
		_gradientMaterial = new Material(_gradientMaterial);
		frameImage.material = _gradientMaterial;
	}

	private void OnDestroy()
	{
		// Detaches from the UserInfo singleton and the scroll rect, which can outlive this card,
		// so they stop calling into a destroyed object.
		subscribeToEvents(false);
	}

	//---------------------------------------
	// Events
	//---------------------------------------
	private void subscribeToEvents(bool subscribe)
	{
		if (_subscribedToEvents == subscribe)
		{
			return;
		}

		_subscribedToEvents = subscribe;

		if (subscribe)
		{
			if (UserInfo.instance != null)
			{
				UserInfo.instance.UserInfoUpdatedEvent += onUserInfoUpdated;
			}

			if (scrollRectContainer != null)
			{
				scrollRectContainer.onValueChanged.AddListener(onScrollRectValueChanged);
			}
		}
		else
		{
			if (UserInfo.instance != null)
			{
				UserInfo.instance.UserInfoUpdatedEvent -= onUserInfoUpdated;
			}

			if (scrollRectContainer != null)
			{
				scrollRectContainer.onValueChanged.RemoveListener(onScrollRectValueChanged);
			}
		}
	}

	/// <summary>
	/// Only a full refresh or a level change rebinds; other kinds of update leave the card as it
	/// is.
	/// </summary>
	private void onUserInfoUpdated(UserInfo.UserInfoData data)
	{
		switch (data)
		{
			case UserInfo.UserInfoData.ALL:
			case UserInfo.UserInfoData.LEVEL:
				bindUI();
				break;
		}
	}

	/// <summary>
	/// Rebuilds the banner from the context's base text each time instead of appending to the
	/// label, so the countdown line never piles up. Once the expiry has passed, bindUI turns the
	/// timer off and shows the event-ended line instead.
	/// </summary>
	public void onExpireTimerUpdate()
	{
		bannerText.text = _locationContext.bannerText;

		if (!string.IsNullOrEmpty(_locationContext.bannerText))
		{
			bannerText.text += string.Format("\n<color=#FF5858>Time Left:</color> <color=white>{0}</color>", Utils.convertTimerString(_locationContext.downloadableLocationContext.expirationDateTime.Value));
		}
		else
		{
			bannerText.text = string.Format("<color=#FF5858>Time Left:</color> <color=white>{0}</color>", Utils.convertTimerString(_locationContext.downloadableLocationContext.expirationDateTime.Value));
		}

		_locationContext.currentBannerText = bannerText.text;

		if (_locationContext.downloadableLocationContext.isExpired)
		{
			bindUI();
		}
	}

	//---------------------------------------
	// Init
	//---------------------------------------	
	public void init(LocationContext context)
	{
		gameObject.SetActive(true);

		subscribeToEvents(true);

		// Must be set before the position calculation and bindUI below, since both read it.
		_locationContext = context;
		// Spreads display indexes evenly over 0..1: with 5 locations, index 2 sits at 1/4 * 2 =
		// .5.
		_myHorizPos = (1f / (DownloadManager.instance.locations.Count - 1)) * _locationContext.currentDisplayIndex;
		// Applies the scale at once instead of waiting for the first scroll event; the zero
		// argument is ignored by the handler.
		onScrollRectValueChanged(Vector3.zero);

		bindUI();
		
		if (_stampProgressDisplay != null)
		{
			_stampProgressDisplay.init(_locationContext);
		}
	}
	
	private void bindUI()
	{
		// Stamp progress is looked up by the location's numeric value minus one.
		StampProgressContext stampCont = UserInfo.instance.Stamps.getOrCreateContextByLocationIndex((int)_locationContext.location - 1);

		if (stampCont.done)
		{
			_pawStamp.color = _locationContext.frameColor;
			_pawStamp.gameObject.SetActive(true);
		}
		else
		{
			_pawStamp.gameObject.SetActive(false);
		}

		// Defaults that the branches below may override: the name label is shown instead of the
		// title image, and the expiry timer stays off until an unexpired banner turns it on.
		titleImage.gameObject.SetActive(false);
		locationNameText.gameObject.SetActive(true);
		_expireTimerUpdate.enabled = false;

		// name here is the GameObject's own name, so the hierarchy shows the location, and the
		// label below reads it back.
		name = _locationContext.name;

		if (locationNameText != null)
		{
			locationNameText.text = name;
		}

		if (frameImage != null)
		{
			frameImage.material.SetColor("_Color2", _locationContext.frameColor);
			frameImage.material.SetColor("_Color", _locationContext.frameBottomColor);
		}

		// Applies the grey tint for locked cards before any texture arrives; the preview callback
		// keeps that tint by whitening only unlocked cards.
		lockLevel(_locationContext.isLocked);

		if (_locationContext.isDownloadedLevel && _locationContext.downloadableLocationContext != null)
		{
			if (!_locationContext.isDownloaded)
			{
				//If the level has been updated, but not downloaded
				if (_locationContext.downloadableLocationContext.updated && !string.IsNullOrEmpty(_locationContext.downloadableLocationContext.updateText))
				{
					updateText.gameObject.SetActive(true);
					updateText.text = _locationContext.downloadableLocationContext.updateText;
				}
				else
				{
					updateText.gameObject.SetActive(false);
				}

				//If not locked, show the download notif
				downloadNotif.SetActive(!_locationContext.isLocked);
			}
			else
			{
				downloadNotif.SetActive(false);
			}

			// The title texture, when delivered, replaces the plain name label.
			CacheManager.instance.getLevelTitleTexture(_locationContext.downloadableLocationContext, (Texture2D titleTex) =>
			{
				locationNameText.gameObject.SetActive(false);

				titleImage.sprite = Utils.spriteFromTexture(titleTex);
				titleImage.gameObject.SetActive(true);
			});

			CacheManager.instance.getLevelPreviewTexture(_locationContext.downloadableLocationContext, (Texture2D previewTex) =>
			{
				if (!_locationContext.isLocked)
				{
					backgroundImage.color = Color.white;
				}
				previewLoadingSpinner.SetActive(false);
				
				backgroundImage.sprite = Utils.spriteFromTexture(previewTex);
			});

			//Setup banners
			if (_locationContext.hasBanner)
			{
				bannerText.text = _locationContext.bannerText;

				//If the banner had an expiration date, prepare it
				if (_locationContext.downloadableLocationContext.expiration != -1)
				{
					//If it's expired
					if (_locationContext.downloadableLocationContext.isExpired)
					{
						if (!string.IsNullOrEmpty(_locationContext.bannerText))
						{
							bannerText.text += "\n<color=#FF5858><size=-15>Event Ended! Last Chance! (:</size></color>";
						}
						else
						{
							bannerText.text = "<color=#FF5858><size=-15>Event Ended! Last Chance! (:</size></color>";
						}
					}
					else
					{
						//Enable the expire countdown timer
						_expireTimerUpdate.enabled = true;
					}
				}

				_locationContext.currentBannerText = bannerText.text;

				banner.SetActive(true);
			}
			else
			{
				banner.SetActive(false);
			}
		}
		else
		{
			// Built-in locations have nothing to load, so the spinner, download notice and banner
			// are hidden at once and the context's own background is used.
			backgroundImage.sprite = _locationContext.background;
			previewLoadingSpinner.SetActive(false);
			downloadNotif.SetActive(false);
			banner.SetActive(false);
		}
	}
	
	private void lockLevel(bool shouldLock)
	{
		lockIcon.SetActive(shouldLock);
		levelRequirementText.text = string.Format("Level {0}", _locationContext.unlockLevel);
		backgroundImage.color = shouldLock ? new Color(.5f, .5f, .5f, 1) : Color.white;
	}
	
	private void showLockedLevelNotif()
	{
		if (_notifShowing)
		{
			return;
		}

		lockNotifText.text = string.Format("- UNLOCKS AT -\n<color=white><size=+30><b>level {0}</b></color>", _locationContext.unlockLevel);
		lockNotif.SetActive(true);
		_notifShowing = true;

		// Fades in and bounces the scale in from (2, .5, 1) over .5. The later fade to 0 is passed
		// 3 as its extra argument; its completion clears _notifShowing and hides the notice, and
		// it is the only place the flag is reset.
		LeanTween.FadeTo(lockNotif, 1, .5f);
		LeanTween.ScaleFrom(lockNotif, new Vector3(2, .5f, 1), .5f).setEase(LeanTweenType.easeOutBack);
		
		LeanTween.FadeTo(lockNotif, 0, .5f, 3).setOnComplete(() =>
		{
			_notifShowing = false;
			lockNotif.SetActive(false);
		});
	}
	
	//---------------------------------------
	// Events
	//---------------------------------------
	private void onScrollRectValueChanged(Vector2 change)
	{
		// Scaling waits until the lobby has finished its first show and stops while it is hidden.
		// The change argument is ignored because horizonScale reads the scroll position directly.
		if (!MainLobby.instance.initialShowFinished || !MainLobby.instance.showing)
		{
			return;
		}

		transform.localScale = Vector3.one * horizonScale;
	}

	public void onClick()
	{
		// A first tap on an off-centre card only scrolls it into place; the action runs on a tap
		// while the card is the snapped index.
		if (snapScript.currentIndex != _locationContext.currentDisplayIndex)
		{
			snapScript.scrollToIndex(_locationContext.currentDisplayIndex);
		}
		else
		{
			if (_locationContext.isLocked)
			{
				SoundManager.instance.playSound(SoundManager.Sound.POP);
				showLockedLevelNotif();
			}
			else
			{
				SoundManager.instance.playSound (SoundManager.Sound.CLICK3);

				// bindUI is passed as the callback so the card refreshes when the selection screen
				// calls back.
				CardSelect.open(_locationContext, bindUI);
			}
		}
	}
}
