using com.absolute.data;
using com.absolute.system;
using UnityEngine;

/// <summary>
/// Round results screen: each row that earned something is revealed in turn. Closing it goes on
/// down the results chain: chests, level-up, leaderboard, stamps, achievements, then the lobby.
/// </summary>
public class RoundEarningsPopup : Popup {
    [SerializeField] private SummaryBingoDisplay _bingoDisplay;
    [SerializeField] private SummaryPatternDisplay _patternDisplay;
    [SerializeField] private SummaryXpDisplay _xpDisplay;
    [SerializeField] private SummaryCoinDisplay _coinDisplay;
    [SerializeField] private SummaryTicketDisplay _ticketDisplay;
    [SerializeField] private SummaryChestDisplay _chestDisplay;
    [SerializeField] private SummaryChestDisplay _epicChestDisplay;
    [SerializeField] private SummaryStampDisplay _stampDisplay;

    private RoundEarningsContext _roundEarnings;

    public RoundEarningsContext roundEarnings { get { return _roundEarnings; } }

    public static void open(RoundEarningsContext roundEarnings_) {
        PopupManager.instance.openPopup<RoundEarningsPopup>(PopupManager.PopupId.ROUND_EARNINGS, popup => {
            popup._roundEarnings = roundEarnings_;
            popup.init();
            popup.show(true);
        });
    }

    /// <summary>
    /// Rows with nothing earned stay hidden; the shown ones start 0.35 s apart.
    /// </summary>
    private void init() {
        float delay = 0.5f;

        _xpDisplay.gameObject.SetActive(true);
        _xpDisplay.init(_roundEarnings.xp, delay);
        delay += 0.35f;

        _bingoDisplay.gameObject.SetActive(_roundEarnings.bingos > 0);
        if (_roundEarnings.bingos > 0) {
            _bingoDisplay.init(_roundEarnings.bingos, delay);
            delay += 0.35f;
        }

        _patternDisplay.gameObject.SetActive(_roundEarnings.patterns > 0);
        if (_roundEarnings.patterns > 0) {
            _patternDisplay.init(_roundEarnings.patterns, delay);
            delay += 0.35f;
        }

        _coinDisplay.gameObject.SetActive(_roundEarnings.coins > 0);
        if (_roundEarnings.coins > 0) {
            _coinDisplay.init(_roundEarnings.coins, coinDetails(), delay);
            delay += 0.35f;
        }

        _ticketDisplay.gameObject.SetActive(_roundEarnings.tickets > 0);
        if (_roundEarnings.tickets > 0) {
            _ticketDisplay.init(_roundEarnings.tickets, ticketDetails(), delay);
            delay += 0.35f;
        }

        _chestDisplay.gameObject.SetActive(_roundEarnings.chests > 0);
        if (_roundEarnings.chests > 0) {
            _chestDisplay.init(_roundEarnings.chests, delay);
            delay += 0.35f;
        }

        _epicChestDisplay.gameObject.SetActive(_roundEarnings.epicChests > 0);
        if (_roundEarnings.epicChests > 0) {
            _epicChestDisplay.initEpicChest(_roundEarnings.epicChests, delay);
            delay += 0.35f;
        }

        // The stamp row reads its context when enabled, so it is switched on only after initStamps.
        _stampDisplay.gameObject.SetActive(false);
        if (_roundEarnings.stampEarningsContext.totalStamps > 0) {
            _stampDisplay.initStamps(_roundEarnings.stampEarningsContext, delay);
            _stampDisplay.gameObject.SetActive(true);
        }
    }

    /// <summary>
    /// Bingo coins are paid by place (place 3 and later pay entry 3); the rest came from coin
    /// squares.
    /// </summary>
    private string coinDetails() {
        int bingoCoins = 0;
        for (int i = 0; i < _roundEarnings.places.Count; i++) {
            if (_roundEarnings.locationCoinsPerBingoPlace.Count > 0) {
                bingoCoins += _roundEarnings.locationCoinsPerBingoPlace[Mathf.Min(_roundEarnings.places[i], _roundEarnings.locationCoinsPerBingoPlace.Count - 1)];
            }
        }
        int squareCoins = _roundEarnings.coins - bingoCoins;
        int coinSquares = _roundEarnings.locationCoinsPerCoinSquare > 0 ? squareCoins / _roundEarnings.locationCoinsPerCoinSquare : 0;
        return string.Format("Bingos: {0}\nCoin squares x{1}: {2}", bingoCoins.ToString("n0"), coinSquares, squareCoins.ToString("n0"));
    }

    /// <summary>
    /// Each own bingo returns one card's bet; the rest came from ticket squares.
    /// </summary>
    private string ticketDetails() {
        int bingoTickets = _roundEarnings.places.Count * _roundEarnings.betPerCard;
        int squareTickets = _roundEarnings.tickets - bingoTickets;
        return string.Format("Bingos: {0}\nTicket squares: {1}", bingoTickets.ToString("n0"), squareTickets.ToString("n0"));
    }

    public override void close() {
        SoundManager.instance.playSound(SoundManager.Sound.CLICK3);
        show(false, () => {
            // Hidden again, or reopening the kept popup would enable it on this round's spent stamps.
            _stampDisplay.gameObject.SetActive(false);
            openNextResult(_roundEarnings);
            base.close();
        });
    }

    /// <summary>
    /// The results chain after the earnings. Chests come first, since nothing after them opens
    /// the chest popup; with nothing left the round's save is cleared and the lobby opens.
    /// </summary>
    public static void openNextResult(RoundEarningsContext roundEarnings_) {
        if (roundEarnings_.chests + roundEarnings_.epicChests > 0) {
            ChestPopup.open(roundEarnings_);
        } else if (roundEarnings_.levelup) {
            LevelupPopup.open(roundEarnings_);
        } else if (roundEarnings_.leaderboard_score_delta > 0) {
            LeaderboardPopup.open(roundEarnings_);
        } else if (roundEarnings_.shouldShowStampPopup) {
            StampPopup.open(LocationContextExtensions.getContext(roundEarnings_.location), roundEarnings_);
        } else if (roundEarnings_.shouldShowAchievementsPopup) {
            AchievementsPopup.open(roundEarnings_);
        } else {
            UserInfo.instance.save(true);
            PlayerPrefs.DeleteKey("gameInProgress");
            MainGame.instance.switchState(MainGame.GameState.MAIN_LOBBY);
        }
    }
}
