/*
 * Shows the user's profile display with two badges, one for new content and one for new daubs,
 * avatars or backers, and opens the profile popup on click. Start caches UserInfo, draws once as
 * if the name had changed, then subscribes so later changes redraw the widget. OnDestroy
 * unsubscribes. A click clears the new-content flag in PlayerPrefs before opening the popup.
 */
using com.absolute.data;
using UnityEngine;
using UnityEngine.UI;

public class UserDisplayWidget : MonoBehaviour {
    [SerializeField]
    private GameObject newAlert;
    [SerializeField]
    private GameObject _newContentNotif;
    [SerializeField]
    private UserDisplay _userDisplay;

    private UserInfo _userInfo;
    private bool _subscribedToEvents;

    #region Initialization

    void Start() {
        // Cached before subscribing, because subscribeToEvents skips wiring when it is null; the
        // same cached object is used later to unsubscribe.
        _userInfo = UserInfo.instance;
        onUserInfoUpdated(UserInfo.UserInfoData.NAME);

        subscribeToEvents(true);
    }

    private void OnDestroy() {
        subscribeToEvents(false);
    }

    private void subscribeToEvents(bool subscribe) {
        if (_subscribedToEvents == subscribe) {
            return;
        }

        _subscribedToEvents = subscribe;

        if (subscribe) {
            if (_userInfo != null) {
                _userInfo.UserInfoUpdatedEvent += new UserInfo.OnUserInfoUpdated(onUserInfoUpdated);
            }
        } else {
            if (_userInfo != null) {
                _userInfo.UserInfoUpdatedEvent -= new UserInfo.OnUserInfoUpdated(onUserInfoUpdated);
            }
        }
    }

    #endregion

    #region Events

    private void onUserInfoUpdated(UserInfo.UserInfoData data) {
        // Any of these kinds redraws the whole widget, and all other kinds are ignored.
        switch (data) {
            case UserInfo.UserInfoData.AVATAR:
            case UserInfo.UserInfoData.DAUBBER:
            case UserInfo.UserInfoData.AVATAR_COLOR:
            case UserInfo.UserInfoData.DAUB_COLOR:
            case UserInfo.UserInfoData.BACKER:
            case UserInfo.UserInfoData.COLLECTIONS:
            case UserInfo.UserInfoData.ALL:
            case UserInfo.UserInfoData.NAME: {
                    _userDisplay.init(_userInfo);
                    // The badge depends only on whether the key exists, not on its value.
                    _newContentNotif.SetActive(PlayerPrefs.HasKey("newContent"));
                    if (newAlert != null) {
                        newAlert.SetActive(DaubContext.hasNewDaub || AvatarContext.hasNewAvatar || PlayerPrefs.HasKey("newBacker"));
                    }
                    break;
                }
        }
    }

    public void onClick() {
        PlayerPrefs.DeleteKey("newContent");
        _newContentNotif.SetActive(false);
        SoundManager.instance.playSound(SoundManager.Sound.CLICK3);
#pragma warning disable 618
        UserProfilePopup.open();
#pragma warning restore 618
    }

    #endregion
}
