/*
 * Scrolls a vertical strip of reward cells, 414 units per cell, by tweening its y position, and
 * onUpdate lights the cell that position maps to. init fills the cells and finds the target.
 * startSpin opens the chest and runs a lead-in, loopSpin repeats full passes, and endSpin stops
 * near the target. animateWinner then moves the strip exactly onto the target's slot. startSpin
 * enables the update component, and endSpin disables it when the strip lands.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using TMPro;

public class ChestSpinReel : MonoBehaviour {
  private const float GRID_CELL_SIZE_Y = 414f;
  private const int NUM_ITEMS_PER_SCREEN = 3;

  [SerializeField]
  private List<ChestSpinItem> _items = new List<ChestSpinItem>();
  [SerializeField]
  private float _speedMultiplier = 0.05f;
  [SerializeField]
  private GameObject _lockContainer;
  [SerializeField]
  private Chest _chest;
  [SerializeField]
  private Chest.ChestType _chestType;
  [SerializeField]
  private CanvasGroup _centerLineCanvasGroup;
  [SerializeField]
  private CanvasGroup _chestCanvasGroup;
  [SerializeField]
  private RectTransform _rect;

  private ChestReward _targetReward;
  private Action _onSpinComplete;
  [SerializeField]
  private UpdateComponent _updateComponent;
  private int _targetIndex;
  [SerializeField]
  private bool playSounds;
  private int _lastIndex;
  private int _currentIndex;
  private int _indexToActivate;
  private bool _ending;

  public void onUpdate() {
    // With 10 items, y = 2070 rounds to cell 5, so cell 3 is lit; at y = 0 the index -2 wraps to
    // 8.
    this._currentIndex = Mathf.RoundToInt(this._rect.localPosition.y / GRID_CELL_SIZE_Y);
    this._indexToActivate = this._currentIndex - 2;

    if (this._indexToActivate < 0) {
      this._indexToActivate = this._items.Count + this._indexToActivate;
    }

    if (this._indexToActivate != this._lastIndex) {
      this._items[this._indexToActivate].setActive(true);
      this._items[this._lastIndex].setActive(false);

      // Ticks on every cell change while ending, or throughout when playSounds is set.
      if (this._ending || this.playSounds) {
        SoundManager.instance.playSound(SoundManager.Sound.SCROLL);
      }

      this._lastIndex = this._indexToActivate;
    }
  }

  public void init(List<ChestReward> rewards, ChestReward targetReward = null) {
    this._chest.switchType(this._chestType, true);

    this._targetReward = targetReward;

    if (this._targetReward != null) {
      this._lockContainer.SetActive(false);
    }
    
    for (int i = 0; i < this._items.Count; i++) {
      // Rewards repeat to fill the strip: 3 rewards over 8 cells give 0,1,2,0,1,2,0,1.
      this._items[i].init(rewards[i % rewards.Count]);
    }

    // Top of the strip: with 10 items, 414 * 7 = 2898.
    var initialPos = GRID_CELL_SIZE_Y * (this._items.Count - NUM_ITEMS_PER_SCREEN);

    this._rect.anchoredPosition = new Vector2(0f, initialPos);

    if (this._targetReward != null) {
      // Takes the first cell whose amount and type both match, so later repeats of the same reward
      // are never picked.
      this._targetIndex = this._items.FindIndex(item => {
        return item.reward.amount == this._targetReward.amount && item.reward.rewardType == this._targetReward.rewardType;
      });
    }

    // Lights the starting cell before any spin.
    this.onUpdate();
  }

  public void startSpin(int spins, Action onComplete = null) {
    this._onSpinComplete = onComplete;
    this._updateComponent.enabled = true;

    var toYPos = GRID_CELL_SIZE_Y * (this._items.Count - NUM_ITEMS_PER_SCREEN);

    this._rect.anchoredPosition = new Vector2(0f, toYPos);

    this._chest.switchState(Chest.ChestState.OPEN);
    SoundManager.instance.playSound(SoundManager.Sound.CHEST);

    Utils.leanSetTimeout(1.25f, () => {
      LeanTween.alphaCanvas(this._chestCanvasGroup, 0f, 0.5f);
      LeanTween.alphaCanvas(this._centerLineCanvasGroup, 1f, 0.5f);

      SoundManager.instance.playSound(SoundManager.Sound.SPIN);

      // With the default multiplier of 0.05, this lead-in lasts 0.1 s.
      LeanTween.moveY(this._rect, 0f, 2f * this._speedMultiplier).setEase(LeanTweenType.easeInQuad).setOnComplete(() => {
        this.loopSpin(toYPos, spins);
      });
    }, this.gameObject);
  }

  private void loopSpin(float endingLoopYPos, int spins) {
    this._rect.anchoredPosition = new Vector2(0f, endingLoopYPos);
    var count = 0;

    // Each pass jumps back to the top and scrolls linearly to 0; completion fires on every repeat,
    // and the count reaches spins on the last one.
    LeanTween.moveY(this._rect, 0f, 1f * this._speedMultiplier).setEase(LeanTweenType.linear).setOnCompleteOnRepeat(true).setLoopType(LeanTweenType.clamp).setOnComplete(() => {
      count++;

      if (count == spins) {
        this.endSpin(endingLoopYPos);
      }
    }).setLoopCount(spins);
  }

  public void animateWinner(Action onComplete = null) {
    // Omits the random offset endSpin added, landing exactly on the target's slot.
    var toYPos = (this._targetIndex - 1) * GRID_CELL_SIZE_Y;

    LeanTween.moveY(this._rect, toYPos, 1f).setEase(LeanTweenType.easeInOutQuad).setOnComplete(() => {
      if (onComplete != null) {
        onComplete();
      }
    });
  }

  private void endSpin(float endingLoopYPos) {
    this._ending = true;
    var toYPos = (this._targetIndex - 1) * GRID_CELL_SIZE_Y;

    var offsetRange = GRID_CELL_SIZE_Y * 0.4f;
    // The offset stays within 0.4 of a cell, so onUpdate's rounding keeps the same cell lit:
    // target 5 aims at 1656 and lands between 1490.4 and 1821.6.
    var rand = UnityEngine.Random.Range(-offsetRange, offsetRange);
    toYPos += rand;

    // Snaps to the top so the stopping glide starts where each loop pass starts.
    this._rect.anchoredPosition = new Vector2(0f, endingLoopYPos);

    LeanTween.moveY(this._rect, toYPos, 2f * this._speedMultiplier).setEase(LeanTweenType.easeOutQuad).setOnComplete(() => {
      if (this._items[this._targetIndex].isJackpot) {
        SoundManager.instance.playSound(SoundManager.Sound.GAIN_AVATAR);
      } else {
        SoundManager.instance.playSound(SoundManager.Sound.GAIN_SOMETHING);
      }

      this._updateComponent.enabled = false;
      
      if (this._onSpinComplete != null) {
        this._onSpinComplete();
      }
    });
  }
}
