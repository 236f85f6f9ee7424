/*
 * Drives one boost entry in the shop: it shows whether the entry is selected, shows either the
 * price or the remaining timer for its boost type, and handles selecting and buying that boost.
 * The view is built from two sources: BoostManager supplies the active flag, the timer and the
 * cost, and a local selected flag is set by the shop's selection event. bindUI redraws the view
 * from both sources. Event handlers are added in Start and removed in OnDestroy, and Update also
 * redraws once per whole second so the timer ticks. Buying goes through a confirm dialog whose Yes
 * callback activates the boost, logs it and reopens a view.
 */
using System;
using UnityEngine;
using UI = UnityEngine.UI;
using TMPro;
using com.absolute.data;
using com.absolute.system;

public class BoostShopItem : MonoBehaviour
{
	[SerializeField]
	private BoostShop _boostShop;
	[SerializeField]
	private GameObject toggle;
	[SerializeField]
	private GameObject icon;
	[SerializeField]
	private UI.Image containerImage;
	[SerializeField]
	private TMP_Text costText;
	[SerializeField]
	private TMP_Text timerText;
	[SerializeField]
	private BoostManager.BoostType _boostType;

	[SerializeField]
	private string _description;

	[SerializeField]
	private string _title;

	[SerializeField]
	private Color _selectedColor;

	[SerializeField]
	private Color _unselectedColor;

	public BoostManager.BoostType boostType {
		get {
			return _boostType;
		}
	}

	public string description {
		get {
			return _description;
		}
	}

	public string title {
		get {
			return _title;
		}
	}

	private bool isActive {
		get {
			return BoostManager.instance.activeByType (_boostType);
		}
	}

	/// <summary>
	/// Holds the Time.time of the last per-second redraw; only its whole-second part is compared.
	/// </summary>
	private float _lastSecond = 0;
	private bool _selected = false;
	/// <summary>
	/// Guards subscribeToEvents so the same handlers are never added or removed twice.
	/// </summary>
	private bool _subscribedToEvents = false;

	private void Start ()
	{
		subscribeToEvents (true);

		bindUI ();
	}

	private void OnDestroy ()
	{
		subscribeToEvents (false);
	}

	private void Update ()
	{
		// Compares truncated seconds, so 3.9 then 4.05 differ (3 vs 4) and trigger a redraw, while
		// 4.05 then 4.9 do not.
		if ((int)Time.time != (int)_lastSecond) {
			_lastSecond = Time.time;

			bindUI ();
		}
	}

	private void subscribeToEvents (bool subscribe)
	{
		// A repeated call with the same flag returns early, so OnDestroy without a prior
		// successful subscribe removes nothing.
		if (_subscribedToEvents == subscribe)
			return;

		_subscribedToEvents = subscribe;

		if (subscribe) {
			if (_boostShop != null)
				_boostShop.BoostItemSelectedEvent += onBoostItemSelected;

			if (BoostManager.instance != null)
				BoostManager.instance.BoostExpiredEvent += onBoostExpired;
		} else {
			if (_boostShop != null)
				_boostShop.BoostItemSelectedEvent -= onBoostItemSelected;

			if (BoostManager.instance != null)
				BoostManager.instance.BoostExpiredEvent -= onBoostExpired;
		}
	}

	private void onBoostItemSelected (BoostShopItem item)
	{
		// Every item listens to the same event, so the chosen item becomes selected and every
		// other item deselects itself.
		_selected = (item == this);

		bindUI ();
	}

	private void onBoostExpired (BoostManager.BoostType type)
	{
		bindUI ();
	}

	public void onClick ()
	{
		// The tween is named per boost type, so a quick second click stops the running bounce and
		// restarts it from normal scale instead of stacking scales.
		LeanTween.StopByName (String.Format ("bounce{0}", _boostType.ToString ()));
		transform.localScale = Vector3.one;
		LeanTween.ScaleFrom (gameObject, new Vector3 (0.85f, 0.85f, 0.85f), 0.5f, 0f)
			.setEase (LeanTweenType.easeOutElastic)
			.setName (String.Format ("bounce{0}", _boostType.ToString ()));

		// The bounce plays on every click, but an item that is already selected skips the sound
		// and the reselection.
		if (_selected)
			return;

		SoundManager.instance.playSound (SoundManager.Sound.CLICK3);
		_boostShop.selectBoostItem (this);
	}

	public void onBuyClick ()
	{
		// While this boost is active, the buy button does nothing.
		if (isActive)
			return;

		SoundManager.instance.playSound (SoundManager.Sound.CLICK3);

		// Costs are indexed by the enum's integer value, so boostCosts needs an entry at every
		// BoostType position.
		int cost = BoostManager.instance.boostCosts [(int)_boostType];

		// Having exactly the cost is enough; only a strictly higher cost shows the low-coins
		// prompt.
		if (cost > UserInfo.instance.Coins) {
			UserInfo.instance.notifyLowCoins (
				"You don't have enough coins for this boost!\n<color=yellow>GET MORE!</color>");
			return;
		}

		Error.showMessage (
			"Are you sure?",
			String.Format ("\nWould you like to buy this boost for <color=yellow>{0} coins</color>?", cost.ToString ("n0")),
			"Yes!",
			"Nevermind",
			onBuyBoost,
			onCancelBuyBoost);
	}

	private void onBuyBoost (Error error)
	{
		BoostManager.instance.activateBoost (_boostType);

		SoundManager.instance.playSound (SoundManager.Sound.GAIN_SOMETHING);

		AchievementManager.instance.tryCompleteAchievement ("booster_buy", null);

		var dict = new System.Collections.Generic.Dictionary<string, string> ();
		dict.Add ("BoostType", _boostType.ToString ());
		dict.Add ("FirstSession", UserInfo.instance.firstSession.ToString ());
		AnalyticsManager.instance.LogEvent (
			"BoostPurchased",
			dict);

		// The achievement reset boost returns to the achievements popup; every other boost returns
		// to the shop.
		if (_boostType == BoostManager.BoostType.ACHIEVEMENT_RESET)
			AchievementsPopup.open ();
		else
			BoostShop.open ();
	}

	private void onCancelBuyBoost (Error error)
	{
		BoostShop.open ();
	}

	private void bindUI ()
	{
		// Copied into a local so BoostManager is queried once per redraw.
		var isActive = this.isActive;
		if (containerImage != null) {
			containerImage.gameObject.SetActive (_selected);
			containerImage.color = _selected ? _selectedColor : _unselectedColor;
		}

		if (costText != null) {
			// Cost and timer are mutually exclusive: the cost shows while the boost is inactive,
			// the timer while it is active.
			costText.gameObject.SetActive (!isActive);
			costText.text = BoostManager.instance.boostCosts [(int)_boostType].ToString ("n0");
		}

		if (timerText != null) {
			timerText.gameObject.SetActive (isActive);
			timerText.text = Utils.convertTimerString (BoostManager.instance.timerByType (_boostType), false);
		}

		// icon is used under toggle's null check, so icon must be assigned whenever toggle is.
		if (toggle != null) {
			toggle.SetActive (isActive);
			icon.SetActive (!isActive);
		}
	}
}
