/*
 * Runs the card-selection popup for a bingo location. A maintainer opens it through the static
 * open, which first routes a location that is not yet on disk through a download popup; the open
 * callback initialises the bet panels, frame and arrows in order. Players switch locations with
 * the arrows through incrementLocation, or by dragging, where onDragStart, the per-frame drag and
 * onDragEnd share the _dragStartPos, _xDistance, _lastDragDirection and _pendingLocation fields.
 * The _animating flag gates close, play, arrows and drags while tweens run. Closing schedules a
 * named, cancellable timer that unloads the location's stamp and postcard bundles.
 */
using System;
using com.absolute.data;
using com.absolute.system;
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using Firebase.Analytics;
using Vector2 = UnityEngine.Vector2;
using Vector3 = UnityEngine.Vector3;
using Color = UnityEngine.Color;

public class CardSelect : Popup
{
	[SerializeField] private GameObject playButton;
	[SerializeField] private GameObject closeButton;
	[SerializeField] private GameObject leftArrow;
	[SerializeField] private GameObject rightArrow;
	[SerializeField] private GameObject banner;
	[SerializeField] private Image _pawStamp;
	[SerializeField] private GameObject _helpButton;
	[SerializeField] private Transform _step1Ftux;
	[SerializeField] private Transform _step2Ftux;
	[SerializeField] private Image frame;
	[SerializeField] private Image backgroundImage;
	[SerializeField] private Image nextBackgroundImage;
	[SerializeField] private Image titleImage;
	[SerializeField] private Material frameGradientMaterial;
	[SerializeField] private RectTransform background;
	[SerializeField] private RectTransform backgroundMask;
	[SerializeField] private RectTransform dragReferenceRect;
	[SerializeField] private CanvasGroup canvasGroup;
	[SerializeField] private CanvasGroup frameCanvasGroup;
	[SerializeField] private CanvasGroup contentCanvasGroup;
	[SerializeField] private CanvasGroup arrowCanvasGroup;
	[SerializeField] private GridLayoutGroup panelGrid;
	[SerializeField] private TMP_Text titleText;
	[SerializeField] private TMP_Text playText;
	[SerializeField] private TMP_Text bannerText;
	[SerializeField] private StampProgressDisplay stampProgress;
	[SerializeField] private StampProgressDisplay stampProgressButton;
	[SerializeField] private CardSelectPanel cardSelectPanel;
	[SerializeField] private TicketBetPanel ticketBetPanel;

	/// <summary>
	/// The location whose panels and frame are bound; init replaces it, and the drag code swaps it
	/// only when a drag is committed in onDragEnd.
	/// </summary>
	private LocationContext _currentLocation;
	/// <summary>
	/// Neighbour chosen when a drag first passes the dead zone; onDragEnd hands it to init if the
	/// drag is committed.
	/// </summary>
	private LocationContext _pendingLocation;
	private Vector2 _dragStartPos;
	/// <summary>
	/// -1 while the finger moves right, toward the previous location, and +1 while it moves left; a
	/// change of sign forces the neighbour backgrounds to be reloaded.
	/// </summary>
	private int _lastDragDirection;
	private float _xDistance;
	private float _dragStartTime;

	/// <summary>
	/// Horizontal drag distance that commits a location change and is also the point where the
	/// panels scale to zero: 1104 is half the 2208 background width, so on a wide screen with scale
	/// 1.2 it becomes 1324.8.
	/// </summary>
	private float _requiredDistance;
	/// <summary>
	/// True once a drag has passed the 3-unit dead zone and the backgrounds have been swapped for
	/// it; _dragStarted only records that the pointer is down.
	/// </summary>
	private bool _dragging;
	/// <summary>
	/// Set while any blocking tween runs; close, play, arrows and drags return early while it is
	/// true.
	/// </summary>
	private bool _animating;
	private bool _subscribedToEvents;
	private bool _playing;
	private bool _initialized;
	private bool _dragStarted;

	private void Start()
	{
		// Copies the material so the per-location colours set in bindFrameUI change only this
		// frame and not the shared asset.
		frameGradientMaterial = new Material(frameGradientMaterial);
		frame.material = frameGradientMaterial;
		
		subscribeToEvents(true);	
			
		// Wide screens scale the drag threshold and both background images by the same factor, so
		// a drag of half the visible background still commits.
		_requiredDistance = 1104.0f;		
		if (Utils.isWideScreen) 
		{
			float deltaScale = Utils.scaleDeltaUnclamped;
			_requiredDistance *= deltaScale;
			backgroundImage.transform.localScale *= deltaScale;
			nextBackgroundImage.transform.localScale *= deltaScale;
		}
	}

	private void OnDestroy()
	{
		subscribeToEvents(false);
	}

	public override void reset()
	{
		_initialized = false;
		_playing = false;
		// Hides the base popup's own group; init sets it back to 1 when the intro starts. The
		// inner groups are restored to fully visible.
		_canvasGroup.alpha = 0.0f;
		this.canvasGroup.alpha = 1.0f;
		this.contentCanvasGroup.alpha = 1.0f;
		this.frameCanvasGroup.alpha = 1.0f;
		// Every element that animateContent scales in starts at zero, and _initialized is cleared
		// so the next init replays the intro.
		this.cardSelectPanel.transform.localScale = Vector3.zero;
		this.ticketBetPanel.transform.localScale = Vector3.zero;
		this.closeButton.transform.localScale = Vector3.zero;
		this.playButton.transform.localScale = Vector3.zero;
		this.stampProgressButton.transform.localScale = Vector3.zero;
		this.nextBackgroundImage.gameObject.SetActive(true);
		this.stampProgress.gameObject.SetActive(true);
		ticketBetPanel.reset();
		base.reset();
	}

	private void subscribeToEvents(bool subscribe)
	{
		// Makes repeated calls harmless, so Start and OnDestroy can each call it without adding or
		// removing a handler twice.
		if (_subscribedToEvents == subscribe)
		{
			return;
		}

		_subscribedToEvents = subscribe;

		if (subscribe)
		{
			if (UserInfo.instance != null)
			{
				// User info, ticket bet and card count changes all funnel into onTicketBetChanged,
				// which rebuilds the play label's cost.
				UserInfo.instance.UserInfoUpdatedEvent += onUserInfoUpdated;
			}

			if (ticketBetPanel != null)
			{
				ticketBetPanel.BetChangedEvent += onTicketBetChanged;
			}

			if (cardSelectPanel != null)
			{
				cardSelectPanel.CardAmountChangedEvent += onTicketBetChanged;
			}

			PopupManager.instance.PopupClosedEvent += onPopupClosed;
		}
		else
		{
			if (UserInfo.instance != null)
			{
				UserInfo.instance.UserInfoUpdatedEvent -= onUserInfoUpdated;
			}

			if (ticketBetPanel != null)
			{
				ticketBetPanel.BetChangedEvent -= onTicketBetChanged;
			}

			if (cardSelectPanel != null)
			{
				cardSelectPanel.CardAmountChangedEvent -= onTicketBetChanged;
			}
			PopupManager.instance.PopupClosedEvent -= onPopupClosed;
		}
	}

	private void onUserInfoUpdated(UserInfo.UserInfoData data)
	{
		// Only full updates and ticket updates affect affordability, so other kinds of data are
		// ignored.
		switch (data)
		{
			case UserInfo.UserInfoData.ALL:
			case UserInfo.UserInfoData.TICKETS:
				onTicketBetChanged();
				break;
			default:
				break;
		}
	}	

	private void onTicketBetChanged()
	{
		if (!active) { return; }
		// The cost is the ticket bet times the number of cards, for example 5 × 4 = 20; the "n0"
		// format adds group separators, so 1200 shows as 1,200. It turns red when the player has
		// fewer tickets than that.
		int cost = ticketBetPanel.currentTicketAmount * cardSelectPanel.currentCards;
		string color = UserInfo.instance.Tickets >= cost ? "#FFFFFF" : "#FF0000";
		if (playText != null)
		{
			playText.text =  string.Format("Play - <color={0}>{1}</color>", color, cost.ToString("n0") );
		}
	}

	private void onPopupClosed(int popupId)
	{
		switch ((PopupManager.PopupId)popupId)
		{
			// Closing the stamps popup while this popup is active cancels any pending bundle
			// unload for the current location.
			case PopupManager.PopupId.STAMPS:
			{
				if (!active) { return; }
				LeanTween.StopByName("StampUnload" + _currentLocation.ToString());
				break;
			}
		}
	}

	public override void close()
	{
		// Ignored while the intro, a location switch or a drag tween runs.
		if (_animating) { return; }
		MainLobby.instance.show(true, true, 0f);
		Curtain.instance.show(true);
		SoundManager.instance.playSound(SoundManager.Sound.CLICK3);
		_animating = true;
		// The spare background is hidden so only the current background is seen shrinking away.
		this.nextBackgroundImage.gameObject.SetActive(false);
		animateContent(false);
		animateBackground(false, 0f, () =>
		{
			_animating = false;
			// Unloading waits one second under a name built from the location; open and
			// onPopupClosed stop that named timer to keep the bundles loaded. It unloads only if
			// the game is back in the main lobby by then.
			Utils.leanSetTimeout(1.0f, () => {
				if (AssetBundleManager.instance != null && _currentLocation != null && MainGame.instance.state == MainGame.GameState.MAIN_LOBBY)
				{
					AssetBundleManager.instance.Unload(_currentLocation.stampsBundleName);
					AssetBundleManager.instance.Unload(_currentLocation.postcardBundleName);
				}
			} ).setName("StampUnload" + _currentLocation.ToString());
			base.close();
		});
	}

	/// <summary>
	/// A downloadable level not yet on disk needs at least the disk space the cache manager
	/// requires. It is then downloaded through a progress popup whose completion calls the optional
	/// callback and re-enters open, which is expected to take the second branch once the level
	/// reports as downloaded.
	/// </summary>
	public static void open(LocationContext location, Action onLocationDownloadComplete = null)
	{
		if (location.isDownloadedLevel && !location.isDownloaded)
		{
			if (!CacheManager.instance.hasMinimumRequiredDiskSpace)
			{
				Error.showMessage("UH OH ):", string.Format("<b>\nLooks like you don't have enough space on your device to download this level!\n<color=yellow> <size=+50>You need at least {0}<sub>MB!</sub></size></color>\n <color=#FFC733FF><size=+15>You only have {1}<sub>MB</sub> right now..</size></color>\n\n<color=#04FFEAFF>Please clear up some space and try again!</color>", 50, CacheManager.instance.currentDiskSpaceMegabytes ),
								  "GOT IT!", "Cancel", null, null);
				return;
			}

			string text = location.downloadableLocationContext.updated ? "Updating" : "downloading";
			DownloadProgressPopup.open(CacheManager.instance.downloadLevel(location.downloadableLocationContext), string.Format("<color=white>{0}</color> <color=yellow>{1}</color>", text, location.name), 
				                                    "You'll be able to play this level offline when it's done! (:", "Let's play!", location.background,
				() =>
				{
					if (onLocationDownloadComplete != null)
					{
						onLocationDownloadComplete();
					}
					open(location);
				});
		}
		else
		{
			// Cancels an unload timer left by an earlier close of the same location, so reopening
			// within a second keeps its bundles.
			LeanTween.StopByName("StampUnload" + location.ToString());
			PopupManager.instance.openPopup<CardSelect>(PopupManager.PopupId.CARD_SELECT, popup =>
			{
				SoundManager.instance.playSound(SoundManager.Sound.WOOSH);
				// The sub-panels are bound before init, and init sets _currentLocation, which
				// onTicketBetChanged and bindUI then read. So the cost label and arrows reflect
				// the new location.
				popup.ticketBetPanel.init(location);
				popup.cardSelectPanel.init(location, true);
				popup.stampProgressButton.init(location, true);
				popup.init(location);
				popup.onTicketBetChanged();
				popup.bindUI();
			});	
		}
	}

	private void init(LocationContext location)
	{		
		_currentLocation = location;		
		bindFrameUI();

		// The intro plays only on the first init after reset. Later calls from location switches
		// just rebind the frame. The lobby and curtain are hidden once the background tween
		// reports completion, about 0.35 s later.
		if (!this._initialized)
		{
			_animating = true;
			_canvasGroup.alpha = 1.0f;
			animateBackground(true, 0f, () =>
			{
				_animating = false;
				MainLobby.instance.show(false, true, 0f);
				Curtain.instance.show(false);
			});
			animateContent(true, 0.1f);
			_initialized = true;
		}
	}

	private void bindFrameUI()
	{
		if (titleText != null)
		{
			titleText.gameObject.SetActive(true);
			titleText.text = _currentLocation.name;
		}

		if (this.frame != null)
		{
			// Top and bottom gradient colours of the frame come from the location, on the
			// per-instance material made in Start.
			this.frame.material.SetColor ("_Color2", _currentLocation.frameColor);
            this.frame.material.SetColor ("_Color", _currentLocation.frameBottomColor);
		}

		// A downloadable level with its own title sprite shows that sprite in place of the text
		// title. Otherwise the text set above stays visible.
		if (_currentLocation.isDownloadedLevel && _currentLocation.frameTitleSprite != null)
		{
			this.titleText.gameObject.SetActive(false);
			this.titleImage.sprite = _currentLocation.frameTitleSprite;
			this.titleImage.gameObject.SetActive(true);
		}
		else
		{
			this.titleImage.gameObject.SetActive(false);
		}
		
		if (_currentLocation.hasBanner)
		{
			this.bannerText.text = _currentLocation.currentBannerText;
			this.banner.SetActive(true);
		}
		else
		{
			this.banner.SetActive(false);
		}
		
		if (this.stampProgress != null)
		{
			this.stampProgress.init(_currentLocation, false);
		}
		
		// The paw stamp, tinted with the frame colour, marks a location whose stamp context is
		// done. The context is looked up at the location value minus one.
		if (UserInfo.instance.Stamps.getOrCreateContextByLocationIndex((int)_currentLocation.location - 1).done)
		{
			this._pawStamp.color = _currentLocation.frameColor;
			this._pawStamp.gameObject.SetActive(true);
		}
		else
		{
			this._pawStamp.gameObject.SetActive(false);
		}
	}

	private void bindUI()
	{
		// An arrow is shown only when some unlocked, available location exists in its direction.
		int rightArrowIndex = getNextUnlockedIndex(_currentLocation.currentDisplayIndex, 1);
		int leftArrowIndex = getNextUnlockedIndex(_currentLocation.currentDisplayIndex, -1);
		leftArrow.SetActive(!(leftArrowIndex == -1));
		rightArrow.SetActive(!(rightArrowIndex == -1));
	}

	/// <summary>
	/// Steps from startIndex in the given direction, skipping locked locations and downloadable
	/// ones not yet on disk, and returns -1 on running past either end. For example, with 5
	/// locations, start 3 and direction +1, a locked index 4 makes the next step 5, which is out of
	/// range, so the result is -1.
	/// </summary>
	private int getNextUnlockedIndex(int startIndex, int direction)
	{
		int nextIndex = startIndex + direction;

		if (nextIndex < 0 || nextIndex > DownloadManager.instance.locations.Count - 1)
		{
			return -1;
		}

		LocationContext nextLocationContext = DownloadManager.instance.locations[nextIndex];

		while (nextLocationContext.isLocked || (nextLocationContext.isDownloadedLevel && !nextLocationContext.isDownloaded) )
		{
			nextIndex += direction;
			if (nextIndex < 0 || nextIndex > DownloadManager.instance.locations.Count - 1)
			{
				return -1;
			}
			nextLocationContext = DownloadManager.instance.locations[nextIndex];
		}
		return nextIndex;
	}

	private void animateBackground(bool show, float delay = 0f, Action onComplete = null)
	{
		if (backgroundImage != null)
		{
			backgroundImage.sprite = _currentLocation.background;
			// Downloaded levels load their background bundle from persistent data, and built-in
			// ones from streaming assets. The same directory choice recurs wherever a background
			// is loaded.
			string bundleDirectory = _currentLocation.isDownloadedLevel ? Application.persistentDataPath : Application.streamingAssetsPath;			
			backgroundImage.GetComponent<AsyncAssetImage>().Execute(_currentLocation.backgroundBundleName, "Background.prefab", bundleDirectory);
			BingoBackground.instance.setBackground( _currentLocation.background, _currentLocation.backgroundBundleName, bundleDirectory);
		}

		float deltaScale = Utils.scaleDeltaUnclamped;
		// Showing grows the mask from 0.25 to 1 of 3000x1742, so from 750x435.5 to full size;
		// hiding runs the other way with an extra 0.1 s delay.
		float endValue = show ? 1.0f : 0.25f;
		float startValue = show ? 0.25f : 1.0f;
		float tweenOffset = show ? 0f : 0.1f;

		// main background and white background share the same screen, but white background is bigger by design to expand offscreen while its rolling up. Moving to bottom right while fading out causes a bad transiiton because you'll see the white going past the full screen area
		// thats why the rectangle mask exists. The rectangle mask is full size @ 3000x1742 while both the background images shrink from 2208x1242 to 740.3x522.2. This keeps the white background visble for the entire transition
		LeanTween.ValueTo(gameObject, startValue, endValue, 0.25f, delay + tweenOffset).setOnUpdate((float value) =>
        {	
			this.backgroundMask.sizeDelta = new Vector2(3000.0f, 1742.0f) * value;
        }).setEase(LeanTweenType.easeInOutQuad);
		
		// move the white background along the bottom right edge of the screen
		Vector3 startPos = show ? Vector3.zero : new Vector3(8.37f, 13.86f, 0.0f);
		// When showing, the background grows from 740.3x522.2 to 2208x1242, because the tween
		// below runs from endSize to startSize; hiding shrinks it back.
		Vector2 startSize = show ? new Vector2(2208.0f, 1242.0f) : new Vector2(740.3f, 522.2f);
		Vector2 endSize = show ? new Vector2(740.3f, 522.2f) : new Vector2(2208.0f, 1242.0f);
		LeanTween.MoveToLocal(backgroundMask.gameObject, startPos, 0.25f, delay + tweenOffset).setEase(LeanTweenType.easeInOutQuad);

		// scale the actual background with the delta in wide devices
		if (Utils.isWideScreen)
		{
			// On wide screens the start scale is snapped first so each tween starts from a known
			// value: showing grows to the wide factor, and hiding returns to 1.
			this.nextBackgroundImage.transform.localScale = show ? Vector3.one : Vector3.one * deltaScale;
			this.background.transform.localScale = show ? Vector3.one : Vector3.one * deltaScale;
			LeanTween.ScaleTo(nextBackgroundImage.gameObject, show ? Vector3.one * deltaScale : Vector3.one, 0.25f, 0f).setEase(LeanTweenType.easeInOutQuad);
			LeanTween.ScaleTo(backgroundImage.gameObject, show ? Vector3.one * deltaScale : Vector3.one, 0.25f, 0f).setEase(LeanTweenType.easeInOutQuad);
		}
		LeanTween.ValueTo(gameObject, endSize, startSize, 0.25f).setDelay(delay + tweenOffset).setOnUpdate((Vector2 value) =>
        {	
			this.background.sizeDelta = value;
        }).setEase(LeanTweenType.easeInOutQuad);

		// scale the frame
		Vector3 endScale = show ? Vector3.one * 3.7f : Vector3.one * 1.2f;
		// The frame's canvas group fades from 1 to 0 when showing and from 0 to 1 when hiding,
		// over 0.2 s after innerDelay.
		endValue = show ? 0.0f : 1.0f;
		startValue = show ? 1.0f : 0.0f;
		tweenOffset = show ? 0f : 0.1f;
		LeanTween.ScaleTo(frame.gameObject, endScale, 0.25f, delay + tweenOffset).setEase(LeanTweenType.easeInOutQuad);

		// fade out all the ui on it, show the stamps bar
		float innerDelay = show ? 0.1f : 0f;
		// The stamp bar returns when the popup is simply closed, but stays hidden when leaving to
		// play, since onPlayClick hides it.
		if (!show && !_playing)
		{
			stampProgress.gameObject.SetActive(true);
		}
		LeanTween.ValueTo(gameObject, startValue, endValue, 0.2f, delay + innerDelay).setOnUpdate((float value) =>
        {	
			frameCanvasGroup.alpha = value;
        }).setOnComplete(() =>
		{
			if (show)
			{
				this.stampProgress.gameObject.SetActive(false);
			}
		}).setEase(LeanTweenType.easeInSine);
		// Leaving to play stretches completion to 5.85 s, so the frame and whole popup stay on
		// screen until the fade starting at 4.1 s has ended.
		float completeDelayOffset = _playing ? 5.5f : 0f;
		Utils.leanSetTimeout(0.35f + completeDelayOffset, onComplete, gameObject);

		if (_playing)
		{
			this.banner.SetActive(false);
			LeanTween.ValueTo(gameObject, 1.0f, 0f, 0.25f, 4.1f).setOnUpdate((float value) =>
			{	
				this.frameCanvasGroup.alpha = value;
				this.canvasGroup.alpha = value;
			}).setEase(LeanTweenType.linear);
		}
	}

	private void animateContent(bool show, float delay = 0f, Action onComplete = null)
	{
		float to = show ? 1.0f : 0f;
		float from = show ? 0f : 1.0f;
		// Content fades in over 0.5 s but fades out in 0.25 s.
		float t = show ? 0.5f : 0.25f;

		LeanTween.ValueTo(gameObject, from, to, t, delay).setOnUpdate((float value) =>
        {	
			this.arrowCanvasGroup.alpha = value;
        }).setEase(LeanTweenType.easeInOutQuad);

		if (!show)
		{
			LeanTween.ValueTo(gameObject, 1.0f, 0f, 0.25f, delay).setOnUpdate((float value) =>
			{	
				this.contentCanvasGroup.alpha = value;
			}).setEase(LeanTweenType.easeInOutQuad);
			this._helpButton.SetActive(false);
		}
		else
		{
			// card panel
			LeanTween.ScaleTo(this.cardSelectPanel.gameObject, Vector3.one * to, 0.25f, delay).setEase(LeanTweenType.easeOutBack);

			// ticket panel		
			this.ticketBetPanel.gameObject.SetActive(true);
			// The ticket panel is activated before its scale tween. Toggling the grid off and on
			// makes it recompute its layout with the panel included.
			LeanTween.ScaleTo(this.ticketBetPanel.gameObject, Vector3.one * to, 0.25f, delay + 0.1f).setEase(LeanTweenType.easeOutBack);
			panelGrid.enabled = false;
			panelGrid.enabled = true;

			// play button
			LeanTween.ScaleTo(this.playButton, Vector3.one * to, 0.25f, delay + 0.2f).setEase(LeanTweenType.easeOutBack);

			// close button
			LeanTween.ScaleTo(this.closeButton, Vector3.one * to, 0.25f, delay + 0.3f).setEase(LeanTweenType.easeOutBack);

			// stampprogress button
			LeanTween.ScaleTo(this.stampProgressButton.gameObject, Vector3.one * to, 0.25f, delay + 0.3f).setEase(LeanTweenType.easeOutBack);
			
			// The low-resource check and the help button wait until the last staggered element, at
			// delay + 0.3 s, has started scaling in.
			Utils.leanSetTimeout(delay + 0.3f, () => { UserInfo.instance.checkLowResources(); this._helpButton.SetActive(true); });
		}		
	}

	public void incrementLocation( int incrementBy )
	{
		// Arrow clicks are ignored during any tween and while the pointer is down for a drag.
		if (_animating || _dragStarted) { return; }

		int nextLocation = getNextUnlockedIndex(_currentLocation.currentDisplayIndex, incrementBy);

		if (nextLocation < 0 || nextLocation > DownloadManager.instance.locations.Count - 1)
		{
			return;
		}

		LocationContext nextLocationContext = DownloadManager.instance.locations[nextLocation];

		if (nextLocationContext.isDownloadedLevel && !nextLocationContext.isDownloaded)
		{
			return;
		}

		SoundManager.instance.playSound(SoundManager.Sound.WOOSH);

		// Because _initialized is already true, this only rebinds the frame to the new location
		// and does not replay the intro.
		init(nextLocationContext);

		MainLobby.instance.scrollRectSnap.scrollToLocation(nextLocationContext.location, false);

		bindFrameUI();						

		// The new background starts one background width off screen on the side of travel: +2208.1
		// for +1, which is 2649.72 on a wide screen with scale 1.2. The current background leaves
		// toward the opposite side.
		float backgroundStartXPos = 2208.1f * incrementBy;

		float deltaScale = Utils.scaleDeltaUnclamped;
		if (Utils.isWideScreen) 
		{
			backgroundStartXPos *= deltaScale;
		}

		nextBackgroundImage.transform.localPosition = new Vector3(backgroundStartXPos, 0, 0);
		backgroundImage.transform.localPosition = Vector3.zero;

		this.nextBackgroundImage.sprite = nextLocationContext.background;

		string bundleDirectory = nextLocationContext.isDownloadedLevel ? Application.persistentDataPath : Application.streamingAssetsPath;
		nextBackgroundImage.GetComponent<AsyncAssetImage>().Execute(nextLocationContext.backgroundBundleName, "Background.prefab", bundleDirectory);	

		_animating = true;
		bool forward = incrementBy > 0;

		// The panels shrink in a staggered order and are rebound at 0.1875 s. The panel that
		// finishes shrinking first does the rebind: the card panel when moving back, the ticket
		// panel when moving forward. Both are still hidden at that moment.
		LeanTween.ScaleTo(this.cardSelectPanel.gameObject, Vector3.zero, 0.1875f, !forward ? 0f : 0.075f).
		                                          setEase(LeanTweenType.easeOutQuad).
		                                          setOnComplete(() => 
                                                          {
                                                              if (!forward)
                                                              {
                                                                  ticketBetPanel.init(nextLocationContext);
                                                                  cardSelectPanel.init(nextLocationContext, true);
                                                                  stampProgressButton.init(nextLocationContext, true);
                                                                  onTicketBetChanged();

                                                                  // move forward to preload bingo background
                                                                  BingoBackground.instance.setBackground(nextLocationContext.background, nextLocationContext.backgroundBundleName, bundleDirectory);
                                                              }
                                                          });
		LeanTween.ScaleTo(this.ticketBetPanel.gameObject, Vector3.zero, 0.1875f, !forward ? 0.075f : 0f).
		                                          setEase(LeanTweenType.easeOutQuad).
		                                          setOnComplete(() => 
                                                          {
                                                              if (forward)
                                                              {
                                                                  ticketBetPanel.init(nextLocationContext);
                                                                  cardSelectPanel.init(nextLocationContext, true);
                                                                  stampProgressButton.init(nextLocationContext, true);
                                                                  onTicketBetChanged();

                                                                  // move forward to preload bingo background
                                                                  BingoBackground.instance.setBackground(nextLocationContext.background, nextLocationContext.backgroundBundleName, bundleDirectory);
                                                                  
                                                              }
														  });

		// next background moving to center
		LeanTween.MoveXToLocal(nextBackgroundImage.gameObject, 0f, 0.375f).setEase(LeanTweenType.easeOutQuad).setOnComplete(() =>
		{
			// Once the new background is centred it is copied onto the main image, and the spare
			// image is parked off screen again for the next switch. This swap ends _animating.
			this.backgroundImage.sprite = nextLocationContext.background;
			backgroundImage.GetComponent<AsyncAssetImage>().Execute(nextLocationContext.backgroundBundleName, "Background.prefab", bundleDirectory);	
			nextBackgroundImage.transform.localPosition = new Vector3(backgroundStartXPos, 0, 0);
			_animating = false;
		});

		// background moving off center
		LeanTween.MoveXToLocal(backgroundImage.gameObject, backgroundStartXPos * -1, 0.375f).setOnComplete(() =>
		                                                                                            { 
                                                                                                        // Snaps the outgoing image back to centre; by then
                                                                                                        // it already shows the new sprite.
                                                                                                        backgroundImage.transform.localPosition = Vector3.zero;
		                                                                                            }).setEase(LeanTweenType.easeOutQuad);

		// scale in new elements
		LeanTween.ScaleTo(this.cardSelectPanel.gameObject, Vector3.one, 0.1875f, !forward ? 0.1875f : 0.2625f).setEase(LeanTweenType.easeOutBack);
		LeanTween.ScaleTo(this.ticketBetPanel.gameObject, Vector3.one, 0.1875f, !forward ? 0.2625f : 0.1875f).setEase(LeanTweenType.easeOutBack);
		bindUI();
	}

	public void onPlayClick()
	{
		if (_animating) { return; }
		// When a leaderboard has finished, a player of level 3 or above who is online sees the
		// leaderboard popup first, and the game does not start.
		if (LeaderboardManager.instance.getLeaderboardStatus() == LeaderboardManager.LeaderboardStatus.FINISHED &&
			UserInfo.instance.Level >= 3 && Application.internetReachability != NetworkReachability.NotReachable)
		{
			// show leaderboards
			LeaderboardPopup.open();
			return;
		}
		int totalCost = ticketBetPanel.currentTicketAmount * cardSelectPanel.currentCards;
		if (UserInfo.instance.Tickets >= totalCost)
		{			
			SoundManager.instance.playSound(SoundManager.Sound.ACHIEVEMENT);
			// _playing is set before close so animateBackground uses the longer completion delay
			// and the full fade-out.
			_playing = true;
			MainGame.instance.startBingoGame(_currentLocation, cardSelectPanel.currentCards, ticketBetPanel.currentTicketAmount, ticketBetPanel.isMaxBet);
			this.stampProgress.gameObject.SetActive(false);
			close();
		}
		else
		{
			SoundManager.instance.playSound(SoundManager.Sound.ERROR);
			NoTicketsPopup.open();
		}
	}

	public void showHelp()
	{
		// The three tutorial steps are queued in order: card count, boost level, then the play
		// button.
		Ftux.queueMessage( new FtuxMessage() { message = "Let's play bingo!  First, select the number of cards you want to play!", 
											   hasSkipButton = false, arrowPos = _step1Ftux, pos = Ftux.FtuxPosition.BOTTOM } , false);
		Ftux.queueMessage( new FtuxMessage() { message = "Second, select the boost level for your cards. More boost unlocks extra stamps and chests!", 
											   hasSkipButton = false, arrowPos = _step2Ftux, pos = Ftux.FtuxPosition.BOTTOM } , false);
		Ftux.queueMessage( new FtuxMessage() { message = "When everything looks good, press PLAY and get ready to BINGO!", 
											   hasSkipButton = false, arrowPos = playButton.transform, pos = Ftux.FtuxPosition.TOP } , false);
	}

	public void onDragStart()
	{
		if (_animating) { return; }
		_dragStarted = true;
		_dragStartPos = new Vector2(Input.mousePosition.x, Input.mousePosition.y);
		// The pointer is converted into the drag rectangle's local space with the first canvas's
		// camera, so distances share units with the 2208-wide backgrounds. The start time is used
		// to measure flick speed.
		RectTransformUtility.ScreenPointToLocalPointInRectangle(dragReferenceRect, _dragStartPos, _canvases[0].worldCamera, out _dragStartPos);
		_dragStartTime = Time.time;
	}

	private void Update()
	{
		// While the pointer is down, drag is polled every frame rather than waiting for drag
		// events.
		if (!_dragStarted) { return; }
		drag();
	}

	public void drag()
	{
		if (_animating) { return; }

		Vector2 pos = new Vector2(Input.mousePosition.x, Input.mousePosition.y);
		RectTransformUtility.ScreenPointToLocalPointInRectangle(dragReferenceRect, pos, _canvases[0].worldCamera, out pos);

		_xDistance = (pos - _dragStartPos).x;

		// A rightward drag has positive distance and maps to direction -1, the previous location;
		// a leftward drag maps to +1.
		int currentDirection = _xDistance > 0.0f ? -1 : 1;
		int nextUnlockedLocation = getNextUnlockedIndex(_currentLocation.currentDisplayIndex, currentDirection);
		if (nextUnlockedLocation < 0 || nextUnlockedLocation > DownloadManager.instance.locations.Count - 1)
		{
			return;
		}

		LocationContext nextLocationContext = DownloadManager.instance.locations[nextUnlockedLocation];

		if (nextLocationContext.isDownloadedLevel && !nextLocationContext.isDownloaded)
		{
			return;
		}

		// Reversing direction clears _dragging, so the next frame past the dead zone reloads the
		// backgrounds for the other neighbour.
		if (currentDirection != _lastDragDirection)
		{
			_dragging = false;
			_lastDragDirection = currentDirection;
		}

		// Movement within 3 units is treated as no drag.
		if (Mathf.Abs(_xDistance) > 3.0f)
		{
			if (!_dragging)				
			{
				string currentBundleDirectory = _currentLocation.isDownloadedLevel ? Application.persistentDataPath : Application.streamingAssetsPath;
				string nextBundleDirectory = nextLocationContext.isDownloadedLevel ? Application.persistentDataPath : Application.streamingAssetsPath;
				// set the current location background to the other background				
				nextBackgroundImage.sprite = _currentLocation.background;			
				nextBackgroundImage.GetComponent<AsyncAssetImage>().Execute(_currentLocation.backgroundBundleName, "Background.prefab", currentBundleDirectory);	
				// set the main background at the new position to the next location
				backgroundImage.sprite = nextLocationContext.background;
				backgroundImage.GetComponent<AsyncAssetImage>().Execute(nextLocationContext.backgroundBundleName, "Background.prefab", nextBundleDirectory);
				_pendingLocation = nextLocationContext;
				
				_dragging = true;
			}		

			nextBackgroundImage.transform.localPosition = new Vector3(_xDistance, 0, 0);	
			// Dragging right by 300 puts the current background at 300 and the neighbour at 300 -
			// 2208 = -1908, just off the left edge.
			backgroundImage.transform.localPosition = new Vector3(_xDistance + (2208.0f * _lastDragDirection), 0, 0);

			// The panels show the neighbour's settings once the drag passes the threshold and the
			// current ones before it, so releasing early leaves no stale binding.
			if (Mathf.Abs(_xDistance) > _requiredDistance)
			{ 
				ticketBetPanel.init(nextLocationContext);
				cardSelectPanel.init(nextLocationContext, true);
				stampProgressButton.init(nextLocationContext, true);
				onTicketBetChanged();
			}
			else
			{
				ticketBetPanel.init(_currentLocation);
				cardSelectPanel.init(_currentLocation, true);
				stampProgressButton.init(_currentLocation, true);
				onTicketBetChanged();
			}
			
			float delta = Mathf.Abs(nextBackgroundImage.transform.localPosition.x / _requiredDistance);
			// The scale falls from 1 to 0 as the drag reaches the threshold, then rises back. At
			// half the threshold it is 0.5, at the threshold 0, at 1.5 times 0.5, and at twice 1,
			// so the content swap happens while the panels are invisible.
			Vector3 scale = Vector3.one * (1.0f - Mathf.Clamp01(delta) + Mathf.Clamp01(delta - 1.0f));
			cardSelectPanel.transform.localScale = scale;
			ticketBetPanel.transform.localScale = scale;
		}
		else
		{
			_dragging = false;
		}
	}

	public void onDragEnd()
	{
		_dragStarted = false;
		// Nothing is committed unless the drag passed the dead zone. _dragStarted is cleared
		// first, so polling stops even then.
		if (!_dragging || _animating) { return; }

		_animating = true;
		float moveInterval = Time.time - _dragStartTime;
		// Flick speed is distance per second divided by 1000; 400 units in 0.2 s gives 2, which is
		// above 1.5 and commits the change even under the threshold.
		float speed = Mathf.Abs((_xDistance / moveInterval) / 1000f);
		bool flicked = speed > 1.5f;
		if (Mathf.Abs(_xDistance) > _requiredDistance || flicked)
		{
			// The committed drag pushes the old background two thresholds further along the drag
			// direction, so it leaves the screen as the neighbour slides to centre.
			float endValue = _requiredDistance * 2.0f * (_lastDragDirection * -1);
			// Makes the neighbour current before the tween, so the panel rebinding in the update
			// callback uses the new location.
			init(_pendingLocation);
			LeanTween.MoveXToLocal(nextBackgroundImage.gameObject, endValue, flicked ? 0.25f : 0.375f).setOnUpdate((float value) =>
			{
				if (Mathf.Abs(nextBackgroundImage.transform.localPosition.x) > _requiredDistance)
				{ 
					ticketBetPanel.init(_currentLocation);
					cardSelectPanel.init(_currentLocation, true);
					stampProgressButton.init(_currentLocation, true);
					onTicketBetChanged();
				}

				float delta = Mathf.Abs(nextBackgroundImage.transform.localPosition.x / _requiredDistance);
				Vector3 newScale = Vector3.one * (1.0f - Mathf.Clamp01(delta) + Mathf.Clamp01(delta - 1.0f));
				cardSelectPanel.transform.localScale = newScale;
				ticketBetPanel.transform.localScale = newScale;
			}).setEase(LeanTweenType.easeOutQuad);
			LeanTween.MoveXToLocal(backgroundImage.gameObject, 0f, flicked ? 0.25f : 0.375f).setEase(LeanTweenType.easeOutQuad).setOnComplete(() =>
            {	
				
				_dragging = false;
				_animating = false;
			});			
		}
		else
		{
			// A cancelled drag slides the neighbour back off screen the way it came while the old
			// background returns to centre. The images are then restored: the main image is
			// centred with the current background, and the spare image is parked at twice the
			// threshold.
			float endValue = _requiredDistance * 2.0f * _lastDragDirection;
			LeanTween.MoveXToLocal(nextBackgroundImage.gameObject, 0f, 0.25f).setEase(LeanTweenType.easeOutQuad).setOnUpdate((float value) =>
			{
				float delta = Mathf.Abs(nextBackgroundImage.transform.localPosition.x / _requiredDistance);
				Vector3 scale = Vector3.one * (1.0f - Mathf.Clamp01(delta) + Mathf.Clamp01(delta - 1.0f));
				cardSelectPanel.transform.localScale = scale;
				ticketBetPanel.transform.localScale = scale;
			}).setOnComplete(() =>
            {	
				
				_dragging = false;
				_animating = false;
				backgroundImage.transform.localPosition = Vector3.zero;
				
				this.nextBackgroundImage.transform.localPosition = new Vector3(_requiredDistance * 2, 0, 0);

				this.backgroundImage.sprite = _currentLocation.background;
				string bundleDirectory = _currentLocation.isDownloadedLevel ? Application.persistentDataPath : Application.streamingAssetsPath;
				backgroundImage.GetComponent<AsyncAssetImage>().Execute(_currentLocation.backgroundBundleName, "Background.prefab", bundleDirectory);				
			});
			LeanTween.MoveXToLocal(backgroundImage.gameObject, endValue, 0.25f).setEase(LeanTweenType.easeOutQuad);
		}

		// The lobby scroll follows whichever location is current after the release, and the arrows
		// are rebound for it.
		MainLobby.instance.scrollRectSnap.scrollToIndex(_currentLocation.currentDisplayIndex);
		bindUI();
	}
}
