/*
 * Lobby button for the achievements popup, with an alert badge shown while the weekly set has
 * expired or holds a claimable reward. The badge is refreshed when the manager initializes, on
 * each weekly claimable event and on entering the main lobby, and it is hidden on click before the
 * popup opens.
 */
using com.absolute.system;
using UnityEngine;

public class AchievementsButton : MonoBehaviour {
    void Start() {
        subscribeToEvents(true);
    }

    void OnDestroy() {
        subscribeToEvents(false);
    }

    // Events

    private void subscribeToEvents(bool subscribe) {
        if (_subscribedToEvents == subscribe) return;
        _subscribedToEvents = subscribe;

        if (subscribe) {
            // Uses both manager instances without checks, so they must exist by this Start.
            MainGame.instance.StateChangedEvent += onGameStateChanged;
            AchievementManager.instance.InitializedEvent += bindUI;
            AchievementManager.instance.WeeklyAchievementClaimableEvent += weeklyAchievementClaimable;
        }
        else {
            MainGame.instance.StateChangedEvent -= onGameStateChanged;
            AchievementManager.instance.InitializedEvent -= bindUI;
            AchievementManager.instance.WeeklyAchievementClaimableEvent -= weeklyAchievementClaimable;
        }
    }

    private void onGameStateChanged(MainGame.GameState oldState, MainGame.GameState newState) {
        // Before load the weekly list may be unfilled, so the badge is left as it is.
        if (!AchievementManager.instance.initialized) return;

        if (newState == MainGame.GameState.MAIN_LOBBY) {
            bindUI();
        }
    }

    private void weeklyAchievementClaimable(WeeklyAchievementContext context_) {
        bindUI();
    }

    // Helpers

    private void bindUI() {
        _alert.SetActive(AchievementManager.instance.weeklyAchievementsExpired || AchievementManager.instance.weeklyAchievementsHasClaimableReward);
    }

    // Clicks

    public void onClick() {
        SoundManager.instance.playSound(SoundManager.Sound.CLICK3);

        // Hidden at once; it returns only at the next refresh.
        _alert.SetActive(false);

        AchievementsPopup.open(null);
    }

    [SerializeField] private GameObject _alert;

    private bool _subscribedToEvents;
}
