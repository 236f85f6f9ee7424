/*
 * Swaps between the support popup's panels through showPage. showPage fades the current panel out,
 * then in that fade's callback it activates and fades in the next panel, and it runs a setup step
 * for the new page. Name and email edits are written to UserInfo and saved, and then an account
 * update is sent. A support message goes through AbsoluteWebServices, and _busy blocks new sends
 * and saves until the request answers. A draft that fails to send is kept in PlayerPrefs and
 * restored when the message page opens again.
 */
using System;
using com.absolute.data;
using com.absolute.system;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class SupportCenterPopup : Popup
{
	[SerializeField] private GameObject homePanel;
	[SerializeField] private GameObject updateNamePanel;
	[SerializeField] private GameObject updateEmailPanel;
	[SerializeField] private GameObject faqPanel;
	[SerializeField] private GameObject supportMessagePanel;
	[SerializeField] private GameObject supportMessageSentPanel;
	[SerializeField] private GameObject supportMessageSendingPanel;
	[SerializeField] private Button supportMessageSendButton;
	[SerializeField] private TMP_InputField usernameInputField;
	[SerializeField] private TMP_InputField emailInputField;
	[SerializeField] private TMP_InputField supportMessageInputField;
	[SerializeField] private TMP_Text faqMessageText;
	[SerializeField] private TMP_Text homeUsernameText;
	[SerializeField] private TMP_Text emailDisclaimerText;
	[SerializeField] private Toggle emailAdsToggle;

	public enum SupportPage
	{
		HOME,
		UPDATE_NAME,
		UPDATE_EMAIL,
		FAQ,
		SUPPORT_MESSAGE,
		SUPPORT_MESSAGE_SENT,
		SUPPORT_MESSAGE_SENDING
	}

	/// <summary>
	/// Starts as HOME, the enum's default value, so opening on HOME needs no showPage call.
	/// </summary>
	private SupportPage _currentPage;
	private SupportPage _pageToShowOnStart;
	/// <summary>
	/// Set only while a support message is in flight. It is cleared in the success callback and in
	/// the error dialog's callback.
	/// </summary>
	private bool _busy;
	/// <summary>
	/// Set when the user asks to send a message without a stored email, so saveEmail goes on to the
	/// message page instead of home.
	/// </summary>
	private bool _goToMessagePage = false;

	/// <summary>
	/// Sets closeAllOnOpen on the list entry whose id is SETTINGS. It then opens this popup, and in
	/// the setup callback it wires onComplete as onClose, fills the greeting and jumps to
	/// skipToPage_ before showing.
	/// </summary>
	public static void open(SupportPage skipToPage_ = SupportPage.HOME, Action onComplete = null, bool closeAllOnOpen = true)
	{
		PopupManager.instance.popups.Find(popup => popup.popupId == (int)PopupManager.PopupId.SETTINGS).closeAllOnOpen = closeAllOnOpen;

		PopupManager.instance.openPopup<SupportCenterPopup>(PopupManager.PopupId.SUPPORT_CENTER, popup =>
		{
			popup.onClose = onComplete;
			popup._pageToShowOnStart = skipToPage_;
			popup.init();

			if (popup._pageToShowOnStart != SupportPage.HOME)
			{
				popup.showPage(popup._pageToShowOnStart);
			}

			popup.show(true);

			UserInfo.instance.checkBroadcasts();
		});
	}

	/// <summary>
	/// Plays the hide animation first and calls the base close only once hiding completes.
	/// </summary>
	public override void close()
	{
		show(false, () => base.close());
	}

	/// <summary>
	/// Uses a generic welcome when Name is null or empty, or else greets by name, and adds the
	/// email on a smaller second line when one is set. It runs again whenever home is shown, so
	/// edits appear there.
	/// </summary>
	private void init()
	{
		if (homeUsernameText != null)
		{
			homeUsernameText.text = String.IsNullOrEmpty(UserInfo.instance.Name)
				? "<color=yellow>Welcome!</color>"
				: String.Format("<color=yellow>Welcome, {0}!</color>", UserInfo.instance.Name);

			if (!String.IsNullOrEmpty(UserInfo.instance.Email))
			{
				homeUsernameText.text += String.Format("\n<color=white><size=-20>({0})</size></color>", UserInfo.instance.Email);
			}
		}
	}

	private GameObject panelByPage(SupportPage page)
	{
		GameObject panel = null;

		switch (page)
		{
			case SupportPage.HOME:
				panel = homePanel;
				break;

			case SupportPage.UPDATE_NAME:
				panel = updateNamePanel;
				break;

			case SupportPage.UPDATE_EMAIL:
				panel = updateEmailPanel;
				break;

			case SupportPage.FAQ:
				panel = faqPanel;
				break;

			case SupportPage.SUPPORT_MESSAGE:
				panel = supportMessagePanel;
				break;

			case SupportPage.SUPPORT_MESSAGE_SENT:
				panel = supportMessageSentPanel;
				break;

			case SupportPage.SUPPORT_MESSAGE_SENDING:
				panel = supportMessageSendingPanel;
				break;
		}

		return panel;
	}

	public void onBackClicked()
	{
		SoundManager.instance.playSound(SoundManager.Sound.CLICK3);
		showPage(SupportPage.HOME);
	}

	/// <summary>
	/// _currentPage changes before the fade starts, so a second call during the 0.1 s fade compares
	/// against the new page. The next panel is activated only in the fade-out callback, so it
	/// appears after the old one is gone.
	/// </summary>
	private void showPage(SupportPage pageToShow)
	{
		if (_currentPage == pageToShow)
		{
			return;
		}

		var currPage = panelByPage(_currentPage);
		var nextPage = panelByPage(pageToShow);

		_currentPage = pageToShow;

		if (currPage != null)
		{
			currPage.GetComponent<CanvasGroup>().fadeTo(0.0f, 0.1f, () =>
			{
				currPage.SetActive(false);

				if (nextPage != null)
				{
					nextPage.SetActive(true);
					nextPage.GetComponent<CanvasGroup>().fadeTo(1.0f, 0.1f);
				}
			});
		}

		switch (pageToShow)
		{
			case SupportPage.HOME:
				init();
				break;

			case SupportPage.UPDATE_NAME:
				onUpdateNameOpened();
				break;

			case SupportPage.UPDATE_EMAIL:
				onUpdateEmailOpened();
				break;

			// Restores a draft kept after a failed send, or clears the field. The key is deleted
			// after a successful send.
			case SupportPage.SUPPORT_MESSAGE:
				onMessageChanged();
				if(PlayerPrefs.HasKey("lastSupportMessage"))
				{
					supportMessageInputField.text = PlayerPrefs.GetString("lastSupportMessage");
				}
				else
				{
					supportMessageInputField.text = "";
				}
				break;
		}
	}

	public void onUpdateProfileClick()
	{
		SoundManager.instance.playSound(SoundManager.Sound.CLICK3);
		showPage(SupportPage.UPDATE_NAME);
	}

	public void onFaqClick()
	{
		SoundManager.instance.playSound(SoundManager.Sound.CLICK3);
		showPage(SupportPage.FAQ);
	}

	/// <summary>
	/// Without an email the user is routed to the email page first, and _goToMessagePage makes
	/// saveEmail continue to the message page.
	/// </summary>
	public void onSupportMessageClick()
	{
		SoundManager.instance.playSound(SoundManager.Sound.CLICK3);

		if (String.IsNullOrEmpty(UserInfo.instance.Email))
		{
			_goToMessagePage = true;
			showPage(SupportPage.UPDATE_EMAIL);
		}
		else
		{
			showPage(SupportPage.SUPPORT_MESSAGE);
		}
	}

	private void onUpdateNameOpened()
	{
		if (usernameInputField != null)
		{
			usernameInputField.text = UserInfo.instance.Name;
		}
	}

	/// <summary>
	/// Ignores empty names and calls made while a message is sending. After saving it moves on to
	/// the email page rather than home.
	/// </summary>
	public void saveName()
	{
		if (String.IsNullOrEmpty(usernameInputField.text) || _busy)
		{
			return;
		}

		UserInfo.instance.Name = usernameInputField.text;
		UserInfo.instance.save(false);

		showPage(SupportPage.UPDATE_EMAIL);
		AbsoluteWebServices.instance.sendAccountUpdateMessage();
	}

	private void onUpdateEmailOpened()
	{
		if (emailInputField != null)
		{
			emailInputField.text = UserInfo.instance.Email;
		}
		// A missing key counts as approved, so the toggle starts on.
		emailAdsToggle.isOn = PlayerPrefs.GetInt("hasApprovedAds", 1) == 1;
	}

	/// <summary>
	/// The disclaimer mentions offers only when approved. The choice is stored as 1 or 0 for
	/// onUpdateEmailOpened to read back.
	/// </summary>
	public void onEmailAdsToggle(bool approved)
	{
		emailDisclaimerText.text = approved ?
			"Your email is not visible to other players. It is only used for support staff to contact you or to look up account details and to send new feature updates, ticket giveaways and other special offers." :
			"Your email is not visible to other players. It is only used for support staff to contact you or to look up account details.";

		PlayerPrefs.SetInt("hasApprovedAds", approved ? 1 : 0);
	}

	public void saveEmail()
	{
		if (String.IsNullOrEmpty(emailInputField.text) || _busy)
		{
			return;
		}

		// The completion callback is moved into a local and cleared on this instance. It is then
		// passed to the popup reopened on the email page once the error is dismissed.
		if (!Utils.IsValidEmail(emailInputField.text))
		{
			Action onCloseCopy = null;
			if (onClose != null) {
				onCloseCopy = onClose.Invoke;
				onClose = null;
			}

			Error.showMessage("Oops!", "Please enter a valid e-mail address.", "Got It!", null, error => {
				open(SupportPage.UPDATE_EMAIL, onCloseCopy);
			});
			return;
		}

		UserInfo.instance.Email = emailInputField.text;
		UserInfo.instance.OptIn = emailAdsToggle.isOn;
		UserInfo.instance.save(false);

		if (_goToMessagePage)
		{
			_goToMessagePage = false;
			showPage(SupportPage.SUPPORT_MESSAGE);
		}
		else
		{
			showPage(SupportPage.HOME);
		}

		AbsoluteWebServices.instance.sendAccountUpdateMessage();
	}

	/// <summary>
	/// Index 0 and any index above 4 return an empty string, which blanks the answer text.
	/// </summary>
	private string messageByIndex(int index)
	{
		var message = String.Empty;

		switch (index)
		{
			case 0:
				// No message for default!
				break;

			case 1:
				// error / freeze / won't load
				message = "Please try restarting your phone or tablet by quickly turning it off then back on again. " +
				          "Usually this will clear any temporary problems. If the game is locking up often, sometimes it's " +
				          "another app or game on your device causing trouble. Try removing any games or apps you no " +
				          "longer use from your device to help keep it running fast and clean!";
				break;

			case 2:
				// order issue
				message = "Your order may have been delayed, sometimes exiting and opening the " +
				          "game again can force delayed orders to load. If you still don't have what you purchased " +
				          "please just contact us with a message or an email and let us know the order number and we'll " +
				          "be happy to make sure your order gets transferred and credited right away!";
				break;

			case 3:
				// optional purchases
				message = "While you are able to make optional purchases for additional coins or tickets, you do not need to spend money to play! Get free tickets with the Collect button! Tickets are available every hour, " +
				          "and you can Watch Videos for extra tickets! There are more free tickets and coins available through the Achievement Chests, " +
				          "completing Stamps, Leveling Up, and using the Fast Collect Booster!";
				break;

			case 4:
				// progress
				message = "On some devices your progress may not transfer automatically. It's best to always make sure your email address is up-to-date in this support center so " +
				          "that we can look up existing accounts and manually transfer progress if necessary. If you have already moved to a new phone or tablet we may " +
				          "be able to still look up your information with a receipt number from a purchase or a previous support message, please contact us via message or email and we'll " +
				          "see if we can locate your old account and get you back up and playing!";
				break;
		}

		return message;
	}

	public void onDropdownValueChanged(int index)
	{
		if (faqMessageText != null)
		{
			faqMessageText.text = messageByIndex(index);
		}
	}

	/// <summary>
	/// Requires at least 5 characters, the same minimum that sendSupportMessage checks.
	/// </summary>
	public void onMessageChanged()
	{
		if (supportMessageSendButton != null)
		{
			supportMessageSendButton.interactable = supportMessageInputField.text.Length >= 5;
		}
	}

	public void sendSupportMessage()
	{
		if (_busy || supportMessageInputField.text.Length < 5)
		{
			return;
		}

		_busy = true;

		var supportRequestContext = new SupportMessageContext(
			UserInfo.instance.Device,
			UserInfo.instance.Name,
			UserInfo.instance.Email,
			supportMessageInputField.text
		);

		showPage(SupportPage.SUPPORT_MESSAGE_SENDING);

		AbsoluteWebServices.instance.sendSupportMessage(supportRequestContext,
			() =>
			{
				_busy = false;
				showPage(SupportPage.SUPPORT_MESSAGE_SENT);
				PlayerPrefs.DeleteKey("lastSupportMessage");
			},
			(code, error) =>
			{
				// The text is kept so the message page restores it. A code of "666" shows a
				// request to use email, and any other code shows a connectivity hint. Dismissing
				// either one clears _busy and returns to the message page.
				PlayerPrefs.SetString("lastSupportMessage", supportMessageInputField.text);
				var message = code == "666"
					? "<b>Unable to send message!</b>\n<color=yellow>Please contact us via email!</color>"
					: "Please make sure you are connected to the internet and try again!";

				Error.showMessage("Uh oh!", message, "Okay", "Okay", errorInstance =>
				{
					_busy = false;
					showPage(SupportPage.SUPPORT_MESSAGE);
				});
			}
		);
	}
}
