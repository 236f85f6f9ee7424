/*
 * Runs the daubber chooser: the player browses daubs by category, previews and picks a color, and
 * then saves, buys, downloads or goes to unlock the highlighted daub. The static open call shows
 * the popup and runs init, which prepares one loader per daubber, selects the saved daub and
 * color, and scrolls the grid to it. Picking an item calls selectDaub, which rebinds the side
 * panel through bindDisplayPanel and previews the current color. Download events from
 * AsyncDaubberImage rebind the panel for whichever item is selected. The fields
 * _currentlySelectedItem, _currentColor and _currentSavedItem are shared by all handlers, and
 * close compares them with UserInfo to decide whether to ask about saving.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

using com.absolute.data;
using com.absolute.system;

using TMPro;
using UnityEngine.EventSystems;

public class DaubSelectPopup : Popup
{
    /// <summary>
    /// Preview is raised on a long press or a daub switch and leaves the saved color alone, while
    /// the selected event is raised only from selectColor.
    /// </summary>
    public delegate void OnColorPreview(DaubContext.Color previewedColor);
    public delegate void OnColorSelected(DaubContext.Color selectedColor);
    public delegate void OnClose();
    public event OnColorPreview ColorPreviewEvent;
    public event OnColorSelected ColorSelectedEvent;
    public event OnClose CloseEvent;

    /// <summary>
    /// Grid height of one page of DAUBS_PER_SCREEN items; showCategory multiplies it by the page
    /// count.
    /// </summary>
    private const float GRID_HEIGHT_PER_SCREEN = 705;
    /// <summary>
    /// Backing height for one row of DAUBS_PER_ROW items, so the backing tracks the rows actually
    /// filled rather than whole pages.
    /// </summary>
    private const float BACKING_HEIGHT_PER_ROW = 255.9f;
    private const float UNLOCK_TEXT_BUTTON_HEIGHT = 240;
    /// <summary>
    /// The taller unlock text height is used only when no button sits under the text, as in the
    /// out-of-storage message.
    /// </summary>
    private const float UNLOCK_TEXT_NO_BUTTON_HEIGHT = 364;
    private const int DAUBS_PER_SCREEN = 15;
    private const int DAUBS_PER_ROW = 5;

    public Sprite unselectedSprite;
    public Sprite selectedSprite;

    [SerializeField]
    private UserDisplay _userDisplay;
    [SerializeField]
    private List<ContentCategoryTab> _categoryButtons = new List<ContentCategoryTab>();
    [SerializeField]
    private List<DaubSelectItemLoader> _daubItems = new List<DaubSelectItemLoader>();
    [SerializeField]
    private TMP_Text unlockText;
    [SerializeField]
    private TMP_Text _saveButtonText;
    [SerializeField]
    private TMP_Text _buyButtonText;
    [SerializeField]
    private TMP_Text _expirationText;
    [SerializeField]
    private TMP_Text _ticketBuyText;
    [SerializeField]
    private RectTransform _itemGridRect;
    [SerializeField]
    private RectTransform _inUseTextRect;
    [SerializeField]
    private RectTransform _gridBackingRect;
    [SerializeField]
    private RectTransform _colorSelectPanelRect;
    [SerializeField]
    private RectTransform _unlockTextRect;
    [SerializeField]
    private RectTransform _epicSparkles;
    [SerializeField]
    private Material _epicMaterial;
    [SerializeField]
    private GridLayoutGroup _itemGrid;
    [SerializeField]
    private ContentScrollRectSnap _snapScript;
    [SerializeField]
    private ScrollRect scrollRect;
    [SerializeField]
    private Button saveButton;
    [SerializeField]
    private Button _downloadButton;
    [SerializeField]
    private GameObject buyButton;
    [SerializeField]
    private GameObject _ticketBuyButton;
    [SerializeField]
    private GameObject goButton;
    [SerializeField]
    private GameObject _daubItemLoaderPrefab;
    [SerializeField]
    private GameObject _warningIcon;
    [SerializeField]
    private GameObject _downloadingText;
    [SerializeField]
    private GameObject _limitedIcon;
    [SerializeField]
    private GameObject _daubSelectItemPrefab;
    [SerializeField]
    private Scrollbar _scrollBar;

    public RectTransform epicSparkles => _epicSparkles;
    public Material epicMaterial => _epicMaterial;

    private ContentCategory _currentCategory;
    /// <summary>
    /// Nullable, so the first selectColor call after init can never be skipped by the equality
    /// check.
    /// </summary>
    private DaubContext.Color? _currentColor;
    private DaubContext.Color _currentPreviewColor;
    /// <summary>
    /// Loader of the daub stored in UserInfo.Daubber; rebound on the next save so its item
    /// refreshes.
    /// </summary>
    private DaubSelectItemLoader _currentSavedItem;
    private DaubSelectItemLoader _currentlySelectedItem;
    private DaubSelectItem _currentNotifItem;

    public GameObject DaubSelectItemPrefab => _daubSelectItemPrefab;
    public DaubContext.Color currentPreviewColor => _currentPreviewColor;
    [SerializeField]
    private UpdateComponent _colorHoldUpdate;
    [SerializeField]
    private UpdateComponent _expirationTimerUpdate;
    [SerializeField]
    private ParticleSystem _colorPreviewParticles;
    /// <summary>
    /// Time.time when the current press on a color began; onColorHoldUpdate measures the hold
    /// against it.
    /// </summary>
    private float _colorHoldStartTime;
    private bool _fromUserProfile;

    [SerializeField]
    private List<DaubSelectColorItem> _daubColors = new List<DaubSelectColorItem>();
    /// <summary>
    /// Starts at -1, so the first onExpirationTextUpdate call always runs: (int)Time.time is never
    /// negative.
    /// </summary>
    private float _lastUpdateSecond = -1;
    private bool _showingNotif;
    /// <summary>
    /// Loaders of the current category in grid order; scrollToDaub uses positions in this list.
    /// </summary>
    private List<DaubSelectItemLoader> _currentShowingDaubItems = new List<DaubSelectItemLoader>();
    private bool _subscribedToEvents;
    [SerializeField]
    private int daubTest;

    private void Awake()
    {
        subscribeToEvents(true);
    }

    private void OnDestroy()
    {
        subscribeToEvents(false);
    }

    private void subscribeToEvents(bool subscribe)
    {
        // The guard makes repeated calls harmless and keeps handlers from being added twice, which
        // would make each download event rebind the panel twice.
        if (_subscribedToEvents == subscribe) return;
        _subscribedToEvents = subscribe;
        if (subscribe)
        {
            AsyncDaubberImage.DownloadCompleteEvent += onDownloadFinished;
            AsyncDaubberImage.DownloadErrorEvent += onDownloadFinished;
            AsyncDaubberImage.DownloadStartedEvent += onDownloadStarted;
        }
        else
        {
            AsyncDaubberImage.DownloadCompleteEvent -= onDownloadFinished;
            AsyncDaubberImage.DownloadErrorEvent -= onDownloadFinished;
            AsyncDaubberImage.DownloadStartedEvent -= onDownloadStarted;
        }
    }

    /// <summary>
    /// Both download handlers ignore which daub or request fired and rebind the panel for the
    /// selected item, so the downloading text, warning and download button follow the latest state.
    /// </summary>
    private void onDownloadStarted(int daubIndex)
    {
        if (_currentlySelectedItem != null && _currentlySelectedItem.daubSelectItem != null)
        {
            bindDisplayPanel(_currentlySelectedItem.daubSelectItem.context);
        }
    }

    private void onDownloadFinished(BestHTTP.HTTPRequest request)
    {
        if (_currentlySelectedItem != null && _currentlySelectedItem.daubSelectItem != null)
        {
            bindDisplayPanel(_currentlySelectedItem.daubSelectItem.context);
        }
    }

    /// <summary>
    /// Loaders report here when loaded; the one holding the saved daub is remembered, and
    /// setInUseText animates the in-use tag onto the currently selected item.
    /// </summary>
    public void onDaubItemLoaded(DaubSelectItemLoader loadedItem)
    {
        if (loadedItem.DaubIndex == UserInfo.instance.Daubber)
        {
            _currentSavedItem = loadedItem;
            setInUseText();
        }
    }

    /// <summary>
    /// Records the color and start time and enables _colorHoldUpdate; both onColorHoldUpdate and
    /// onColorHoldEnd switch it off again.
    /// </summary>
    public void onColorHoldStart(DaubContext.Color color)
    {
        _currentPreviewColor = color;
        _colorHoldStartTime = Time.time;
        _colorHoldUpdate.enabled = true;
    }

    public void onColorHoldUpdate()
    {
        float heldTime = Time.time - _colorHoldStartTime;

        // Preview needs a 0.5 s hold: pressed at 10.0, a check at 10.3 does nothing and one at
        // 10.5 previews. Disabling the update afterwards makes it fire once per hold.
        if (heldTime >= 0.5f)
        {
            previewColor(_currentPreviewColor);
            SoundManager.instance.playSound(SoundManager.Sound.TWINKLE);

            // Pointer position goes through the first canvas camera into world space, with z
            // zeroed so the particles sit on the z = 0 plane.
            Vector3 position = _canvases[0].worldCamera.ScreenToWorldPoint(Input.mousePosition);
            position.z = 0;
            _colorPreviewParticles.transform.position = position;
            _colorPreviewParticles.Emit(10);
            _colorHoldUpdate.enabled = false;
        }
    }

    public void onColorHoldEnd()
    {
        _colorHoldUpdate.enabled = false;
    }

    public void onScrollRectValueChanged(Vector2 value)
    {
        // Copies the grid's vertical position to the backing so the backing scrolls with the
        // items.
        _gridBackingRect.anchoredPosition = new Vector2(_gridBackingRect.anchoredPosition.x, _itemGridRect.anchoredPosition.y);
    }

    public void onExpirationTextUpdate()
    {
        // Runs at most once per whole second: with the last run at 12.7 and now 12.9, both
        // truncate to 12 and it returns; at 13.0 it runs. An expired daub is rebound first so the
        // panel switches to its expired state.
        if ((int)Time.time == (int)_lastUpdateSecond) return;
        DownloadableDaubContext downloadableContext = _currentlySelectedItem.daubSelectItem.context.downloadableDaubContext;
        if (downloadableContext.isExpired)
        {
            bindDisplayPanel(_currentlySelectedItem.daubSelectItem.context);
        }

        _expirationText.text = string.Format("<color=#00FFF2FF>Time Left:</color> {0}", Utils.convertTimerString(downloadableContext.expirationDateTime.Value, true));
        _lastUpdateSecond = Time.time;
    }

    /// <summary>
    /// Forwards drag events from another input area to the scrollbar; the event data must be a
    /// PointerEventData for the cast to succeed.
    /// </summary>
    public void onScrollBarDragStart(BaseEventData eventData)
    {
        _scrollBar.OnBeginDrag((PointerEventData)eventData);
    }

    public void onScrollBarDrag(BaseEventData eventData)
    {
        _scrollBar.OnDrag((PointerEventData)eventData);
    }

    /// <summary>
    /// The flag is set in the open callback before init, so close knows whether to return to the
    /// user profile.
    /// </summary>
    public static void open(bool fromUserProfile_ = false)
    {
        PopupManager.instance.openPopup<DaubSelectPopup>(PopupManager.PopupId.DAUB_SELECT, (DaubSelectPopup popup) =>
        {
            popup._fromUserProfile = fromUserProfile_;
            popup.init();
        });
    }

    /// <summary>
    /// Prompts only when the selection differs from the saved daub or color, the daub is unlocked
    /// and downloaded, and the close is not forced. Otherwise it animates out, raises CloseEvent,
    /// clears new alerts and closes.
    /// </summary>
    public override void close()
    {
        if (!(_currentlySelectedItem.DaubIndex == UserInfo.instance.Daubber && _currentColor == UserInfo.instance.DaubColor) && !_currentlySelectedItem.daubSelectItem.isLocked && !isForceClosing && !_currentlySelectedItem.daubSelectItem.context.missingDownload)
        {
            // Values are copied before the dialog because its callbacks run later, after the
            // selection may have changed.
            int daub = _currentlySelectedItem.DaubIndex;
            DaubContext.Color? color = _currentColor;
            Error.showMessage("Are you sure?", "You changed your daubber!\n<color=yellow>Did you want to save it</color>?", "Save!", "No", (Error error) =>
            {
                UserInfo.instance.Daubber = daub;
                UserInfo.instance.DaubColor = color.Value;
                if (_fromUserProfile)
                {
                    UserProfilePopup.open();
                }
            }, (Error error) =>
            {
                if (_fromUserProfile)
                {
                    UserProfilePopup.open();
                }
            });
        }
        else
        {
            show(false, () =>
            {
                // A forced close never reopens the profile.
                if (_fromUserProfile && !isForceClosing)
                {
                    UserProfilePopup.open();
                }

                if (CloseEvent != null) CloseEvent.Invoke();
                removeAllNew();
                base.close();
            });
        }
    }

    private void init()
    {
        // Serialized loaders are initialised first. Extra loaders are then created for the
        // remaining daubber indices, each given DaubIndex equal to its position in _daubItems, so
        // _daubItems[UserInfo.instance.Daubber] below finds the saved daub.
        for (int i = 0; i < _daubItems.Count; i++)
        {
            _daubItems[i].Init(this);
        }

        for (int i = _daubItems.Count; i < DownloadManager.instance.daubbers.Count; i++)
        {
            addDaubSelectItemLoader(i);
            _daubItems[i].Init(this);
        }

        for (int i = 0; i < _daubColors.Count; i++)
        {
            _daubColors[i].init(this);
        }

        // Cleared before the saved daub is selected.
        _currentlySelectedItem = null;
        _daubItems[UserInfo.instance.Daubber].Select(true);
        // Passing false restores the saved color without writing it back to UserInfo.
        selectColor(UserInfo.instance.DaubColor, false);
        _userDisplay.init(UserInfo.instance);

        show(true, () =>
        {
            // The PlayerPrefs key serves as a one-time flag, so the press-and-hold hint is queued
            // only while the key is absent.
            if (!PlayerPrefs.HasKey("ColorPreviewFtux"))
            {
                PlayerPrefs.SetInt("ColorPreviewFtux", 1);
                Ftux.queueMessage(new FtuxMessage()
                {
                    message = "You can <color=yellow>preview colors</color> before you buy them by <color=yellow>pressing & holding</color> down on them!",
                    arrowPos = _colorSelectPanelRect,
                    pos = Ftux.FtuxPosition.TOP
                }, false);
            }
        });

        // A pending new daub takes priority, and the grid opens on it; otherwise it opens on the
        // category of the saved daub.
        if (DaubContext.hasNewDaub)
        {
            handleNewDaub();
        }
        else
        {
            showCategory(DaubContext.categoryById(UserInfo.instance.Daubber), true);
            scrollToDaub(UserInfo.instance.Daubber);
        }

        setInUseText();
    }

    private void setInUseText()
    {
        // Returns early while the selected loader has no item yet; onDaubItemLoaded calls it again
        // later. Named tweens are stopped so rapid calls do not stack animations.
        if (_currentlySelectedItem.daubSelectItem == null) return;
        LeanTween.StopByName("inUseMove");
        LeanTween.StopByName("inUseMove2");
        // The tag shrinks over 0.15 s and is reparented while at zero scale, so the jump is
        // hidden; the grow tween waits the same 0.15 s before its elastic pop.
        LeanTween.ScaleTo(_inUseTextRect.gameObject, Vector3.zero, 0.15f)
        .setName("inUseMove")
        .setEase(LeanTweenType.easeInBack)
        .setOnComplete(() => {
            _inUseTextRect.SetParent(_currentlySelectedItem.daubSelectItem.transform);
            // Placed 60 units below the item's center and made the last sibling so it draws over
            // the item.
            _inUseTextRect.localPosition = new Vector3(0, -60f);
            _inUseTextRect.SetAsLastSibling();
        });

        LeanTween.ScaleTo(_inUseTextRect.gameObject, Vector3.one, 0.75f, 0.15f)
        .setEase(LeanTweenType.easeOutElastic)
        .setName("inUseMove2");
    }

    public void selectColor(DaubContext.Color color, bool save = true)
    {
        // Reselecting the current color is a no-op, with no sound, event or save.
        if (_currentColor.HasValue && color == _currentColor.Value) return;

        _currentColor = color;
        _currentPreviewColor = color;
        SoundManager.instance.playSound(SoundManager.Sound.CLICK2);

        if(ColorSelectedEvent != null) ColorSelectedEvent(color);
        // The display uses the selected daub. Only a save writes to UserInfo, and init passes
        // false.
        _userDisplay.setDaub(_currentlySelectedItem.DaubIndex, _currentColor.Value);
        if(save) UserInfo.instance.DaubColor = _currentColor.Value;
    }

    private void handleNewDaub()
    {
        // The index of the newly gained daub comes from PlayerPrefs. The key is deleted once it is
        // shown so the alert appears only once, and COLLECTIONS listeners are notified.
        int newDaubIndex = PlayerPrefs.GetInt("newDaub");
        showCategory(DaubContext.categoryById(newDaubIndex), true);
        scrollToDaub(newDaubIndex);
        _daubItems[newDaubIndex].ShowNewAlert(true);
        PlayerPrefs.DeleteKey("newDaub");
        UserInfo.instance.notifyUpdate(UserInfo.UserInfoData.COLLECTIONS);
    }

    private void removeAllNew()
    {
        for (int i = 0; i < _daubItems.Count; i++)
        {
            _daubItems[i].ShowNewAlert(false);
        }
    }

    /// <summary>
    /// Deselects the previous loader, binds the panel from the DownloadManager context for the new
    /// index, and previews the current color, or RED when none is chosen yet, without saving it.
    /// </summary>
    public void selectDaub(DaubSelectItemLoader daubItem)
    {
        if (_currentlySelectedItem != null)
        {
            _currentlySelectedItem.Select(false);
        }

        _currentlySelectedItem = daubItem;
        DaubContext context = DownloadManager.instance.daubbers[daubItem.DaubIndex];
        bindDisplayPanel(context);
        DaubContext.Color color = _currentColor.HasValue ? _currentColor.Value : DaubContext.Color.RED;
        _userDisplay.setDaub(context.id, color);
        previewColor(color);
    }

    private void showCategory(ContentCategory category, bool force = false)
    {
        // Reopening the same category is skipped unless forced, as init does so the grid layout is
        // always rebuilt.
        if (_currentCategory == category && !force) return;
        LeanTween.StopByName("itemGridDisable");

        for (int i = 0; i < _categoryButtons.Count; i++)
        {
            // Button i is highlighted when i + 1 equals the category value, so the button list
            // follows the enum order starting at 1.
            _categoryButtons[i].select(i + 1 == (int)category);
        }

        int daubCount = 0;
        _currentShowingDaubItems.Clear();

        for (int i = 0; i < _daubItems.Count; i++)
        {
            if (DaubContext.categoryById(_daubItems[i].DaubIndex) == category)
            {
                _daubItems[i].gameObject.SetActive(true);
                // Only the first DAUBS_PER_SCREEN matching items are marked as not culled,
                // covering the first page shown at the top.
                if (daubCount < DAUBS_PER_SCREEN) _daubItems[i].HandleOnCullStateChanged(false);
                daubCount++;
                _currentShowingDaubItems.Add(_daubItems[i]);
            }
            else
            {
                _daubItems[i].gameObject.SetActive(false);
            }
        }

        // With 17 items: rows = ceil(17/5) = 4, so the backing is 4 × 255.9 = 1023.6. 17 % 15 = 2
        // pads the count to 30, giving 2 pages and a grid height of 1410. An empty category gives
        // 0 pages and zero heights.
        int rows = Mathf.CeilToInt(daubCount / ((float)DAUBS_PER_ROW));
        if (daubCount % DAUBS_PER_SCREEN != 0)
        {
            daubCount += (DAUBS_PER_SCREEN - daubCount % DAUBS_PER_SCREEN);
        }

        daubCount /= DAUBS_PER_SCREEN;
        float maxHeight = daubCount * GRID_HEIGHT_PER_SCREEN;
        float backingHeight = rows * BACKING_HEIGHT_PER_ROW;

        // The layout group is enabled long enough to arrange the items and then disabled after 0.1
        // s; stopping the named timer first keeps an older timer from disabling it during this
        // rebuild.
        _itemGrid.enabled = true;
        _itemGridRect.sizeDelta = new Vector2(_itemGridRect.sizeDelta.x, maxHeight);
        _gridBackingRect.sizeDelta = new Vector2(_gridBackingRect.sizeDelta.x, backingHeight);
        _snapScript.init(daubCount, true);
        // Each category opens scrolled to the top, matching the items marked unculled above.
        scrollRect.verticalNormalizedPosition = 1f;

        Utils.leanSetTimeout(0.1f, () =>
        {
            _itemGrid.enabled = false;
        }).setName("itemGridDisable");

        _currentCategory = category;
    }

    /// <summary>
    /// Changes only the displayed daub and raises ColorPreviewEvent; _currentColor and UserInfo
    /// stay unchanged.
    /// </summary>
    public void previewColor(DaubContext.Color colorToPreview)
    {
        _currentPreviewColor = colorToPreview;
        _userDisplay.setDaub(_currentlySelectedItem.DaubIndex, colorToPreview);
        if(ColorPreviewEvent != null) ColorPreviewEvent(colorToPreview);
    }

    private void addDaubSelectItemLoader(int daubIndex, Action onComplete = null)
    {
        // The new loader is parented under the grid and appended to _daubItems.
        GameObject newObj = Instantiate(_daubItemLoaderPrefab, _itemGridRect);
        if (newObj != null)
        {
            DaubSelectItemLoader daubItemLoader = newObj.GetComponent<DaubSelectItemLoader>();
            daubItemLoader.DaubIndex = daubIndex;
            _daubItems.Add(daubItemLoader);
        }
    }

    /// <summary>
    /// Every optional panel element is hidden first, and then only the ones matching the daub's
    /// state are turned on, so no leftovers from a previous daub remain.
    /// </summary>
    private void bindDisplayPanel(DaubContext context)
    {
        buyButton.SetActive(false);
        goButton.SetActive(false);
        saveButton.gameObject.SetActive(false);
        _downloadButton.gameObject.SetActive(false);
        _expirationText.gameObject.SetActive(false);
        _warningIcon.SetActive(false);
        _downloadingText.SetActive(false);
        _limitedIcon.SetActive(false);
        _ticketBuyButton.SetActive(false);
        _expirationTimerUpdate.enabled = false;
        _unlockTextRect.sizeDelta = new Vector2(_unlockTextRect.sizeDelta.x, UNLOCK_TEXT_BUTTON_HEIGHT);
        // Limited-time downloaded daubs show the limited icon and a live countdown driven by
        // _expirationTimerUpdate.
        if (context.isDownloadedContent && context.downloadableDaubContext.isLimitedTime)
        {
            _limitedIcon.SetActive(true);
            _expirationTimerUpdate.enabled = true;
            _expirationText.gameObject.SetActive(true);
        }

        // A missing download shows progress text while downloading. Otherwise it shows a warning
        // with either a no-storage message, using the taller text since no button appears, or a
        // retry download button.
        if (context.missingDownload)
        {
            if (context.downloadableDaubContext.downloading)
            {
                _downloadingText.SetActive(true);
                unlockText.text = string.Empty;
            }
            else
            {
                _warningIcon.SetActive(true);
                if (!CacheManager.instance.hasMinimumRequiredDiskSpace)
                {
                    _unlockTextRect.sizeDelta = new Vector2(_unlockTextRect.sizeDelta.x, UNLOCK_TEXT_NO_BUTTON_HEIGHT);
                    unlockText.text = "<color=white><size=-5>You do not have enough storage space ):</size></color>\n" +
                                      "<size=-10>Please clear up some space to download this daub!</size>";
                }
                else
                {
                    _downloadButton.interactable = true;
                    _downloadButton.gameObject.SetActive(true);
                    unlockText.text = "<color=white>Unable to download daub.. ):</color>" +
                                      "<size=-10>\nPlease check your internet connection!</size>";
                }
            }

            // An expired daub stops the countdown and shows the expiry date instead.
            if (context.isExpired)
            {
                _expirationTimerUpdate.enabled = false;
                _expirationText.text = string.Format("<color=#FF0000FF>Last Seen:</color> {0}", context.downloadableDaubContext.expirationDateTime.Value.ToShortDateString());
            }
        }
        else
        {
            // Locked daubs without a location, or expired ones, can only be bought with tickets;
            // the early return skips the obtain-method messages.
            if (context.missingLocation || context.isExpired)
            {
                if (context.isLocked)
                {
                    unlockText.text = "<size=65>Unlock now for:</size>";
                    // The price is the first currency denomination of the first ticket IAP, the
                    // same value onTicketBuyClick charges.
                    _ticketBuyText.text = MainGame.instance.getIapsByType(CurrencyContext.CurrencyType.TICKETS)[0].currencies[0].denomination.ToString("n0");
                    _ticketBuyButton.SetActive(true);
                    _expirationTimerUpdate.enabled = false;
                    _expirationText.gameObject.SetActive(false);
                    return;
                }
            }

            // For other locked daubs, the obtain method selects the message and whether buy or go
            // is offered.
            if (context.isLocked)
            {
                switch (context.obtainMethod)
                {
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
            }
            else
            {
                // Unlocked daubs show the save button, disabled and labelled In Use when this is
                // already the saved daub.
                bool isCurrent = context.id == UserInfo.instance.Daubber;
                _saveButtonText.text = isCurrent ? "In Use" : "USE!";
                saveButton.interactable = !isCurrent;
                saveButton.gameObject.SetActive(true);
                _expirationText.gameObject.SetActive(false);
                _expirationTimerUpdate.enabled = false;
                unlockText.text = "<size=60>- Unlocked -</size>";
            }
        }
    }

    private void scrollToDaub(int daubIndex)
    {
        // Falls back to position 0 when the daub is not in the shown category, so showCategory
        // must run first.
        int indexInCategory = 0;
        for (int i = 0; i < _currentShowingDaubItems.Count; i++)
        {
            if (_currentShowingDaubItems[i].DaubIndex == daubIndex)
            {
                indexInCategory = i;
                break;
            }
        }

        // The snap script is told the page size so it can scroll to the page holding that
        // position.
        _snapScript.scrollToIndex(indexInCategory, true, DAUBS_PER_SCREEN);
    }

    public void onCategoryButtonClick(int category)
    {
        showCategory((ContentCategory)category);
    }

    public void onSaveClick()
    {
        // The scale is reset before ScaleFrom so a bounce that is still running cannot leave the
        // button at a partial size.
        LeanTween.StopByName("saveBounce");
        saveButton.transform.localScale = Vector3.one;
        LeanTween.ScaleFrom(saveButton.gameObject, new Vector3(0.85f, 0.85f, 0.85f), 0.5f)
        .setEase(LeanTweenType.easeOutElastic)
        .setName("saveBounce");

        saveButton.interactable = false;
        SoundManager.instance.playSound(SoundManager.Sound.CLICK3);
        // Saves both daub and color. The previous saved loader is rebound so it drops its in-use
        // state, and the selected loader becomes the saved one.
        UserInfo.instance.Daubber = _currentlySelectedItem.DaubIndex;
        UserInfo.instance.DaubColor = _currentColor.Value;
        if (_currentSavedItem != null) _currentSavedItem.bindUI();
        _saveButtonText.text = "In Use";
        setInUseText();
        _currentSavedItem = _currentlySelectedItem;
    }

    public void onGoClick()
    {
        // Animates out and then routes by obtain method, opening the destination after 0.5 s.
        // base.close bypasses the save prompt in this class's close.
        show(false, () =>
        {
            ObtainMethod obtainMethod = _currentlySelectedItem.daubSelectItem.context.obtainMethod;

            switch (obtainMethod)
            {
                case ObtainMethod.AWARD_O_METER:
                    Utils.leanSetTimeout(0.5f, () =>
                    {
                        AchievementsPopup.open();
                    });
                    break;
                case ObtainMethod.CHEST:
                case ObtainMethod.STAMPS:
                    // Chest and stamp daubs scroll the lobby to their location and then click the
                    // display item at that location's current display index.
                    LocationContext.Location location = _currentlySelectedItem.daubSelectItem.context.location;
                    MainLobby.instance.scrollRectSnap.scrollToLocation(location);
                    Utils.leanSetTimeout(0.5f, () =>
                    {
                        MainLobby.instance.displayItems[location.getContext().currentDisplayIndex].onClick();
                    });
                    break;
                case ObtainMethod.LEADERBOARD_1:
                case ObtainMethod.LEADERBOARD_2:
                    Utils.leanSetTimeout(0.5f, () =>
                    {
                        LeaderboardPopup.open();
                    });
                    break;
            }

            base.close();
        });
    }

    public void onDownloadClick()
    {
        // The button is disabled so the download cannot be started twice; the error event rebinds
        // the panel, which re-enables it on failure.
        _downloadButton.interactable = false;
        _currentlySelectedItem.daubSelectItem.daubberAsyncImage.Execute(_currentlySelectedItem.DaubIndex);
    }

    public void onBuyClick()
    {
        // Coins are checked before the dialog; on Yes the daub is granted, made current, paid for
        // and saved. Either answer reopens the popup with the profile flag set.
        int cointAmount = _currentlySelectedItem.daubSelectItem.context.coinAmount;
        int daubIndex = _currentlySelectedItem.DaubIndex;

        if (UserInfo.instance.Coins < cointAmount)
        {
            UserInfo.instance.notifyLowCoins("You need more coins to get this daub :(\n<size=+20><color=#FFEB04>GET MORE!</size></color>");
            return;
        }

        Error.showMessage("Buy Daub?", string.Format("<b>Would you like to purchase this daub for <color=yellow>{0} coins</color> ?<size=60></b>", cointAmount.ToString("n0")), "Yes", "No", (Error error) =>
        {
            UserInfo.instance.gainDaub(daubIndex);
            UserInfo.instance.Daubber = daubIndex;
            UserInfo.instance.Coins -= cointAmount;
            UserInfo.instance.save(false);
            open(true);
        }, (Error error) =>
        {
            open(true);
        });
    }

    public void onTicketBuyClick()
    {
        // Same flow as onBuyClick, but the price comes from the ticket IAP denomination shown by
        // bindDisplayPanel.
        int ticketAmount = MainGame.instance.getIapsByType(CurrencyContext.CurrencyType.TICKETS)[0].currencies[0].denomination;
        int daubIndex = _currentlySelectedItem.DaubIndex;

        if (UserInfo.instance.Tickets < ticketAmount)
        {
            UserInfo.instance.notifyLowTickets("You need more tickets to get this daub :(\n<size=+20><color=#FFEB04>GET MORE!</size></color>");
            return;
        }

        Error.showMessage("Buy Daub?", string.Format("<b>Would you like to purchase this daub for <color=yellow>{0} tickets</color> ?<size=60></b>", ticketAmount.ToString("n0")), "Yes", "No", (Error error) =>
        {
            UserInfo.instance.gainDaub(daubIndex);
            UserInfo.instance.Daubber = daubIndex;
            UserInfo.instance.Tickets -= ticketAmount;
            UserInfo.instance.save(false);
            open(true);
        }, (Error error) =>
        {
            open(true);
        });
    }
}
