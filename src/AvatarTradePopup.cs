/*
 * Runs the avatar trade screen: the player moves spare avatars of one category from a scrolling
 * inventory grid into a trade panel, and the count reached picks a NORMAL, RARE or EPIC chest.
 * open() builds the popup in order: init, then switchCategory, then an optional first pick. Every
 * add or remove keeps _currentTrades, the working counts in _currentAvatarInventory, the trade
 * slots and the inventory item visuals in step, and then bindUI recomputes the buttons and
 * rewardLevel. onTradeClick reads rewardLevel, trims partial trades and opens the chest spinner.
 * The user's saved avatars are only removed once the chest has been shown.
 */
using com.absolute.data;
using com.absolute.system;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class AvatarTradePopup : Popup
{
    /// <summary>
    /// Height of one eight-avatar row of the backing rect, while the grid itself grows by
    /// GRID_HEIGHT_PER_SCREEN for each page of AVATARS_PER_SCREEN items.
    /// </summary>
    private const float BACKING_HEIGHT_PER_ROW = 256;
    private const float GRID_HEIGHT_PER_SCREEN = 512;

    private const int AVATARS_PER_SCREEN = 16;
    private const int AVATARS_PER_ROW = 8;

    [SerializeField]
    private RectTransform _inventoryGrid;
    [SerializeField]
    private RectTransform _gridBackingRect;
    [SerializeField]
    private Transform _currentTradeMarker;
    [SerializeField]
    private Button _clearButton;
    [SerializeField]
    private Button _tradeButton;
    [SerializeField]
    private Button _autoPickButton;
    [SerializeField]
    private Image _inventoryFrameImage;
    [SerializeField]
    private Image _inventoryGridImage;
    [SerializeField]
    private Image _scrollBarImage;
    [SerializeField]
    private TMP_Text _addAvatarsText;
    [SerializeField]
    private Material _grayScaleMaterial;
    [SerializeField]
    private GameObject _inventoryItemPrefab;
    [SerializeField]
    private ContentScrollRectSnap _scrollRectSnap;

    [SerializeField]
    private List<Material> _categoryMaterials = new List<Material>();
    private AvatarDictionary _currentAvatarInventory = new AvatarDictionary();

    /// <summary>
    /// Three per-tier increments for the current category, not totals; for example [3,2,1] gives
    /// minTrades 3, medTrades 5 and maxTrades 6.
    /// </summary>
    private List<int> _currentTradeThresholds = null;

    [SerializeField]
    private List<AvatarTradeInventoryItem> _inventoryItems = new List<AvatarTradeInventoryItem>();
    /// <summary>
    /// Holds 27 slots in three blocks of nine, one block per chest tier; initCurrentTradeGrids
    /// turns on only the first threshold-many slots of each block.
    /// </summary>
    [SerializeField]
    private List<AvatarTradeSelectItem> _allTradeItems = new List<AvatarTradeSelectItem>();
    /// <summary>
    /// The active slots in tier order, so slot index i shows _currentTrades[i]; with thresholds
    /// [3,2,1] this holds six slots.
    /// </summary>
    private List<AvatarTradeSelectItem> _currentTradeItems = new List<AvatarTradeSelectItem>();
    [SerializeField]
    private List<ContentCategoryTab> _categoryTabs = new List<ContentCategoryTab>();

    private ContentCategory _currentCategory = ContentCategory.COMMON;
    //The list of avatar ids curently added to the trade
    private List<int> _currentTrades = new List<int>();

    [SerializeField]
    private GameObject _normalChest;
    [SerializeField]
    private Image _normalChestImage;
    [SerializeField]
    private Image _normalChestLid;
    [SerializeField]
    private GameObject _rareChest;
    [SerializeField]
    private Image _rareChestImage;
    [SerializeField]
    private Image _rareChestLid;
    [SerializeField]
    private GameObject _epicChest;
    [SerializeField]
    private Image _epicChestImage;
    [SerializeField]
    private Image _epicChestLid;

    [SerializeField]
    private Material _normalChestMaterial;
    [SerializeField]
    private Material _rareChestMaterial;
    [SerializeField]
    private Material _epicChestMaterial;

    /// <summary>
    /// Set by bindUI from the current trade count and read by onTradeClick; NONE means the trade
    /// button does nothing.
    /// </summary>
    private Chest.ChestType rewardLevel = Chest.ChestType.NONE;

    /// <summary>
    /// Sum of the copies of the shown avatars; bindUI greys out auto-pick once the trade count
    /// reaches it.
    /// </summary>
    private int _totalStartAvatars = 0;
    /// <summary>
    /// Counts the shown inventory items in initGrid, then setGridSize turns it into a page count.
    /// </summary>
    private int _inventoryItemDisplayCount = 0;

    private bool _fromAvatarSelectPopup = false;

    public Material grayScaleMaterial
    {
        get { return _grayScaleMaterial; }
    }

    public AvatarDictionary currentAvatarInventory
    {
        get { return _currentAvatarInventory; }
    }

    public ContentCategory currentCategory
    {
        get { return _currentCategory; }
    }

    private int maxTrades
    {
        get
        {
            return _currentTradeThresholds[2] + _currentTradeThresholds[1] + _currentTradeThresholds[0];
        }
    }

    private int medTrades
    {
        get
        {
            return _currentTradeThresholds[1] + _currentTradeThresholds[0];
        }
    }

    private int minTrades
    {
        get
        {
            return _currentTradeThresholds[0];
        }
    }

    public int currentTradesCount
    {
        get { return _currentTrades.Count; }
    }

    private bool tradesFull
    {
        get { return _currentTrades.Count >= maxTrades; }
    }

    //AvatarId == -1 signifies we didn't trigger the pop up with a particular avatar.  We should default to the COMMON category then.
    public static void open(int avatarId = -1, bool fromAvatarSelect = false)
    {
        // The callback gets the popup instance; switchCategory must run after init so the grid is
        // built from the fresh counts, and addToCurrentTrade runs after it so the first pick lands
        // in the new category's slots.
        PopupManager.instance.openPopup(PopupManager.PopupId.AVATAR_TRADE, (AvatarTradePopup popup) =>
        {
            // Avatar id -1 selects COMMON; any other id must index DownloadManager's avatar list.
            ContentCategory category = (avatarId == -1) ? ContentCategory.COMMON : DownloadManager.instance.avatars[avatarId].category;
            popup._fromAvatarSelectPopup = fromAvatarSelect;

            popup.init();
            popup.switchCategory(category);

            if(avatarId != -1)
            {
                popup.addToCurrentTrade(avatarId);
                // Called after switchCategory so the grid already holds this avatar's item.
                popup.scrollToIndex(avatarId);
            }

            popup.show(true, () =>
            {
                // showHelp sets this key, so the help sequence appears only the first time.
                if(!PlayerPrefs.HasKey("AvatarTradeHelpShown"))
                {
                    popup.showHelp();
                }
            });
        });
    }

    void Awake()
    {
        AvatarTradePopup.open();
    }

    public void onTradeClick()
    {
        if (rewardLevel == Chest.ChestType.NONE)
        {
            return;
        }

        Utils.bounce(_tradeButton.gameObject, Vector3.one, false);
        SoundManager.instance.playSound(SoundManager.Sound.CLICK2);
        _tradeButton.interactable = false;

        // The 0.75 s delay is added only when clearExtraTrades will bounce slots away; with
        // minTrades 3 and 4 trades, 4 % 3 = 1, so one trade is cleared and the wait is used.
        float extraWaitTime = (_currentTrades.Count % minTrades == 0) ? 0 : 0.75f;

        // This clear does not call bindUI, so rewardLevel keeps the tier computed before the
        // clear, and the closure below sends the trimmed _currentTrades.
        clearExtraTrades();

        Utils.leanSetTimeout(extraWaitTime, () => {
            ChestSpinPopup.open(rewardLevel, () =>
            {
                // This callback runs after the chest has been shown, and it is the only place that
                // takes the traded avatars from UserInfo and saves.
                Dictionary<string, string> parameters = new Dictionary<string, string>();
                parameters["Category"] = _currentCategory.ToString();
                parameters["Chest"] = rewardLevel.ToString();

                AnalyticsManager.instance.LogEvent("AvatarTrade", parameters);

                //Only remove the avatars from the inventory after the chest has been shown
                //The user might just exit out of the chest without opening it which would mean they lost their avatars
                UserInfo.instance.removeAvatars(new List<int>(_currentTrades));
                UserInfo.instance.save(false);

                PlayerPrefs.DeleteKey(RewardChestContext.playerPrefKeyByType(rewardLevel));

            }, () => {
                //If we cancel the chestspinner, just re-open this popup
                open();
            });
        }, this.gameObject);
    }

    public void onClearAllClick()
    {
        SoundManager.instance.playSound(SoundManager.Sound.CLICK3);
        Utils.bounce(_clearButton.gameObject, Vector3.one, true);
        clearCurrentTrades();
    }

    //Don't pass the value param into a method, use the RectTransform you are trying to modify and resize ect....
    public void onScrollRectValueChanged(Vector2 value)
    {
        // Copies the grid's vertical position onto the backing rect so the backing scrolls
        // together with the grid.
        _gridBackingRect.anchoredPosition = new Vector2(_gridBackingRect.anchoredPosition.x, _inventoryGrid.anchoredPosition.y);
    }

    override public void close()
    {
        // Fades out first; when opened from the avatar select popup and not force-closing, it
        // reopens that popup instead of calling base.close.
        show(false, () =>
        {
            if(_fromAvatarSelectPopup && !isForceClosing)
            {
                AvatarSelectPopup.open(true);
            }
            else
            {
                base.close();
            }
        });
    }

    override public void show(bool shouldShow, System.Action onComplete)
    {
       // Fades the inherited canvas group to fully shown or hidden over 0.25 s and runs onComplete
       // when the tween ends.
       LeanTween.alphaCanvas(_canvasGroup, shouldShow ? 1 : 0, 0.25f)
       .setOnComplete(onComplete);
    }

    //Set up the avatar inventory to be used in the trade
    private void init()
    {
        // Clearing the trades before bindCurrentTradePanel(0) makes every current slot show EMPTY.
        _currentTrades.Clear();

        _currentAvatarInventory.Clear();
        bindCurrentTradePanel(0);
        // The trade screen edits only this working dictionary; UserInfo's avatars change only in
        // onTradeClick's chest callback.
        _currentAvatarInventory.copyDictionaryFrom(UserInfo.instance.Collections.avatarDictionary);

        cleanAvatarInventory();
        
        //Can't be a part of a trade
        if (_currentAvatarInventory.ContainsKey(UserInfo.instance.Avatar))
        {
            // Keeps one copy of the equipped avatar out of trading, since the grid shows only
            // counts of at least 1.
            _currentAvatarInventory[UserInfo.instance.Avatar] -= 1;
        }
    }

    private void cleanAvatarInventory()
    {
        // Ids are gathered first and removed after the loop because the dictionary can't be
        // changed while it is being enumerated.
        List<int> toRemove = new List<int>();

        foreach (KeyValuePair<int, int> kvp in _currentAvatarInventory)
        {
            // Drops ids past the end of DownloadManager's avatar list so later avatars[kvp.Key]
            // lookups in initGrid stay in range.
            if (kvp.Key >= DownloadManager.instance.avatars.Count)
            {
                toRemove.Add(kvp.Key);
            }
        }

        for (int i = 0; i < toRemove.Count; i++)
        {
            _currentAvatarInventory.Remove(toRemove[i]);
        }
    }

    //Create the top grid of avatar inventory
    private void initGrid(ContentCategory category)
    {
        int i = 0;

        //Set constants for how many avatars are being cycled through inventory
        _totalStartAvatars = 0;
        _inventoryItemDisplayCount = 0;

        foreach (KeyValuePair<int, int> kvp in _currentAvatarInventory)
        {
            bool isLimitedTime = DownloadManager.instance.avatars[kvp.Key].isDownloadedContent && DownloadManager.instance.avatars[kvp.Key].downloadableAvatarContext.isLimitedTime;

            //Don't show any avatars that the user is counting but don't have any of
            if (kvp.Value < 1)
            {
                continue;
            }

            //Don't show avatars that don't match the current category
            //Don't show default avatar
            //Don't show "random" avatar
            //Don't show limited time avatar.
            if (DownloadManager.instance.avatars[kvp.Key].category != category || kvp.Key == 0 || kvp.Key == 1 || isLimitedTime)
            {
                continue;
            }

            // Existing item objects are reused by position and new ones are instantiated only when
            // the category shows more avatars than there are items.
            if (i < _inventoryItems.Count)
            {
                _inventoryItems[i].init(kvp.Key, this);
            }
            else
            {
                createGridItem(kvp.Key);
            }

            _inventoryItemDisplayCount++;
            _totalStartAvatars += kvp.Value;
            i++;
        }

        // Items past the last shown avatar are reset so that leftovers from a larger category
        // don't remain.
        for (int x = i; x < _inventoryItems.Count; x++)
        {
            _inventoryItems[x].reset();
        }

        setGridSize();
    }

    private void initCurrentTradeGrids(ContentCategory category)
    {
        _currentTradeItems.Clear();

        // The three loops fill _currentTradeItems in tier order, so each threshold must be at most
        // 9 to fit its block of slots.
        for (int i = 0; i < 9; i++)
        {
            if(i < _currentTradeThresholds[0])
            {
                _allTradeItems[i].gameObject.SetActive(true);
                _currentTradeItems.Add(_allTradeItems[i]);
            }
            else
            {
                _allTradeItems[i].gameObject.SetActive(false);
            }
        }

        for (int i = 9; i < 18; i++)
        {
            if (i < (9 + _currentTradeThresholds[1]))
            {
                _allTradeItems[i].gameObject.SetActive(true);
                _currentTradeItems.Add(_allTradeItems[i]);
            }
            else
            {
                _allTradeItems[i].gameObject.SetActive(false);
            }
        }

        for (int i = 18; i < 27; i++)
        {
            if (i < (18 + _currentTradeThresholds[2]))
            {
                _allTradeItems[i].gameObject.SetActive(true);
                _currentTradeItems.Add(_allTradeItems[i]);
            }
            else
            {
                _allTradeItems[i].gameObject.SetActive(false);
            }
        }
    }

    private void createGridItem(int avatarId)
    {
        GameObject inventoryObject = Instantiate(_inventoryItemPrefab, _inventoryGrid);

        AvatarTradeInventoryItem inventoryItem = inventoryObject.GetComponent<AvatarTradeInventoryItem>();
        _inventoryItems.Add(inventoryItem);
        inventoryItem.init(avatarId, this);
    }

    private void setGridSize()
    {
        // With 19 shown avatars, rows = ceil(19 / 8) = 3, then 19 % 16 = 3 rounds up by 13 to 32
        // and gives 2 pages; the grid height is 1024 and the backing height is 768. With 0
        // avatars, both heights are 0.
        int rows = Mathf.CeilToInt(_inventoryItemDisplayCount / (float)AVATARS_PER_ROW);

        //This is a little bit to round up to nearest 16 and which group we are displaying
        if (_inventoryItemDisplayCount % AVATARS_PER_SCREEN != 0)
        {
            _inventoryItemDisplayCount += AVATARS_PER_SCREEN - (_inventoryItemDisplayCount % AVATARS_PER_SCREEN);
        }

        _inventoryItemDisplayCount /= AVATARS_PER_SCREEN;

        //Height of the grid is based on groups are we want but the height of the backing rect is just based on actual row numbers
        float gridHeight = _inventoryItemDisplayCount * GRID_HEIGHT_PER_SCREEN;
        float backingheight = rows * BACKING_HEIGHT_PER_ROW;

        _inventoryGrid.sizeDelta = new Vector2(_inventoryGrid.sizeDelta.x, gridHeight);
        _gridBackingRect.sizeDelta = new Vector2(_gridBackingRect.sizeDelta.x, backingheight);

        // The scroll snap is given the page count, and the view is reset to the top.
        _scrollRectSnap.init(_inventoryItemDisplayCount, true);
        _scrollRectSnap.scrollRect.verticalNormalizedPosition = 1;

        _gridBackingRect.gameObject.SetActive(false);
        _gridBackingRect.gameObject.SetActive(true);
    }

    private void bindCurrentTradePanel(int startIndex)
    {
        //startIndex just lets us update the view of the current trades - as of right now we always update everything though,
        //because we are trying to shift all of the graphics
        for (int i = startIndex; i < _currentTradeItems.Count; i++)
        {
            if (i < _currentTrades.Count)
            {
                _currentTradeItems[i].init(_currentTrades[i]);
            }
            else
            {
                _currentTradeItems[i].init(AvatarTradeSelectItem.EMPTY);
            }
        }
    }

    private void bindCategoryUI(ContentCategory category)
    {
        // The category's integer value minus one indexes both _categoryMaterials and
        // _categoryTabs, so value 1 maps to index 0 in each list.
        int materialIndex = ((int)category) - 1;

        _inventoryFrameImage.material = _categoryMaterials[materialIndex];

        // Only EPIC gives the grid and scrollbar the category material; other categories clear it
        // and rely on the category colour.
        _scrollBarImage.material = _inventoryGridImage.material = (category == ContentCategory.EPIC) ? _categoryMaterials[materialIndex] : null;
        _scrollBarImage.color = _inventoryGridImage.color = Utils.toColor(category);

        for (int i = 0; i < _categoryTabs.Count; i++)
        {
            _categoryTabs[i].select(i == materialIndex);
        }
    }

    //Handles bounce of upgrade buttons if at a new tier
    private void bindUI()
    {
        int validInventoryItems = 0;
        int validInventorySingleItems = 0;

        Chest.ChestType previousRewardLevel = rewardLevel;

        // Counts shown inventory items and how many of them have fewer than two copies left;
        // auto-pick stays usable only if at least one item still has a spare copy.
        for (int i = 0; i < _inventoryItems.Count; i++)
        {
            if (_inventoryItems[i].avatarId != AvatarTradeSelectItem.EMPTY)
            {
                validInventoryItems++;

                if (_currentAvatarInventory[_inventoryItems[i].avatarId] < 2)
                {
                    validInventorySingleItems++;
                }
            }
        }

        _clearButton.interactable = (_currentTrades.Count > 0);
        _tradeButton.interactable = (_currentTrades.Count >= minTrades);
        _autoPickButton.interactable = (validInventoryItems != validInventorySingleItems) && _currentTrades.Count < _totalStartAvatars && _currentTrades.Count < maxTrades;

        // The tiers are checked from highest to lowest against cumulative thresholds; with [3,2,1]
        // and 4 trades, 4 < 6 and 4 < 5 but 4 >= 3, so NORMAL is chosen and the text asks for 5 -
        // 4 = 1 more.
        if (_currentTrades.Count >= maxTrades)
        {
            _addAvatarsText.text = "<color=yellow>OPEN CHESTS!</color>";

            _normalChestImage.material = _normalChestMaterial;
            _normalChestLid.material = _normalChestMaterial;
            _rareChestImage.material = _rareChestMaterial;
            _rareChestLid.material = _rareChestMaterial;
            _epicChestImage.material = _epicChestMaterial;
            _epicChestLid.material = _epicChestMaterial;

            rewardLevel = Chest.ChestType.EPIC;

            // The chest bounces whenever the tier changes, but the unlock sound plays only when
            // the tier value rises.
            if(previousRewardLevel != rewardLevel)
            {
                Utils.bounce(_epicChest, Vector3.one, false);
                if(rewardLevel > previousRewardLevel)
                {
                    SoundManager.instance.playSound(SoundManager.Sound.UNLOCK);
                }
            }
            previousRewardLevel = rewardLevel;

        }
        else if (_currentTrades.Count >= medTrades)
        {
            _addAvatarsText.text = string.Format("Add <color=yellow>{0}</color> MORE {1}\nTO UNLOCK EPIC CHEST!", maxTrades - _currentTrades.Count, Utils.pluralize("AVATAR", maxTrades - _currentTrades.Count, true));

            _normalChestImage.material = _normalChestMaterial;
            _normalChestLid.material = _normalChestMaterial;
            _rareChestImage.material = _rareChestMaterial;
            _rareChestLid.material = _rareChestMaterial;         
            _epicChestImage.material = null;
            _epicChestLid.material = null;

            rewardLevel = Chest.ChestType.RARE;

            if (previousRewardLevel != rewardLevel)
            {
                Utils.bounce(_rareChest, Vector3.one, false);
                if (rewardLevel > previousRewardLevel)
                {
                    SoundManager.instance.playSound(SoundManager.Sound.UNLOCK);
                }
            }
            previousRewardLevel = rewardLevel;

        }
        else if (_currentTrades.Count >= minTrades)
        {
            _addAvatarsText.text = string.Format("Add <color=yellow>{0}</color> MORE {1}\nTO UNLOCK RARE CHEST!", medTrades - _currentTrades.Count, Utils.pluralize("AVATAR", medTrades - _currentTrades.Count, true));

            _normalChestImage.material = _normalChestMaterial;
            _normalChestLid.material = _normalChestMaterial;

            _rareChestImage.material = null;
            _rareChestLid.material = null;
            _epicChestImage.material = null;
            _epicChestLid.material = null;

            rewardLevel = Chest.ChestType.NORMAL;

            if (previousRewardLevel != rewardLevel)
            {
                Utils.bounce(_normalChest, Vector3.one, false);
                // Reaching NORMAL from NONE also plays the unlock sound.
                if (rewardLevel > previousRewardLevel || previousRewardLevel == Chest.ChestType.NONE)
                {
                    SoundManager.instance.playSound(SoundManager.Sound.UNLOCK);
                }
            }
            previousRewardLevel = rewardLevel;
        }
        else
        {
            _addAvatarsText.text = string.Format("Add <color=yellow>{0}</color> MORE {1}\nTO UNLOCK A CHEST!", minTrades - _currentTrades.Count, Utils.pluralize("AVATAR", minTrades - _currentTrades.Count, true));

            // Below minTrades all chest images lose their material and rewardLevel becomes NONE,
            // which makes onTradeClick do nothing.
            _normalChestImage.material = null;
            _normalChestLid.material = null;
            _rareChestImage.material = null;
            _rareChestLid.material = null;
            _epicChestImage.material = null;
            _epicChestLid.material = null;

            rewardLevel = Chest.ChestType.NONE;

            previousRewardLevel = rewardLevel;
        }
    }

    /// <summary>
    /// Int overload so UI tabs can pass a category value.
    /// </summary>
    public void switchCategory(int category)
    {
        switchCategory((ContentCategory)category);
    }

    private void switchCategory(ContentCategory category)
    {
        _currentCategory = category;

        // Loads the three tier increments for the chosen category; maxTrades and the slot layout
        // depend on them.
        switch (_currentCategory)
        {
            case ContentCategory.COMMON:
                _currentTradeThresholds = MainGame.instance.settingsContext.commonAvatarTradeAmounts;
                break;
            case ContentCategory.RARE:
                _currentTradeThresholds = MainGame.instance.settingsContext.rareAvatarTradeAmounts;
                break;
            case ContentCategory.EPIC:
                _currentTradeThresholds = MainGame.instance.settingsContext.epicAvatarTradeAmounts;
                break;
        }

        // Trades are returned to the inventory without a bounce before the grid counts it.
        clearCurrentTrades(false, -1, false);

        // Runs after the first clear, so _totalStartAvatars includes avatars that were just
        // returned from the old trade.
        initGrid(_currentCategory);
        initCurrentTradeGrids(_currentCategory);
        bindCategoryUI(_currentCategory);

        // Binds the new category's empty trade slots and buttons.
        clearCurrentTrades(false, -1, true);
    }

    private void clearCurrentTrades(bool animateBounce = true, int numToClear = -1, bool bindOnComplete = true)
    {
        //We want to clear all trades if the num to clear is -1
        int clearIndex = (numToClear == -1) ? 0 : _currentTrades.Count - numToClear;

        // Iterates backwards so RemoveAt never shifts an index still to be visited.
        for (int i = _currentTrades.Count - 1; i >= clearIndex; i--)
        {
            // Indices past the active slots have no slot to bounce.
            if (i < _currentTradeItems.Count && animateBounce)
            {
                _currentTradeItems[i].bounce();
            }

            // Each cleared trade gives its copy back to the working count before the matching
            // inventory item redraws.
            _currentAvatarInventory[_currentTrades[i]] += 1;

            for (int x = 0; x < _inventoryItems.Count; x++)
            {
                if (_inventoryItems[x].avatarId == _currentTrades[i])
                {
                    _inventoryItems[x].bindUI();
                    break;
                }
            }

            _currentTrades.RemoveAt(i);
        }

        // Rebinds slots from clearIndex on, which are now past the end of _currentTrades and so
        // show EMPTY.
        bindCurrentTradePanel(clearIndex);

        if (bindOnComplete)
        {
            bindUI();
        }
    }

    //Remove the trades that don't fill a whole multiple of the minimum trade amount
    public void clearExtraTrades()
    {
        // Keeps whole multiples of minTrades; with minTrades 3 and 7 trades, 7 % 3 = 1, so the
        // last trade is removed.
        int diff = _currentTrades.Count % minTrades;
        clearCurrentTrades(true, diff, false);
    }

    public void removeFromCurrentTrade(AvatarTradeSelectItem tradeItem, bool bindPanel = true)
    {
        // Because slot i shows trade i, the slot's position is the trade's index; removing it
        // shifts later trades left, so every slot from index onward is rebound.
        int index = _currentTradeItems.IndexOf(tradeItem);

        if (index >= 0 && index < _currentTrades.Count)
        {
            _currentTrades.RemoveAt(index);
        }
        else
        {
            // For a slot with no matching trade index, the first trade with this avatar id is
            // removed instead.
            _currentTrades.Remove(tradeItem.avatarId);
        }
        _currentAvatarInventory[tradeItem.avatarId] += 1;

        for (int i = 0; i < _inventoryItems.Count; i++)
        {
            if(_inventoryItems[i].avatarId == tradeItem.avatarId)
            {
                _inventoryItems[i].bindUI();
                break;
            }
        }

        bindCurrentTradePanel(index);

        bindUI();
    }

    public void addToCurrentTrade(int avatarId)
    {
        // Does nothing when no copy of this avatar is left or maxTrades is reached; autoPick
        // relies on this to stop silently.
        if (_currentAvatarInventory[avatarId] < 1 || tradesFull)
        {
            return;
        }

        SoundManager.instance.playSound(SoundManager.Sound.BOUNCE);

        _currentTrades.Add(avatarId);
        _currentAvatarInventory[avatarId] -= 1;

        for (int i = 0; i < _inventoryItems.Count; i++)
        {
            if (_inventoryItems[i].avatarId == avatarId)
            {
                _inventoryItems[i].bindUI();
                break;
            }
        }

        // Only the newly filled slot needs rebinding, since the earlier trades did not move.
        bindCurrentTradePanel(_currentTrades.Count - 1);

        bindUI();
    }

    private void scrollToIndex(int avatarIndex)
    {
        // Defaults to position 0 when no inventory item has this avatar id.
        int itemIndex = 0;

        for (int i = 0; i < _inventoryItems.Count; i++)
        {
            if(_inventoryItems[i].avatarId == avatarIndex)
            {
                itemIndex = i;
                break;
            }
        }

        // The target is the item's grid position, with AVATARS_PER_SCREEN passed so the snap can
        // work out the page.
        _scrollRectSnap.scrollToIndex(itemIndex, true, AVATARS_PER_SCREEN);
    }

    public void autoPick(bool onlyPickDuplicates = true)
    {
        Utils.bounce(_autoPickButton.gameObject, Vector3.one, true);

        // Walks the inventory items in grid order and stops at the first EMPTY item or once the
        // trade is full.
        for (int i = 0; i < _inventoryItems.Count; i++)
        {
            if(_inventoryItems[i].avatarId == AvatarTradeSelectItem.EMPTY || tradesFull)
            {
                break;
            }

            // With onlyPickDuplicates, one copy is kept, so an avatar with 3 copies adds 2 trades,
            // or fewer if the trade fills first.
            int maxAmount = _currentAvatarInventory[_inventoryItems[i].avatarId];

            if(onlyPickDuplicates)
            {
                maxAmount--;
            }

            for (int x = 0; x < maxAmount; x++)
            {
                addToCurrentTrade(_inventoryItems[i].avatarId);
            }
        }
    }

    public void showHelp()
    {
        // Sets the key before queuing, so the help is not shown again even if the messages are
        // skipped.
        PlayerPrefs.SetInt("AvatarTradeHelpShown", 1);

        // The four messages are queued in order, and each later one points its arrow at a
        // different part of the popup.
        Ftux.queueMessage(new FtuxMessage
        {
            message = "<color=yellow>Trade in</color> your extra avatars to open a <color=yellow>chest full of rewards</color>!  <color=#00D4FFFF>Rare</color> and <color=#FF60F9FF>Epic</color> avatars need less avatars to open chests!",
            hasSkipButton = false,
            pos = Ftux.FtuxPosition.BOTTOM
        }, false);

        Ftux.queueMessage(new FtuxMessage
        {
            message = "Select your avatars you'd like to trade in here.",
            arrowPos = _inventoryGrid,
            hasSkipButton = false,
            pos = Ftux.FtuxPosition.BOTTOM
        }, false);

        Ftux.queueMessage(new FtuxMessage
        {
            message = "Avatars you have already selected will appear here.  Adding more avatars will open a better quality chest with bigger rewards.",
            arrowPos = _currentTradeMarker,
            hasSkipButton = false,
            pos = Ftux.FtuxPosition.TOP
        }, false);

        Ftux.queueMessage(new FtuxMessage
        {
            message = "After adding enough avatars, click the trade button to permanantly trade in your avatars and open the chest!",
            arrowPos = _tradeButton.transform,
            hasSkipButton = false,
            pos = Ftux.FtuxPosition.TOP
        }, false);
    }
}
