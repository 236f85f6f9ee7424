/*
 * Toggles the count sound setting in player settings and swaps the speaker icon to match. During
 * play it also pops up a short message saying whether winner sounds are on or off.
 */
using UnityEngine;
using TMPro;
using UnityEngine.UI;
using com.absolute.system;

public class CountdownToggle : MonoBehaviour
{
	[SerializeField] private GameObject notif;
	[SerializeField] private TMP_Text notifText;
	[SerializeField] private Image speakerImage;
	[SerializeField] private Sprite speakerOffImage;
	[SerializeField] private Sprite speakerOnImage;

	private void Start()
	{
		// Syncs the icon to the saved setting on start. The message only appears if a bingo game
		// is already playing.
		toggleSound(MainGame.instance.playerSettingsContext.countSound);
	}

	private void showNotif(string message)
	{
		// The message is skipped when no notif object is assigned or when the bingo game is not in
		// its playing state.
		if (notif == null || BingoGame.instance.state != BingoGame.BingoGameState.PLAYING)
		{
			return;
		}

		notifText.text = message;

		notif.SetActive(true);
		// Stopping the two named tweens first lets a quick second toggle restart the animation
		// instead of overlapping a hide that is still running.
		LeanTween.StopByName("leaderboardSoundScale");
		LeanTween.StopByName("leaderboardSoundScale2");
		SoundManager.instance.playSound(SoundManager.Sound.POP);
		LeanTween.ScaleTo(notif, Vector3.one, 0.15f, 0f).setEase(LeanTweenType.easeOutBack).setName("leaderboardSoundScale");
		// The notif stays visible for 3 seconds, then shrinks over 0.25 seconds and is
		// deactivated.
		LeanTween.ScaleTo(notif, Vector3.zero, 0.25f, 3.0f).setEase(LeanTweenType.easeOutSine).setName("leaderboardSoundScale2").setOnComplete(() =>
		{
			notif.SetActive(false);
		});
	}

	public void onClick()
	{
		MainGame.instance.playerSettingsContext.countSound = !MainGame.instance.playerSettingsContext.countSound;
		toggleSound(MainGame.instance.playerSettingsContext.countSound);
	}

	private void toggleSound(bool? enable = null)
	{
		// The icon and message follow the stored setting rather than the optional argument.
		if (MainGame.instance.playerSettingsContext.countSound)
		{
			speakerImage.sprite = speakerOnImage;
			showNotif("Winner sounds are \n<color=green>ON</color>");
		}
		else
		{
			speakerImage.sprite = speakerOffImage;
			showNotif("Winner sounds are \n<color=red>OFF</color>");
		}
	}
}
