/*
 * Lets the player step a per-location bet level from 0 to 3, capped by the player's level until
 * level 4, and shows the matching boost fill, stamp and chest counts and ticket cost. init picks a
 * location and restores its saved level from PlayerPrefs. incrementTickets moves the level,
 * refreshes the UI, raises BetChangedEvent and saves the level under a key built from the location
 * name. Both paths end in bindUI, which is the single place that maps a level to visuals.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using com.absolute.data;

public class TicketBetPanel : MonoBehaviour {
    public delegate void OnBetChanged();
    public event OnBetChanged BetChangedEvent;

    private LocationContext _currentLocation;

    [SerializeField]
    private TMP_Text ticketAmountText;
    [SerializeField]
    private TMP_Text stampAmountText;
    [SerializeField]
    private TMP_Text _chestAmountText;
    [SerializeField]
    private TMP_Text _boostLevelText;
    [SerializeField]
    private GameObject _boostLock;
    [SerializeField]
    private Image plusButtonImage;
    [SerializeField]
    private Image minusButtonImage;
    [SerializeField]
    private Image _boostLevelFillImage;
    [SerializeField]
    private Image _stampImage;
    [SerializeField]
    private Chest _chest;
    [SerializeField]
    private InformationBubble _infoBubble;

    public int currentIndex { get { return _currentIndex; } }
    /// <summary>
    /// Level 3 is the top, because incrementTickets clamps the index to 0 through 3.
    /// </summary>
    public bool isMaxBet { get { return _currentIndex >= 3; } }
    /// <summary>
    /// Reads the cost list at the current level, so init must have set a location and the list must
    /// reach the current index.
    /// </summary>
    public int currentTicketAmount { get { return _currentLocation.cardTicketCosts[_currentIndex]; } }

    private int _currentIndex;

    public void init(LocationContext location) {
        // Re-entering the same location keeps the in-memory level without reloading. reset clears
        // the location, so the next init reloads from PlayerPrefs even for that same location.
        if (_currentLocation != null && location.location == _currentLocation.location) {
            return;
        }

        _currentLocation = location;
        // load must run before bindUI so the UI shows this location's saved level, not the
        // previous location's.
        load();
        bindUI(true);
    }

    public void reset() {
        _currentLocation = null;
    }

    public void incrementTickets(int incrementBy) {
        // Raising is blocked once the index reaches Level - 1 while the player is below level 4.
        // For example, at Level 2 and index 1 the bubble says "Unlock at level 3" and nothing
        // changes. Lowering is never blocked here.
        if (incrementBy > 0 && _currentIndex >= UserInfo.instance.Level - 1 && UserInfo.instance.Level < 4) {
            _infoBubble.show("Unlock at level " + (UserInfo.instance.Level + 1) + "!");
            SoundManager.instance.playSound(SoundManager.Sound.POP);
            return;
        }

        if (UserInfo.instance.Level < 5) {
            _infoBubble.hide(true);
        }

        Utils.bounce(incrementBy > 0 ? plusButtonImage.gameObject : minusButtonImage.gameObject, Vector3.one, false);

        int oldIndex = _currentIndex;
        // Clamping turns a step past either end into no change, which then plays CLICK2 instead of
        // a level sound. For example, pressing minus at index 0 leaves the index at 0.
        _currentIndex = Mathf.Clamp(_currentIndex + incrementBy, 0, 3);

        if (oldIndex != _currentIndex) {
            switch (_currentIndex) {
                case 0: SoundManager.instance.playSound(SoundManager.Sound.BET_LEVEL_1); break;
                case 1: SoundManager.instance.playSound(SoundManager.Sound.BET_LEVEL_2); break;
                case 2: SoundManager.instance.playSound(SoundManager.Sound.BET_LEVEL_3); break;
                case 3: SoundManager.instance.playSound(SoundManager.Sound.BET_LEVEL_4); break;
            }
        } else {
            SoundManager.instance.playSound(SoundManager.Sound.CLICK2);
        }

        // The UI is refreshed before the event fires, so listeners that read currentTicketAmount
        // or isMaxBet see the new level.
        bindUI();

        if (BetChangedEvent != null) {
            BetChangedEvent();
        }

        save();
    }

    private void bindUI(bool fromInit = false) {
        // Each step adds a quarter of boost fill. Stamps go 1, 2, 3 and stay at 3 for max, where
        // the only change is one chest, shown as ready.
        switch (_currentIndex) {
            case 0:
                _boostLevelFillImage.fillAmount = 0.25f;
                _chest.switchType(Chest.ChestType.NONE, fromInit, () => {
                    _chest.switchState(Chest.ChestState.NORMAL);
                });
                _boostLevelText.text = "<color=white>Boost Level</color> 1";
                stampAmountText.text = "1";
                _chestAmountText.text = "0";
                break;
            case 1:
                _boostLevelFillImage.fillAmount = 0.5f;
                _chest.switchType(Chest.ChestType.NONE, fromInit, () => {
                    _chest.switchState(Chest.ChestState.NORMAL);
                });
                _boostLevelText.text = "<color=white>Boost Level</color> 2";
                stampAmountText.text = "2";
                _chestAmountText.text = "0";
                break;
            case 2:
                _boostLevelFillImage.fillAmount = 0.75f;
                _chest.switchType(Chest.ChestType.NONE, fromInit, () => {
                    _chest.switchState(Chest.ChestState.NORMAL);
                });
                _boostLevelText.text = "<color=white>Boost Level</color> 3";
                stampAmountText.text = "3";
                _chestAmountText.text = "0";
                break;
            case 3:
                _boostLevelFillImage.fillAmount = 1;
                _chest.switchType(Chest.ChestType.NORMAL, fromInit, () => {
                    _chest.switchState(Chest.ChestState.READY);
                });
                _boostLevelText.text = "MAX BOOST!";
                stampAmountText.text = "3";
                _chestAmountText.text = "1";
                break;
        }

        if (ticketAmountText != null) {
            ticketAmountText.text = currentTicketAmount.ToString("n0");
        }

        if (plusButtonImage != null) {
            // Dims plus under the same level cap that incrementTickets enforces. At Level 4 or
            // more the cap Level - 1 is at least 3, so only the max index dims it.
            if (_currentIndex >= 3 || _currentIndex >= UserInfo.instance.Level - 1) {
                plusButtonImage.color = new Color(1, 1, 1, 0.5f);
            } else {
                plusButtonImage.color = Color.green;
            }

            // The lock icon follows the blocking rule in incrementTickets, and it is only toggled
            // when the plus image is assigned.
            if (UserInfo.instance.Level < 4 && _currentIndex >= UserInfo.instance.Level - 1) {
                _boostLock.SetActive(true);
            } else {
                _boostLock.SetActive(false);
            }
        }

        if (minusButtonImage != null) {
            minusButtonImage.color = _currentIndex <= 0 ? new Color(1, 1, 1, 0.5f) : Color.red;
        }
    }

    private void save() {
        // Keyed by location name, so each location remembers its own level.
        PlayerPrefs.SetInt("LastTicketBet" + _currentLocation.name, _currentIndex);
    }

    private void load() {
        if (!PlayerPrefs.HasKey("LastTicketBet" + _currentLocation.name)) {
            _currentIndex = 0;
            return;
        }

        // The stored index is used as saved, with no clamp.
        _currentIndex = PlayerPrefs.GetInt("LastTicketBet" + _currentLocation.name);
    }
}
