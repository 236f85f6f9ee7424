using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using com.absolute.data;

/// <summary>
/// One 5x5 card. BingoGame deals it a row-major list of 25 numbers (index 12 is the free centre)
/// and the board turns calls and taps into daubs, lines, patterns and rewards through BingoGame.
/// _squares holds the 25 squares in the same row-major order; each square points back here.
/// </summary>
public class BingoBoard : MonoBehaviour
{
    /// <summary>
    /// Saved by value inside the round earnings, so new shapes go at the end.
    /// </summary>
    public enum SpecialPatterns
    {
        FOUR_CORNERS,
        LETTER_X,
        PLUS_SIGN,
        FRAME
    }

    // The board's own events take the number; BingoGame's NumberWonEvent has no argument.
    public delegate void OnNumberWon(int number);
    public event OnNumberWon NumberWonEvent;

    public delegate void OnNumberSelected(int number);
    public event OnNumberSelected NumberSelectedEvent;

    private const int SQUARE_COUNT = 25;
    private const int CENTER_INDEX = 12;
    // Enough of the card must come up in the first calls for the player to have something to daub.
    // A 24-number card averages about 9.6 hits in 30 calls, so 6 lets almost every card through.
    private const int FUN_DAUBS = 6;
    // A square counts as useful for a special while its number comes up within this many calls.
    private const int USEFUL_CALLS = 35;

    // 5 rows, 5 columns and the 2 diagonals, as row-major indices.
    private static readonly int[][] LINES = new int[][] {
        new int[] { 0, 1, 2, 3, 4 },
        new int[] { 5, 6, 7, 8, 9 },
        new int[] { 10, 11, 12, 13, 14 },
        new int[] { 15, 16, 17, 18, 19 },
        new int[] { 20, 21, 22, 23, 24 },
        new int[] { 0, 5, 10, 15, 20 },
        new int[] { 1, 6, 11, 16, 21 },
        new int[] { 2, 7, 12, 17, 22 },
        new int[] { 3, 8, 13, 18, 23 },
        new int[] { 4, 9, 14, 19, 24 },
        new int[] { 0, 6, 12, 18, 24 },
        new int[] { 4, 8, 12, 16, 20 }
    };

    // One shape per SpecialPatterns value, in enum order.
    private static readonly int[][] PATTERNS = new int[][] {
        new int[] { 0, 4, 20, 24 },
        new int[] { 0, 4, 6, 8, 12, 16, 18, 20, 24 },
        new int[] { 2, 7, 10, 11, 12, 13, 14, 17, 22 },
        new int[] { 0, 1, 2, 3, 4, 5, 9, 10, 14, 15, 19, 20, 21, 22, 23, 24 }
    };

    [SerializeField] private List<BingoSquare> _squares = new List<BingoSquare>();
    [SerializeField] private Image _boardImage;
    [SerializeField] private List<GameObject> _bingoSquarePrefabs = new List<GameObject>();
    [SerializeField] private GameObject _daubPrefab;
    [SerializeField] private Sprite _bingoSprite;
    [SerializeField] private Sprite _bingoSpriteInstant;
    [SerializeField] private Sprite _patternSprite;
    [SerializeField] private List<Sprite> _daubOverlaySprites = new List<Sprite>();

    /// <summary>
    /// One prefab per SpecialSquareType without NONE, in enum order.
    /// </summary>
    public List<GameObject> BingoSquarePrefabs { get { return _bingoSquarePrefabs; } }
    public GameObject DaubPrefab { get { return _daubPrefab; } }
    public Sprite BingoSprite { get { return _bingoSprite; } }
    public Sprite BingoSpriteInstant { get { return _bingoSpriteInstant; } }
    public Sprite PatternSprite { get { return _patternSprite; } }
    /// <summary>
    /// Indexed by (int)UserInfo.Team, NONE included.
    /// </summary>
    public List<Sprite> DaubOverlaySprites { get { return _daubOverlaySprites; } }

    /// <summary>
    /// Taps count only while the round is playing or in its end countdown, which is the extra time
    /// to daub anything missed.
    /// </summary>
    public bool interactable
    {
        get
        {
            if (BingoGame.instance == null) { return false; }
            return BingoGame.instance.state == BingoGame.BingoGameState.PLAYING || BingoGame.instance.state == BingoGame.BingoGameState.ENDING;
        }
    }

    private int _boardIndex = -1;
    private List<int> _numbers = new List<int>();
    private List<int> _tempNumbers = new List<int>();
    private bool[] _paidLines = new bool[12];
    private bool[] _paidPatterns = new bool[4];

    // What the squares held before the first deal, so later deals can clear what a round spawned.
    private HashSet<Transform> _squareChildren;
    private List<Sprite> _squareSprites;

    /// <summary>
    /// Static, so it reads the round's ball order itself: true when at least FUN_DAUBS of the card's
    /// numbers come up within the first calls.
    /// </summary>
    public static bool isFunBoard(List<int> numbers, int calls)
    {
        List<int> balls = BingoGame.instance.currentBalls;
        int hits = 0;
        for (int i = 0; i < calls && i < balls.Count; i++)
        {
            if (balls[i] != 0 && numbers.Contains(balls[i]))
            {
                hits++;
            }
        }
        return hits >= FUN_DAUBS;
    }

    /// <summary>
    /// Keeps a candidate card for checkPossibleWin without touching the squares; it runs for every
    /// generation attempt.
    /// </summary>
    public void tempSetNumbers(List<int> numbers)
    {
        _tempNumbers = numbers;
    }

    /// <summary>
    /// True when the first calls of the ball order, plus the free centre, complete a line. By
    /// default it checks the candidate from tempSetNumbers from the round's first call;
    /// fromCurrentCall counts the calls from the current call on, and dealtNumbers checks the dealt
    /// card instead.
    /// </summary>
    public bool checkPossibleWin(int calls, bool fromCurrentCall, bool dealtNumbers)
    {
        List<int> numbers = dealtNumbers ? _numbers : _tempNumbers;
        List<int> balls = BingoGame.instance.currentBalls;
        int lastCall = Mathf.Min(calls + (fromCurrentCall ? BingoGame.instance.currentCall : 0), balls.Count);

        bool[] marked = new bool[SQUARE_COUNT];
        marked[CENTER_INDEX] = true;
        for (int i = 0; i < lastCall; i++)
        {
            int index = numbers.IndexOf(balls[i]);
            if (index >= 0)
            {
                marked[index] = true;
            }
        }

        for (int i = 0; i < LINES.Length; i++)
        {
            if (isComplete(LINES[i], marked))
            {
                return true;
            }
        }
        return false;
    }

    /// <summary>
    /// Deals the card for a round. The list is copied, because the tutorial hands one list to every
    /// board. Whatever the last round spawned on the squares is cleared first.
    /// </summary>
    public void init(int boardIndex, List<int> numbers)
    {
        _boardIndex = boardIndex;
        _numbers = new List<int>(numbers);
        _paidLines = new bool[LINES.Length];
        _paidPatterns = new bool[PATTERNS.Length];

        clearSquares();

        for (int i = 0; i < _squares.Count; i++)
        {
            _squares[i].Init(_numbers[i]);
        }
    }

    /// <summary>
    /// The squares never clean up after themselves: spawned specials and daubs stay, the bingo
    /// sprite stays, and the centre gains a new daub at every deal. Everything below a square that
    /// was not there at the first deal is destroyed, and the square's sprite is put back.
    /// </summary>
    private void clearSquares()
    {
        if (_squareChildren == null)
        {
            _squareChildren = new HashSet<Transform>();
            _squareSprites = new List<Sprite>();
            for (int i = 0; i < _squares.Count; i++)
            {
                recordChildren(_squares[i].transform);
                _squareSprites.Add(_squares[i].GetComponent<Image>().sprite);
            }
            return;
        }

        for (int i = 0; i < _squares.Count; i++)
        {
            destroySpawned(_squares[i].transform);
            _squares[i].GetComponent<Image>().sprite = _squareSprites[i];
            _squares[i].transform.localScale = Vector3.one;
        }
    }

    private void recordChildren(Transform parent)
    {
        _squareChildren.Add(parent);
        for (int i = 0; i < parent.childCount; i++)
        {
            recordChildren(parent.GetChild(i));
        }
    }

    private void destroySpawned(Transform parent)
    {
        for (int i = parent.childCount - 1; i >= 0; i--)
        {
            Transform child = parent.GetChild(i);
            if (_squareChildren.Contains(child))
            {
                destroySpawned(child);
            }
            else
            {
                Destroy(child.gameObject);
            }
        }
    }

    /// <summary>
    /// A tap (automatic false) or the auto-daub boost and the bot (automatic true, sent to every
    /// board). The squares learn that the number was called before they hear the selection, and a
    /// square that gets daubed here charges the powerup meter, gives the per-daub XP and may
    /// complete lines.
    /// </summary>
    public void selectNumber(int number, bool automatic)
    {
        int index = _numbers.IndexOf(number);
        if (index < 0 || index == CENTER_INDEX || !interactable)
        {
            return;
        }

        BingoSquare square = _squares[index];
        bool wasDaubbed = square.Daubbed;

        if (BingoGame.instance.calledNumbers.Contains(number) && NumberWonEvent != null)
        {
            NumberWonEvent(number);
        }

        if (NumberSelectedEvent != null)
        {
            NumberSelectedEvent(number);
        }

        if (!wasDaubbed && square.Daubbed)
        {
            BingoGame.instance.notifyNumberWonEvent();
            BingoGame.instance.gainXp();
            checkLines();
        }
    }

    /// <summary>
    /// Free-daubs a random open square that is not the centre, preferring one whose number has not
    /// been called, so the daub helps. fromTeamBonus marks the round-start team bonus.
    /// </summary>
    public void freeDaub(float delay, bool fromTeamBonus)
    {
        List<BingoSquare> open = new List<BingoSquare>();
        List<BingoSquare> uncalled = new List<BingoSquare>();
        for (int i = 0; i < _squares.Count; i++)
        {
            BingoSquare square = _squares[i];
            if (i == CENTER_INDEX || square.Daubbed || square.FreeDaubbed)
            {
                continue;
            }
            open.Add(square);
            if (!BingoGame.instance.calledNumbers.Contains(square.Number))
            {
                uncalled.Add(square);
            }
        }

        List<BingoSquare> candidates = uncalled.Count > 0 ? uncalled : open;
        if (candidates.Count == 0)
        {
            return;
        }
        candidates[UnityEngine.Random.Range(0, candidates.Count)].animateFreeDaub(delay);
    }

    /// <summary>
    /// A random square that can take a special: not the centre, no special yet, not marked. A
    /// useful square's number still comes up in time; a useless one's comes too late. When no
    /// square of the asked kind is left, any open square is given; null when none is.
    /// </summary>
    public BingoSquare pickRandomPowerupSquare(bool useless)
    {
        List<int> balls = BingoGame.instance.currentBalls;
        int horizon = Mathf.Max(USEFUL_CALLS, BingoGame.instance.currentCall + 10);

        List<BingoSquare> open = new List<BingoSquare>();
        List<BingoSquare> asked = new List<BingoSquare>();
        for (int i = 0; i < _squares.Count; i++)
        {
            BingoSquare square = _squares[i];
            if (i == CENTER_INDEX || square.SpecialType != BingoSquare.SpecialSquareType.NONE || square.Daubbed || square.FreeDaubbed)
            {
                continue;
            }
            open.Add(square);
            bool useful = balls.IndexOf(square.Number) < horizon;
            if (useful != useless)
            {
                asked.Add(square);
            }
        }

        List<BingoSquare> candidates = asked.Count > 0 ? asked : open;
        if (candidates.Count == 0)
        {
            return null;
        }
        return candidates[UnityEngine.Random.Range(0, candidates.Count)];
    }

    /// <summary>
    /// Called by a square once it is marked: at once for a tap, when the free-daub pop ends for a
    /// free daub (plain squares and the centre included). Rewards go through BingoGame.
    /// </summary>
    public void onSpecialSquareWon(BingoSquare square)
    {
        switch (square.SpecialType)
        {
            case BingoSquare.SpecialSquareType.COIN:
                BingoGame.instance.gainCoins();
                break;
            case BingoSquare.SpecialSquareType.TICKET:
                BingoGame.instance.gainTickets();
                break;
            case BingoSquare.SpecialSquareType.XP:
                // The square shows the per-daub XP plus its bonus. A tap already gave the per-daub
                // part in selectNumber.
                BingoGame.instance.gainXp(BingoGame.instance.currentLocation.xpPerXpSquare);
                if (square.FreeDaubbed)
                {
                    BingoGame.instance.gainXp();
                }
                break;
            case BingoSquare.SpecialSquareType.CHEST:
                BingoGame.instance.gainChest();
                break;
            case BingoSquare.SpecialSquareType.EPIC_CHEST:
                BingoGame.instance.gainEpicChest();
                break;
            case BingoSquare.SpecialSquareType.STAMP:
            case BingoSquare.SpecialSquareType.EPIC_STAMP:
                BingoGame.instance.gainStampPiece(square.StampRank);
                break;
            case BingoSquare.SpecialSquareType.INSTA_WIN:
                BingoGame.instance.incrementBingos(true, _boardIndex);
                break;
        }

        checkLines();
    }

    public void setBoardUI(Sprite boardSprite)
    {
        _boardImage.sprite = boardSprite;
    }

    /// <summary>
    /// Each line and each pattern pays once per card per round.
    /// </summary>
    private void checkLines()
    {
        if (_boardIndex < 0)
        {
            return;
        }

        bool[] marked = new bool[SQUARE_COUNT];
        for (int i = 0; i < _squares.Count; i++)
        {
            marked[i] = i == CENTER_INDEX || _squares[i].Daubbed || _squares[i].FreeDaubbed;
        }

        for (int i = 0; i < LINES.Length; i++)
        {
            if (_paidLines[i] || !isComplete(LINES[i], marked))
            {
                continue;
            }
            _paidLines[i] = true;
            BingoGame.instance.incrementBingos(true, _boardIndex);
            SoundManager.instance.playSound(SoundManager.Sound.NORMAL_BINGO);
            for (int j = 0; j < LINES[i].Length; j++)
            {
                _squares[LINES[i][j]].animateBingo(j * 0.1f);
            }
        }

        for (int i = 0; i < PATTERNS.Length; i++)
        {
            if (_paidPatterns[i] || !isComplete(PATTERNS[i], marked))
            {
                continue;
            }
            _paidPatterns[i] = true;
            BingoGame.instance.incrementPatterns((SpecialPatterns)i);
            SoundManager.instance.playSound(SoundManager.Sound.BONUS);
            for (int j = 0; j < PATTERNS[i].Length; j++)
            {
                _squares[PATTERNS[i][j]].animatePatternBingo(0.5f + j * 0.05f);
            }
        }
    }

    private static bool isComplete(int[] squares, bool[] marked)
    {
        for (int i = 0; i < squares.Length; i++)
        {
            if (!marked[squares[i]])
            {
                return false;
            }
        }
        return true;
    }
}
