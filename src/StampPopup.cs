/*
 * Shows a location's stamp book as a popup. open() binds the location, the optional round earnings
 * and the stored progress for that location. init() then lays out the postcard, title, stamps and
 * the one action button that the earnings state calls for. With round earnings the flow runs
 * addPendingStamps, then the complete panel if stamps were finished, then turnInCollection (with
 * unlockPostcard on the first turn-in), then collectTurnInTickets. The pendingTurnIn and
 * pendingTicketCollect flags are saved after each step, so a reopened popup resumes at the
 * matching button. Without earnings the popup only shows progress and offers a close button.
 */
using System.Collections.Generic;
using com.absolute.system;
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using com.absolute.data;

public class StampPopup : Popup {
	/// <summary>
	/// Anchored Y that the piece container slides back to after pieces are added; initStamps slides
	/// it down to 0 when pieces are waiting.
	/// </summary>
	const float PIECE_CONTAINER_START_Y_POS = 550f;

	/// <summary>
	/// Raised after pieces are added when none of them completed a stamp; every raise is
	/// null-checked, so listeners are optional.
	/// </summary>
	public delegate void OnAddedPendingStamps();
	public event OnAddedPendingStamps AddedPendingStampsEvent;

	/// <summary>
	/// Raised when the complete panel opens; the close event below is raised from that panel's
	/// close callback.
	/// </summary>
	public delegate void OnStampsCompleteOpen();
	public event OnStampsCompleteOpen StampsCompleteOpenEvent; 

	public delegate void OnStampsCompleteClose();
	public event OnStampsCompleteClose StampsCompleteCloseEvent;

	/// <summary>
	/// Raised once the first-turn-in postcard animation ends and the Nice button is shown.
	/// </summary>
	public delegate void OnPostcardUnlocked();
	public event OnPostcardUnlocked PostcardUnlockedEvent;

	/// <summary>
	/// Raised each time the collect button is shown, whether from init, animatePostcardClose or
	/// turnInCollection.
	/// </summary>
	public delegate void OnTicketCollectReady();
	public event OnTicketCollectReady TicketCollectReadyEvent;

	[SerializeField]
	private PostcardDisplay _postCard;
	[SerializeField]
	private StampsCompletePanel _stampsCompletePanel;
	public StampsCompletePanel stampsCompletePanel { get { return _stampsCompletePanel; } }
	[SerializeField]
	private List<StampDisplayItem> _stamps = new List<StampDisplayItem>();
	public List<StampDisplayItem> stamps { get { return _stamps; } }
	[SerializeField]
	private List<StampPieceDisplayItem> _stampPieces = new List<StampPieceDisplayItem>();
	[SerializeField]
	private GridLayoutGroup _stampPieceGrid;
	[SerializeField]
	private RectTransform _stampPieceContainerRect;
	/// <summary>
	/// Parent for the flying piece copies, so they stay out of the grid layout.
	/// </summary>
	[SerializeField]
	private RectTransform _stampPieceTempRect;

	[SerializeField]
	private GameObject addStampsButton;
	[SerializeField]
	private GameObject doneButton;
    [SerializeField]
    private GameObject closeButton;
    [SerializeField]
	private GameObject locationNameContainer;
	/// <summary>
	/// Shown during the unlock animation and slid beside the postcard; animatePostcardClose slides
	/// it back to the centre.
	/// </summary>
	[SerializeField]
	private GameObject _postcardBackingCopy;
    [SerializeField]
    private TMP_Text _postcardBackingText;
	[SerializeField]
	private GameObject _turnInCollectionButton;
	[SerializeField]
	private GameObject _niceButton;
	[SerializeField]
	private GameObject _collectTicketsButton;

	[SerializeField]
	private Animator bookAnimator;
	/// <summary>
	/// State names passed to bookAnimator.Play.
	/// </summary>
	readonly string BOOK_OPEN_ANIM = "Book_Open";
	readonly string BOOK_CLOSE_ANIM = "Book_Close";

	[SerializeField]
	private CanvasGroup bookContentCanvasGroup;
    [SerializeField]
	private CanvasGroup bookMainCanvasGroup;
	[SerializeField]
	private CanvasGroup _stampContainerCanvasGroup;

	[SerializeField]
	private Image _locationTitleImage;
	[SerializeField]
	private AsyncAssetImage _locationBackgroundImage;

	[SerializeField]
	private TMP_Text locationNameText;
	[SerializeField]
	private TMP_Text addStampsButtonText;
	[SerializeField]
	private TMP_Text doneButtonText;
	[SerializeField]
	private TMP_Text _subtitleText;

    [SerializeField]
    private TMP_Text _collectTicketsText;

	private StampProgressContext _stampProgressContext;
	public StampProgressContext stampProgressContext { get { return _stampProgressContext; } }

	private LocationContext _location;
	public LocationContext location { get { return _location; } }

	private RoundEarningsContext _roundEarnings;
	public RoundEarningsContext roundEarnings { get { return _roundEarnings; } }

	/// <summary>
	/// The lambda runs once the popup instance is available. It first stops any bundle unload named
	/// for this location that an earlier close() scheduled, so that reopening within that second
	/// keeps the stamp and postcard bundles loaded. The location enum is 1-based, so location - 1
	/// selects the stored progress. roundEarnings_ is null when the popup is opened outside a
	/// round.
	/// </summary>
	public static void open(LocationContext location_, RoundEarningsContext roundEarnings_ = null) {
		PopupManager.instance.openPopup<StampPopup>(PopupManager.PopupId.STAMPS, (popup) => {
			LeanTween.StopByName("StampUnload" + location_.ToString());

			popup._location = location_;
			popup._roundEarnings = roundEarnings_;
			popup._stampProgressContext = UserInfo.instance.Stamps.getOrCreateContextByLocationIndex((int) popup._location.location - 1);
			popup.init();
			popup.show(true);
		});
	}

	/// <summary>
	/// The round's stamp earnings are reset and saved before the fade. After the fade, either the
	/// achievements popup takes over or the game returns to the lobby. Bundle unloading waits one
	/// second and is named so that open() can cancel it.
	/// </summary>
	public override void close() {
		if (_roundEarnings != null) {
			_roundEarnings.stampEarningsContext.reset();
			_roundEarnings.save();
		}

		SoundManager.instance.playSound (SoundManager.Sound.CLICK3);
		SoundManager.instance.playSound (SoundManager.Sound.BOOK_CLOSE);

		_canvasGroup.fadeTo(0f, 0.25f, () => {
            if(_roundEarnings != null && _roundEarnings.shouldShowAchievementsPopup) {
                AchievementsPopup.open(_roundEarnings);
            } else {
                PlayerPrefs.DeleteKey("gameInProgress");
                UserInfo.instance.save(false);
                MainGame.instance.switchState(MainGame.GameState.MAIN_LOBBY);
            }

			Utils.leanSetTimeout(1f, () => {
				if(AssetBundleManager.instance != null && _location != null) {
					AssetBundleManager.instance.Unload(_location.stampsBundleName, true);
					AssetBundleManager.instance.Unload(_location.postcardBundleName, true);
				}
			}).setName("StampUnload" + _location.ToString());

			// Runs inside the fade callback, so the popup stays on screen until the next screen
			// has been chosen.
			base.close();
		});
	}

	private void init(bool animate = true) {
		// Only a popup opened without round earnings gets the close button; with earnings, the
		// user moves on through the action buttons instead.
		closeButton.SetActive(_roundEarnings == null);

		_postCard.init(_location);
		bindPostcardText();

		// The location sprite is shown first; Execute then loads the prefab from persistent data
		// for downloaded levels, or from streaming assets otherwise.
		_locationBackgroundImage.assetImage.sprite = _location.background;
		if(_location.isDownloadedLevel) {
			_locationBackgroundImage.Execute(_location.backgroundBundleName, "Background.prefab", Application.persistentDataPath);
		} else {
			_locationBackgroundImage.Execute(_location.backgroundBundleName, "Background.prefab", Application.streamingAssetsPath);
		}
			
		locationNameText.text = _location.name;
		_subtitleText.text = string.Format("collection for <color=yellow>{0}</color>", _location.stampTurnInTickets.ToString("n0"));
		// A title sprite replaces the text name and its container; without a sprite, the text is
		// shown.
		if(_location.frameTitleSprite != null) {
			_locationTitleImage.sprite = _location.frameTitleSprite;
			_locationTitleImage.gameObject.SetActive(true);
			locationNameText.gameObject.SetActive(false);
			locationNameContainer.SetActive(false);
		} else {
			_locationTitleImage.gameObject.SetActive(false);
			locationNameText.gameObject.SetActive(true);
			locationNameContainer.SetActive(true);
		}
		// open() always passes animate as true; without animation, the stamps are bound after
		// 0.35s and the content fades in at 0.75s instead of 0.35s.
		if(!animate) {
			Utils.leanSetTimeout(0.35f, () => initStamps());
		} else {
			animateBook();
			initStamps();
		}

		showContent(true, animate ? 0.35f : 0.75f);

		// Picks a single action button in priority order: pending pieces first, then a pending
		// turn-in, then a pending ticket collect; the done button stays hidden until a later step
		// shows it.
		if(_roundEarnings != null) {
			int stampTotal = _roundEarnings.stampEarningsContext.totalStamps;
			if(stampTotal > 0) {
				if(addStampsButtonText != null) {
					addStampsButtonText.text = string.Format("Add {0} {1}!", stampTotal.ToString("n0"), Utils.pluralize("Piece", stampTotal, false));
				}
				showButton(addStampsButton, true, 0.5f);
			} else if(_roundEarnings.stampEarningsContext.pendingTurnIn) {
				showButton(_turnInCollectionButton, true);
			} else if(_roundEarnings.stampEarningsContext.pendingTicketCollect) {
				showCollectTicketsButton();
			}

			showDoneButton(false);
		} else {
			_turnInCollectionButton.SetActive(false);
			_collectTicketsButton.SetActive(false);
			showButton(addStampsButton, false);
			showDoneButton(true, 0.5f);
		}
	}

	private void initStamps() {
		// Binds each stamp display. If pieces are pending, it shows only the slots with a nonzero
		// count and slides their container into view. The grid is re-enabled here because
		// addPendingStamps turns it off.
		for(int i = 0; i < _stamps.Count; i++) {
			_stamps[i].init(_location.stamps[i]);
		}

		if(_roundEarnings != null && _roundEarnings.stampEarningsContext.totalStamps > 0) {
			_stampPieceGrid.enabled = true;
			showHelp(0);
			for(int i = 0; i < _roundEarnings.stampEarningsContext.stamps.Count; i++) {
				if(_roundEarnings.stampEarningsContext.stamps[i] > 0) {
					_stampPieces[i].gameObject.SetActive(true);
					_stampPieces[i].init(_roundEarnings.stampEarningsContext.stamps[i]);
				} else {
					_stampPieces[i].gameObject.SetActive(false);
				}
			}
			_stampPieceContainerRect.gameObject.SetActive(true);
			LeanTween.move(_stampPieceContainerRect, new Vector2(_stampPieceContainerRect.anchoredPosition.x, 0), 0.5f).setEase(LeanTweenType.easeOutQuad);
		}
	}

	/// <summary>
	/// The postcard moves to the centre and grows to 1.3x over 0.5s while turning to 90 degrees in
	/// 0.25s. It is rebound while edge-on, so the content change is hidden, and then turns back
	/// over the next 0.25s. After 1s the postcard and the backing slide apart, and onComplete runs
	/// at the end of the backing's tween.
	/// </summary>
	private void unlockPostcard(System.Action onComplete = null) {
		_postcardBackingCopy.SetActive(true);
		_postCard.interactable = false;
		LeanTween.alphaCanvas(_stampContainerCanvasGroup, 0f, 0.5f).setEase(LeanTweenType.easeOutQuad);
		SoundManager.instance.playSound(SoundManager.Sound.SUCCESS_1);

		LeanTween.MoveToLocal(_postCard.gameObject, Vector3.zero, 0.5f).setEase(LeanTweenType.easeOutQuad);
		LeanTween.ScaleTo(_postCard.gameObject, new Vector3(1.3f, 1.3f, 1.3f), 0.5f).setEase(LeanTweenType.easeOutQuad);

		LeanTween.RotateToLocal(_postCard.gameObject, new Vector3(0f, 90, 0f), 0.25f).setEase(LeanTweenType.easeInQuad).setOnComplete(() => {
			_postCard.init(_location);
			bindPostcardText();
		});
		LeanTween.RotateToLocal(_postCard.gameObject, new Vector3(0f, 0f, 0f), 0.25f).setEase(LeanTweenType.easeOutQuad).setDelay(0.25f);

		LeanTween.MoveToLocal(_postCard.gameObject, new Vector3(-517, 0, 0), 1f).setEase(LeanTweenType.easeOutQuad).setDelay(1f);
        LeanTween.MoveToLocal(_postcardBackingCopy, new Vector3(791.65f, 0, 0), 1f).setEase(LeanTweenType.easeOutQuad).setDelay(1f).setOnComplete(onComplete);
	}

	/// <summary>
	/// Reverses the unlock layout over 1s and fades the stamps back in; only after that are the
	/// collect button offered and the postcard made interactable again.
	/// </summary>
	public void animatePostcardClose() {
		_niceButton.SetActive(false);
		LeanTween.ScaleTo(_postCard.gameObject, Vector3.one, 1f).setEase(LeanTweenType.easeOutQuad);
		LeanTween.alphaCanvas(_stampContainerCanvasGroup, 1f, 0.5f).setEase(LeanTweenType.easeOutQuad);
		LeanTween.MoveToLocal(_postCard.gameObject, new Vector3(513, -246, 0), 1f).setEase(LeanTweenType.easeOutQuad);
		LeanTween.MoveToLocal(_postcardBackingCopy, Vector3.zero, 1f).setEase(LeanTweenType.easeOutQuad).setOnComplete(() => {
			showCollectTicketsButton();
			_postCard.interactable = true;
		});
	}

    /// <summary>
    /// Replaces the {username} placeholder with the player's name; it is skipped when no backing
    /// text is assigned.
    /// </summary>
    private void bindPostcardText() {
        if(_postcardBackingText != null) {
            string str = _location.postcardContext.postcardText;
            str = str.Replace("{username}", UserInfo.instance.Name);
            _postcardBackingText.text = str;
        }
    }
		
	/// <summary>
	/// For each slot i with a count above 0, the pieces are added to stored progress at rank value
	/// i + 1 (slot 0 is rank 1). The number of stamps each call reports as completed is summed. The
	/// pending list is then cleared and saved before any animation ends, so the stored data does
	/// not depend on the animations finishing.
	/// </summary>
	public void addPendingStamps() {
		int totalStamps = _roundEarnings.stampEarningsContext.totalStamps;
		if(totalStamps < 1) {
			return;
		}

		SoundManager.instance.playSound (SoundManager.Sound.CLICK3);

		float delay = 0f;
		int fullPiecesGained = 0;
		// Turning the grid off keeps the source cells in place while copies are spawned at their
		// positions.
		_stampPieceGrid.enabled = false;
		for(int i = 0; i < _roundEarnings.stampEarningsContext.stamps.Count; i++) {
			int count = _roundEarnings.stampEarningsContext.stamps[i];
			if(count > 0) {
				int fullPieces = UserInfo.instance
					.Stamps
					.getOrCreateContextByLocationIndex((int) _location.location - 1)
					.addStampPiecesByRank((StampProgressContext.StampRank) i + 1, count);

				fullPiecesGained += fullPieces;

				// Copy of i, so each delayed callback targets its own slot instead of the loop
				// variable's final value.
				int iter = i;
				for(int j = 0; j < count; j++) {
					GameObject pieceCopy = Instantiate(_stampPieces[iter].gameObject, _stampPieceTempRect);
					StampPieceDisplayItem itemScript = pieceCopy.GetComponent<StampPieceDisplayItem>();
					itemScript.rect.position = _stampPieces[iter].rect.position;
					itemScript.animateScaleUp();

					// Copies launch 0.1s apart across all ranks. For example, counts of 2 and 1
					// launch at 0, 0.1 and 0.2s, leaving delay at 0.3. Each copy that lands adds
					// one piece to the stamp with the same index.
					Utils.leanSetTimeout(delay, () => {
						itemScript.animateToTarget(0, () => {
							_stamps[iter].gainPiece();
							
						});
					}, gameObject);
					delay += 0.1f;
				}
			}
		}

		_roundEarnings.stampEarningsContext.stamps.Clear();

		// A full collection sets both flags; init checks pendingTurnIn first, so a reopened popup
		// offers the turn-in button before the collect button.
		if(_stampProgressContext.hasFullCollection) {
			_roundEarnings.stampEarningsContext.pendingTurnIn = true;
            _roundEarnings.stampEarningsContext.pendingTicketCollect = true;
		}
		_roundEarnings.save();

		LeanTween.move(_stampPieceContainerRect, new Vector2(_stampPieceContainerRect.anchoredPosition.x, PIECE_CONTAINER_START_Y_POS), 0.5f)
			.setEase(LeanTweenType.easeInQuad).setOnComplete(() => {
			_stampPieceContainerRect.gameObject.SetActive(false);
		});
		showButton(addStampsButton, false);

		// Fires 2s after the last launch time, which is 2.3s in the example above. If any stamp
		// was completed, the complete panel opens, and its close shows the turn-in button when a
		// turn-in is pending or the done button otherwise.
		Utils.leanSetTimeout(delay + 2f, () => {
			showHelp(1);
			bool shouldShowCompleteScreen = fullPiecesGained > 0;

			if(shouldShowCompleteScreen) {
				_stampsCompletePanel.init(() => {
					if(_roundEarnings.stampEarningsContext.pendingTurnIn) {
						showButton(_turnInCollectionButton, true);
					} else {
						showDoneButton(true, 0.25f);
					}
					if(StampsCompleteCloseEvent != null) {
						StampsCompleteCloseEvent();
					}
				});
				if(StampsCompleteOpenEvent != null) {
					StampsCompleteOpenEvent();
				}
			} else {
				showDoneButton(true, 0.25f);
				if(AddedPendingStampsEvent != null) {
					AddedPendingStampsEvent();
				}
			}
		});

		// Saves and notifies COLLECTIONS listeners right away rather than after the animations.
		UserInfo.instance.save(false);
		UserInfo.instance.notifyUpdate(UserInfo.UserInfoData.COLLECTIONS);
	}

	public void collectTurnInTickets() {
		// Fades this popup out and passes close as the reward popup's callback, so this popup's
		// close runs after the reward. The ticket flag is cleared and saved once the fade ends.
		show(false, () => {
			TicketRewardPopup.open(_location.stampTurnInTickets, close);
			_roundEarnings.stampEarningsContext.pendingTicketCollect = false;
			_roundEarnings.save();
		});
	}

	public void showCollectTicketsButton() {
		// Shows the location's turn-in amount with thousands separators.
		_collectTicketsText.text = string.Format("COLLECT {0}", _location.stampTurnInTickets.ToString("n0"));
		showButton(_collectTicketsButton, true);
		if(TicketCollectReadyEvent != null) {
			TicketCollectReadyEvent();
		}
	}

	public void turnInCollection() {
		// Stored progress is turned in and pendingTurnIn is cleared and saved before the
		// animations, while pendingTicketCollect stays set until collectTurnInTickets. After 1s
		// the event is logged with the current turn-in count as the series. A count of 1 plays the
		// postcard unlock and waits for the Nice button; any other count goes straight to the
		// collect button.
		_postCard.interactable = false;
		_turnInCollectionButton.SetActive(false);
		_stampProgressContext.turnInCollection();
		_roundEarnings.stampEarningsContext.pendingTurnIn = false;
		_roundEarnings.save();
		for(int i = 0; i < _stamps.Count; i++) {
			_stamps[i].animateTurnIn();
		}

		SoundManager.instance.playSound(SoundManager.Sound.GAIN_SOMETHING);

		Utils.leanSetTimeout(1f, () => {
			Dictionary<string, string> eventData = new Dictionary<string, string>();
			eventData["Location"] = _location.name;
			eventData["Series"] = _stampProgressContext.turnInCount.ToString();
			AnalyticsManager.instance.LogEvent("StampCollection", eventData);

			if(_stampProgressContext.turnInCount == 1) {
				unlockPostcard(() => {
					showButton(_niceButton, true);
					if(PostcardUnlockedEvent != null) {
						PostcardUnlockedEvent();
					}
				});
			} else {
				showCollectTicketsButton();
			}
		});
	}

	/// <summary>
	/// The button is activated before it fades in and deactivated only after it fades out, so the
	/// fade is visible both ways.
	/// </summary>
	private void showButton(GameObject button, bool shouldShow, float delay = 0f) {
		if(shouldShow) {
            button.SetActive(true);
        }
		float alpha = shouldShow ? 1f : 0f;
		LeanTween.FadeTo(button, alpha, 0.25f, delay, true).setOnComplete(() => {
			if(!shouldShow) {
				button.SetActive(false);
			}
		});
	}

	/// <summary>
	/// Outside the round-results state, a request to show turns on the close button instead;
	/// requests to hide always fade out the done button.
	/// </summary>
	private void showDoneButton(bool shouldShow, float delay = 0f) {
		if(MainGame.instance.state != MainGame.GameState.ROUND_RESULTS && shouldShow) {
			closeButton.SetActive(true);
			return;
		}
        if(shouldShow) {
            doneButton.SetActive(true);
        }
        float alpha = shouldShow ? 1f : 0f;
        LeanTween.FadeTo(doneButton, alpha, 0.25f, delay, true).setOnComplete(() => {
            if(!shouldShow) {
                doneButton.SetActive(false);
            }
        });
    }

    /// <summary>
    /// Tweens the content alpha from the opposite value over 0.25s after the delay; when showing,
    /// the title image and the name also pop in from a wide, flat scale with an elastic ease.
    /// </summary>
    private void showContent(bool shouldShow, float delay = 0f, System.Action onComplete = null) {
		if(bookContentCanvasGroup == null) {
			return;
		}

		float opacityValue = shouldShow ? 1f : 0f;
		LeanTween.ValueTo(gameObject, 1f - opacityValue, opacityValue, 0.25f, delay).setOnUpdate((float value) => {
			bookContentCanvasGroup.alpha = value;
		}).setOnComplete(onComplete);
		if(shouldShow) {
			locationNameText.transform.localScale = Vector3.one;
			_locationTitleImage.transform.localScale = new Vector3(1.1f, 1.1f, 1.1f);
			LeanTween.ScaleFrom(_locationTitleImage.gameObject, new Vector3(3, 0.25f, 1), 1f, 0.3f).setEase(LeanTweenType.easeOutElastic);
			LeanTween.ScaleFrom(locationNameText.gameObject, new Vector3(3, 0.25f, 1), 1f, 0.3f).setEase(LeanTweenType.easeOutElastic);
			LeanTween.FadeFrom(_locationTitleImage.gameObject, 0f, 0.25f, 0.3f);
			LeanTween.FadeFrom(locationNameText.gameObject, 0f, 0.25f, 0.3f);
		}
	}

	/// <summary>
	/// Fades the book in, scales it to 1.1x and straightens its rotation over 0.75s; the open
	/// animation and sound start 0.25s after the delay.
	/// </summary>
	private void animateBook(float delay = 0f) {
		bookMainCanvasGroup.fadeTo(1f, 0.5f, null, delay);
		LeanTween.ScaleTo(bookAnimator.gameObject, Vector3.one * 1.1f, 0.75f, delay).setEase(LeanTweenType.easeOutCirc);
		Utils.leanSetTimeout(delay + 0.25f, () => openBook(true));
		LeanTween.RotateTo(bookAnimator.gameObject, Vector3.zero, 0.75f, delay);
	}

	private void openBook(bool shouldOpen) {
		if(bookAnimator == null) {
			return;
		}
		if(shouldOpen) {
			SoundManager.instance.playSound(SoundManager.Sound.BOOK_OPEN);
		}
		bookAnimator.Play(shouldOpen ? BOOK_OPEN_ANIM : BOOK_CLOSE_ANIM);
	}

	/// <summary>
	/// Phase 0 queues the first tip only while the StampsHelpShown key is absent. Phase 1 sets that
	/// key and queues the second tip, so both stop after the first add. Phase 2 sets the key and
	/// queues both tips regardless.
	/// </summary>
	public void showHelp(int phase) {
		switch(phase) {
			case 0:
			if(PlayerPrefs.HasKey("StampsHelpShown")) {
				return;
			}
			Ftux.queueMessage(new FtuxMessage{
				message = "Collect <color=yellow>stamp pieces</color> during bingo games to gain avatars and other rewards!",
				arrowPos = _stampPieceGrid.transform,
				hasSkipButton = false,
				pos = Ftux.FtuxPosition.BOTTOM
			});
			break;
			case 1:
			if(PlayerPrefs.HasKey("StampsHelpShown")) {
				return;
			}
			PlayerPrefs.SetInt("StampsHelpShown", 1);
			Ftux.queueMessage(new FtuxMessage{
				message = "Complete a full stamp collection and <color=yellow>turn in</color> for tickets and a special postcard!",
				hasSkipButton = false,
				pos = Ftux.FtuxPosition.BOTTOM
			});
			break;
			case 2:
			PlayerPrefs.SetInt("StampsHelpShown", 1);
			Ftux.queueMessage(new FtuxMessage{
				message = "Collect <color=yellow>stamp pieces</color> during bingo games to gain avatars and other rewards!",
				hasSkipButton = false,
				pos = Ftux.FtuxPosition.BOTTOM
			});
			Ftux.queueMessage(new FtuxMessage{
				message = "Complete a full stamp collection and <color=yellow>turn in</color> for tickets and a special postcard!",
				hasSkipButton = false,
				pos = Ftux.FtuxPosition.BOTTOM
			});
			break;
		}
	}
}
