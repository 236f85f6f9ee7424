/*
 * Version-check popup whose layout and text depend on a VersionCheckAction. open stores the action
 * and close callback, runs init, then shows the popup. init records the prompt time and configures
 * buttons, reward panel, message height and text per case; UP_TO_DATE also grants a 15-minute
 * unlimited-powerups boost and clears the RewardUpdate flag. onUpdateClick sets that flag when a
 * rewarded update was offered, then opens the store.
 */
using UnityEngine;
using System;
using TMPro;
using com.absolute.data;
using com.absolute.system;

public class VersionUpdatePopup : Popup
{
    /// <summary>
    /// The taller message height is used when no reward panel is shown, the shorter one when the
    /// reward panel takes space.
    /// </summary>
    const float MESSAGE_RECT_FULL_HEIGHT = 548f;
    const float MESSAGE_RECT_REWARD_HEIGHT = 400f;

    [SerializeField] GameObject                 _closeButton;
    [SerializeField] GameObject                 _thanksButton;
    [SerializeField] GameObject                 _updateButton;
    [SerializeField] GameObject                 _rewardPanel;

    [SerializeField] RectTransform              _messageTextRect;
    [SerializeField] TMP_Text                   _messageText;
    [SerializeField] TMP_Text                   _titleText;
    VersionCheckAction                          _action;
    Action                                      _onClose;

    public static void open(VersionCheckAction action, Action onClose = null)
    {
        PopupManager.instance.openPopup<VersionUpdatePopup>(PopupManager.PopupId.VERSION_UPDATE, (popup) => {
            popup._action = action;
            popup._onClose = onClose;
            popup.init(action);
            popup.show(true);
        });
    }

    public override void close(){
        show(false, ()=>{
            if(_onClose != null) _onClose();
            base.close();
        });
    }

    void init(VersionCheckAction action){
        // Every opening stamps LastUpdatePrompt with the current UTC Unix time and saves,
        // whichever action is shown.
        UserInfo.instance.Collections.LastUpdatePrompt = Utils.ConvertToUnixTimestamp(DateTime.UtcNow);
        UserInfo.instance.save();

        // Each case only activates or hides the objects it names; all other objects keep their
        // existing active state.
        switch(action){
            case VersionCheckAction.UP_TO_DATE:
                _rewardPanel.SetActive(true);
                _thanksButton.SetActive(true);
                _updateButton.SetActive(false);
                _messageTextRect.sizeDelta = new Vector2(_messageTextRect.sizeDelta.x, MESSAGE_RECT_REWARD_HEIGHT);
                _titleText.text = "AWWWW YEAH!";
                _messageText.text = "<b><size=+30>You're up to date! (:</size></b>\n<color=yellow><size=-25>Here's your reward for updating!</size></color>";
                // Grants 15 minutes of unlimited powerups, then clears RewardUpdate and saves a
                // second time.
                BoostManager.instance.addMinutesByType(BoostManager.BoostType.UNLIMITED_POWERUPS, 15);
                UserInfo.instance.Collections.RewardUpdate = false;
                UserInfo.instance.save();
                break;
            case VersionCheckAction.RECOMMEND_UPDATE:
                _messageTextRect.sizeDelta = new Vector2(_messageTextRect.sizeDelta.x, MESSAGE_RECT_FULL_HEIGHT);
                _titleText.text = "Update Available!";
                _messageText.text = "<b>There's a new version of the game available!</b>\n<color=yellow><size=-35>We are constantly making the game more enjoyable, so keep your game updated for the best experience! (:</size></color>";
                break;
            case VersionCheckAction.OFFER_REWARDED_UPDATE:
                _rewardPanel.SetActive(true);
                _messageTextRect.sizeDelta = new Vector2(_messageTextRect.sizeDelta.x, MESSAGE_RECT_REWARD_HEIGHT);
                _titleText.text = "Update Available!";
                _messageText.text = "<b>There's a new version of the game available!</b>\n<color=yellow><size=-20>If you update you'll get this reward (:</size></color>";
                break;
            case VersionCheckAction.FORCE_UPDATE:
                // Hides the close button so the popup cannot be dismissed through it.
                _closeButton.SetActive(false);
                _messageTextRect.sizeDelta = new Vector2(_messageTextRect.sizeDelta.x, MESSAGE_RECT_FULL_HEIGHT);
                _titleText.text = "Update Required!";
                _messageText.text = "Please update to the latest version to keep playing (:";
                break;
        }
    }

    public void onUpdateClick(){
        // RewardUpdate is set and saved before the store opens, and only for the rewarded offer;
        // the UP_TO_DATE case clears it again.
        if(_action == VersionCheckAction.OFFER_REWARDED_UPDATE){
            UserInfo.instance.Collections.RewardUpdate = true;
            UserInfo.instance.save(true);
        }
        AbsoluteWebServices.instance.openStoreURL();
    }
}
