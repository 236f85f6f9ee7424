/*
 * A bingo board cell that listens to its board's won-number and selected-number events and daubs
 * itself only when a number is both marked as won and then selected. Init gives the cell its
 * number, or free-daubs the center cell. setSpecialSquare attaches a prefab object that later pays
 * out through handleSpecialSquare, which also reports back to the board. The _winner, _daubbed and
 * _freeDaubbed flags gate every step. The animate*Bingo methods shrink the cell, swap its sprite
 * while it is invisible, and grow it back.
 */
using com.absolute.data;
using com.absolute.system;
using System;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class BingoSquare : MonoBehaviour
{
	/// <summary>
	/// Order matters: setSpecialSquare picks BingoBoard.BingoSquarePrefabs[type - 1], so NONE has
	/// no prefab, COIN uses index 0 and EPIC_CHEST uses index 7. Inserting or reordering values
	/// shifts that lookup.
	/// </summary>
	public enum SpecialSquareType
	{
		NONE,
		COIN,
		TICKET,
		XP,
		INSTA_WIN,
		STAMP,
        EPIC_STAMP,
		CHEST,
		EPIC_CHEST
    }

	[SerializeField] private BingoBoard _bingoBoard;
	[SerializeField] private TMP_Text numberText;
	[SerializeField] private Image squareImage;
	[SerializeField] private RectTransform _content;
	[SerializeField] private bool _isCenterSquare;

	private int _number;
	public int Number => _number;

	private SpecialSquareType _specialType;
	public SpecialSquareType SpecialType => _specialType;

	private StampProgressContext.StampRank _stampRank;
	public StampProgressContext.StampRank StampRank => _stampRank;

	private bool _winner;
	public bool Winner => _winner;

	private bool _freeDaubbed;
	public bool FreeDaubbed => _freeDaubbed;

	private bool _daubbed;
	public bool Daubbed => _daubbed;

	/// <summary>
	/// Guards subscribeToEvents so that each direction runs at most once, even if it is called
	/// again.
	/// </summary>
	private bool _subscribedToEvents;

	private bool _animating;

	private BingoSquareBase _specialObject;

	private BingoSquareDaub _daubObject;
	public BingoSquareDaub DaubObject => _daubObject;

	/// <summary>
	/// Subscribes in Awake, before any Init call, so _bingoBoard must already be assigned in the
	/// inspector; if it is null the cell never hears the board's events.
	/// </summary>
	private void Awake()
	{
		subscribeToEvents(true);
	}

	void OnDestroy()
	{
		subscribeToEvents(false);
	}

	private void subscribeToEvents(bool subscribe)
	{
		if (_subscribedToEvents == subscribe)
		{
			return;
		}

		_subscribedToEvents = subscribe;

		if (subscribe)
		{
			if (_bingoBoard != null)
			{
				_bingoBoard.NumberWonEvent += onNumberWon;
				_bingoBoard.NumberSelectedEvent += onNumberSelected;
			}
		}
		else
		{
			if (_bingoBoard != null)
			{
				_bingoBoard.NumberWonEvent -= onNumberWon;
				_bingoBoard.NumberSelectedEvent -= onNumberSelected;
			}
		}
	}

	/// <summary>
	/// This only records the win; the daub happens later, in Select, once the same number is
	/// selected.
	/// </summary>
	private void onNumberWon(int winningNumber)
	{
		if (_number == winningNumber)
		{
			_winner = true;
		}
	}

	/// <summary>
	/// Cells that are already daubbed or free-daubbed ignore a repeated selection of their number.
	/// </summary>
	private void onNumberSelected(int selectedNumber)
	{
		if (_number == selectedNumber && !Daubbed && !FreeDaubbed)
		{
			Select();
		}
	}

	/// <summary>
	/// Clears the flags and special type and shows the plain number text again.
	/// </summary>
	private void Reset()
	{
		_daubbed = false;
		_freeDaubbed = false;
		_winner = false;
		_specialType = SpecialSquareType.NONE;
		if (numberText != null)
		{
			numberText.gameObject.SetActive(true);
		}
	}

	/// <summary>
	/// The center cell skips Reset and never stores the passed number; it is free-daubbed at once,
	/// and animateFreeDaub returns early if it is already daubbed.
	/// </summary>
	public void Init(int number)
	{
		if (_isCenterSquare)
		{
			animateFreeDaub();
			return;
		}
		else
		{
			Reset();
			_number = number;
			if (numberText != null)
			{
				numberText.text = _number.ToString();
			}
		}
	}

	/// <summary>
	/// A click does not daub directly; it passes this cell's number to the board's selectNumber.
	/// Clicks are ignored while the board is not interactable, and on center or free-daubbed cells.
	/// </summary>
	public void onClick()
	{
		if (!_bingoBoard.interactable)
		{
			return;
		}

		if (_isCenterSquare || FreeDaubbed)
		{
			return;
		}

		_bingoBoard.selectNumber(_number, false);
	}

	/// <summary>
	/// Brings the cell to the front of its siblings. Reaching here means it is not daubbed, so the
	/// bounce plays only for non-winning numbers.
	/// </summary>
	private void Select()
	{
		transform.SetAsLastSibling();

		if (!Winner && !Daubbed)
		{
			// The tween name combines number and board name, so a repeated click restarts that
			// cell's bounce instead of stacking it; the scale is reset so ScaleFrom runs from 0.85
			// to full size.
			LeanTween.StopByName("bounce" + Number + _bingoBoard.name);
			transform.localScale = Vector3.one;
			LeanTween.ScaleFrom(gameObject, new Vector3(.85f, .85f, .85f), .5f, 0f).setEase(LeanTweenType.easeOutElastic).setName("bounce" + Number + _bingoBoard.name);
		}

		// Only a winning, not yet daubbed cell goes on to daub. A plain cell plays the daub sound;
		// a special cell runs its reward.
		if (!Winner || Daubbed)
		{
			return;
		}

		animateDaub();

		if (_specialType == SpecialSquareType.NONE)
		{
			SoundManager.instance.playSound(SoundManager.Sound.DAUB);
		}
		else
		{
			handleSpecialSquare();
		}
	}

	/// <summary>
	/// Also used as the completion callback of animateFreeDaub, so a free-daubed cell reaches
	/// onSpecialSquareWon even when its type is NONE and no case matches.
	/// </summary>
	private void handleSpecialSquare()
	{
		switch (_specialType)
		{
			case SpecialSquareType.INSTA_WIN:
				animateInstaBingo();
				break;
            case SpecialSquareType.EPIC_STAMP:
				// Epic ranks start at 6. For example, a weighted index of 2 gives rank value 8,
				// and BingoSquareEpicStamp subtracts 6 again to pick its material.
				_stampRank = (StampProgressContext.StampRank)(Utils.weightedRandom(MainGame.instance.settingsContext.epicStampColorOdds) + 6);
				_specialObject.HandleSelectSquare(this);
				break;
			case SpecialSquareType.STAMP:
				// Normal stamp ranks start at 1, so weighted index 0 becomes rank value 1.
				_stampRank = (StampProgressContext.StampRank)(Utils.weightedRandom(MainGame.instance.settingsContext.stampColorOdds) + 1);
				_specialObject.HandleSelectSquare(this);
				break;
			case SpecialSquareType.COIN:
				_specialObject.HandleSelectSquare(this);
				break;
			case SpecialSquareType.TICKET:
                _specialObject.HandleSelectSquare(this);
				break;
			case SpecialSquareType.XP:
                _specialObject.HandleSelectSquare(this);
				break;
			case SpecialSquareType.EPIC_CHEST:
				_specialObject.HandleSelectSquare(this);
				break;
			case SpecialSquareType.CHEST:
				_specialObject.HandleSelectSquare(this);
				break;
		}

        _bingoBoard.onSpecialSquareWon(this);
	}

	/// <summary>
	/// Only the first call takes effect until Reset sets the type back to NONE. Example: TICKET (2)
	/// instantiates prefab index 1 under _content. Init must run first, because the special object
	/// copies Number.
	/// </summary>
	public void setSpecialSquare(SpecialSquareType type, float delay = 0.0f, bool instant = false)
	{
		if (_specialType != SpecialSquareType.NONE)
		{
			return;
		}

		_specialType = type;
		_specialObject = Instantiate(_bingoBoard.BingoSquarePrefabs[(int)(_specialType - 1)], _content).GetComponent<BingoSquareBase>();
		_specialObject.Init(Number);

		if (numberText != null)
		{
			// The special object shows its own number text, so the cell's own text is hidden.
			numberText.gameObject.SetActive(false);
		}

		transform.SetAsLastSibling();
		_specialObject.AnimateSetSquare(delay, instant);
	}

	/// <summary>
	/// Sets _daubbed before instantiating, so a second call cannot create a second daub object. The
	/// number text handed over to be hidden is the special object's when one exists.
	/// </summary>
	private void animateDaub()
	{
		if (_daubbed)
		{
			return;
		}

		_daubbed = true;

		_daubObject = GameObject.Instantiate(_bingoBoard.DaubPrefab, transform).GetComponent<BingoSquareDaub>();
		_daubObject.Init(_bingoBoard);

		GameObject numberText = _specialObject != null ? _specialObject.NumberText.gameObject : this.numberText.gameObject;
		_daubObject.AnimateDaub(_specialType, numberText);
	}

	/// <summary>
	/// Sets _freeDaubbed rather than _daubbed. Once the daub animation finishes it calls
	/// handleSpecialSquare, so a free-daubed special cell still pays out.
	/// </summary>
	public void animateFreeDaub(float delay = 0.0f)
	{
		if (_daubbed)
		{
			return;
		}

		_freeDaubbed = true;

		_daubObject = GameObject.Instantiate(_bingoBoard.DaubPrefab, transform).GetComponent<BingoSquareDaub>();
		_daubObject.Init(_bingoBoard);

		GameObject numberText = _specialObject != null ? _specialObject.NumberText.gameObject : this.numberText.gameObject;
		_daubObject.AnimateFreeDaub(handleSpecialSquare, numberText, delay);
	}

	/// <summary>
	/// INSTA_WIN cells are skipped here; they have their own sequence in animateInstaBingo.
	/// _daubObject is dereferenced, so the cell must already be daubed. Example with delay 0.2:
	/// shrink 0.2–0.7 s, swap the sprite, grow 0.7–1.7 s, then run onComplete.
	/// </summary>
	public void animateBingo(float delay = 0.0f, Action onComplete = null)
	{
		if (_specialType == SpecialSquareType.INSTA_WIN)
		{
			return;
		}

		LeanTween
			.ScaleTo(
				gameObject,
				Vector3.zero,
				.5f,
				delay)
			.setEase(LeanTweenType.easeInBack)
			.setOnComplete(() => {
				squareImage.sprite = _bingoBoard.BingoSprite;
				_daubObject.gameObject.SetActive(false);
				numberText.gameObject.SetActive(false);
				if (_specialObject)
				{
					_specialObject.gameObject.SetActive(false);
				}
			});

		LeanTween
			.ScaleTo(
				gameObject,
				Vector3.one,
				1.0f,
				delay + .5f)
			.setEase(LeanTweenType.easeOutElastic)
			.setOnComplete(onComplete);
	}

	/// <summary>
	/// Same shrink, swap and grow as animateBingo, but with the instant-win sprite. After the delay
	/// it also plays a twinkle sound, tries the instant-win achievement and counts the win in
	/// roundEarnings.
	/// </summary>
	public void animateInstaBingo(float delay = 0.0f, Action onComplete = null)
	{
		Utils.leanSetTimeout(delay, () => {
			SoundManager.instance.playSound(SoundManager.Sound.TWINKLE);
			AchievementManager.instance.tryCompleteAchievement("instantwin", BingoGame.instance.currentLocation);
			BingoGame.instance.roundEarnings.instantWins++;
		}, null);

		LeanTween
			.ScaleTo(
				gameObject,
				Vector3.zero,
				.5f,
				delay)
			.setEase(LeanTweenType.easeInBack)
			.setOnComplete(() => {
				squareImage.sprite = _bingoBoard.BingoSpriteInstant;
				_daubObject.gameObject.SetActive(false);
				numberText.gameObject.SetActive(false);
				if (_specialObject)
				{
					_specialObject.gameObject.SetActive(false);
				}
			});

		LeanTween
			.ScaleTo(
				gameObject,
				Vector3.one,
				1.0f,
				delay + .5f)
			.setEase(LeanTweenType.easeOutElastic)
			.setOnComplete(onComplete);
	}

	/// <summary>
	/// _animating blocks overlapping runs. wasActive and specialActive are shared by both
	/// callbacks, so the restore step re-enables only the children that were visible. With delay d:
	/// shrink d to d+0.5, grow to d+1.5, hold, snap shrink d+3.0 to d+3.1 and restore, regrow
	/// d+3.11 to d+3.21, then onComplete.
	/// </summary>
	public void animatePatternBingo(float delay = 0.0f, Action onComplete = null)
	{
		if (_animating)
		{
			return;
		}

		_animating = true;

		Sprite oldSprite = squareImage.sprite;
		bool wasActive = false;
		bool specialActive = false;

		LeanTween
			.ScaleTo(
				gameObject,
				Vector3.zero,
				.5f,
				delay)
			.setEase(LeanTweenType.easeInBack)
			.setOnComplete(() => {
				squareImage.sprite = _bingoBoard.PatternSprite;
				if (_daubObject)
				{
					wasActive = _daubObject.gameObject.activeSelf;
				}
				if (_specialObject)
				{
					specialActive = _specialObject.gameObject.activeSelf;
				}
				if (wasActive)
				{
					_daubObject.gameObject.SetActive(false);
				}
				if (specialActive)
				{
					_specialObject.gameObject.SetActive(false);
				}
			});

		LeanTween
			.ScaleTo(
				gameObject,
				Vector3.one,
				1.0f,
				delay + .5f)
			.setEase(LeanTweenType.easeOutElastic);

		LeanTween
			.ScaleTo(
				gameObject,
				Vector3.zero,
				.1f,
				(delay + 3.0f))
			.setEase(LeanTweenType.easeInSine)
			.setOnComplete(() => {
				squareImage.sprite = oldSprite;
				_animating = false;
				if (wasActive)
				{
					_daubObject.gameObject.SetActive(true);
				}
				if (specialActive)
				{
					_specialObject.gameObject.SetActive(true);
				}
			});

		LeanTween
			.ScaleTo(
				gameObject,
				Vector3.one,
				.1f,
				(delay + 3.11f))
			.setEase(LeanTweenType.easeOutSine)
			.setOnComplete(onComplete);
	}
}
