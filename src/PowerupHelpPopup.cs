/*
 * Popup that explains powerups. Selecting one first fires PowerupSelectedEvent so the item icons
 * update their outlines, then fills the title and description for it. open shows the popup and
 * selects nothing, which clears the title and shows the prompt text. The popup remembers whether
 * it was opened from the powerup shop, so closing it reopens the shop.
 */
using UnityEngine;
using TMPro;

public class PowerupHelpPopup : com.absolute.system.Popup {
	[SerializeField]
	TMP_Text _powerupTitleText;
	[SerializeField]
	TMP_Text _powerupDescriptionText;

	bool _fromPowerupShop;

	/// <summary>
	/// A null powerup means nothing is selected.
	/// </summary>
	public delegate void OnPowerupSelected(PowerupManager.Powerup? powerup = null);
	public event OnPowerupSelected PowerupSelectedEvent;

	public static void open(bool fromPowerupShop = false) {
		com.absolute.system.PopupManager.instance.openPopup<PowerupHelpPopup>(com.absolute.system.PopupManager.PopupId.POWERUP_HELP, (popup) => {
			popup._fromPowerupShop = fromPowerupShop;
			popup.show(true);
			popup.selectPowerup();
		});
	}

	public override void close() {
		// The shop reopen and base.close both run in onComplete, so they happen only after the
		// hide animation finishes.
		show(false, onComplete: () => {
			if (_fromPowerupShop) {
				PowerupShop.open();
			}
			base.close();
		});
	}

	public void selectPowerup(PowerupManager.Powerup? powerup = null) {
		// The event is raised before the text changes, so listeners see the new selection first.
		// With no subscribers, ?. skips the call.
		PowerupSelectedEvent?.Invoke(powerup);

		if (!powerup.HasValue) {
			_powerupTitleText.text = string.Empty;
			_powerupDescriptionText.text = "Tap on a powerup for more info about what it does!";
		}
		else {
			// A Powerup value without a case here leaves the title and description as they were
			// from the previous selection.
			switch (powerup.Value) {
				case PowerupManager.Powerup.CHEST:
					_powerupTitleText.text = "Chest Square Powerup";
					_powerupDescriptionText.text = "Places a random chest square on every board. When a chest square is daubbed, you earn a chest that you can open at the end of the round!";
					break;
				case PowerupManager.Powerup.COIN:
					_powerupTitleText.text = "Coin Square Powerup";
					_powerupDescriptionText.text = "Places a random coin square on every board. When a coin square is daubbed, you will gain extra coins!";
					break;
				case PowerupManager.Powerup.DAUB:
					_powerupTitleText.text = "Daub Powerup";
					_powerupDescriptionText.text = "daubs a random square on each board, even if that number hasn't been called yet!";
					break;
				case PowerupManager.Powerup.DOUBLE_DAUB:
					_powerupTitleText.text = "Double Daub Powerup";
					_powerupDescriptionText.text = "daubs 2 random squares on each board, even if that number hasn't been called yet!";
					break;
				case PowerupManager.Powerup.INSTA_WIN:
					_powerupTitleText.text = "Instant Win Square Powerup";
					_powerupDescriptionText.text = "Places a random instant-win square on each board. When a instant-win square is daubbed, it'll count as a bingo all by itself!";
					break;
				case PowerupManager.Powerup.TICKET:
					_powerupTitleText.text = "Ticket Square Powerup";
					_powerupDescriptionText.text = "Places a random ticket square on every board. When a ticket square is daubbed, you will gain extra tickets!";
					break;
				case PowerupManager.Powerup.XP:
					_powerupTitleText.text = "XP Square Powerup";
					_powerupDescriptionText.text = "Places a random XP square on every board. When a XP square is daubbed, you will gain extra XP (Experience Points)!";
					break;
			}
		}
	}
}
