/*
 * Presents the level-up reward: the ticket and coin labels count up, tickets are credited at 1
 * second and coins at 1.25 seconds with particle bursts, and only then can the popup close. open
 * sets the round earnings before init, and the delayed coin step writes them back to the saved
 * in-progress round. close hides the popup and routes to the leaderboard, stamp or achievements
 * popup, or back to the lobby.
 */
using com.absolute.data;
using com.absolute.system;
using TMPro;
using UnityEngine;

public class LevelupPopup : Popup {
    [SerializeField] private TMP_Text levelText;
    [SerializeField] private TMP_Text ticketText;
    [SerializeField] private TMP_Text coinText;
    [SerializeField] private TMP_Text locationText;
    [SerializeField] private ParticleSystem fireworks;
    
	[SerializeField] RoundEarningsContext _roundEarnings;

    [SerializeField] private Transform coinPlosionPosition;
    [SerializeField] private Transform ticketPlosionPosition;
    
    /// <summary>
    /// Set at the end of the 1.25-second step; close is ignored until then, so both rewards are
    /// credited before the player can leave.
    /// </summary>
    bool _presentationComplete = false;
    
    public static void open(RoundEarningsContext roundEarnings_) {
        PopupManager.instance.openPopup(PopupManager.PopupId.LEVELUP, delegate(LevelupPopup popup) {
            popup._roundEarnings = roundEarnings_;
            popup.init();
            popup.show(true);
        });
    }

    private void init() {
        // systemMemorySize is in megabytes, so devices with less than 1 GB skip the fireworks.
        if (SystemInfo.systemMemorySize < 1024) {
            fireworks.gameObject.SetActive(false);
        }
        
        var settingsContext = MainGame.instance.settingsContext;
        
        _presentationComplete = false;
        
        SoundManager.instance.playSound(SoundManager.Sound.LEVEL_UP);
        SoundManager.instance.playSound(SoundManager.Sound.CHEER_2);
        
        levelText.text = string.Format("{0}", UserInfo.instance.Level);

        for (int i = 0; i < DownloadManager.instance.locations.Count; i++) {
            // If several locations unlock at this level, the label shows the last match in the
            // list.
            if (DownloadManager.instance.locations[i].unlockLevel == UserInfo.instance.Level)  {
                locationText.gameObject.SetActive (true); 
                locationText.text = string.Format ("NEW LOCATION UNLOCKED: <color=yellow>{0}</color>", DownloadManager.instance.locations[i].name);
            }
        }

        // Initiliaze to 0 then move up to value
        LeanTween.ValueTo(gameObject, 0f, settingsContext.levelUpTickets, 0.5f, 0.5f).setOnUpdate(delegate(float value) {
            ticketText.text = value.ToString("n0");
        }).setOnComplete(delegate() {
            // The final text comes from the exact setting rather than the last tweened float.
            ticketText.text = settingsContext.levelUpTickets.ToString("n0");
        });
        
        LeanTween.ValueTo(gameObject, 0f, settingsContext.levelUpCoins, 0.5f, 0.75f).setOnUpdate(delegate(float value) {
            coinText.text = value.ToString("n0");
        }).setOnComplete(delegate() {
            coinText.text = settingsContext.levelUpCoins.ToString("n0");
        }); 
        
        Utils.leanSetTimeout(1f, delegate {
            UserInfo.instance.Tickets += settingsContext.levelUpTickets;
            UserInfo.instance.save(false);
            
            var ticketplosion = Instantiate(Resources.Load("Plosions/Ticketplosion"), gameObject.transform) as GameObject;
            ticketplosion.transform.position = ticketPlosionPosition.position;
            ticketplosion.GetComponent<ParticleSystem>().Emit(settingsContext.levelUpTickets);
        });

        Utils.leanSetTimeout(1.25f, delegate {
            UserInfo.instance.Coins += settingsContext.levelUpCoins;
            UserInfo.instance.save(false);
            
            var coinplosion = Instantiate(Resources.Load("Plosions/Coinplosion"), gameObject.transform) as GameObject;
            coinplosion.transform.position = coinPlosionPosition.position;
            // One coin particle is emitted per 100 coins with integer division, so 550 coins emit
            // 5 and fewer than 100 emit none.
            coinplosion.GetComponent<ParticleSystem>().Emit(settingsContext.levelUpCoins / 100);
            
            // Clears the level-up flag in the saved in-progress round, whose JSON is rewritten
            // under gameInProgress.
            _roundEarnings.levelup = false;
            PlayerPrefs.SetString("gameInProgress", JsonUtility.ToJson(_roundEarnings));
            
            _presentationComplete = true;
        });
	}

	public override void close() {
		if (!_presentationComplete) {
			return;
		}
		
    var emission = fireworks.emission;
    emission.enabled = false;
    
	    SoundManager.instance.playSound(SoundManager.Sound.CLICK3);
        show(false, delegate {
            LocationContext locationContext = LocationContextExtensions.getContext(_roundEarnings.location);
	        
            // Follow-up popups receive the earnings. Only when none of them applies is the round
            // finished here, by saving, deleting gameInProgress and returning to the lobby.
            if (_roundEarnings.leaderboard_score_delta > 0) {
				LeaderboardPopup.open(_roundEarnings);
            } else if (_roundEarnings.shouldShowStampPopup) {
	            StampPopup.open(locationContext, _roundEarnings);
            } else if (_roundEarnings.shouldShowAchievementsPopup) {
                AchievementsPopup.open(_roundEarnings);
            } else  {
                UserInfo.instance.save(true);
                PlayerPrefs.DeleteKey("gameInProgress");
                MainGame.instance.switchState(MainGame.GameState.MAIN_LOBBY);
            }
            base.close();
        });
    }
}
