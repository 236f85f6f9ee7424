using UnityEngine;
using UnityEngine.UI;
using TMPro;
using com.absolute.data;

/// <summary>
/// Picks how many cards to play, 1 to 4, with +/- buttons. The round costs this many times the
/// ticket bet. The count is remembered across locations and sessions.
/// </summary>
public class CardSelectPanel : MonoBehaviour {
    public delegate void OnCardAmountChanged();
    public event OnCardAmountChanged CardAmountChangedEvent;

    // BingoGame has four boards.
    private const int MAX_CARDS = 4;

    [SerializeField]
    private TMP_Text _cardAmountText;
    [SerializeField]
    private Image _plusButtonImage;
    [SerializeField]
    private Image _minusButtonImage;

    private int _currentCards = 1;
    private bool _loaded;

    public int currentCards { get { return _currentCards; } }

    /// <summary>
    /// Called on every swipe to another location, so it only binds; the count is read from
    /// PlayerPrefs the first time.
    /// </summary>
    public void init(LocationContext location, bool fromInit) {
        if (!_loaded) {
            _currentCards = Mathf.Clamp(PlayerPrefs.GetInt("LastCardAmount", 1), 1, MAX_CARDS);
            _loaded = true;
        }
        bindUI();
    }

    public void incrementCards(int incrementBy) {
        Utils.bounce(incrementBy > 0 ? _plusButtonImage.gameObject : _minusButtonImage.gameObject, Vector3.one, false);

        int oldCards = _currentCards;
        _currentCards = Mathf.Clamp(_currentCards + incrementBy, 1, MAX_CARDS);

        if (oldCards == _currentCards) {
            SoundManager.instance.playSound(SoundManager.Sound.CLICK2);
            return;
        }

        SoundManager.instance.playSound(SoundManager.Sound.POP);
        PlayerPrefs.SetInt("LastCardAmount", _currentCards);
        bindUI();

        if (CardAmountChangedEvent != null) {
            CardAmountChangedEvent();
        }
    }

    private void bindUI() {
        _cardAmountText.text = string.Format("{0} {1}", _currentCards, Utils.pluralize("Card", _currentCards));
        _plusButtonImage.color = _currentCards >= MAX_CARDS ? new Color(1, 1, 1, 0.5f) : Color.green;
        _minusButtonImage.color = _currentCards <= 1 ? new Color(1, 1, 1, 0.5f) : Color.red;
    }
}
