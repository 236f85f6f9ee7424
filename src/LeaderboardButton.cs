/*
 * Drives the lobby leaderboard button, which stays locked while the player's level is below 3 and
 * otherwise shows the player's current rank. Start subscribes to user-info and leaderboard events
 * and binds the lock state. Level changes rebind the lock state, while leaderboard refreshes and
 * score changes redraw the rank badge: a crown for places 1 to 3 and a plain place image for the
 * rest. A click either flashes a lock notice or opens the leaderboard popup.
 */
using com.absolute.data;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using System;
using Random = UnityEngine.Random;

public class LeaderboardButton : MonoBehaviour {
    [SerializeField] private GameObject lockIcon;
    [SerializeField] private GameObject placeImage;
    [SerializeField] private GameObject lockNotif;
    [SerializeField] private Image characterImageAbra, characterImageHoops, backgroundImage, crownImage;
    [SerializeField] private Material goldCrownMaterial, bronzeCrownMaterial;
    [SerializeField] private TMP_Text placeText, crownPlaceText;

    /// <summary>
    /// Keeps subscribe and unsubscribe paired, so repeated calls add no duplicate handlers and
    /// OnDestroy removes only what was added.
    /// </summary>
    private bool _subscribedToEvents = false;
    /// <summary>
    /// True while the lock notice animation runs, so extra clicks in that time cannot stack tweens.
    /// </summary>
    private bool _lockShowing = false;

    private bool locked {
        get { return UserInfo.instance.Level < 3; }
    }

    private void Start() {
        subscribeToEvents(true);
        bindUI();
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
            if (UserInfo.instance != null) {
                UserInfo.instance.UserInfoUpdatedEvent += onUserInfoUpdated;
            }
            if (LeaderboardManager.instance != null) {
                LeaderboardManager.instance.LeaderboardUpdatedEvent += onLeaderboardUpdated;
                // Both events share one handler because a score change can move the user's rank
                // just as a full refresh can.
                LeaderboardManager.instance.LeaderboardUserScoreChangedEvent += onLeaderboardUpdated;
            }
        } else {
            if (UserInfo.instance != null) {
                UserInfo.instance.UserInfoUpdatedEvent -= onUserInfoUpdated;
            }
            if (LeaderboardManager.instance != null) {
                LeaderboardManager.instance.LeaderboardUpdatedEvent -= onLeaderboardUpdated;
                LeaderboardManager.instance.LeaderboardUserScoreChangedEvent -= onLeaderboardUpdated;
            }
        }
    }

    /// <summary>
    /// Uses the rank LeaderboardManager assigns when it sorts before each save. Ranks are dense, so
    /// a tie for first still shows the gold crown.
    /// </summary>
    private void onLeaderboardUpdated(LeaderboardGroupContext context) {
        if (locked) {
            return;
        }
        var rank = LeaderboardManager.instance.userData.rank;
        GameObject rankObject = null;
        TMP_Text rankTextElement = null;
        
        switch (rank) {
            case 1:
                crownImage.material = goldCrownMaterial;
                rankObject = crownImage.gameObject;
                rankTextElement = crownPlaceText;
                // The element being hidden is collapsed to zero scale, so if a later rank switches
                // to it, the tween below grows it from nothing; dropping from rank 2 to rank 5
                // pops the place image in.
                placeImage.transform.localScale = Vector3.zero;
                rankObject.SetActive(true);
                placeImage.SetActive(false);
                break;
            case 2:
                crownImage.material = null;
                rankObject = crownImage.gameObject;
                rankTextElement = crownPlaceText;
                placeImage.transform.localScale = Vector3.zero;
                rankObject.SetActive(true);
                placeImage.SetActive(false);
                break;
            case 3:
                crownImage.material = bronzeCrownMaterial;
                rankObject = crownImage.gameObject;
                rankTextElement = crownPlaceText;
                placeImage.transform.localScale = Vector3.zero;
                rankObject.SetActive(true);
                placeImage.SetActive(false);
                break;
            default:
                rankObject = placeImage;
                rankTextElement = placeText;
                crownImage.transform.localScale = Vector3.zero;
                crownImage.gameObject.SetActive(false);
                rankObject.SetActive(true);
                break;
	    }
	    
        LeanTween.ScaleTo(rankObject, Vector3.one, 0.25f, 0f).setEase(LeanTweenType.easeOutBack);
	    rankTextElement.text = rank.ToString();
    }

    /// <summary>
    /// Rebinds only on level or full updates, which is how reaching level 3 unlocks the button
    /// without reopening the lobby.
    /// </summary>
    private void onUserInfoUpdated(UserInfo.UserInfoData data) {
        switch (data) {
            case UserInfo.UserInfoData.LEVEL: 
            case UserInfo.UserInfoData.ALL:
                bindUI();
                break;
        }
    }

    public void onClick() {
        if (locked) {
            if (_lockShowing) {
                return;
            }
            _lockShowing = true;
            lockNotif.SetActive(true);
            SoundManager.instance.playSound(SoundManager.Sound.POP);
            LeanTween.FadeTo(lockNotif, 1f, 0.25f, 0f, true);
            // Starts the notice squashed wide and short, then springs it back to normal scale.
            LeanTween.ScaleFrom(lockNotif, new Vector3(2, 0.5f, 1), 0.3f, 0f).setEase(LeanTweenType.easeOutBack);
            // After a 3-second hold the notice fades out; its completion hides it and clears the
            // guard so the next locked click replays the animation.
            LeanTween.FadeTo(lockNotif, 0f, 0.25f, 3f, true).setOnComplete(delegate () {
                _lockShowing = false;
                lockNotif.SetActive(false);
            });
            return;
        }
        SoundManager.instance.playSound(SoundManager.Sound.CLICK3);
        LeaderboardPopup.open(null);
    }

    /// <summary>
    /// Applies only the lock state; on unlock the place image stays hidden until the next
    /// leaderboard event chooses and shows a rank element.
    /// </summary>
    private void bindUI() {
        lockIcon.SetActive(locked);
        if (locked) {
            placeImage.SetActive(false);
            characterImageAbra.gameObject.SetActive(false);
            characterImageHoops.gameObject.SetActive(false);
        } else {
            characterImageAbra.gameObject.SetActive(true);
            characterImageHoops.gameObject.SetActive(true);
        }
        
        if (backgroundImage != null) {
            // Locked is a darker orange at alpha 100 of 255; unlocked is opaque orange.
            backgroundImage.color = locked ? new Color32(0x9F, 0x4C, 0x00, 0x64) : new Color32(0xFF, 0x79, 0x00, 0xFF);
        }
    }
}
