/*
 * Slides the top bar of level, ticket, coin, powerup and key displays in or out as the game state
 * and open popups change, and exposes it through a static instance set in Awake. Start subscribes
 * to game-state, rewarded-ad and popup events. It then waits one second before marking itself
 * ready and showing the bar, provided no popup is open and results are not on screen. Until then
 * game-state changes are ignored, while popup events already move the bar.
 */
using System;
using UnityEngine;
using com.absolute.data;
using com.absolute.system;

public class TopHUD : MonoBehaviour {
    private static TopHUD _instance;

    [SerializeField]
    private RectTransform mainContainer;
    [SerializeField]
    private LevelDisplay _levelDisplay;
    [SerializeField]
    private TicketDisplay _ticketDisplay;
    [SerializeField]
    private CoinDisplay _coinDisplay;
    [SerializeField]
    private PowerupDisplay _powerupDisplay;
    [SerializeField]
    private KeyDisplay _keyDisplay;

    public static TopHUD instance { get { return _instance; } }
    public LevelDisplay levelDisplay { get { return _levelDisplay; } }
    public TicketDisplay ticketDisplay { get { return _ticketDisplay; } }
    public CoinDisplay coinDisplay { get { return _coinDisplay; } }
    public PowerupDisplay powerupDisplay { get { return _powerupDisplay; } }
    public KeyDisplay keyDisplay { get { return _keyDisplay; } }
    public bool showing { get { return _showing; } }

    private bool _subscribedToEvents;
    private bool _showing;
    private bool _initialized;

    #region initialization

    private void Awake() {
        _instance = this;
    }

    private void Start() {
        subscribeToEvents(true);

        Utils.leanSetTimeout(1, () => {
            _initialized = true;

            if (PopupManager.instance.openPopups.Count < 1 &&
                MainGame.instance.state != MainGame.GameState.ROUND_RESULTS) {
                show(true);
            }
        });
    }

    private void OnDestroy() {
        subscribeToEvents(false);
    }

    private void subscribeToEvents(bool subscribe) {
        // The flag makes repeated calls no-ops, so Start and OnDestroy can't add or remove the
        // handlers twice.
        if (_subscribedToEvents == subscribe) {
            return;
        }

        _subscribedToEvents = subscribe;

        if (subscribe) {
            // Game-state events are only wired when MainGame exists at that moment; the ad and
            // popup managers are used without a check.
            if (MainGame.instance != null) {
                MainGame.instance.StateChangedEvent += new MainGame.OnStateChanged(onGameStateChanged);
            }
            AdManager.instance.OnAdCompleteRewardedEvent += new AdManager.OnAdCompleteRewardedDelegate(onAdCompleteRewarded);
            PopupManager.instance.PopupOpenedEvent += new PopupManager.OnPopupOpened(onPopupOpened);
            PopupManager.instance.PopupClosedEvent += new PopupManager.OnPopupClosed(onPopupClosed);
        } else {
            if (MainGame.instance != null) {
                // Removing a newly built delegate for the same method and target detaches the
                // earlier one, because delegates compare by target and method.
                MainGame.instance.StateChangedEvent -= new MainGame.OnStateChanged(onGameStateChanged);
            }
            AdManager.instance.OnAdCompleteRewardedEvent -= new AdManager.OnAdCompleteRewardedDelegate(onAdCompleteRewarded);
            PopupManager.instance.PopupOpenedEvent -= new PopupManager.OnPopupOpened(onPopupOpened);
            PopupManager.instance.PopupClosedEvent -= new PopupManager.OnPopupClosed(onPopupClosed);
        }
    }

    #endregion

    #region Events

    private void onGameStateChanged(MainGame.GameState oldState, MainGame.GameState newState) {
        if (!_initialized) {
            return;
        }

        switch (newState) {
            case MainGame.GameState.WAITING_ROOM:
            case MainGame.GameState.IN_GAME:
            // Waiting-room, match and results states hide the bar and the lobby shows it. Any
            // other state leaves the bar where it is.
            case MainGame.GameState.ROUND_RESULTS: {
                    show(false);
                    break;
                }
            case MainGame.GameState.MAIN_LOBBY: {
                    show(true);
                    break;
                }
        }
    }

    private void onAdCompleteRewarded() {
        // The text is fixed at +2 tickets, and this handler only shows the notice; it adds nothing
        // itself.
        ticketDisplay.showNotif("You just watched a video!\n<color=yellow>+2 Tickets!</color>");
    }

    /// <summary>
    /// The first group hides the bar and the second group shows it when they open.
    /// </summary>
    private void onPopupOpened(int popupId) {
        switch ((PopupManager.PopupId)popupId) {
            case PopupManager.PopupId.AVATAR_TRADE:
            case PopupManager.PopupId.PROMO:
            case PopupManager.PopupId.ROUND_EARNINGS:
            case PopupManager.PopupId.STAMPS:
            case PopupManager.PopupId.DAILY_SPIN: {
                    show(false);
                    break;
                }
            case PopupManager.PopupId.TICKET_REWARD:
            case PopupManager.PopupId.CHEST_REWARD:
            case PopupManager.PopupId.ACHIEVEMENTS:
            case PopupManager.PopupId.CHEST:
            case PopupManager.PopupId.LEVELUP: {
                    show(true);
                    break;
                }
        }
    }

    private void onPopupClosed(int popupId) {
        // Closing one of these popups brings the bar back. ROUND_EARNINGS is not among them, so
        // closing it leaves the bar as it is.
        switch ((PopupManager.PopupId)popupId) {
            case PopupManager.PopupId.DAILY_SPIN:
            case PopupManager.PopupId.STAMPS:
            case PopupManager.PopupId.AVATAR_TRADE:
            case PopupManager.PopupId.PROMO: {
                    show(true);
                    break;
                }
        }
    }

    #endregion

    private void show(bool shouldShow) {
        // The flag is set at once, before the tween ends, so showing reports the target state.
        _showing = shouldShow;

        // y -10 is the shown position and 200 the hidden one. Showing takes 0.5 s and hiding 0.35
        // s, and the current x is kept.
        float y = shouldShow ? -10f : 200f;
        float time = shouldShow ? 0.5f : 0.35f;

        LeanTween.move(mainContainer, new Vector3(mainContainer.anchoredPosition.x, y), time).setEase(LeanTweenType.easeOutQuad);
    }
}
