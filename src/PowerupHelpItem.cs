/*
 * One selectable powerup icon in the help popup. It listens to the popup's selection event and
 * shows its outline only when its own powerup is selected. On click it bounces and asks the popup
 * to select its powerup, which raises that event for every item.
 */
using UnityEngine;
using UnityEngine.UI;

public class PowerupHelpItem : MonoBehaviour {
	[SerializeField]
	PowerupHelpPopup _powerupHelpPopup;
	[SerializeField]
	Image _selectedOutlineImage;
	[SerializeField]
	PowerupManager.Powerup _powerupType;

	bool _subscribedToEvents;

	private void Awake() {
		subscribeToEvents(true);
	}

	private void OnDestroy() {
		subscribeToEvents(false);
	}

	/// <summary>
	/// The flag makes repeated calls no-ops, so the handler is added once and removed once.
	/// </summary>
	void subscribeToEvents(bool subscribe) {
		if (_subscribedToEvents == subscribe) {
			return;
		}
		_subscribedToEvents = subscribe;
		if (subscribe) {
			_powerupHelpPopup.PowerupSelectedEvent += onPowerupSelected;
		}
		else {
			_powerupHelpPopup.PowerupSelectedEvent -= onPowerupSelected;
		}
	}

	void onPowerupSelected(PowerupManager.Powerup? powerup = null) {
		// A null selection turns off every item's outline.
		_selectedOutlineImage.enabled = powerup.HasValue && _powerupType == powerup.Value;
	}

	public void onClick() {
		string tweenName = "bounce" + _powerupType.ToString();
		// Naming the tween per powerup lets a repeat click cancel the running bounce and reset the
		// scale before starting again.
		LeanTween.StopByName(tweenName);
		transform.localScale = Vector3.one;
		LeanTween.ScaleFrom(gameObject, new Vector3(.85f, .85f, .85f), .5f).setEase(LeanTweenType.easeOutElastic).setName(tweenName);

		_powerupHelpPopup.selectPowerup(_powerupType);
	}
}
