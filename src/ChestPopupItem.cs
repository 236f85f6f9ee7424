/*
 * Represents one chest slot in the chest popup. init sets the chest as normal or epic. A click or
 * openChest then spends one or two keys, rolls a reward from the settings odds and credits it to
 * UserInfo or the round's stamp earnings, then draws and animates the result. Opening runs in a
 * fixed order inside a delayed callback: notify the popup, mark opened, take keys, count the open,
 * roll, apply, bind the UI, then play the open animation. The rolled type, amounts, avatar, daub
 * and stamp rank are kept in fields that applyReward, bindUI and animateChestOpen all read after
 * the roll.
 */
using com.absolute.data;
using com.absolute.system;
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using static StampProgressContext;

/// <summary>
/// Numeric order matters: weighted odds indexes are cast straight to this enum, and bindUI uses the
/// value as an index into rewardSprites, so sprite entries must follow this order, AVATAR at 0
/// through STAMP at 7.
/// </summary>
public enum ChestRewardType
{
	AVATAR,
	DAUB,
	POWERUP,
	COIN,
	TICKET,
	KEY,
	XP,
	STAMP
};

public class ChestPopupItem : MonoBehaviour
{
	[SerializeField]
	private Material _chestNormalMaterial;

	[SerializeField]
	private Material _chestEpicMaterial;

	/// <summary>
	/// Indexed by stamp rank minus one, so it needs an entry for every rank the normal and epic
	/// stamp rolls can produce.
	/// </summary>
	[SerializeField]
	private List<Material> _stampMaterials;

	[SerializeField]
	private List<Image> _chestImages = new List<Image>();

	/// <summary>
	/// Indexed by (int)ChestRewardType; the AVATAR and DAUB branches of bindUI also read the COIN
	/// entry for the coin bonus image.
	/// </summary>
	[SerializeField]
	private List<Sprite> rewardSprites = new List<Sprite>();

	[SerializeField]
	private GameObject winningsBubble;

	[SerializeField]
	private GameObject animatedChest;

	[SerializeField]
	private Animator animator;

	[SerializeField]
	private Image _winningsImage_1;

	[SerializeField]
	private AsyncAvatarImage _avatarAsyncImage_1;

	[SerializeField]
	private AsyncDaubberImage _daubberAsyncImage_1;

	[SerializeField]
	private Image _winningsImage_2;

	/// <summary>
	/// Particle effect instance spawned by bindUI; any previous one is destroyed before a new one
	/// is made.
	/// </summary>
	private GameObject plosion;

	[SerializeField]
	private TMPro.TMP_Text amountText;

	[SerializeField]
	private TMPro.TMP_Text _keysRequiredText;

	[SerializeField]
	private CanvasGroup canvasGroup;

	private ChestPopup _chestPopup;

	private ChestRewardType _rewardType;

	private int _amount;
	/// <summary>
	/// -1 means no avatar or daub is picked; the random pickers returning -1 makes the roll go
	/// again.
	/// </summary>
	private int _avatar = -1;
	private int _daub = -1;

	/// <summary>
	/// Coin bonus credited alongside an avatar or daub reward.
	/// </summary>
	private int _secondaryAmount;
	private bool _opened;
	private bool _isEpic;
	/// <summary>
	/// True while animateIn's scale tween runs; onClick ignores clicks until it finishes.
	/// </summary>
	private bool _animatingIn;
	private StampRank _stampRank;

	public int requiredChestKeys
    {
		get
        {
			// Keys are stored in UserInfo.Unlocks; an epic chest costs 2 and a normal one costs 1.
			return _isEpic ? 2 : 1;
		}
	}

	public bool isEpicChest
    {
        get
        {
			return _isEpic;
        }
    }

	public Material chestMaterial
    {
        get
        {
			return _isEpic ? _chestEpicMaterial : _chestNormalMaterial;
        }
    }

    #region GETTERS

    public ChestRewardType rewardType
    {
        get
        {
			return _rewardType;
        }
    }

	public int amount
    {
        get
        {
			return _amount;
        }
	}

	public int secondaryAmount
    {
        get
        {
			return _secondaryAmount;
        }
    }

	public bool opened
    {
        get
        {
			return _opened;
        }
    }

	/// <summary>
	/// Must run before any open, since opening reads _chestPopup for the round's location and stamp
	/// earnings; also shows the key cost as x1 or x2.
	/// </summary>
	public void init(ChestPopup chestPopup_, bool isEpic_)
	{
		_chestPopup = chestPopup_;
		_isEpic = isEpic_;
		for (int index = 0; index < _chestImages.Count; ++index)
        {
			_chestImages[index].material = chestMaterial;
        }
        _keysRequiredText.text = String.Format("x{0}", requiredChestKeys);
	}

	/// <summary>
	/// Returns at once through onComplete if already opened, or if short of keys after prompting
	/// through checkLowResources; otherwise the whole opening sequence waits delay seconds.
	/// </summary>
	public void openChest(float delay = 0f, System.Action onComplete = null)
    {
        if (_opened)
        {
			onComplete?.Invoke();
			return;
        }

		if (UserInfo.instance.Unlocks < requiredChestKeys)
        {
			UserInfo.instance.checkLowResources();
			onComplete?.Invoke();
			return;
		}

		// Keys are deducted inside the delayed callback, not at call time. Two calls inside the
		// delay window can both pass the key check above, so the callback checks again.
		Utils.leanSetTimeout(delay, delegate
        {
			if (_opened || UserInfo.instance.Unlocks < requiredChestKeys)
			{
				onComplete?.Invoke();
				return;
			}

			// The popup is told before _opened is set and before keys are taken.
			_chestPopup.onChestOpened(this);
			_opened = true;
			UserInfo.instance.Unlocks -= requiredChestKeys;

			UserInfo.instance.Collections.ChestsOpened++;
			AchievementManager.instance.tryFullCompleteAchievement("open_chest", _chestPopup.roundEarnings.location.getContext());

			// Generators only assign the fields for the type they roll, so these are cleared
			// first; a normal avatar roll, for example, leaves _secondaryAmount at 0, so no coins
			// are credited and bindUI shows only the avatar line.
			_amount = 0;
			_secondaryAmount = 0;
			if (isEpicChest)
            {
				generateEpicReward();
            }
			else
            {
				generateReward();
            }

			applyReward();

			bindUI();

			animateChestOpen(0f, delegate
            {
				onComplete?.Invoke();
			});
		});
    }

	/// <summary>
	/// Rolls a type from chestOdds and fills the matching fields. Types that need a location
	/// context re-roll when it is null. An avatar or daub with nothing left to unlock re-rolls with
	/// its skip flag set, and the flags are passed down so a type that already failed is re-rolled
	/// again if drawn.
	/// </summary>
	private void generateReward(bool skipAvatar_ = false, bool skipDaub_ = false)
    {
		_rewardType = (ChestRewardType)Utils.weightedRandom(MainGame.instance.settingsContext.chestOdds);

		LocationContext ctx = _chestPopup.roundEarnings.location.getContext();

		switch (_rewardType)
		{
			case ChestRewardType.AVATAR:
				if (ctx == null)
				{
					generateReward(true, true);
					return;
				}

				_avatar = ctx.randomUnlockedAvatar;
				if (_avatar == -1 || skipAvatar_)
				{
					generateReward(true, skipDaub_);
					return;
				}
				break;
			case ChestRewardType.DAUB:
				if (ctx == null)
				{
					generateReward(true, true);
					return;
				}

				_daub = ctx.randomUnlockedDaub;
				if (_daub == -1 || skipDaub_)
				{
					generateReward(skipAvatar_, true);
					return;
				}
				_secondaryAmount = MainGame.instance.settingsContext.chestSecondaryCoinOdds;
				break;
			case ChestRewardType.POWERUP:
				// Powerup count is the picked odds index plus 2: index 0 gives 2, index 3 gives 5.
				_amount = Utils.weightedRandom(MainGame.instance.settingsContext.chestPowerupOdds) + 2;
				break;
			case ChestRewardType.COIN:
				_amount = MainGame.instance.settingsContext.chestCoinOdds;
				break;
			case ChestRewardType.TICKET:
				if (ctx == null)
				{
					generateReward(true, true);
					return;
				}

				_amount = MainGame.instance.settingsContext.chestTicketOddsByLocation(ctx);
				break;
			case ChestRewardType.KEY:
				_amount = Utils.weightedRandom(MainGame.instance.settingsContext.chestKeyOdds) + 2;
				break;
			case ChestRewardType.XP:
				if (ctx == null)
				{
					generateReward(true, true);
					return;
				}

				_amount = MainGame.instance.settingsContext.chestXpOddsByLocation(ctx);
				break;
			case ChestRewardType.STAMP:
				if (ctx == null)
				{
					generateReward(true, true);
					return;
				}

				_amount = 1;
				// Normal stamp ranks start at 1: odds index 0 gives rank 1, which bindUI maps to
				// _stampMaterials[0].
				_stampRank = (StampRank)(Utils.weightedRandom(MainGame.instance.settingsContext.stampColorOdds) + 1);
				break;
		}
	}

	/// <summary>
	/// Same roll as generateReward but drawn from chestEpicOdds, with most amounts doubled and the
	/// avatar reward also paying a coin bonus.
	/// </summary>
	private void generateEpicReward(bool skipAvatar_ = false, bool skipDaub_ = false)
	{
		_rewardType = (ChestRewardType)Utils.weightedRandom(MainGame.instance.settingsContext.chestEpicOdds);
		LocationContext ctx = _chestPopup.roundEarnings.location.getContext();
		// Every other branch reads ctx, so with no location context the reward is forced to coins.
		if (ctx == null)
        {
			_rewardType = ChestRewardType.COIN;
        }

		switch (_rewardType)
		{
			case ChestRewardType.AVATAR:
				_avatar = ctx.randomUnlockedAvatar;
				if (_avatar == -1 || skipAvatar_)
				{
					generateEpicReward(true, skipDaub_);
					return;
				}

				_secondaryAmount = MainGame.instance.settingsContext.chestSecondaryCoinOdds;
				break;
			case ChestRewardType.DAUB:
				_daub = ctx.randomUnlockedDaub;
				if (_daub == -1 || skipDaub_)
				{
					generateEpicReward(skipAvatar_, true);
					return;
				}
				_secondaryAmount = MainGame.instance.settingsContext.chestSecondaryCoinOdds;
				break;
			case ChestRewardType.POWERUP:
				_amount = Utils.weightedRandom(MainGame.instance.settingsContext.chestPowerupOdds) + 2;
				_amount *= 2;
				break;
			case ChestRewardType.COIN:
				_amount = MainGame.instance.settingsContext.chestCoinOdds;
				_amount *= 2;
				break;
			case ChestRewardType.TICKET:
				// Epic tickets add one before doubling: a location value of 3 gives (3 + 1) * 2 =
				// 8.
				_amount = MainGame.instance.settingsContext.chestTicketOddsByLocation(ctx) + 1;
				_amount *= 2;
				break;
			case ChestRewardType.KEY:
				_amount = Utils.weightedRandom(MainGame.instance.settingsContext.chestKeyOdds) + 2;
				_amount *= 2;
				break;
			case ChestRewardType.XP:
				_amount = MainGame.instance.settingsContext.chestXpOddsByLocation(ctx);
				_amount *= 2;
				break;
			case ChestRewardType.STAMP:
				_amount = 1;
				// Epic ranks start at 6: odds index 0 gives rank 6, which bindUI maps to
				// _stampMaterials[5].
				_stampRank = (StampRank)(Utils.weightedRandom(MainGame.instance.settingsContext.epicStampColorOdds) + 6);
				break;
		}
	}

	/// <summary>
	/// Credits the rolled reward. A KEY reward goes back into Unlocks, and stamps go to the round's
	/// stamp earnings, which are saved there. UserInfo is saved after every type.
	/// </summary>
	private void applyReward()
    {
		switch (rewardType)
		{
			case ChestRewardType.AVATAR:
				UserInfo.instance.gainAvatar(_avatar);
				UserInfo.instance.Coins += _secondaryAmount;
				break;
			case ChestRewardType.DAUB:
				UserInfo.instance.gainDaub(_daub);
				UserInfo.instance.Coins += _secondaryAmount;
				break;
			case ChestRewardType.POWERUP:
				UserInfo.instance.Powerups += _amount;
				break;
			case ChestRewardType.COIN:
				UserInfo.instance.Coins += _amount;
				break;
			case ChestRewardType.TICKET:
				UserInfo.instance.Tickets += _amount;
				break;
			case ChestRewardType.KEY:
				UserInfo.instance.Unlocks += _amount;
				break;
			case ChestRewardType.XP:
				UserInfo.instance.gainXp(_amount);
				break;
			case ChestRewardType.STAMP:
				_chestPopup.roundEarnings.stampEarningsContext.addStamps(_stampRank, _amount);
				_chestPopup.roundEarnings.save();
				break;
		}
		UserInfo.instance.save(false);
	}

	/// <summary>
	/// Ignored once opened or while animating in; the key check is repeated here so the
	/// low-resources prompt appears without calling openChest.
	/// </summary>
	public void onClick()
    {
        if (_opened || _animatingIn)
        {
			return;
        }

		if (UserInfo.instance.Unlocks < requiredChestKeys)
        {
			UserInfo.instance.checkLowResources();
        }
        else
        {
			openChest();
        }
    }

	/// <summary>
	/// Resets the chest materials, replaces any old particle effect and fills the reward image and
	/// text. AVATAR and DAUB have their own branches; every other type takes the default branch.
	/// </summary>
	private void bindUI()
    {
		for (int index = 0; index < _chestImages.Count; ++index)
        {
			_chestImages[index].material = chestMaterial;
        }

		if (plosion != null)
        {
			Destroy(plosion);
        }

		switch (rewardType)
		{
			default:
				_winningsImage_1.sprite = rewardSprites[(int)rewardType];
				_winningsImage_1.material = null;
				// For coins the particle count is a tenth of the amount by integer division: 250
				// coins emit 25 particles, and fewer than 10 coins emit none.
				int realAmount = _amount;
				switch (rewardType)
				{
					case ChestRewardType.COIN:
						plosion = Instantiate(Resources.Load("Plosions/Coinplosion"), gameObject.transform) as GameObject;
						realAmount = realAmount / 10;
						break;
					case ChestRewardType.TICKET:
						plosion = Instantiate(Resources.Load("Plosions/Ticketplosion"), gameObject.transform) as GameObject;
						break;
					case ChestRewardType.KEY:
						plosion = Instantiate(Resources.Load("Plosions/Keyplosion"), gameObject.transform) as GameObject;
						break;
					case ChestRewardType.POWERUP:
						plosion = Instantiate(Resources.Load("Plosions/Powerplosion"), gameObject.transform) as GameObject;
						break;
					case ChestRewardType.STAMP:
						// Stamps get no particles; their tint comes from the rank's material
						// instead.
						_winningsImage_1.material = _stampMaterials[(int)_stampRank - 1];
						break;
				}
				if (plosion != null)
                {
					plosion.transform.position = _winningsImage_1.transform.position;
					// Particles are emitted half a second later, with the timeout tied to this
					// object.
					Utils.leanSetTimeout(0.5f, delegate {
						plosion.GetComponent<ParticleSystem>().Emit(realAmount);
					}, gameObject);
                }

				_winningsImage_2.gameObject.SetActive(false);
				// For these types the count-up tween in animateChestOpen replaces this text.
				amountText.text = String.Format("<line-height=100%>+{0}", _amount.ToString("n0"));
				break;
            case ChestRewardType.AVATAR:
				if (_avatarAsyncImage_1 != null)
				{
					_avatarAsyncImage_1.Execute(_avatar);
				}

				if (_secondaryAmount > 0)
                {
					_winningsImage_2.gameObject.SetActive(true);
					_winningsImage_2.sprite = rewardSprites[(int)ChestRewardType.COIN];
					plosion = Instantiate(Resources.Load("Plosions/Coinplosion"), gameObject.transform) as GameObject;
					plosion.transform.position = _winningsImage_2.transform.position;
					Utils.leanSetTimeout(0.5f, delegate {
						// Coin bonus particles use the same tenth rule: 150 coins emit 15.
						plosion.GetComponent<ParticleSystem>().Emit(_secondaryAmount / 10);
					}, gameObject);
					string pluralizedValue = Utils.pluralize("Coin", _secondaryAmount);
					amountText.text = String.Format("<line-height=150%><color=#FFD813FF>New avatar!</color>\n+{0} {1}", _secondaryAmount.ToString("n0"), pluralizedValue);
				}
				else
                {
					amountText.text = String.Format("<line-height=150%><color=#FFD813FF>New avatar!</color>");
				}

				break;
			case ChestRewardType.DAUB:
				if (_daubberAsyncImage_1 != null)
				{
					// On a successful load the first image is tinted with
					// UserInfo.instance.DaubColor through applyDaubColor.
					_daubberAsyncImage_1.Execute(_daub, delegate (bool success) {
						if (_winningsImage_1 != null && success)
						{
							_winningsImage_1.applyDaubColor(UserInfo.instance.DaubColor);
						}
					});
				}

				if (_secondaryAmount > 0)
				{
					_winningsImage_2.sprite = rewardSprites[(int)ChestRewardType.COIN];
					_winningsImage_2.gameObject.SetActive(true);
					plosion = Instantiate(Resources.Load("Plosions/Coinplosion"), gameObject.transform) as GameObject;
					plosion.transform.position = _winningsImage_2.transform.position;
					Utils.leanSetTimeout(0.5f, delegate {
						plosion.GetComponent<ParticleSystem>().Emit(_secondaryAmount / 10);
					}, gameObject);
					string pluralizedValue = Utils.pluralize("Coin", _secondaryAmount);
					amountText.text = String.Format("<line-height=150%><color=#FFD813FF>New daub!</color>\n+{0} {1}", _secondaryAmount.ToString("n0"), pluralizedValue);
				}
				else
				{
					amountText.text = String.Format("<line-height=150%><color=#FFD813FF>New daub!</color>");
				}

				break;
		}
	}

	private bool isEpicStamp(int index)
    {
		if (index > 4)
        {
			return true;
        }
		return false;
    }

	/// <summary>
	/// Timeline after delay: at 0 the static chest is hidden and the Chest_Open state plays with a
	/// chest sound, and at 0.25 s the reward sound plays. At 0.45 s the bubble fades and scales in.
	/// At 0.6 s the amount text appears, and its 0.5 s scale tween calls onComplete at about 1.1 s.
	/// </summary>
	private void animateChestOpen(float delay = 0f, System.Action onComplete = null)
    {
		Utils.leanSetTimeout(delay, delegate {
			animatedChest.SetActive(false);
			if (animator != null)
            {
				animator.gameObject.SetActive(true);
				animator.Play(CHEST_OPEN_ANIM);
				SoundManager.instance.playSound(isEpicChest ? SoundManager.Sound.CHEST_EPIC : SoundManager.Sound.CHEST);
            }
		}, gameObject);

		Utils.leanSetTimeout(delay + 0.25f, delegate {
			switch (rewardType)
			{
				case ChestRewardType.COIN:
					SoundManager.instance.playSound(SoundManager.Sound.COIN_GAIN);
					break;
				case ChestRewardType.TICKET:
					SoundManager.instance.playSound(SoundManager.Sound.TICKET);
					break;
				case ChestRewardType.XP:
					SoundManager.instance.playSound(SoundManager.Sound.XP_GAIN);
					break;
				case ChestRewardType.STAMP:
					SoundManager.instance.playSound(SoundManager.Sound.STAMP_GAIN);
					break;
				case ChestRewardType.AVATAR:
				case ChestRewardType.DAUB:
					SoundManager.instance.playSound(SoundManager.Sound.GAIN_AVATAR);
					break;
				default:
					SoundManager.instance.playSound(SoundManager.Sound.GAIN_SOMETHING);
					break;
			}
		}, gameObject);

		LeanTween.FadeTo(winningsBubble, 1f, 0.15f, delay + 0.45f);
		LeanTween.ScaleFrom(winningsBubble, Vector3.zero, 0.25f, delay + 0.45f).setEase(LeanTweenType.easeOutBack);

		amountText.gameObject.SetActive(true);
		LeanTween.FadeFrom(amountText.gameObject, 0f, 0.25f, delay + 0.6f);
		LeanTween.ScaleFrom(amountText.gameObject, Vector3.zero, 0.5f, delay + 0.6f).setEase(
			LeanTweenType.easeOutBack
		).setOnComplete(delegate
		{
			// openChest always passes a callback here, and it is invoked without a null check.
			onComplete();
		});

		if (rewardType != ChestRewardType.AVATAR && rewardType != ChestRewardType.DAUB)
        {
			// Counts the label up from 1 to _amount, taking 0.5 s above 10 and 0.25 s otherwise;
			// the plural form follows the final _amount, not the current value.
			float timeSpan = (_amount > 10) ? 0.5f : 0.25f;
			LeanTween.ValueTo(gameObject, 1f, _amount, timeSpan, delay + 0.6f).setOnUpdate(delegate (float value)
			{
				if (rewardType == ChestRewardType.XP)
				{
					amountText.text = String.Format("+{0}\nXP", value.ToString("n0"));
				}
				else if (rewardType == ChestRewardType.STAMP)
				{
					amountText.text = String.Format("+{0}\n{1}", value.ToString("n0"), Utils.pluralize("STAMP PIECE", _amount));
				}
                else
                {
					// Other types use the enum name, such as COIN, as the label word.
					amountText.text = String.Format("+{0}\n{1}", value.ToString("n0"), Utils.pluralize(rewardType.ToString(), _amount));
				}
			});
		}
	}
	private readonly string CHEST_OPEN_ANIM = "Chest_Open";

	/// <summary>
	/// Fades and scales the item in; onClick is blocked until the 0.5 s scale ends after delay.
	/// </summary>
	public void animateIn(float delay = 0f)
    {
		_animatingIn = true;
		canvasGroup.fadeTo(1f, 0.25f, null, delay);
		LeanTween.ScaleFrom(gameObject, Vector3.zero, 0.5f, delay).setEase(LeanTweenType.easeOutBack).setOnComplete(
			delegate
            {
				_animatingIn = false;
            }
		);
    }

    #endregion
}
