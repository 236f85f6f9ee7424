/*
 * Final popup of the chest flow: it shows the won coin and ticket rewards and credits them. open
 * sets the callbacks and rewards before calling init, because init reads the reward list at once.
 * After 0.25 s the reward panel fades and springs in. When it settles, applyReward adds the
 * amounts to the player's totals, bursts each item and runs onRewardApplied. A second later it
 * reveals the thanks button, whose click closes the popup.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using com.absolute.system;
using com.absolute.data;

public class ChestRewardPopup : Popup {
  [SerializeField]
  private List<ChestRewardPopupItem> _items = new List<ChestRewardPopupItem>();
  [SerializeField]
  private CanvasGroup _rewardPanelCanvasGroup;
  [SerializeField]
  private Button _thanksButton;
  [SerializeField]
  private GameObject _rewardPanel;

  private List<ChestReward> _chestRewards;
  private Action _onRewardApplied;
  private Action _onClose;

  public List<ChestReward> chestRewards {
    get { return _chestRewards; }
  }

  public static void open(Chest.ChestType chestType, List<ChestReward> rewards, Action onRewardApplied = null, Action onClose = null) {
    PopupManager.instance.openPopup<ChestRewardPopup>(PopupManager.PopupId.CHEST_REWARD, (popup) => {
      popup._onRewardApplied = onRewardApplied;
      popup._onClose = onClose;
      popup._chestRewards = rewards;
      popup.init();
      popup.show();
    });
  }

  public override void close() {
    this.show(false, () => {
      if (this._onClose != null) {
        this._onClose();
      }

      // onClose runs after the hide finishes and before the base close.
      base.close();
    });
  }

  private void init() {
    for (var i = 0; i < this._chestRewards.Count; i++) {
      this._items[i].init(this._chestRewards[i].rewardType, this._chestRewards[i].amount);
      this._items[i].gameObject.SetActive(true);
    }

    Utils.leanSetTimeout(0.25f, () => {
      this.showRewardPanel();
    }, this.gameObject);
  }

  public void onThanksClick() {
    Utils.bounce(this._thanksButton.gameObject, Vector3.one, true);
    this.close();
  }

  private void showRewardPanel() {
    LeanTween.alphaCanvas(this._rewardPanelCanvasGroup, 1f, 0.25f).setEase(LeanTweenType.easeOutQuad);
    // Starts at 2x so the elastic tween springs it down to normal size.
    this._rewardPanel.transform.localScale = new Vector3(2f, 2f, 2f);
    LeanTween.ScaleTo(this._rewardPanel, Vector3.one, 1f, 0f).setEase(LeanTweenType.easeOutElastic).setOnComplete(this.applyReward);
  }

  private void applyReward() {
    for (var i = 0; i < this._chestRewards.Count; i++) {
      // Only coins and tickets change the player's totals; any other reward type is still emitted
      // but credits nothing.
      switch(this._chestRewards[i].rewardType) {
        case ChestRewardType.COIN:
          UserInfo.instance.Coins += this._chestRewards[i].amount;
        break;
        case ChestRewardType.TICKET:
          UserInfo.instance.Tickets += this._chestRewards[i].amount;
        break;
      }

      this._items[i].emit();
    }

    // Runs after every reward is credited, so listeners see the new totals.
    if (this._onRewardApplied != null) {
      this._onRewardApplied();
    }

    Utils.leanSetTimeout(1f, () => {
      this.showButton(this._thanksButton, true);
    }, this.gameObject);
  }

  private void showButton(Button button, bool shouldShow) {
		// A shown button becomes clickable only once its scale-in finishes; a hidden one stops
		// being clickable at once and is deactivated after it shrinks.
		if(shouldShow) {
			button.gameObject.SetActive(true);
		} else {
			button.interactable = false;
		}

		var toScale = shouldShow ? Vector3.one : Vector3.zero;
		var time = shouldShow ? 0.75f : 0.25f;
		var ease = shouldShow ? LeanTweenType.easeOutElastic : LeanTweenType.easeInBack;
		LeanTween.ScaleTo(button.gameObject, toScale, time, 0f).setEase(ease).setOnComplete(() => {
			if(shouldShow) {
				button.interactable = true;
			} else {
				button.gameObject.SetActive(false);
			}
		});
	}
}
