/*
 * One cell on a spin reel, holding the reward it displays; the reel highlights it through
 * setActive.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class ChestSpinItem : MonoBehaviour {
  [SerializeField]
  private ChestSpinPopup _spinPopup;
  [SerializeField]
  private Image _rewardImage;
  [SerializeField]
  private Image _backingGlass;
  [SerializeField]
  private TMP_Text _amountText;
  [SerializeField]
  private bool _isJackpot;

  private ChestReward _reward;

  public bool isJackpot {
    get { return this._isJackpot; }
  }

  public ChestReward reward {
    get { return this._reward; }
  }

  public void setActive(bool active) {
    // A white backing marks the highlighted cell, black all others.
    this._backingGlass.color = active ? Color.white : Color.black;
  }

  public void init(ChestReward reward) {
    this._reward = reward;
    this.setActive(false);

    switch(reward.rewardType) {
      case ChestRewardType.COIN:
        // Coins use sprite 1 and tickets sprite 0 from the popup's list, so that list needs at
        // least two entries; other reward types leave sprite and text unchanged.
        this._rewardImage.sprite = this._spinPopup.rewardSprites[1];
        this._amountText.text = string.Format("<size=+40><color=white>{0}</color></size>\nCOINS", reward.amount.ToString("n0"));
      break;
      case ChestRewardType.TICKET:
        this._rewardImage.sprite = this._spinPopup.rewardSprites[0];
        this._amountText.text = string.Format("<size=+40><color=white>{0}</color></size>\nTICKETS", reward.amount.ToString("n0"));
      break;
    }
  }
}
