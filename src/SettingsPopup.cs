using com.absolute.system;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Settings. The widgets bind themselves to the player's settings; the popup adds the push
/// notification opt-out, the tutorial replay and the way to support.
/// </summary>
public class SettingsPopup : Popup
{
	[SerializeField] private SoundToggle _soundToggle;
	[SerializeField] private SoundToggle _voiceToggle;
	[SerializeField] private MusicVolumeControl _musicVolumeControl;
	[SerializeField] private FrameRateButton _frameRateButton;
	[SerializeField] private AutoDaubToggle _autoDaubToggle;
	[SerializeField] private Toggle _pushNotificationsToggle;

	public static void open()
	{
		PopupManager.instance.openPopup<SettingsPopup>(PopupManager.PopupId.SETTINGS, popup =>
		{
			popup._pushNotificationsToggle.isOn = !MainGame.instance.pushNotificationsContext.opt_out;
			popup.show(true);
		});
	}

	public override void close()
	{
		show(false, () => base.close());
	}

	/// <summary>
	/// The lobby tour runs only in the lobby, so the popup gets out of its way first.
	/// </summary>
	public void onTutorialClick()
	{
		SoundManager.instance.playSound(SoundManager.Sound.CLICK3);
		show(false, () =>
		{
			base.close();
			Ftux.showLobbyFTUX(true);
		});
	}

	/// <summary>
	/// The push toggle's value: kept on the device and sent with the account.
	/// </summary>
	public void onPushNotificationsToggle(bool enabled)
	{
		MainGame.instance.pushNotificationsContext.opt_out = !enabled;
		MainGame.instance.savePushNotificationSettings();
		AbsoluteWebServices.instance.sendAccountUpdateMessage(null, null, true);
	}

	public void onSupportClick()
	{
		SoundManager.instance.playSound(SoundManager.Sound.CLICK3);
		SupportCenterPopup.open();
	}
}
