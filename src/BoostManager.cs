/*
 * Keeps timed boosts as Unix-timestamp timers on the user's collections, where a timer above zero
 * means the boost is active. activateBoost charges coins and extends the timer through
 * addMinutesByType, which saves the user data. checkExpirations zeroes expired timers, raises
 * BoostExpiredEvent for each one and saves at most once. Expirations are checked at Start, on
 * every game state change, when the boost shop popup opens, and before each extension. The
 * singleton is set in Awake.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using com.absolute.data;
using com.absolute.system;

public class BoostManager : MonoBehaviour {
	/// <summary>
	/// Values are cast to int to index _boostAmountMinutes and _boostCosts, so both lists must
	/// follow this enum order. ACHIEVEMENT_RESET has no timer case in any switch here.
	/// </summary>
	public enum BoostType {
		ACHIEVEMENT_RESET,
		DOUBLE_XP,
		FAST_COLLECT,
		AUTO_DAUB,
		UNLIMITED_POWERUPS
	}

	public delegate void OnBoostActivated(BoostType type);
	public event OnBoostActivated BoostActivatedEvent;

	public delegate void OnBoostExpired(BoostType type);
	public event OnBoostExpired BoostExpiredEvent;

	private static BoostManager _instance;

	private bool _subscribedToEvents;

	/// <summary>
	/// These are default minutes per BoostType index: 0, 240 (4 h), 1440 (one day), 60 and 20.
	/// Serialized values replace them.
	/// </summary>
	[SerializeField] private List<int> _boostAmountMinutes = new List<int>{ 0, 4 * 60, 1 * 24 * 60, 60, 20};
	/// <summary>
	/// Costs use the same BoostType index and need an entry for each type that can be activated.
	/// </summary>
	[SerializeField] private List<int> _boostCosts = new List<int>();

	public static BoostManager instance {
		get {
			return _instance;
		}
	}
		
	public List<int> boostAmountMinutes {
		get {
			return _boostAmountMinutes;
		}
	}

	public List<int> boostCosts {
		get {
			return _boostCosts;
		}
	}

    public bool autoDaubOn {
        get {
            // A missing key counts as on, and any nonzero stored value reads as true.
            int autoDaubIntValue = PlayerPrefs.HasKey("autoDaub") ? PlayerPrefs.GetInt("autoDaub") : 1;
            return autoDaubIntValue == 0 ? false : true;
        }
        set {
            PlayerPrefs.SetInt("autoDaub", value ? 1 : 0);
        }
    }

	void Awake () {
		// Assigned in Awake, so other scene objects can use instance from their Start methods.
		_instance = this;
	}

	void Start () {
		subscribeToEvents(true);
		init();
	}

	void OnDestroy() {
		subscribeToEvents(false);
	}

	private void subscribeToEvents(bool subscribe) {
		if (_subscribedToEvents == subscribe) {
			return;
		}
			
		_subscribedToEvents = subscribe;

		if (subscribe) {
			if (MainGame.instance != null) {
				MainGame.instance.StateChangedEvent += onGameStateChanged;
			}

			PopupManager.instance.PopupOpenedEvent += onPopupOpened;
		}
		else {
			if (MainGame.instance != null) {
				MainGame.instance.StateChangedEvent -= onGameStateChanged;
			}

			PopupManager.instance.PopupOpenedEvent -= onPopupOpened;
		}
	}

	private void onGameStateChanged(MainGame.GameState oldState, MainGame.GameState newState) {
		checkExpirations();
	}

	private void init() {
		checkExpirations();
	}

	private void onPopupOpened(int popupId) {
		// Expirations are checked again when the boost shop opens.
		if (popupId == (int)PopupManager.PopupId.BOOST_SHOP) {
			checkExpirations();
		}
	}
		
	public void activateBoost(BoostType type) {
		// An active boost is neither charged nor extended, and no event is raised.
		if (activeByType(type)) {
			return;
		}
			
		// Coins are deducted before the switch, so ACHIEVEMENT_RESET is charged and announced but
		// gets no timer.
		UserInfo.instance.Coins -= boostCosts[(int) type];

		switch (type) {
			case BoostType.DOUBLE_XP:
				addMinutesByType(type, _boostAmountMinutes[(int) type]);
				break;
			case BoostType.FAST_COLLECT:
				addMinutesByType(type, _boostAmountMinutes[(int) type]);
				break;
			case BoostType.AUTO_DAUB:
				// Buying auto-daub also turns on the stored auto-daub preference.
				autoDaubOn = true;
				addMinutesByType(type, _boostAmountMinutes[(int) type]);
				break;
			case BoostType.UNLIMITED_POWERUPS:
				addMinutesByType(type, _boostAmountMinutes[(int) type]);
				break;
		}
		
		Utils.log("BOOST ACTIVATED: " + type.ToString());

		// The type check keeps it to one activation event per purchase.
		if (BoostActivatedEvent != null && type != BoostType.UNLIMITED_POWERUPS) {
			BoostActivatedEvent(type);
		}
	}

	public void addMinutesByType(BoostType type, int minutes) {
		// Expired timers are zeroed first, so a lapsed boost counts its new minutes from now
		// instead of extending an end time in the past.
		checkExpirations();

		double unixTimeStamp = 0;

		switch (type) {
			case BoostType.DOUBLE_XP:

				// A zero timer counts from now; otherwise the minutes extend the stored end. For
				// example, a boost with 30 minutes left that gets 60 more ends 90 minutes from
				// now.
				if (Utils.AboutEqual(UserInfo.instance.Collections.DoubleXPTimer, 0)) {
					unixTimeStamp = Utils.ConvertToUnixTimestamp(DateTime.UtcNow.AddMinutes(minutes));
				}
				else {
					unixTimeStamp = Utils.ConvertToUnixTimestamp(UserInfo.instance.Collections.doubleXPTimerDateTime.AddMinutes(minutes));
				}
				
				UserInfo.instance.Collections.DoubleXPTimer = unixTimeStamp;
				break;
			case BoostType.FAST_COLLECT:
				if (Utils.AboutEqual(UserInfo.instance.Collections.FastCollectTimer, 0)) {
					unixTimeStamp = Utils.ConvertToUnixTimestamp(DateTime.UtcNow.AddMinutes(minutes));
				}
				else {
					unixTimeStamp = Utils.ConvertToUnixTimestamp(UserInfo.instance.Collections.fastCollectTimerDateTime.AddMinutes(minutes));
				}

				UserInfo.instance.Collections.FastCollectTimer = unixTimeStamp;
				break;
			case BoostType.AUTO_DAUB:
				if (Utils.AboutEqual(UserInfo.instance.Collections.AutoDaubTimer, 0)) {
					unixTimeStamp = Utils.ConvertToUnixTimestamp(DateTime.UtcNow.AddMinutes(minutes));
				}
				else {
					unixTimeStamp = Utils.ConvertToUnixTimestamp(UserInfo.instance.Collections.autoDaubTimerDateTime.AddMinutes(minutes));
				}

				UserInfo.instance.Collections.AutoDaubTimer = unixTimeStamp;
				break;
			case BoostType.UNLIMITED_POWERUPS:
				if (Utils.AboutEqual(UserInfo.instance.Collections.UnlimitedPowerupTimer, 0)) {
					unixTimeStamp = Utils.ConvertToUnixTimestamp(DateTime.UtcNow.AddMinutes(minutes));
				}
				else {
					unixTimeStamp = Utils.ConvertToUnixTimestamp(UserInfo.instance.Collections.unlimitedPowerupTimerDateTime.AddMinutes(minutes));
				}

				UserInfo.instance.Collections.UnlimitedPowerupTimer = unixTimeStamp;

				// Only UNLIMITED_POWERUPS raises the activated event here; activateBoost leaves it to
				// this.
				if (BoostActivatedEvent != null) {
					BoostActivatedEvent(type);
				}
				break;
		}

		// Saves after every call, even for a type that changed nothing.
		UserInfo.instance.save();

	}

	public DateTime timerByType(BoostType type) {
		// Types without a timer return DateTime.MinValue.
		DateTime timer = new DateTime();

		switch (type) {
			case BoostType.DOUBLE_XP:
				timer = UserInfo.instance.Collections.doubleXPTimerDateTime;
				break;
			case BoostType.FAST_COLLECT:
				timer = UserInfo.instance.Collections.fastCollectTimerDateTime;
				break;
			case BoostType.AUTO_DAUB:
				timer = UserInfo.instance.Collections.autoDaubTimerDateTime;
				break;
			case BoostType.UNLIMITED_POWERUPS:
				timer = UserInfo.instance.Collections.unlimitedPowerupTimerDateTime;
				break;
		}

		return timer;
	}

	public bool activeByType(BoostType type) {
		// Active means a stored timestamp above zero, not an end time in the future. A lapsed
		// timer stays active until checkExpirations zeroes it.
		bool isActive = false;

		switch (type) {
			case BoostType.DOUBLE_XP:
				isActive = UserInfo.instance.Collections.DoubleXPTimer > 0;
				break;
			case BoostType.FAST_COLLECT:
				isActive =  UserInfo.instance.Collections.FastCollectTimer > 0;
				break;
			case BoostType.AUTO_DAUB:
				isActive =  UserInfo.instance.Collections.AutoDaubTimer > 0;
				break;
			case BoostType.UNLIMITED_POWERUPS:
				isActive = UserInfo.instance.Collections.UnlimitedPowerupTimer > 0;
				break;
		}

		return isActive;
	}

	public void checkExpirations() {
		// dirty gathers changes so the user data is saved at most once per check, and only if
		// something expired.
		bool dirty = false;

		if (UserInfo.instance.Collections.doubleXPExpired) {
			UserInfo.instance.Collections.DoubleXPTimer = 0;
			dirty = true;
			Utils.log("BOOST EXPIRED: DOUBLE_XP");

			// The timer is zeroed before the event is raised, so activeByType already reports
			// false inside the handlers.
			if (BoostExpiredEvent != null) {
				BoostExpiredEvent(BoostType.DOUBLE_XP);
			}
		}

		if (UserInfo.instance.Collections.fastCollectExpired) {
			UserInfo.instance.Collections.FastCollectTimer = 0;
			dirty = true;
			Utils.log("BOOST EXPIRED: FAST_COLLECT");

			if (BoostExpiredEvent != null) {
				BoostExpiredEvent(BoostType.FAST_COLLECT);
			}
		}

		if (UserInfo.instance.Collections.autoDaubExpired) {
			UserInfo.instance.Collections.AutoDaubTimer = 0;
			dirty = true;
			Utils.log("BOOST EXPIRED: AUTO_DAUB");

			if (BoostExpiredEvent != null) {
				BoostExpiredEvent(BoostType.AUTO_DAUB);
			}
		}

		if (UserInfo.instance.Collections.unlimitedPowerupsExpired) {
			UserInfo.instance.Collections.UnlimitedPowerupTimer = 0;
			dirty = true;
			Utils.log("BOOST EXPIRED: UNLIMITED_POWERUPS");

			if (BoostExpiredEvent != null) {
				BoostExpiredEvent(BoostType.UNLIMITED_POWERUPS);
			}
		}
			
		if (dirty) {
			UserInfo.instance.save();
		}
	}
}
