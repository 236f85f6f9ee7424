/*
 * Drives the popup for the timed ticket collect bonus and the rewarded-video ticket bonus. open
 * initializes the popup, prefetches an ad when videos remain, refreshes the display and then shows
 * it. Update then calls updateTimers about once per second. Both click handlers update UserInfo
 * and call updateTimers again. Ad start and finish events switch off the video panel while an ad
 * plays; close unsubscribes from them and, if a collect happened, opens the rate popup one second
 * later.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using com.absolute.system;
using com.absolute.data;

public class CollectSelectionPopup : Popup
{
	[SerializeField] private TicketChest ticketChest;
	[SerializeField] private Transform ticketPlosionAnchor;
	[SerializeField] private Transform moviePlosionAnchor;

	private GameObject ticketPlosion;
	private GameObject movieTicketPlosion;

	[SerializeField] private GameObject _timeWizardNotif;
	[SerializeField] private GameObject _videoPanelContainer;
	[SerializeField] private CanvasGroup videoPanel;

	private UserInfo _userInfo;

	[SerializeField] private TMP_Text collectText;
	[SerializeField] private TMP_Text videoText;
	[SerializeField] private TMP_Text ticketTimerText;
	[SerializeField] private TMP_Text largeTicketTimerText;
	[SerializeField] private TMP_Text ticketAmountText;
	[SerializeField] private TMP_Text videoAmountText;
	[SerializeField] private TMP_Text videoTimerText;

	[SerializeField] private Material blueButtonMaterial;
	[SerializeField] private Material orangeButtonMaterial;
	[SerializeField] private Material redButtonMaterial;
	[SerializeField] private Image ticketButtonImage;
	[SerializeField] private Image videoButonImage;

	/// <summary>
	/// Holds the Time.time value from the last refresh, so that Update can tell when a new whole
	/// second has started.
	/// </summary>
	private float _lastSecond;
	/// <summary>
	/// Holds collectReady from the previous updateTimers call, so the ticket button is restyled
	/// only when readiness changes.
	/// </summary>
	private bool _wasReady;
	private bool _initialized;
	private bool _collected;
	/// <summary>
	/// Guards subscribeToEvents so that repeated subscribe or unsubscribe calls do not add or
	/// remove the handlers twice.
	/// </summary>
	private bool _subscribedToEvents;

	public static void open()
	{
		PopupManager.instance.openPopup<CollectSelectionPopup>(PopupManager.PopupId.COLLECT_SELECTION, (popup) =>
		{
			popup.init();
			if (UserInfo.instance.collectVideosLeft > 0 && AdManager.instance != null)
			{
				AdManager.instance.preFetchRewarded();
			}
			popup.updateTimers();
			popup.show(true, null);
		});
	}

	public override void close()
	{
		subscribeToEvents(false);

		// The rate prompt timeout is tied to MainGame's object rather than this popup, so it can
		// still fire after the popup closes.
		if (_collected)
		{
			Utils.leanSetTimeout(1.0f, () =>
			{
				RatePopup.open(false);
			}, MainGame.instance.gameObject);
		}

		show(false, () =>
		{
			base.close();
		});
	}

	void Update()
	{
		// The refresh runs when the integer part of Time.time changes, for example when it moves
		// from 4.9 to 5.0, and not on every frame.
		if ((int)Time.time != (int)_lastSecond)
		{
			_lastSecond = Time.time;
			updateTimers();
		}
	}

	private void init()
	{
		_userInfo = UserInfo.instance;
		_collected = false;
		subscribeToEvents(true);
	}

	private void subscribeToEvents(bool subscribe)
	{
		if (_subscribedToEvents == subscribe)
		{
			return;
		}

		_subscribedToEvents = subscribe;

		if (subscribe)
		{
			AdManager.instance.OnAdStartedEvent += onAdStarted;
			AdManager.instance.OnAdFinishedEvent += onAdFinished;
		}
		else
		{
			AdManager.instance.OnAdStartedEvent -= onAdStarted;
			AdManager.instance.OnAdFinishedEvent -= onAdFinished;
		}
	}

	private void onAdStarted()
	{
		videoPanel.interactable = false;
	}

	private void onAdFinished()
	{
		videoPanel.interactable = true;
	}

	public void onCollectClick()
	{
		if (!_userInfo.collectReady)
		{
			return;
		}
		SoundManager.instance.playSound(SoundManager.Sound.CLICK3);
		// A previous burst is destroyed first, so repeated collects never leave more than one
		// ticket effect alive.
		if (ticketPlosion != null)
		{
			Destroy(ticketPlosion);
		}

		ticketPlosion = Instantiate(Resources.Load("Plosions/Ticketplosion"), gameObject.transform) as GameObject;
		ticketPlosion.transform.position = ticketPlosionAnchor.position;
		// The particle count is read before collectBonus runs, so the effect shows the amount that
		// was available before collecting.
		ticketPlosion.GetComponent<ParticleSystem>().Emit(UserInfo.instance.collectBonusAmount);
		_collected = true;

		_userInfo.collectBonus();
		updateTimers();
	}

	/// <summary>
	/// Gated on videoCollectReady; the reward is granted only through the success callback passed
	/// to requestRewarded.
	/// </summary>
	public void onVideoClick()
	{
		if (!_userInfo.videoCollectReady)
		{
			return;
		}
		SoundManager.instance.playSound(SoundManager.Sound.CLICK3);
		if (AdManager.instance != null)
		{
			AdManager.instance.requestRewarded(
			() =>
			{
				onVideoSuccess();
			});
		}
	}

	public void onVideoSuccess()
	{
		if (movieTicketPlosion != null)
		{
			Destroy(movieTicketPlosion);
		}

		// The ad callback can arrive after the popup has been destroyed, so Unity's null check on
		// this skips the visual work while the reward below is still granted.
		if (this != null)
		{
			movieTicketPlosion = Instantiate(Resources.Load("Plosions/Ticketplosion"), gameObject.transform) as GameObject;
		}

		if (movieTicketPlosion != null)
		{
			movieTicketPlosion.transform.position = moviePlosionAnchor.position;
			movieTicketPlosion.GetComponent<ParticleSystem>().Emit(2);
		}

		// Clamped at zero so the remaining-video count can never go negative.
		UserInfo.instance.collectVideosLeft = Mathf.Max(0, UserInfo.instance.collectVideosLeft - 1);
		UserInfo.instance.Tickets += 2;
		UserInfo.instance.save(false);


		if (this != null)
		{
			updateTimers();
		}
	}

	/// <summary>
	/// Recomputes both button states from UserInfo. It also catches a last-collect time that lies
	/// in the future.
	/// </summary>
	private void updateTimers()
	{
		bool collectReady = _userInfo.collectReady;
		bool videoReady = _userInfo.videoCollectReady;
		int videosLeft = _userInfo.collectVideosLeft;
		ticketChest.bindUI();
		TimeSpan timeSinceCollect = DateTime.UtcNow.Subtract(UserInfo.instance.lastCollectDateTime);
		// A negative TotalHours means the stored collect time is ahead of the clock, and the int
		// cast means the stored time must be at least a full hour ahead. For example, -0.5
		// truncates to 0 and is ignored, while -30 reaches the checks below.
		if (collectReady == false && (int)timeSinceCollect.TotalHours < 0)
		{
			// From one to under 26 hours ahead, the time is corrected silently and the refresh
			// stops. Only the band from 26 to 52 hours shows the notice below, and more than 52
			// hours calls the fix with true.
			if (timeSinceCollect.TotalHours > -26)
			{
				UserInfo.instance.fixCollectTimeWizard(false);
				return;
			}
			if (timeSinceCollect.TotalHours < -52)
			{
				UserInfo.instance.fixCollectTimeWizard(true);
				return;
			}
			_timeWizardNotif.SetActive(true);
			collectText.gameObject.SetActive(false);
			ticketButtonImage.material = redButtonMaterial;
			return;
		}

		_timeWizardNotif.SetActive(false);
		// _initialized forces the first call to style the button even when readiness matches the
		// default false.
		if (_wasReady != collectReady || !_initialized)
		{
			_initialized = true;
			ticketButtonImage.material = collectReady ? orangeButtonMaterial : redButtonMaterial;
			collectText.gameObject.SetActive(collectReady);
			ticketAmountText.text = string.Format("{0}/{1}", _userInfo.collectBonusAmount, _userInfo.collectBonusMax);
			ticketTimerText.gameObject.SetActive(collectReady);
			largeTicketTimerText.gameObject.SetActive(!collectReady);
		}

		videoButonImage.material = videoReady ? blueButtonMaterial : redButtonMaterial;
		videoText.gameObject.SetActive(videoReady);
		videoTimerText.gameObject.SetActive(!videoReady);

		videoAmountText.text = string.Format("{0}/5", videosLeft);
		if (videosLeft < 1)
		{
			videoTimerText.text = string.Format("Watch In:\n<color=yellow>{0}</color>", Utils.convertTimerString(_userInfo.nextVideoResetDateTime, false));
		}

		// At the cap only the small timer is hidden. Below the cap, a zero amount shows the large
		// countdown, and otherwise the small one is shown next to the button.
		if (UserInfo.instance.collectBonusAmount != UserInfo.instance.collectBonusMax)
		{
			ticketAmountText.text = string.Format("{0}/{1}", UserInfo.instance.collectBonusAmount, UserInfo.instance.collectBonusMax);
			if (UserInfo.instance.collectBonusAmount == 0)
			{
				largeTicketTimerText.text = string.Format("Collect In:\n<color=yellow>{0}</color>", Utils.convertTimeSpanString(_userInfo.nextCollectTimeSpan));
			}
			else
			{
				ticketTimerText.text = string.Format("<color=yellow>{0}</color>", Utils.convertTimeSpanString(_userInfo.nextCollectTimeSpan));
			}
		}
		else
		{
			ticketTimerText.gameObject.SetActive(false);
		}

		_wasReady = collectReady;
	}
}
