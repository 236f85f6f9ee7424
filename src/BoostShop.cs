/*
 * A popup for buying boosts. It shows the selected item's title and description and checks boost
 * expirations about once a second while showing. Selecting an item fills the placeholders in its
 * description, including the boost duration, then raises BoostItemSelectedEvent. reset raises the
 * event with null to clear the selection and restores the hint text.
 */
using UnityEngine.UI;
using com.absolute.data;
using UnityEngine;
using com.absolute.system;
using System;
using TMPro;

public class BoostShop : Popup {
	
	public delegate void OnBoostItemSelected(BoostShopItem item);
	public event OnBoostItemSelected BoostItemSelectedEvent;

	[SerializeField] private TMP_Text currentTitleText;
	[SerializeField] private TMP_Text descriptionText;

	private float _lastSecond;

	private void Update() {
		// Comparing whole seconds of Time.time runs the check at most once per second boundary.
		if ((int) Time.time != (int) _lastSecond) {
			_lastSecond = Time.time;

			if (showing) {
				BoostManager.instance.checkExpirations();
			}
		}
	}

	public override void reset () {

		if (BoostItemSelectedEvent != null) {
			BoostItemSelectedEvent(null);
		}

		descriptionText.text = "Tap on a boost for more info about it!";
		currentTitleText.text = string.Empty;

		base.reset();
	}

	public override void close () {
		// base.close runs only from the hide callback, after the popup has finished hiding.
		show(false, delegate() {
			base.close();
		});
	}

	public static void open() {
		PopupManager.instance.openPopup<BoostShop>(PopupManager.PopupId.BOOST_SHOP, delegate (BoostShop popup) {
			popup.show(true);
		});
	}

	public void selectBoostItem(BoostShopItem item) {
		if (currentTitleText != null) {
			currentTitleText.text = item.title;
		}

		if (descriptionText != null) {
			// For example, 90 minutes gives hours = 1 and a remainder of 30, so {x} becomes 1 and
			// 30 with pluralized units. 240 gives 4 hours, and 20 stays in minutes.
			int minutes = BoostManager.instance.boostAmountMinutes[(int) item.boostType];

			int hours = minutes / 60;

			descriptionText.text = item.description.Replace("{FULL_COLLECT_TIME}", string.Format("{0}", 40));
			descriptionText.text = descriptionText.text.Replace("{HALF_COLLECT_TIME}", string.Format("{0}", 20));

			if (hours >= 1) {
				int hourMinutes = minutes % 60;
				 
				if (hourMinutes != 0) {
					descriptionText.text = descriptionText.text.Replace("{x}", string.Format("<color=yellow>{0} {1} and {2} {3}</color>", hours, Utils.pluralize("hour", hours), hourMinutes, Utils.pluralize("minute", hourMinutes)));
				}
				else {
					descriptionText.text = descriptionText.text.Replace("{x}", string.Format("<color=yellow>{0} {1}</color>", hours, Utils.pluralize("hour", hours)));
				}

			}
			else {
				descriptionText.text = descriptionText.text.Replace("{x}", string.Format("<color=yellow>{0} {1}</color>", minutes, Utils.pluralize("minute", minutes)));
			}
		}

		if (BoostItemSelectedEvent != null) {
			BoostItemSelectedEvent(item);
		}
	}
}
