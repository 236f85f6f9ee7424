/*
 * Manages the popup lifecycle: opening by id, loading prefabs from Resources, caching closed
 * instances, and closing or destroying them. The id is an index into the serialized context list,
 * so the PopupId enum and the order of that list must agree. An open request reuses an open
 * instance, then a cached loaded one, and otherwise loads the prefab asynchronously. Closing
 * either destroys the popup or resets and deactivates it for reuse, then fires onClose and the
 * closed event, while closeAll calls each eligible popup's close.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
namespace com.absolute.system {
    public class PopupManager : MonoBehaviour {
        public enum PopupId {
            ACHIEVEMENTS,
            AVATAR_SELECT,
            BOOST_SHOP,
            BROADCAST,
            CARD_SELECT,
            CHEST,
            COIN_SHOP,
            COLLECT_SELECTION,
            COLLECTION_NOTIF,
            DAILY_SPIN,
            DAUB_SELECT,
            ERROR,
            FTUX,
            KEY_SHOP,
            LEVELUP,
            LOADING_AD,
            MESSAGE_NOTIF,
            NO_POWERUPS,
            NO_TICKETS,
            POPUP_LOAD,
            POWERUP_SHOP,
            RATE,
            ROUND_EARNINGS,
            SAVE_REMINDER,
            SETTINGS,
            STAMPS,
            SUPPORT_CENTER,
            TEAM_SELECT,
            TICKET_SHOP,
            USER_PROFILE,
            WAITING_ROOM,
            LEADERBOARD,
            DOWNLOAD_PROGRESS,
            VERSION_UPDATE,
            POWERUP_HELP,
            CHEAT,
            OPT_IN,
            AVATAR_TRADE,
            TICKET_REWARD,
            CHEST_REWARD,
            CHEST_SPIN,
            PROMO,
            CREDITS,
            CONFIRMATION,
            LOGIN,
            ILLUMINATI_COMING_SOON,
            NO_KEYS,
            RENAME,
            RENAME_CONFIRM,
            ONE_TIME_REWARD,
            PLAYER_PROFILE,
            CREATE_TEAM,
            FIND_TEAM,
            TEAM_MENU,
            KACHING,
            ROOKIE_CODE,
            EMAIL_COLLECTOR,
            MEGA_AD,
            WHATS_NEW_POWERUP,
            MEDALS,
            LETTERS,
            CONTEST_RESULTS,
            WELCOME_BACK,
            SPINNER,
            YOU_WIN,
            SLOTS
        }
        public delegate void OnPopupOpened(int popupId);
        /// <summary>
        /// Raised with the int id after a popup is added to the open list and activated.
        /// </summary>
        public event OnPopupOpened PopupOpenedEvent;
        public delegate void OnPopupClosed(int popupId);
        public event OnPopupClosed PopupClosedEvent;

        private const int NOT_SET = -1;

        private static PopupManager _instance;
        public static PopupManager instance { get { return _instance; } }

        [SerializeField]
        private List<PopupContext> _popups = new List<PopupContext>();
        public List<PopupContext> popups { get { return _popups; } }

        /// <summary>
        /// Contexts currently loading, which keeps a second open request for the same id from
        /// starting another load.
        /// </summary>
        private List<PopupContext> _loadingPopups = new List<PopupContext>();
        public List<PopupContext> loadingPopups { get { return _loadingPopups; } }

        private List<Popup> _openPopups = new List<Popup>();
        public List<Popup> openPopups { get { return _openPopups; } }

        [SerializeField]
        private List<Popup> _loadedPopups = new List<Popup>();
        public List<Popup> loadedPopups { get { return _loadedPopups; } }

        private void Awake() {
            _instance = this;
            checkDeviceMemory();
        }

        /// <summary>
        /// SystemInfo.systemMemorySize is in megabytes; on devices below a popup's minSystemMemory,
        /// that popup is destroyed on close instead of being cached.
        /// </summary>
        private void checkDeviceMemory() {
            var deviceMemory = SystemInfo.systemMemorySize;
            for(int i = 0; i < _popups.Count; i++) {
                if(!_popups[i].destroyOnClose && deviceMemory < _popups[i].minSystemMemory) {
                    _popups[i].destroyOnClose = true;
                }
            }
        }

        private IEnumerator loadPopupAsync<T>(int popupId, Action<T> onComplete = null) where T : Popup {
            // A repeated request while the load is pending ends here, and its onComplete is never
            // called.
            if (_loadingPopups.Contains(_popups[popupId])) {
                yield break;
            }
            _loadingPopups.Add(_popups[popupId]);
            // The loading overlay is told whether this popup closes all others on open.
            LoadPopup.show(_popups[popupId].closeAllOnOpen);
            var load = Resources.LoadAsync(_popups[popupId].filePath, typeof(GameObject));
            yield return load;
            var popup = Instantiate(load.asset) as GameObject;
            // Copying the asset name drops the "(Clone)" suffix that Instantiate adds.
            popup.name = load.asset.name;
            var popupScript = popup.GetComponent<T>();
            // The context must be set before activate, because activation reads
            // setActiveOnActivate from it.
            popupScript.context = _popups[popupId];
            _openPopups.Add(popupScript);
            // Adding the instance to both lists lets a later open reuse it after it is closed
            // without being destroyed.
            _loadedPopups.Add(popupScript);
            popupScript.activate(true);
            if (onComplete != null) {
                onComplete(popupScript);
            }
            if(PopupOpenedEvent != null) {
                PopupOpenedEvent(popupId);
            }
            _loadingPopups.Remove(_popups[popupId]);
            LoadPopup.hide();
        }
        public void openPopup<T>(PopupId popupId, Action<T> onComplete = null) where T : Popup {
            openPopup<T>((int)popupId, onComplete);
        }
        public void openPopup<T>(int popupId, Action<T> onComplete = null) where T : Popup {
            // closeAll runs before the lookup, so a popup that does not ignore closeAll may be
            // closed here and then be found in the loaded cache below.
            if(_popups[popupId].closeAllOnOpen) {
                closeAll();
            }
            // An already open popup is only handed to onComplete, and no opened event fires again.
            var popup = getOpenPopup<T>(popupId);
            if (popup != null) {
                if (onComplete != null) {
                    onComplete(popup);
                }
                return;
            } else {
                popup = getLoadedPopup<T>(popupId);
                if(popup != null) {
                    popup.context = _popups[popupId];
                    openPopups.Add(popup);
                    popup.activate(true);
                    if(onComplete != null) {
                        onComplete(popup);
                    }
                    if(PopupOpenedEvent != null) {
                        PopupOpenedEvent(popupId);
                    }
                    return;
                }
            }
            StartCoroutine(loadPopupAsync<T>(popupId, onComplete));
        }
        /// <summary>
        /// Routes to the static open helpers of the listed popups; any other id does nothing.
        /// </summary>
        public void openPopupById(PopupId popupId) {
            switch(popupId) {
                case PopupId.ACHIEVEMENTS:
                    AchievementsPopup.open(null);
                    break;
                case PopupId.AVATAR_SELECT:
                    AvatarSelectPopup.open(false);
                    break;
                case PopupId.AVATAR_TRADE:
                    AvatarTradePopup.open(-1, false);
                    break;
                case PopupId.BOOST_SHOP:
                    BoostShop.open();
                    break;
                case PopupId.COIN_SHOP:
                    CoinShop.open();
                    break;
                case PopupId.DAUB_SELECT:
                    DaubSelectPopup.open(false);
                    break;
                case PopupId.KEY_SHOP:
                    KeyShop.open();
                    break;
                case PopupId.LEADERBOARD:
                    LeaderboardPopup.open(null);
                    break;
                case PopupId.POWERUP_SHOP:
                    PowerupShop.open();
                    break;
                case PopupId.SETTINGS:
                    SettingsPopup.open();
                    break;
                case PopupId.SUPPORT_CENTER:
                    SupportCenterPopup.open(SupportCenterPopup.SupportPage.HOME, null, true);
                    break;
                case PopupId.TICKET_SHOP:
                    TicketShop.open();
                    break;
                case PopupId.TEAM_SELECT:
                    TeamSelectPopup.open();
                    break;
                case PopupId.USER_PROFILE:
                    UserProfilePopup.open();
                    break;
                case PopupId.PROMO:
                    PromoPopup.open(null);
                    break;
            }
        }
        public void closePopup<T>(PopupId popupId) where T : Popup {
            closePopup(getOpenPopup<T>((int)popupId));
        }
        public void closePopup<T>(int popupId) where T : Popup {
            closePopup(getOpenPopup<T>(popupId));
        }
        public void closePopup<T>(T popup) where T : Popup {
            if (popup == null) {
                return;
            }
            // Destroyed popups also leave the loaded cache, so the next open loads a fresh copy;
            // the others are reset and hidden for reuse.
            if (popup.context.destroyOnClose) {
                _loadedPopups.Remove(popup);
                // Unity defers Destroy to the end of the frame, so popup.context is still readable
                // for the closed event below.
                Destroy(popup.gameObject);
            } else {
                popup.reset();
                popup.activate(false);
            }
            openPopups.Remove(popup);
            if(popup.onClose != null) {
                popup.onClose();
                // onClose runs at most once per close, because it is cleared after being invoked.
                popup.onClose = null;
            }
            if(PopupClosedEvent != null) {
                PopupClosedEvent(popup.context.popupId);
            }
        }
        public void closeAll() {
            // Iterates backward because each base close reaches closePopup, which removes that
            // entry from openPopups.
            for (int i = openPopups.Count - 1; i >= 0; i--) {
                if (openPopups[i] != null && !openPopups[i].context.ignoreCloseAll && openPopups[i].canClose) {
                    openPopups[i].isForceClosing = true;
                    openPopups[i].close();
                }
            }
        }
        public T getOpenPopup<T>(PopupId popupId) where T : Popup {
            return getOpenPopup<T>((int)popupId);
        }
        public T getOpenPopup<T>(int popupId) where T : Popup {
            // Matches on the context's id and casts with as, so a popup of another type gives
            // null.
            return openPopups.Find(candidate => candidate.context.popupId == popupId) as T;
        }
        public T getLoadedPopup<T>(PopupId popupId) where T : Popup {
            return getLoadedPopup<T>((int)popupId);
        }
        public T getLoadedPopup<T>(int popupId) where T : Popup {
            return loadedPopups.Find(candidate => candidate.context.popupId == popupId) as T;
        }

        private void checkForMissingIds() {
            for (int i = 0; i < _loadedPopups.Count; i++) {
                // NOT_SET is -1, and a preloaded popup whose context still holds it cannot be
                // found by any id lookup.
                if (_loadedPopups[i].context.popupId == NOT_SET) {
                    Utils.log(string.Format("Preloaded popup: {0} does not have the correct popupId set in it's context!", _loadedPopups[i].name));
                }
            }
        }
    }
}
