/*
 * Lets the player browse avatars by category in a paged, scrolling grid, pick one to preview in a
 * chosen color, and then save it, buy it, download it, trade in duplicates or jump to where it is
 * earned. The static open method builds and initialises one loader per avatar, selects the saved
 * avatar, restores the saved color, shows that avatar's category and scrolls to it. Choosing a
 * grid item goes through selectAvatar, which rebinds the display panel from that avatar's
 * AvatarContext. Download start, finish and error events also rebind the panel. Most handlers read
 * _currentlySelectedItem without a null check, so open must have selected an item before any of
 * them run.
 */
using com.absolute.data;
using com.absolute.system;
using System;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

/// <summary>
/// A popup controller that is opened through its static open method; its instance state is filled
/// in inside the openPopup callback.
/// </summary>
public class AvatarSelectPopup : Popup {
    /// <summary>
    /// Each grid row adds this much height to the backing; with the top padding, 4 rows give a
    /// backing of 10 + 4 * 256 = 1034.
    /// </summary>
    private const float BACKING_HEIGHT_PER_ROW = 256f;
    private const float BACKING_TOP_PADDING = 10f;
    /// <summary>
    /// Height of one page of the item grid, which holds AVATARS_PER_SCREEN items.
    /// </summary>
    private const float GRID_HEIGHT_PER_SCREEN = 706.538523f;
    /// <summary>
    /// The default height of the unlock text is used when one action button sits below it;
    /// bindDisplayPanel switches to the taller no-button height or the shorter double-button
    /// height.
    /// </summary>
    private const float UNLOCK_TEXT_BUTTON_HEIGHT = 240f;
    private const float UNLOCK_TEXT_NO_BUTTON_HEIGHT = 364f;
    private const float UNLOCK_TEXT_DOUBLE_BUTTON_HEIGHT = 193.49f;
    /// <summary>
    /// A page holds 15 avatars, which is 3 rows of AVATARS_PER_ROW; showCategory rounds item counts
    /// up to whole pages.
    /// </summary>
    private const int AVATARS_PER_SCREEN = 15;
    private const int AVATARS_PER_ROW = 5;
    public delegate void OnClose();
    public delegate void OnColorPreview(AvatarContext.Color previewedColor);
    public delegate void OnColorSelected(AvatarContext.Color selectedColor);

    /// <summary>
    /// ColorPreviewEvent is raised by previewColor, ColorSelectedEvent by selectColor, and
    /// CloseEvent by both close paths just before base.close.
    /// </summary>
    public event OnColorPreview ColorPreviewEvent;
    public event OnColorSelected ColorSelectedEvent;
    public event OnClose CloseEvent;

    #region Serialized Variables
    [SerializeField]
    private UserDisplay _userPreview;
    [SerializeField]
    private Material _epicMaterial;
    [SerializeField]
    private Material _grayscaleMaterial;

    [SerializeField]
    private TMP_Text unlockText;
    [SerializeField]
    private TMP_Text _saveButtonText;
    [SerializeField]
    private TMP_Text _expirationText;
    [SerializeField]
    private TMP_Text _buyButtonText;
    [SerializeField]
    private TMP_Text _ticketBuyText;
    [SerializeField]
    private GridLayoutGroup _itemGrid;
    [SerializeField]
    private RectTransform _itemGridRect;
    [SerializeField]
    private RectTransform _inUseTextRect;
    [SerializeField]
    private RectTransform _colorSelectPanelRect;
    [SerializeField]
    private RectTransform _gridBackingRect;
    [SerializeField]
    private RectTransform _unlockTextRect;
    [SerializeField]
    private RectTransform _epicSparkles;
    [SerializeField]
    private ContentScrollRectSnap _snapScript;
    [SerializeField]
    private ScrollRect scrollRect;
    [SerializeField]
    private Button saveButton;
    [SerializeField]
    private Button _downloadButton;
    [SerializeField]
    private GameObject goButton;
    [SerializeField]
    private GameObject buyButton;
    [SerializeField]
    private GameObject _ticketBuyButton;
    [SerializeField]
    private GameObject _turnInButton;
    [SerializeField]
    private GameObject _warningIcon;
    [SerializeField]
    private GameObject _downloadingText;
    [SerializeField]
    private GameObject _limitedIcon;
    [SerializeField]
    private GameObject _tradeAvatarsButton;
    [SerializeField]
    private GameObject _avatarItemLoaderPrefab;
    [SerializeField]
    private GameObject _avatarSelectItemPrefab;
    [SerializeField]
    private List<AvatarSelectItemLoader> _avatarItems = new List<AvatarSelectItemLoader>();
    [SerializeField]
    private Scrollbar _scrollBar;

    [SerializeField]
    private List<AvatarSelectColorItem> _avatarColors = new List<AvatarSelectColorItem>();
    [SerializeField]
    private List<ContentCategoryTab> _categoryButtons = new List<ContentCategoryTab>();
    #endregion
    /// <summary>
    /// showCategory returns early when asked for the current category, so open passes force to
    /// rebuild the grid even when the category is already COMMON.
    /// </summary>
    private ContentCategory _currentCategory = ContentCategory.COMMON;
    /// <summary>
    /// Holds the loader of the saved avatar once it reports in through onAvatarItemLoaded, or after
    /// onSaveClick; it stays null until then.
    /// </summary>
    private AvatarSelectItemLoader _currentSavedItem;
    /// <summary>
    /// Read without a null check by close, the save, buy, download and go handlers, previewColor,
    /// selectColor and onExpirationTextUpdate.
    /// </summary>
    private AvatarSelectItemLoader _currentlySelectedItem;
    /// <summary>
    /// The items of the shown category in grid order, rebuilt by showCategory; scrollToAvatar uses
    /// a position in this list as the grid slot.
    /// </summary>
    private List<AvatarSelectItemLoader> _currentShowingAvatarItems = new List<AvatarSelectItemLoader>();
    /// <summary>
    /// Nullable so that the first selectColor call never matches and returns early.
    /// </summary>
    private AvatarContext.Color? _currentColor;
    /// <summary>
    /// Can differ from _currentColor after a press-and-hold preview, because previewing does not
    /// change the selected color.
    /// </summary>
    private AvatarContext.Color _currentPreviewColor;
    /// <summary>
    /// Starts at -1 so the first expiration update always runs: (int)-1f is -1, and Time.time is
    /// never negative.
    /// </summary>
    private float _lastUpdateSecond = -1f;

    /// <summary>
    /// Enabled only while a color is held down, and disabled again by onColorHoldEnd or once the
    /// preview fires.
    /// </summary>
    [SerializeField]
    private UpdateComponent _colorHoldUpdate;
    [SerializeField]
    private UpdateComponent _expirationTimerUpdate;
    private AvatarContext.Color _lastHeldColor;

    [SerializeField]
    private ParticleSystem _colorPreviewParticles;
    private float _colorHoldStartTime;

    /// <summary>
    /// When set, both close paths reopen UserProfilePopup.
    /// </summary>
    private bool _fromUserProfile = false;
    /// <summary>
    /// Lets subscribeToEvents be called more than once without adding the same handlers twice.
    /// </summary>
    private bool _subscribedToEvents = false;

    public Material epicMaterial {
        get {
            return _epicMaterial;
        }
    }

    public Material grayscaleMaterial {
        get {
            return _grayscaleMaterial;
        }
    }

    public RectTransform epicSparkles {
        get {
            return _epicSparkles;
        }
    }

    public GameObject AvatarSelectItemPrefab {
        get {
            return _avatarSelectItemPrefab;
        }
    }

    public AvatarContext.Color currentPreviewColor {
        get {
            return _currentPreviewColor;
        }
    }

    #region Unity Callbacks
    private void Awake() {
        subscribeToEvents(true);
    }
    private void OnDestroy() {
        subscribeToEvents(false);
    }

    private void subscribeToEvents(bool subscribe) {
        // A repeated call with the same value does nothing, so Awake and OnDestroy cannot
        // double-subscribe or double-unsubscribe.
        if(_subscribedToEvents == subscribe) return;
        _subscribedToEvents = subscribe;

        if(subscribe) {
            // Both completion and error go to onDownloadFinished, so the panel leaves its
            // downloading state whichever way the request ends.
            AsyncAvatarImage.DownloadCompleteEvent += onDownloadFinished;
            AsyncAvatarImage.DownloadErrorEvent += onDownloadFinished;
            AsyncAvatarImage.DownloadStartedEvent += onDownloadStarted;
        } else {
            AsyncAvatarImage.DownloadCompleteEvent -= onDownloadFinished;
            AsyncAvatarImage.DownloadErrorEvent -= onDownloadFinished;
            AsyncAvatarImage.DownloadStartedEvent -= onDownloadStarted;
        }
    }
    /// <summary>
    /// The avatar index is ignored: the panel of whichever avatar is selected is rebound.
    /// </summary>
    private void onDownloadStarted(int avatarIndex) {
        if(_currentlySelectedItem != null && _currentlySelectedItem.AvatarItem != null) {
            bindDisplayPanel(_currentlySelectedItem.AvatarItem.context);
        }
    }
    private void onDownloadFinished(BestHTTP.HTTPRequest request) {
        if(_currentlySelectedItem != null && _currentlySelectedItem.AvatarItem != null) {
            bindDisplayPanel(_currentlySelectedItem.AvatarItem.context);
        }
    }

    /// <summary>
    /// For the current avatar we're using, check if the avatar item has loaded and currently saved as current selected
    /// </summary>
    public void onAvatarItemLoaded(AvatarSelectItemLoader loadedItem) {
        // Only the loader for the saved avatar is kept; setInUseText then moves the badge onto the
        // currently selected item.
        if(loadedItem.avatarIndex == UserInfo.instance.Avatar) {
            _currentSavedItem = loadedItem;
            setInUseText();
        }
    }

    /// <summary>
    /// Records which color is held and when; the enabled update component then checks the hold time
    /// each frame.
    /// </summary>
    public void onColorHoldStart(AvatarContext.Color color) {
        _lastHeldColor = color;
        _colorHoldStartTime = Time.time;
        _colorHoldUpdate.enabled = true;
    }

    public void onColorHoldUpdate() {
        var timeHeldDown = Time.time - _colorHoldStartTime;
        // The preview fires after half a second of holding: a press at 3.2 s fires on the first
        // update at or after 3.7 s.
        if (timeHeldDown >= 0.5f) {
            previewColor(_lastHeldColor);
            SoundManager.instance.playSound(SoundManager.Sound.TWINKLE);
            // The mouse position is converted through the first canvas's world camera, and z is
            // set to 0 so the particles appear at the pointer in world space.
            Vector3 pos = _canvases[0].worldCamera.ScreenToWorldPoint(Input.mousePosition);
            pos.z = 0;
            _colorPreviewParticles.transform.position = pos;
            _colorPreviewParticles.Emit(10);
            // Disabled right after firing so one hold gives one preview and one burst.
            _colorHoldUpdate.enabled = false;
        }
    }

    public void onColorHoldEnd() {
        _colorHoldUpdate.enabled = false;
    }

    public void onScrollRectValueChanged(Vector2 value) {
        // Copies the grid's vertical position onto the backing so the backing scrolls with the
        // items; its x stays as it is.
        _gridBackingRect.anchoredPosition = new Vector2(_gridBackingRect.anchoredPosition.x, _itemGridRect.anchoredPosition.y);
    }

    public void onExpirationTextUpdate() {
        // Runs at most once per whole second: at times 12.3 and 12.9 both truncate to 12 and the
        // second call is skipped, while a call at 13.0 runs.
        if(((int)Time.time) != ((int)_lastUpdateSecond)) {
            DownloadableAvatarContext avatarContext = _currentlySelectedItem.AvatarItem.context.downloadableAvatarContext;
            // Once expired, the panel is rebound so it can switch to its expired layout.
            if (avatarContext.isExpired) {
                bindDisplayPanel(_currentlySelectedItem.AvatarItem.context);
            }
            _expirationText.text = string.Format("<color=#00FFF2FF>Time Left:</color> {0}", Utils.convertTimerString(avatarContext.expirationDateTime.Value, true));
            _lastUpdateSecond = Time.time;
        }
    }

    public void onScrollBarDragStart(BaseEventData eventData) {
        // Forwards events from an EventTrigger to the scrollbar so dragging there moves the bar;
        // the cast expects a pointer event.
        _scrollBar.OnBeginDrag((PointerEventData)eventData);
    }

    public void onScrollBarDrag(BaseEventData eventData) {
        _scrollBar.OnDrag((PointerEventData)eventData);
    }
    #endregion

    public static void open(bool fromUserProfile_ = false) {
        PopupManager.instance.openPopup<AvatarSelectPopup>(PopupManager.PopupId.AVATAR_SELECT, (popup) => {
            popup._fromUserProfile = fromUserProfile_;
            // Starts by loading any prefabs...
            for (int i = 0; i < popup._avatarItems.Count; i++) {
                popup._avatarItems[i].Init(popup);
            }
            for (int i = popup._avatarItems.Count; i < DownloadManager.instance.avatars.Count; i++) {
                popup.addAvatarSelectItemLoader(i);
                popup._avatarItems[i].Init(popup);
            }
            for (int i = 0; i < popup._avatarColors.Count; i++) {
                popup._avatarColors[i].init(popup);
            }

            // Cleared so that a selection left from an earlier opening is not carried over; the
            // saved avatar's loader is selected next.
            popup._currentlySelectedItem = null;
            popup._avatarItems[UserInfo.instance.Avatar].Select(true);

            // Passing save as false restores the saved color without writing it back; this must
            // follow the selection, because selectColor reads _currentlySelectedItem.
            popup.selectColor(UserInfo.instance.AvatarColor, false);
            popup._userPreview.init(UserInfo.instance);
            // The help sequence plays once; showHelp writes the AvatarHelpShown key that this
            // check reads.
            popup.show(true, () => {
                if (!PlayerPrefs.HasKey("AvatarHelpShown")) {
                    popup.showHelp();
                }
            });
            // A newly won avatar takes priority: its category is shown and the grid scrolls to it
            // instead of to the saved avatar.
            if (AvatarContext.hasNewAvatar) {
                popup.handleNewAvatar();
            } else {
                popup.showCategory(AvatarContext.categoryById(UserInfo.instance.Avatar), true);
                popup.scrollToAvatar(UserInfo.instance.Avatar);
            }
            popup.setInUseText();
        });
    }

    public override void reset() {
        base.reset();
    }

    public override void close() {
        // Asks before closing only when the selected avatar is not the saved one, is unlocked,
        // usable and downloaded, and the popup is not being force-closed.
        if(_currentlySelectedItem.avatarIndex != UserInfo.instance.Avatar && !_currentlySelectedItem.AvatarItem.isLocked && _currentlySelectedItem.AvatarItem.context.canUse && !isForceClosing && !_currentlySelectedItem.AvatarItem.context.missingDownload) {
            // Save! stores the selection and reopens the profile if the popup came from there. No
            // reopens the profile in the same way, clears the new-avatar alerts, raises CloseEvent
            // and closes.
            Error.showMessage("Are you sure?", "You selected a different avatar!\n<color=yellow>Did you want to save it?</color>", "Save!", "No", (error) => {
                UserInfo.instance.Avatar = _currentlySelectedItem.avatarIndex;
                if (_fromUserProfile) {
                    UserProfilePopup.open();
                }
            }, (error) => {
                if (_fromUserProfile) {
                    UserProfilePopup.open();
                }
                removeAllNew();
                if (CloseEvent != null) {
                    CloseEvent();
                }
                base.close();
            }, true);
        } else {
            // Without a prompt, the popup animates out first and then does the same cleanup; the
            // profile is not reopened when force-closing.
            show(false, () => {
                if (_fromUserProfile && !isForceClosing) {
                    UserProfilePopup.open();
                }
                removeAllNew();
                if (CloseEvent != null) {
                    CloseEvent();
                }
                base.close();
            });
        }
    }

    #region Button Callbacks
    public void onCategoryButtonClick(int category) {
        // Tab buttons pass the category as an int, which is cast straight to ContentCategory.
        showCategory((ContentCategory)category);
    }

    public void onSaveClick() {
        // The named tween is stopped and the scale reset to 1 so that rapid clicks do not stack
        // bounces; the button then springs back from 0.85 with an elastic ease.
        LeanTween.StopByName("saveBounce");
        saveButton.transform.localScale = Vector3.one;
        LeanTween.ScaleFrom(saveButton.gameObject, new Vector3(0.85f, 0.85f, 0.85f), 0.5f, 0f).setEase(LeanTweenType.easeOutElastic).setName("saveBounce");
        // Disabled because the selected avatar is now the one in use.
        saveButton.interactable = false;
        UserInfo.instance.Avatar = _currentlySelectedItem.avatarIndex;
        SoundManager.instance.playSound(SoundManager.Sound.CLICK3);
        // The previously saved loader refreshes its own UI before the saved reference moves to the
        // new item.
        if(_currentSavedItem != null) _currentSavedItem.bindUI();
        _saveButtonText.text = "In Use";
        setInUseText();
        _currentSavedItem = _currentlySelectedItem;
        // Rebinding shows the panel in its in-use state.
        bindDisplayPanel(_currentlySelectedItem.AvatarItem.context);
    }

    public void onGoClick() {
        LeanTween.StopByName("goBounce");
        goButton.transform.localScale = Vector3.one;
        LeanTween.ScaleFrom(goButton, new Vector3(0.85f, 0.85f, 0.85f), 0.5f, 0f).setEase(LeanTweenType.easeOutElastic).setName("goBounce");
        // After the hide animation, the popup routes by how the avatar is obtained. Each route
        // waits 0.5 s before opening the next popup, and other methods simply close.
        show(false, () => {
            ObtainMethod method = _currentlySelectedItem.AvatarItem.context.obtainMethod;
            switch (method) {
                case ObtainMethod.AWARD_O_METER:
                    Utils.leanSetTimeout(0.5f, () => {
                        AchievementsPopup.open();
                    });
                    break;
                case ObtainMethod.CHEST:
                case ObtainMethod.STAMPS:
                    LocationContext.Location location = _currentlySelectedItem.AvatarItem.context.location;
                    MainLobby.instance.scrollRectSnap.scrollToLocation(location, false);
                    // The lobby always scrolls to the location, but the card select opens only if
                    // that location is unlocked.
                    if (!location.getContext().isLocked) {
                        Utils.leanSetTimeout(0.5f, () => {
                            CardSelect.open(DownloadManager.instance.locations.Find(item => item.location == location));
                        });
                    }
                    break;
                case ObtainMethod.LEADERBOARD_1:
                case ObtainMethod.LEADERBOARD_2:
                    Utils.leanSetTimeout(0.5f, () => {
                        LeaderboardPopup.open();
                    });
                    break;
            }
            base.close();
        });
    }

    public void onDownloadClick() {
        // Disabled to stop repeat requests; the download events then rebind the panel to show
        // progress or the result.
        _downloadButton.interactable = false;
        _currentlySelectedItem.AvatarItem.asyncAvatarImage.Execute(_currentlySelectedItem.avatarIndex);
    }

    public void onTicketBuyClick() {
        // The ticket price is the first currency denomination of the first ticket IAP, the same
        // expression bindDisplayPanel shows on the button.
        int ticketAmount = MainGame.instance.getIapsByType(CurrencyContext.CurrencyType.TICKETS)[0].currencies[0].denomination;
        int avatarIndex = _currentlySelectedItem.avatarIndex;
        // With too few tickets the player gets the low-tickets notice, and no confirmation dialog
        // is shown.
        if (UserInfo.instance.Tickets < ticketAmount) {
            UserInfo.instance.notifyLowTickets("You need more tickets to get this avatar :(\n<size=+20><color=#FFEB04>GET MORE!</size></color>");
            return;
        }
        // Yes grants the avatar, makes it current, deducts tickets, saves and reopens this popup;
        // No also reopens it, both with fromUserProfile set.
        Error.showMessage("Buy Avatar?", string.Format("<b>Would you like to purchase this avatar for <color=yellow>{0} tickets</color> ?<size=60></b>", ticketAmount.ToString("n0")), "Yes", "No", (error) => {
            UserInfo.instance.gainAvatar(avatarIndex);
            UserInfo.instance.Avatar = avatarIndex;
            UserInfo.instance.Tickets -= ticketAmount;
            UserInfo.instance.save(false);
            AvatarSelectPopup.open(true);
        }, (error) => {
            AvatarSelectPopup.open(true);
        }, true);
    }

    public void onBuyClick() {
        // The coin price comes from the avatar's context, and the flow mirrors the ticket
        // purchase.
        int cointAmount = _currentlySelectedItem.AvatarItem.context.coinAmount;
        int avatarIndex = _currentlySelectedItem.avatarIndex;
        if (UserInfo.instance.Coins < cointAmount) {
            UserInfo.instance.notifyLowCoins("You need more coins to get this avatar :(\n<size=+20><color=#FFEB04>GET MORE!</size></color>");
            return;
        }
        Error.showMessage("Buy Avatar?", string.Format("<b>Would you like to purchase this avatar for <color=yellow>{0} coins</color> ?<size=60></b>", cointAmount.ToString("n0")), "Yes", "No", (error) => {
            UserInfo.instance.gainAvatar(avatarIndex);
            UserInfo.instance.Avatar = avatarIndex;
            UserInfo.instance.Coins -= cointAmount;
            UserInfo.instance.save(false);
            AvatarSelectPopup.open(true);
        }, (error) => {
            AvatarSelectPopup.open(true);
        }, true);
    }

    public void onTurnInClick() {
        // Each button uses its own tween name, so stopping one bounce does not cancel another.
        LeanTween.StopByName("tB");
        _turnInButton.transform.localScale = Vector3.one;
        LeanTween.ScaleFrom(_turnInButton, new Vector3(0.85f, 0.85f, 0.85f), 0.5f, 0f).setEase(LeanTweenType.easeOutElastic).setName("tB");
        AvatarTradePopup.open(_currentlySelectedItem.avatarIndex);
    }

    public void onManageAvatarsClick() {
        LeanTween.StopByName("mB");
        _tradeAvatarsButton.transform.localScale = Vector3.one;
        LeanTween.ScaleFrom(_tradeAvatarsButton, new Vector3(0.85f, 0.85f, 0.85f), 0.5f, 0f).setEase(LeanTweenType.easeOutElastic).setName("mB");
        AvatarTradePopup.open();
    }
    #endregion

    private void scrollToAvatar(int avatarIndex) {
        int itemIndex = 0;
        // A linear search for the avatar's slot among the visible items; if it is not in the shown
        // category, the index stays 0 and the grid scrolls to the start.
        for (int i = 0; i < _currentShowingAvatarItems.Count; i++) {
            if (_currentShowingAvatarItems[i].avatarIndex == avatarIndex) {
                itemIndex = i;
                break;
            }
        }
        _snapScript.scrollToIndex(itemIndex, true, AVATARS_PER_SCREEN);
    }

    private void addAvatarSelectItemLoader(int avatarIndex, System.Action onComplete = null) {
        // Parented under the grid rect so the layout group positions it; the caller must pass
        // increasing indices so list order matches avatar index.
        GameObject obj = Instantiate(_avatarItemLoaderPrefab, _itemGridRect);
        if (obj != null) {
            AvatarSelectItemLoader avatarItemLoader = obj.GetComponent<AvatarSelectItemLoader>();
            avatarItemLoader.avatarIndex = avatarIndex;
            _avatarItems.Add(avatarItemLoader); 
        }
    }

    public void previewColor(AvatarContext.Color colorToPreview) {
        _currentPreviewColor = colorToPreview;
        // An avatar the player cannot use is previewed in the grayscale material and the color is
        // ignored, but the event still carries the requested color.
        if (!DownloadManager.instance.avatars[_currentlySelectedItem.avatarIndex].canUse) {
            _userPreview.setAvatar(_currentlySelectedItem.avatarIndex, _grayscaleMaterial);
        } else {
            _userPreview.setAvatar(_currentlySelectedItem.avatarIndex, colorToPreview);
        }
        if (ColorPreviewEvent != null) {
            ColorPreviewEvent(colorToPreview);
        }
    }

    private void setInUseText() {
        // Nothing to attach the badge to until the selected loader has its item.
        if (_currentlySelectedItem.AvatarItem == null) {
            return;
        }
        // Both named tweens are stopped so that rapid calls do not overlap.
        LeanTween.StopByName("inUseMove");
        LeanTween.StopByName("inUseMove2");
        // The badge shrinks over 0.15 s and, once hidden, is reparented to the selected item at y
        // -60; SetAsLastSibling draws it above the item.
        LeanTween.ScaleTo(_inUseTextRect.gameObject, Vector3.zero, 0.15f, 0f).setName("inUseMove").setEase(LeanTweenType.easeInBack).setOnComplete(() => {
            _inUseTextRect.transform.SetParent(_currentlySelectedItem.AvatarItem.transform, true);
            _inUseTextRect.localPosition = new Vector3(0, -60f, 0);
            _inUseTextRect.SetAsLastSibling();
        });
        // Delayed by 0.15 s so the badge grows back elastically only after the move.
        LeanTween.ScaleTo(_inUseTextRect.gameObject, Vector3.one, 0.75f, 0.15f).setEase(LeanTweenType.easeOutElastic).setName("inUseMove2");
    }

    private void handleNewAvatar() {
        // GetInt returns 0 when the key is absent. The key is deleted afterwards so the new alert
        // shows only once, and collections listeners are notified.
        int newAvatar = PlayerPrefs.GetInt("newAvatar");
        showCategory(AvatarContext.categoryById(newAvatar), true);
        scrollToAvatar(newAvatar);
        _avatarItems[newAvatar].ShowNewAlert(true);
        PlayerPrefs.DeleteKey("newAvatar");
        UserInfo.instance.notifyUpdate(UserInfo.UserInfoData.COLLECTIONS);
    }

    private void removeAllNew() {
        // Clears every new-avatar alert when the popup closes.
        for (int i = 0; i < _avatarItems.Count; i++) {
            _avatarItems[i].ShowNewAlert(false);
        }
    }

    private void showCategory(ContentCategory category, bool force = false) {
        if(_currentCategory == category && !force) return;
        
        LeanTween.StopByName("itemGridDisable");
        for(int i = 0; i < _categoryButtons.Count; i++) {
            // Tabs are numbered from 1 in the enum, so button i is selected when the category
            // equals i + 1.
            _categoryButtons[i].select((i + 1) == (int)category);
        }
        int itemCount = 0;
        _currentShowingAvatarItems.Clear();
        for(int i = 0; i < _avatarItems.Count; i++) {
            if(AvatarContext.categoryById(_avatarItems[i].avatarIndex) == category) {
                _avatarItems[i].gameObject.SetActive(true);
                // Only the first page's 15 items are explicitly unculled, so the first visible
                // page draws at once.
                if (itemCount < AVATARS_PER_SCREEN) {
                    _avatarItems[i].HandleOnCullStateChanged(false);
                }
                ++itemCount;
                _currentShowingAvatarItems.Add(_avatarItems[i]);
            } else {
                _avatarItems[i].gameObject.SetActive(false);
            }
        }
        // Example with 17 items: rows = ceil(17 / 5) = 4; 17 % 15 = 2, so the count rounds up to
        // 30, which is 2 pages. The grid is then 2 * 706.54 ≈ 1413.08 high and the backing 10 + 4
        // * 256 = 1034. With 0 items: 0 rows, 0 pages, grid 0, backing 10.
        int rows = Mathf.CeilToInt(itemCount / (float)AVATARS_PER_ROW);
        if(itemCount % AVATARS_PER_SCREEN != 0) {
            itemCount += AVATARS_PER_SCREEN - (itemCount % AVATARS_PER_SCREEN);
        }
        // After this division itemCount holds the page count, which the snap script receives.
        itemCount /= AVATARS_PER_SCREEN;

        float gridHeight = itemCount * GRID_HEIGHT_PER_SCREEN;
        float backingHeight = BACKING_TOP_PADDING + rows * BACKING_HEIGHT_PER_ROW;
        // The layout group is enabled just long enough to arrange the items and disabled after 0.1
        // s; the named timeout is stopped at the top so a quick category change cannot disable it
        // early.
        _itemGrid.enabled = true;
        _itemGridRect.sizeDelta = new Vector2(_itemGridRect.sizeDelta.x, gridHeight);
        _gridBackingRect.sizeDelta = new Vector2(_gridBackingRect.sizeDelta.x, backingHeight);
        _snapScript.init(itemCount);
        // Each category opens scrolled to the top.
        scrollRect.verticalNormalizedPosition = 1;
        Utils.leanSetTimeout(0.1f, () => _itemGrid.enabled = false).setName("itemGridDisable");
        _currentCategory = category;
    }

    public void selectColor(AvatarContext.Color color, bool save = true) {
        // Picking the color already selected does nothing, not even the click sound.
        if(_currentColor != null && color == _currentColor) {
            return;
        }
        _currentColor = color;
        _currentPreviewColor = color;
        
        SoundManager.instance.playSound(SoundManager.Sound.CLICK2);
        
        if(ColorSelectedEvent != null) {
            ColorSelectedEvent(color);
        }

        // The cast is valid because _currentColor was assigned just above.
        _userPreview.setAvatar(_currentlySelectedItem.avatarIndex, (AvatarContext.Color)_currentColor);

        // Only open passes false, so restoring the saved color on opening is not written back.
        if(save) {
            UserInfo.instance.AvatarColor = (AvatarContext.Color)_currentColor;
        }
    }
    
    private void bindDisplayPanel(AvatarContext context) {
        // Every optional element is hidden and the text height reset first, so each branch below
        // only has to turn on what its state needs.
        buyButton.SetActive(false);
        goButton.SetActive(false);
        saveButton.gameObject.SetActive(false);
        _turnInButton.SetActive(false);
        _downloadButton.gameObject.SetActive(false);
        _expirationText.gameObject.SetActive(false);
        _warningIcon.SetActive(false);
        _downloadingText.SetActive(false);
        _limitedIcon.SetActive(false);
        _ticketBuyButton.SetActive(false);
        _expirationTimerUpdate.enabled = false;
        _unlockTextRect.sizeDelta = new Vector2(_unlockTextRect.sizeDelta.x, UNLOCK_TEXT_BUTTON_HEIGHT);

        // Limited-time downloaded avatars show the limited icon and start the once-per-second
        // countdown.
        if (context.isDownloadedContent && context.downloadableAvatarContext.isLimitedTime) {
            _limitedIcon.SetActive(true);
            _expirationTimerUpdate.enabled = true;
            _expirationText.gameObject.SetActive(true);
        }

        // Undownloaded content shows either a downloading note, or a warning with a storage
        // message (no button, so taller text) or a retry download button.
        if (context.missingDownload) {
            if (context.downloadableAvatarContext.downloading) {
                _downloadingText.SetActive(true);
                unlockText.text = string.Empty;
            } else {
                _warningIcon.SetActive(true);
                if (!CacheManager.instance.hasMinimumRequiredDiskSpace) {
                    _unlockTextRect.sizeDelta = new Vector2(_unlockTextRect.sizeDelta.x, UNLOCK_TEXT_NO_BUTTON_HEIGHT);
                    unlockText.text = "<color=white><size=-5>You do not have enough storage space ):</size></color>\n" +
                        "<size=-10>Please clear up some space to download this avatar!</size>";
                } else {
                    _downloadButton.interactable = true;
                    _downloadButton.gameObject.SetActive(true);
                    unlockText.text = "<color=white>Unable to download avatar.. ):</color>" +
                        "<size=-10>\nPlease check your internet connection!</size>";
                }
            }
            // Deal with the expiration of this avatar...
            if (context.isExpired) {
                _expirationTimerUpdate.enabled = false;
                _expirationText.text = string.Format("<color=#FF0000FF>Last Seen:</color> {0}", context.downloadableAvatarContext.expirationDateTime.Value.ToShortDateString());
            }
        } else {
            // A locked avatar whose location is missing or expired can only be bought with
            // tickets, so any countdown is hidden.
            if ((context.missingLocation || context.isExpired) && context.isLocked) {
                    unlockText.text = "<size=65>Unlock now for:</size>";
                    _ticketBuyText.text = MainGame.instance.getIapsByType(CurrencyContext.CurrencyType.TICKETS)[0].currencies[0].denomination.ToString("n0");
                    _ticketBuyButton.SetActive(true);
                    // No expiration text or timer.. just hide it
                    _expirationText.gameObject.SetActive(false);
                    _expirationTimerUpdate.enabled = false;
            } else if (context.isLocked) {
                // Other locked avatars are described by how they are obtained; every case except
                // COINS offers the go button, which onGoClick routes.
                switch (context.obtainMethod) {
                    case ObtainMethod.COINS:
                        unlockText.text = "<size=65>Unlock now for:</size>";
                        _buyButtonText.text = context.coinAmount.ToString("n0");
                        buyButton.SetActive(true);
                        break;
                    case ObtainMethod.CHEST:
                        unlockText.text = string.Format("<size=65>Unlock this by:</size><color=white> Opening chests in\n <size=-5><color=yellow>{0}!</color></size>", context.location.getDisplayName());
                        goButton.SetActive(true);
                        break;
                    case ObtainMethod.AWARD_O_METER:
                        unlockText.text = "<size=65>Unlock this by:</size><color=white> Filling the \nAward-O-Meter!</color></size>";
                        goButton.SetActive(true);
                        break;
                    case ObtainMethod.STAMPS:
                        unlockText.text = string.Format("<size=65>Unlock this by:</size><color=white> Collecting Stamps in\n <size=+10><color=yellow>{0}!</color></size>", context.location.getDisplayName());
                        goButton.SetActive(true);
                        break;
                    case ObtainMethod.LEADERBOARD_1:
                        unlockText.text = "<size=65>Unlock this by:</size><color=white> Placing <color=yellow>1st</color> in the\n <size=+10><color=yellow>daily Leaderboards!</color></size>";
                        goButton.SetActive(true);
                        break;
                    case ObtainMethod.LEADERBOARD_2:
                        unlockText.text = "<size=65>Unlock this by:</size><color=white> Placing <color=yellow>2nd</color> in the\n <size=+10><color=yellow>daily Leaderboards!</color></size>";
                        goButton.SetActive(true);
                        break;
                }
            } else {
                // Unlocked avatars get the save button, labelled In Use and disabled when this
                // avatar is already saved.
                bool isCurrentlySaved = context.id == UserInfo.instance.Avatar;
                _saveButtonText.text = isCurrentlySaved ? "In Use" : "USE!";
                saveButton.interactable = !isCurrentlySaved && context.canUse;
                saveButton.gameObject.SetActive(true);
                _expirationText.gameObject.SetActive(false);
                _expirationTimerUpdate.enabled = false;
                if (context.canUse) {
                    if (context.isTradable) {
                        int avatarCount = AvatarContext.getCurrentlyOwnedAmount(context.id);
                        unlockText.text = string.Format("<size=60>- Unlocked -</size>\n<color=white>currently owned: <color=yellow>{0}</color></color>", avatarCount);
                        // Turn-in appears only for an avatar not in use with more than one copy,
                        // so one copy always remains: owning 3 shows it, owning 1 does not. The
                        // text is shrunk to fit both buttons.
                        if (!isCurrentlySaved && avatarCount > 1) {
                            _turnInButton.SetActive(true);
                            _unlockTextRect.sizeDelta = new Vector2(_unlockTextRect.sizeDelta.x, UNLOCK_TEXT_DOUBLE_BUTTON_HEIGHT);
                        } else {
                            _turnInButton.SetActive(false);
                        }
                    } else {
                        unlockText.text = "<size=60>- Unlocked -</size>\n<color=#00FFEAFF>(UNTRAdEABLE)</color>";
                        _turnInButton.SetActive(false);
                    }
                } else {
                    // canUse is false here: the avatar counts as unlocked, but no copies are
                    // owned.
                    unlockText.text = "<size=60>- Unlocked -</size>\n<color=red>You don't own any of this avatar ):</color>";
                }
            }
        }
    }

    public void selectAvatar(AvatarSelectItemLoader avatarItem) {
        // The previous item is deselected before the new one is stored and its panel bound from
        // DownloadManager's avatar list.
        if(_currentlySelectedItem != null) {
            _currentlySelectedItem.Select(false);
        }
        _currentlySelectedItem = avatarItem;
        AvatarContext context = DownloadManager.instance.avatars[avatarItem.avatarIndex];
        bindDisplayPanel(context);
        // Before any color is chosen the preview uses NONE; previewColor then applies the
        // grayscale material if the avatar cannot be used.
        AvatarContext.Color color = _currentColor != null ? (AvatarContext.Color)_currentColor : AvatarContext.Color.NONE;
        _userPreview.setAvatar(context.id, color);
        this.previewColor(color);
    }
    
    public void showHelp() {
        // Sets the flag that stops open from replaying this help, then queues four messages that
        // play in order; two of them point at the color panel and the trade button.
        PlayerPrefs.SetInt("AvatarHelpShown", 1);
        Ftux.queueMessage(new FtuxMessage() {
            message = "Avatars change your profile picture in Bingo! Avatars you have won " +
            "can be viewed and selected here. You can win more avatars in chests and by completing stamps!",
            hasSkipButton = false,
            pos = Ftux.FtuxPosition.BOTTOM
        }, false);
        Ftux.queueMessage(new FtuxMessage() {
            message = "You can also customize your avatar with special colors! <color=yellow>Preview colors</color> before " +
            "you buy them by <color=yellow>pressing & holding</color> down on them!",
            arrowPos = _colorSelectPanelRect,
            hasSkipButton = false,
            pos = Ftux.FtuxPosition.TOP
        }, false);
        Ftux.queueMessage(new FtuxMessage() {
            message = "You can win <color=yellow>duplicates</color> of the same avatar.  Extra avatars can be <color=yellow>traded in</color> for " +
            "big prizes! Collect avatars and trade in the extra ones you don't need!",
            arrowPos = _tradeAvatarsButton.transform,
            hasSkipButton = false,
            pos = Ftux.FtuxPosition.TOP
        }, false);
        Ftux.queueMessage(new FtuxMessage() {
            message = "Some avatars are harder to find than others. See the <color=#00D4FFFF>Rare</color> and <color=#FF60F9FF>Epic</color> avatars you have found " +
            "by <color=yellow>tapping on the tabs</color> to the left.  Rare and Epic avatars can be traded in " +
            "for better rewards!",
            hasSkipButton = false,
            pos = Ftux.FtuxPosition.BOTTOM
        }, false);
    }
}
