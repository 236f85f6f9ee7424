/*
 * Builds and animates the main lobby screen: a scrolling row of location cards, a bottom button
 * bar, a banner and a background particle effect. It keeps one static instance. It listens to
 * popup, download and game-state events so it can hide while certain popups are open and show
 * again when they close. init rebuilds the cards from the downloaded location list and scrolls to
 * the last played location. show moves between visible and hidden either instantly or with tweens,
 * and the flags record whether the lobby is showing and whether that change has finished.
 */
using System;
using System.Collections.Generic;
using com.absolute.data;
using com.absolute.system;
using UnityEngine;
using UnityEngine.Serialization;

public class MainLobby : MonoBehaviour
{
    /// <summary>
    /// Anchored Y of the bottom bar when shown; show moves the bar between this value and the
    /// hiding value below.
    /// </summary>
    private const float BOTTOM_BAR_SHOWING_Y_POS = 0f;
    /// <summary>
    /// Anchored Y that places the bottom bar 300 units below its shown position.
    /// </summary>
    private const float BOTTOM_BAR_HIDING_Y_POS = -300f;
    
    /// <summary>
    /// Set in Awake and cleared in OnDestroy, so it is null before this component wakes and after
    /// it is destroyed.
    /// </summary>
    private static MainLobby _instance;

    /// <summary>
    /// Card i shows location i. createLocationDisplayItem appends to this list, and init
    /// deactivates surplus cards without removing them.
    /// </summary>
    [FormerlySerializedAs("displayItems")] [SerializeField]
    private List<LocationDisplayItem> _displayItems = new List<LocationDisplayItem>();
    [SerializeField]
    private CanvasGroup canvasGroup;
    [SerializeField]
    private CanvasGroup levelDisplayCanvasGroup;

    //Our Scroll Rect Snap
    [SerializeField]
    private ScrollRectSnap _scrollRectSnap;
    [SerializeField]
    private LobbyBanner _lobbyBanner;
    //User Widget Button
    [SerializeField]
    private UserDisplayWidget _userDisplayButton;
    //TeamShow Button
    [SerializeField]
    private TeamButton _teamButton;
    //LeaderBoardShow Button
    [SerializeField]
    private LeaderboardButton _leaderboardButton;
    //Achievment Show Button
    [SerializeField]
    private AchievementsButton _achievementButon;
    //Daily collect Button
    [SerializeField]
    private CollectButton _collectButton;
    //Boost Shop Button
    [SerializeField]
    private BoostShopButton _boostShopButton;
    [SerializeField]
    private Material _lobbyParticleMaterial;
    //Location grid
    [SerializeField]
    private RectTransform locationGrid;
    [SerializeField]
    private RectTransform bottomBarRect;
    //Location Scroll Rect
    [SerializeField]
    private UnityEngine.UI.ScrollRect locationScrollRect;
    [SerializeField]
    private GameObject _lobbyParticles;
    [SerializeField]
    private GameObject locationDisplayItemPrefab;

    //Bools
    private bool _subscribedToEvents;
    /// <summary>
    /// Becomes true one second after Start; until then game-state changes are ignored.
    /// </summary>
    private bool _initialized;
    /// <summary>
    /// Cleared whenever show changes state. It is set again when the instant path finishes or when
    /// the first card scale tween completes.
    /// </summary>
    private bool _initialShowFinished;
    /// <summary>
    /// Visibility that the latest effective show call asked for; show returns at once when asked
    /// for the state it already holds.
    /// </summary>
    private bool _showing;

    public static MainLobby instance
    {
        get
        {
            return _instance;
        }
    }

    public ScrollRectSnap scrollRectSnap
    {
        get
        {
            return _scrollRectSnap;
        }
    }

    public UserDisplayWidget userDisplayButton
    {
        get
        {
            return _userDisplayButton;
        }
    }

    public TeamButton teamButton
    {
        get
        {
            return _teamButton;
        }
    }

    public LeaderboardButton leaderboardButton
    {
        get
        {
            return _leaderboardButton;
        }
    }

    public AchievementsButton achievementButton
    {
        get
        {
            return _achievementButon;
        }
    }

    public CollectButton collectButton
    {
        get
        {
            return _collectButton;
        } 
    }

    public BoostShopButton boostShopButton
    {
        get
        {
            return _boostShopButton;
        }
    }

    public List<LocationDisplayItem> displayItems
    {
        get
        {
            return _displayItems;
        }
    }

    public bool initialShowFinished
    {
        get
        {
            return _initialShowFinished;
        }
    }

    public bool showing
    {
        get
        {
            return _showing;
        }
    }

    #region Setup
    private void Awake()
    {
        _instance = this;
    }

    /// <summary>
    /// Subscribes straight away but waits one second before allowing state handling and the first
    /// show.
    /// </summary>
    private void Start()
    {
        subscribeToEvents(true);

        //Init values
        Utils.leanSetTimeout(1f, () => {
            // The first show is skipped if any popup is already open; that popup's close handler
            // shows the lobby later.
            _initialized = true;

            
            //If PopupManager has something now do not show the MainLobby!
            if (PopupManager.instance.openPopups.Count < 1)
                show(true);
        });
    }

    /// <summary>
    /// Clears the singleton and removes every handler so the managers keep no reference to a
    /// destroyed object.
    /// </summary>
    private void OnDestroy()
    {
        _instance = null;
        
        subscribeToEvents(false);
    }

    #endregion

    #region Events
    /// <summary>
    /// The flag makes repeated calls with the same value no-ops, so handlers are never added twice
    /// or removed when absent.
    /// </summary>
    private void subscribeToEvents(bool subscribe)
    {
        if (_subscribedToEvents == subscribe)
            return;

        _subscribedToEvents = subscribe;
        if (subscribe)
        {
            PopupManager.instance.PopupOpenedEvent += onPopupOpened;
            PopupManager.instance.PopupClosedEvent += onPopupClosed;
            DownloadManager.instance.LocationsUpdatedEvent += onLocationsUpdated;
            MainGame.instance.StateChangedEvent += onGameStateChanged;
        }
        else
        {
            PopupManager.instance.PopupOpenedEvent -= onPopupOpened;
            PopupManager.instance.PopupClosedEvent -= onPopupClosed;
            DownloadManager.instance.LocationsUpdatedEvent -= onLocationsUpdated;
            MainGame.instance.StateChangedEvent -= onGameStateChanged;
        }
    }

    /// <summary>
    /// Passes force so the scroll snap rebuilds even though init may already have run for an
    /// earlier list.
    /// </summary>
    private void onLocationsUpdated()
    {
        init(DownloadManager.instance.locations, true);
    }

    /// <summary>
    /// Reacts only to entering the lobby state, and only after the Start delay has set
    /// _initialized.
    /// </summary>
    private void onGameStateChanged(MainGame.GameState oldState, MainGame.GameState newState)
    {
        if (!_initialized)
            return;
        
        switch (newState)
        {
            case MainGame.GameState.MAIN_LOBBY:
        {
            // Coming back from a game or its results, the lobby is hidden instantly, which puts
            // every card at scale 0, and then shown with animation. The hide is needed because
            // show returns early if _showing is already true, and then the entrance would not
            // replay.
            if (oldState == MainGame.GameState.IN_GAME || oldState == MainGame.GameState.ROUND_RESULTS)
            {
                show(false, true);
                show(true);
            }
            break;
        }
        }
    }

    /// <summary>
    /// Each popup listed here hides the lobby over 0.25 seconds; any other popup leaves it as it
    /// is.
    /// </summary>
    private void onPopupOpened(int popupId)
    {
        switch ((PopupManager.PopupId)popupId)
        {
            case PopupManager.PopupId.ERROR:
            case PopupManager.PopupId.CREDITS:
            case PopupManager.PopupId.CONFIRMATION:
            case PopupManager.PopupId.LOGIN:
            case PopupManager.PopupId.ILLUMINATI_COMING_SOON:
            case PopupManager.PopupId.NO_POWERUPS:
            case PopupManager.PopupId.NO_KEYS:
            case PopupManager.PopupId.NO_TICKETS:
            case PopupManager.PopupId.LEADERBOARD:
            case PopupManager.PopupId.RENAME:
            case PopupManager.PopupId.RENAME_CONFIRM:
            case PopupManager.PopupId.ONE_TIME_REWARD:
            case PopupManager.PopupId.PLAYER_PROFILE:
            case PopupManager.PopupId.CREATE_TEAM:
            case PopupManager.PopupId.FIND_TEAM:
            case PopupManager.PopupId.TEAM_MENU:
            case PopupManager.PopupId.KACHING:
            case PopupManager.PopupId.MESSAGE_NOTIF:
            case PopupManager.PopupId.ROOKIE_CODE:
            case PopupManager.PopupId.EMAIL_COLLECTOR:
            case PopupManager.PopupId.OPT_IN:
            case PopupManager.PopupId.MEGA_AD:
            case PopupManager.PopupId.WHATS_NEW_POWERUP:
            case PopupManager.PopupId.MEDALS:
            case PopupManager.PopupId.LETTERS:
            case PopupManager.PopupId.CONTEST_RESULTS:
            case PopupManager.PopupId.WELCOME_BACK:
            case PopupManager.PopupId.SPINNER:
            case PopupManager.PopupId.YOU_WIN:
            case PopupManager.PopupId.SLOTS:
                show(false, false, 0.25f);
                break;
        }
    }

    /// <summary>
    /// Same popup list as onPopupOpened. The lobby comes back over 0.5 seconds only when closing
    /// this popup leaves no popups open, so stacked popups keep it hidden until the last one
    /// closes.
    /// </summary>
    private void onPopupClosed(int popupId)
    {
        switch ((PopupManager.PopupId)popupId)
        {
            case PopupManager.PopupId.ERROR:
            case PopupManager.PopupId.CREDITS:
            case PopupManager.PopupId.CONFIRMATION:
            case PopupManager.PopupId.LOGIN:
            case PopupManager.PopupId.ILLUMINATI_COMING_SOON:
            case PopupManager.PopupId.NO_POWERUPS:
            case PopupManager.PopupId.NO_KEYS:
            case PopupManager.PopupId.NO_TICKETS:
            case PopupManager.PopupId.LEADERBOARD:
            case PopupManager.PopupId.RENAME:
            case PopupManager.PopupId.RENAME_CONFIRM:
            case PopupManager.PopupId.ONE_TIME_REWARD:
            case PopupManager.PopupId.PLAYER_PROFILE:
            case PopupManager.PopupId.CREATE_TEAM:
            case PopupManager.PopupId.FIND_TEAM:
            case PopupManager.PopupId.TEAM_MENU:
            case PopupManager.PopupId.KACHING:
            case PopupManager.PopupId.MESSAGE_NOTIF:
            case PopupManager.PopupId.ROOKIE_CODE:
            case PopupManager.PopupId.EMAIL_COLLECTOR:
            case PopupManager.PopupId.OPT_IN:
            case PopupManager.PopupId.MEGA_AD:
            case PopupManager.PopupId.WHATS_NEW_POWERUP:
            case PopupManager.PopupId.MEDALS:
            case PopupManager.PopupId.LETTERS:
            case PopupManager.PopupId.CONTEST_RESULTS:
            case PopupManager.PopupId.WELCOME_BACK:
            case PopupManager.PopupId.SPINNER:
            case PopupManager.PopupId.YOU_WIN:
            case PopupManager.PopupId.SLOTS:
                if (PopupManager.instance.openPopups.Count < 1)
                    show(true, false, 0.5f);
                break;
        }
    }
    #endregion

    #region Init and Disp
    /// <summary>
    /// Rebuilds the cards before activating, so the object becomes visible with current data.
    /// Deactivating skips init.
    /// </summary>
    public void activate(bool shouldActivate)
    {
        if (shouldActivate)
            init(DownloadManager.instance.locations);

        gameObject.SetActive(shouldActivate);
    }

    /// <summary>
    /// Reuses existing cards, creates cards for new locations, hides the rest, then restores the
    /// scroll position. force is passed on to the scroll snap's init.
    /// </summary>
    private void init(List<LocationContext> locations, bool force = false)
    {
        Utils.log(string.Format("LOBBY: {0}", string.Join(", ", locations.ConvertAll(location => location.name))));
        //Do particles
        _lobbyParticles.SetActive(false);
        
        // Particles stay hidden until the texture arrives; the callback assigns it to the material
        // and turns the effect back on.
        CacheManager.instance.getLobbyParticleTexture(
            texture => {
                _lobbyParticleMaterial.SetTexture("_MainTex", texture);
                _lobbyParticles.SetActive(true);
            }
        );

        _lobbyBanner.init(DownloadManager.instance.downloadContext.lobbyBanner);

        // Example: with 5 cards and 3 locations, cards 0–2 are re-initialised and cards 3–4 are
        // hidden by the next loop. With 3 cards and 5 locations, locations 3 and 4 each get a new
        // card.
        for (int i = 0; i < locations.Count; i++)
        {
            if (i >= _displayItems.Count)
            {
                createLocationDisplayItem(locations[i]);
            }
            else
            {
                _displayItems[i].init(locations[i]);
            }
        }

        // Starts at the first index with no location; this loop does nothing when there are no
        // more cards than locations.
        for (int i = locations.Count; i < _displayItems.Count; i++)
        {
            _displayItems[i].gameObject.SetActive(false);
        }

        _scrollRectSnap.init(force);
        
        // The saved int is cast straight to the enum. With no saved key the location is NONE and
        // the scroll goes to the first card.
        LocationContext.Location lastLocation = PlayerPrefs.HasKey("lastLocation") ? (LocationContext.Location) PlayerPrefs.GetInt("lastLocation") : LocationContext.Location.NONE;

        // Fireworks play only when the previous game state was a game or its round results.
        bool showFireworks = MainGame.instance.lastState == MainGame.GameState.IN_GAME || MainGame.instance.lastState == MainGame.GameState.ROUND_RESULTS;
        if (lastLocation != LocationContext.Location.NONE)
            _scrollRectSnap.scrollToLocation(lastLocation, showFireworks);
        else
            _scrollRectSnap.scrollToIndex(0, showFireworks);
    }

    /// <summary>
    /// The card is added to _displayItems before its init runs, so index i still matches
    /// locations[i] in init's loop.
    /// </summary>
    private void createLocationDisplayItem(LocationContext locationContext)
    {
        GameObject itemObject = Instantiate(locationDisplayItemPrefab);
        itemObject.transform.SetParent(locationGrid);

        LocationDisplayItem item = itemObject.GetComponent<LocationDisplayItem>();
        _displayItems.Add(item);
        item.init(locationContext);
    }
    #endregion

    #region Show and Hide
    /// <summary>
    /// Animates all cards and the bottom bar between full size and hidden. The banner is shown or
    /// hidden the same way. Calling it with the current state does nothing, so onComplete is not
    /// called either.
    /// </summary>
    public void show(bool shouldShow, bool instant = false, float time = 0f, Action onComplete = null)
    {
        if (_showing == shouldShow)
            return;

        // Cleared before either path, so callers polling initialShowFinished wait for the new
        // transition.
        _initialShowFinished = false;

        _showing = shouldShow;

        float bottomBarYPos = shouldShow ? BOTTOM_BAR_SHOWING_Y_POS : BOTTOM_BAR_HIDING_Y_POS;

        // A time of 0 means the default: 0.5 seconds to show and 0.35 seconds to hide. The popup
        // handlers pass their own durations.
        if (Utils.AboutEqual(time, 0f))
            time = shouldShow ? .5f : .35f;

        // The instant path sets final scales and the bar position directly and calls onComplete at
        // once. The animated path does not call onComplete.
        if (instant)
        {
            for (int i = 0; i < _displayItems.Count; i++)
            {
                float toScale = shouldShow ? _displayItems[i].horizonScale : 0f;
                _displayItems[i].transform.localScale = Vector3.one * toScale;
            }

            bottomBarRect.anchoredPosition = new Vector2(bottomBarRect.anchoredPosition.x, bottomBarYPos);
            _initialShowFinished = true;
            
            _lobbyBanner.show(shouldShow, true);

            if (onComplete != null)
                onComplete();
        }
        else
        {
            // Running lobby tweens are stopped by name so a new transition does not fight one
            // still in progress.
            LeanTween.StopByName(gameObject, "LobbyFade");
            LeanTween.StopByName("LobbyBottomBar");

            LeanTween.moveY(bottomBarRect, bottomBarYPos, time).setEase(LeanTweenType.easeOutQuad).setName("LobbyBottomBar");
            for (int i = 0; i < _displayItems.Count; i++)
            {
                // While the object is inactive no card tweens start. In that case, or with no
                // cards at all, initialShowFinished stays false after an animated show.
                if (!gameObject.activeSelf)
                    continue;

                float toScale = shouldShow ? _displayItems[i].horizonScale : 0f;
                float fromScale = shouldShow ? 0f : _displayItems[i].horizonScale;

                // Each card gets its own tween name, so restarting a card's tween cancels only
                // that card's previous one.
                string tweenName = string.Format("disp{0}", i);
                LeanTween.StopByName(tweenName);

                // Each card snaps to its start scale first, so the animation always runs fully
                // from 0 to horizonScale or back, whatever scale it had.
                _displayItems[i].transform.localScale = Vector3.one * fromScale;

                // Every card's completion sets the flag, so it turns true as soon as the first
                // card finishes.
                LeanTween.ScaleTo(_displayItems[i].gameObject, Vector3.one * toScale, time, 0f).setEase(LeanTweenType.easeInOutQuad).setName(tweenName).setOnComplete(() => {
                    _initialShowFinished = true;
                });
            }

            _lobbyBanner.show(shouldShow, false);
        }
    }
    #endregion
}
