/*
 * Runs a slot-style reveal for a chest. init draws the rewards for the chest type up front and
 * gives each of three reels its reward pool, with a target only on the reels this type unlocks.
 * Tapping the open button fades it out, then spin starts the unlocked reels one after another.
 * Only the reel started last gets the callback that glides every unlocked reel onto its winner.
 * After the last glide, the reward popup opens with the same rewards and the caller's callbacks.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using com.absolute.system;

public class ChestSpinPopup : Popup {
  private const float CHEST_REWARD_OPEN_DELAY = 1f;
  /// <summary>
  /// Passed to each reel as its loop count; 1 means one full pass of the strip before stopping.
  /// </summary>
  private const int SPIN_COUNT = 1;
  /// <summary>
  /// Gap between reel starts; an epic chest's third reel starts at 1.5 s, twice this spacing.
  /// </summary>
  private const float REEL_DELAY_SPACING = 0.75f;

  [SerializeField]
  private List<ChestSpinReel> _reels = new List<ChestSpinReel>();
  [SerializeField]
  private List<Sprite> _rewardSprites = new List<Sprite>();
  [SerializeField]
  private CanvasGroup _openButtonCanvasGroup;

  private List<ChestReward> _rewards;
  private Action _onChestRewardClose;
  private Action _onRewardApplied;
  private Chest.ChestType _chestType;

  public List<Sprite> rewardSprites {
    get { return this._rewardSprites; }
  }

  public static void open(Chest.ChestType chestType, Action onRewardApplied = null, Action onChestRewardClose = null) {
    PopupManager.instance.openPopup<ChestSpinPopup>(PopupManager.PopupId.CHEST_SPIN, (popup) => {
      popup._onRewardApplied = onRewardApplied;
      popup._onChestRewardClose = onChestRewardClose;
      popup.init(chestType);
      popup.show();
    });
  }

  public override void close() {
    this.show(false, () => {
      base.close();
    });
  }

  private void init(Chest.ChestType chestType) {
    this._chestType = chestType;
    // The list is read by reel: NORMAL uses entry 0, RARE entries 0 and 1, EPIC entries 0 to 2, so
    // it must be at least that long.
    this._rewards = MainGame.instance.settingsContext.avatarTradeRewardContext.generateRewards(chestType);

    switch(chestType) {
      case Chest.ChestType.NORMAL:
        this._reels[0].init(MainGame.instance.settingsContext.avatarTradeRewardContext.normalRewards, this._rewards[0]);
        // A reel given no target keeps its lock container as it was; only a target hides it.
        this._reels[1].init(MainGame.instance.settingsContext.avatarTradeRewardContext.rareRewards);
        this._reels[2].init(MainGame.instance.settingsContext.avatarTradeRewardContext.epicRewards);
      break;
      case Chest.ChestType.RARE:
        this._reels[0].init(MainGame.instance.settingsContext.avatarTradeRewardContext.normalRewards, this._rewards[0]);
        this._reels[1].init(MainGame.instance.settingsContext.avatarTradeRewardContext.rareRewards, this._rewards[1]);
        this._reels[2].init(MainGame.instance.settingsContext.avatarTradeRewardContext.epicRewards);
      break;
      case Chest.ChestType.EPIC:
        this._reels[0].init(MainGame.instance.settingsContext.avatarTradeRewardContext.normalRewards, this._rewards[0]);
        this._reels[1].init(MainGame.instance.settingsContext.avatarTradeRewardContext.rareRewards, this._rewards[1]);
        this._reels[2].init(MainGame.instance.settingsContext.avatarTradeRewardContext.epicRewards, this._rewards[2]);
      break;
    }
  }

  public void onSpinClick() {
    // Disabled before the fade so a second tap can't start another spin.
    this._openButtonCanvasGroup.interactable = false;
    SoundManager.instance.playSound(SoundManager.Sound.CLICK2);

    LeanTween.alphaCanvas(this._openButtonCanvasGroup, 0f, 0.5f).setEase(LeanTweenType.easeOutQuad).setOnComplete(this.spin);
  }

  private void spin() {
    switch(this._chestType) {
      case Chest.ChestType.NORMAL:
        // Only one reel spins here, so it alone triggers the winner step.
        this._reels[0].startSpin(SPIN_COUNT, this.animateWinners);
      break;
      case Chest.ChestType.RARE:
        this._reels[0].startSpin(SPIN_COUNT);

        Utils.leanSetTimeout(REEL_DELAY_SPACING, () => {
          // The reel started last is the one given the callback.
          this._reels[1].startSpin(SPIN_COUNT, this.animateWinners);
        }, this.gameObject);
      break;
      case Chest.ChestType.EPIC:
        this._reels[0].startSpin(SPIN_COUNT);

        Utils.leanSetTimeout(REEL_DELAY_SPACING, () => {
          this._reels[1].startSpin(SPIN_COUNT);
        }, this.gameObject);

        Utils.leanSetTimeout(1.5f, () => {
          this._reels[2].startSpin(SPIN_COUNT, this.animateWinners);
        }, this.gameObject);
      break;
    }
  }

  private void animateWinners() {
    switch(this._chestType) {
      case Chest.ChestType.NORMAL:
        this._reels[0].animateWinner(this.onSpinComplete);
      break;
      case Chest.ChestType.RARE:
        this._reels[0].animateWinner();
        // Only the last unlocked reel reports completion; every glide lasts 1 s.
        this._reels[1].animateWinner(this.onSpinComplete);
      break;
      case Chest.ChestType.EPIC:
        this._reels[0].animateWinner();
        this._reels[1].animateWinner();
        this._reels[2].animateWinner(this.onSpinComplete);
      break;
    }
  }

  private void onSpinComplete() {
    Utils.leanSetTimeout(CHEST_REWARD_OPEN_DELAY, () => {
      // Opens the next popup without closing this one, passing the same rewards the reels landed
      // on.
      ChestRewardPopup.open(this._chestType, this._rewards, this._onRewardApplied, this._onChestRewardClose);
      SoundManager.instance.playSound(SoundManager.Sound.SUCCESS_2);
    }, this.gameObject);
  }
}
