/*
 * Shows the player's profile and statistics from UserInfo.instance. open asks PopupManager for the
 * popup; its ready callback fills the fields and then shows it. The popup listens for UserInfo
 * updates from Awake to OnDestroy and rebinds only while it is showing. Closing, and choosing an
 * avatar or a daub, first hide the popup and only then close it through the base class; the
 * choices then open their select popup.
 */
using com.absolute.data;
using com.absolute.system;
using TMPro;
using UnityEngine;

/// <summary>
/// The player's profile: name, avatar, daub and backer, the play statistics, and the way to change
/// avatar or daub (those popups come back here when they close).
/// </summary>
public class UserProfilePopup : Popup
{
	[SerializeField] private UserDisplay _userDisplay;
	[SerializeField] private TMP_Text _levelText;
	[SerializeField] private TMP_Text _cardsPlayedText;
	[SerializeField] private TMP_Text _bingosWonText;
	[SerializeField] private TMP_Text _chestsOpenedText;
	[SerializeField] private TMP_Text _powerupsUsedText;

	private bool _subscribedToEvents;

	public static void open()
	{
		PopupManager.instance.openPopup<UserProfilePopup>(PopupManager.PopupId.USER_PROFILE, popup =>
		{
			popup.bindUI();
			popup.show(true);
		});
	}

	void Awake()
	{
		subscribeToEvents(true);
	}

	void OnDestroy()
	{
		subscribeToEvents(false);
	}

	private void subscribeToEvents(bool subscribe)
	{
		// Repeated calls with the same value do nothing. The flag is set even when
		// UserInfo.instance is null, so nothing is retried later; removing a handler that was
		// never added is harmless for a C# event.
		if (_subscribedToEvents == subscribe)
		{
			return;
		}
		_subscribedToEvents = subscribe;

		if (UserInfo.instance == null)
		{
			return;
		}
		if (subscribe)
		{
			UserInfo.instance.UserInfoUpdatedEvent += onUserInfoUpdated;
		}
		else
		{
			UserInfo.instance.UserInfoUpdatedEvent -= onUserInfoUpdated;
		}
	}

	private void onUserInfoUpdated(UserInfo.UserInfoData data)
	{
		// Updates that arrive while the popup is hidden are ignored; open binds the fields again
		// before showing, so nothing stale is shown.
		if (showing)
		{
			bindUI();
		}
	}

	private void bindUI()
	{
		UserInfo user = UserInfo.instance;
		_userDisplay.init(user);
		_levelText.text = string.Format("Level {0}", user.Level);
		_cardsPlayedText.text = user.Collections.CardsPlayed.ToString("n0");
		_bingosWonText.text = user.Collections.BingosWon.ToString("n0");
		_chestsOpenedText.text = user.Collections.ChestsOpened.ToString("n0");
		_powerupsUsedText.text = user.Collections.PowerupsUsed.ToString("n0");
	}

	public override void close()
	{
		show(false, () => base.close());
	}

	public void onAvatarClick()
	{
		SoundManager.instance.playSound(SoundManager.Sound.CLICK3);
		// base.close() runs inside the hide callback so the popup finishes hiding before it
		// closes; calling this.close() there would start a second hide.
		show(false, () =>
		{
			base.close();
			AvatarSelectPopup.open(true);
		});
	}

	public void onDaubClick()
	{
		SoundManager.instance.playSound(SoundManager.Sound.CLICK3);
		show(false, () =>
		{
			base.close();
			DaubSelectPopup.open(true);
		});
	}
}
