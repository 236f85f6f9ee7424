using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The tuning tables of a round, set on BingoGame. The defaults are the values the round's code
/// and comments describe.
/// </summary>
[Serializable]
public class BingoSettings
{
    /// <summary>
    /// Weights; the picked index is added to BingoGame.BASE_TOTAL_BINGOS.
    /// </summary>
    [SerializeField] private List<float> _oddsTotalBingos = new List<float>() { 0.25f, 0.25f, 0.25f, 0.25f };

    /// <summary>
    /// Per tier: increased, default, reduced, extremely reduced.
    /// </summary>
    [SerializeField] private List<float> _earlyForce = new List<float>() { 0.2f, 0.1f, 0.05f, 0f };
    [SerializeField] private List<float> _normalForce = new List<float>() { 0.3f, 0.2f, 0.1f, 0.05f };

    /// <summary>
    /// Win ratios: below [0] increases the odds, above [1] reduces them, above [2] reduces them
    /// the most.
    /// </summary>
    [SerializeField] private List<float> _forceWinThresholds = new List<float>() { 0.1f, 0.3f, 0.5f };

    /// <summary>
    /// One row per call from call 8, the last row kept after that. Each row holds cumulative
    /// thresholds; the index reached is the number of rival bingos to schedule.
    /// </summary>
    [SerializeField] private List<OddsRow> _bingoOdds = new List<OddsRow>() {
        new OddsRow(0.9f, 1f),
        new OddsRow(0.8f, 0.95f, 1f),
        new OddsRow(0.7f, 0.9f, 1f)
    };

    /// <summary>
    /// Weights; the gap between rival bingos is (pick + guaranteedDelay) / delayModifier seconds.
    /// </summary>
    [SerializeField] private List<float> _bingoDelayOdds = new List<float>() { 0.25f, 0.25f, 0.25f, 0.25f };
    [SerializeField] private float _guaranteedDelay = 1f;
    [SerializeField] private float _delayModifier = 2f;

    [SerializeField] private int _bingosLeftBeforeOverride = 3;
    [SerializeField] private float _overrideChance = 0.5f;
    [SerializeField] private float _lowDelayAmount = 0.5f;
    [SerializeField] private float _highDelayAmount = 1.5f;

    [SerializeField] private float _roundEndCountdownLength = 15f;
    [SerializeField] private int _ticketsPerTicketSquare = 1;

    [SerializeField] private float _oddsUsefulChests = 0.5f;
    [SerializeField] private float _oddsUsefulTicketSquares = 0.5f;
    [SerializeField] private float _oddsUsefulInstantWin = 0.5f;
    [SerializeField] private float _oddsEpicChest = 0.1f;

    [SerializeField] private int _startingXpSquares = 1;
    [SerializeField] private int _startingCoinSquares = 1;

    /// <summary>
    /// One weight per PowerupManager.Powerup, in its order: DAUB, DOUBLE_DAUB, COIN, CHEST, TICKET,
    /// INSTA_WIN, XP.
    /// </summary>
    [SerializeField] private List<float> _powerupOdds = new List<float>() { 0.2f, 0.1f, 0.2f, 0.1f, 0.2f, 0.05f, 0.15f };

    private List<List<float>> _bingoOddsRows;

    public List<float> oddsTotalBingos { get { return _oddsTotalBingos; } }
    public List<float> earlyForce { get { return _earlyForce; } }
    public List<float> normalForce { get { return _normalForce; } }
    public List<float> forceWinThresholds { get { return _forceWinThresholds; } }
    public List<float> bingoDelayOdds { get { return _bingoDelayOdds; } }
    public float guaranteedDelay { get { return _guaranteedDelay; } }
    public float delayModifier { get { return _delayModifier; } }
    public int bingosLeftBeforeOverride { get { return _bingosLeftBeforeOverride; } }
    public float overrideChance { get { return _overrideChance; } }
    public float lowDelayAmount { get { return _lowDelayAmount; } }
    public float highDelayAmount { get { return _highDelayAmount; } }
    public float roundEndCountdownLength { get { return _roundEndCountdownLength; } }
    public int ticketsPerTicketSquare { get { return _ticketsPerTicketSquare; } }
    public float oddsUsefulChests { get { return _oddsUsefulChests; } }
    public float oddsUsefulTicketSquares { get { return _oddsUsefulTicketSquares; } }
    public float oddsUsefulInstantWin { get { return _oddsUsefulInstantWin; } }
    public float oddsEpicChest { get { return _oddsEpicChest; } }
    public int startingXpSquares { get { return _startingXpSquares; } }
    public int startingCoinSquares { get { return _startingCoinSquares; } }
    public List<float> powerupOdds { get { return _powerupOdds; } }

    /// <summary>
    /// The rows of _bingoOdds as plain lists (the inspector cannot hold nested lists).
    /// </summary>
    public List<List<float>> bingoOdds
    {
        get
        {
            if (_bingoOddsRows == null)
            {
                _bingoOddsRows = _bingoOdds.ConvertAll(row => row.odds);
            }
            return _bingoOddsRows;
        }
    }

    /// <summary>
    /// One row of cumulative thresholds.
    /// </summary>
    [Serializable]
    public class OddsRow
    {
        [SerializeField] private List<float> _odds = new List<float>();

        public OddsRow()
        {
        }

        public OddsRow(params float[] odds)
        {
            _odds = new List<float>(odds);
        }

        public List<float> odds { get { return _odds; } }
    }
}
