/*
 * Sets up a team button from UserInfo. Below level 5 it shows a lock and a dimmed background and
 * hides the team image; otherwise it shows the chosen team's sprite and label. It rebinds on
 * user-info events for all data, collections or level, subscribing in Start and unsubscribing in
 * OnDestroy. A click while locked plays a lock notice, and otherwise it opens the team select
 * popup.
 */
using System.Collections.Generic;
using com.absolute.data;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class TeamButton : MonoBehaviour
{
	[SerializeField] private GameObject lockIcon;
	[SerializeField] private GameObject lockNotif;
	[SerializeField] private Image teamImage;
	[SerializeField] private Image backgroundImage;
	[SerializeField] private List<Sprite> teamSprites = new List<Sprite>();
	[SerializeField] private TMP_Text buttonText;
	private bool _subscribedToEvents;
	private bool _lockShowing;

	private bool locked => UserInfo.instance.Level < 5;

	private void Start()
	{
		subscribeToEvents(true);
		bindUI();
	}

	private void OnDestroy()
	{
		subscribeToEvents(false);
	}

	/// <summary>
	/// The flag makes a repeated call with the same value do nothing, so the handler is not added
	/// or removed twice.
	/// </summary>
	private void subscribeToEvents(bool subscribe)
	{
		if (_subscribedToEvents == subscribe)
		{
			return;
		}

		_subscribedToEvents = subscribe;

		if (subscribe)
		{
			if (UserInfo.instance != null)
			{
				UserInfo.instance.UserInfoUpdatedEvent += onUserInfoUpdated;
			}
		}
		else
		{
			if (UserInfo.instance != null)
			{
				UserInfo.instance.UserInfoUpdatedEvent -= onUserInfoUpdated;
			}
		}
	}

	private void onUserInfoUpdated(UserInfo.UserInfoData data)
	{
		switch (data)
		{
			case UserInfo.UserInfoData.ALL:
			case UserInfo.UserInfoData.COLLECTIONS:
			case UserInfo.UserInfoData.LEVEL:
				bindUI();
				break;
		}
	}

	public void onClick()
	{
		// Locked..
		if (locked)
		{
			if (_lockShowing)
			{
				return;
			}

			_lockShowing = true;

			lockNotif.SetActive(true);

			SoundManager.instance.playSound(SoundManager.Sound.POP);

			// The notice fades and scales in, then fades out after a 3 s delay. _lockShowing stops
			// taps from restarting it until that last fade completes.
			LeanTween.FadeTo(lockNotif, 1.0f, 0.25f, 0f, true);
			LeanTween.ScaleFrom(lockNotif, new Vector3(2, 0.5f, 1), 0.3f, 0f).setEase(LeanTweenType.easeOutBack);
			LeanTween.FadeTo(lockNotif, 0, 0.25f, 3f, true).setOnComplete(() =>
			{
				_lockShowing = false;
				lockNotif.SetActive(false);
			});
		}
		else
		{
			SoundManager.instance.playSound(SoundManager.Sound.CLICK3);
			TeamSelectPopup.open();
		}
	}

	private void bindUI()
	{
		lockIcon.SetActive(locked);

		var team = UserInfo.instance.Collections.Team;

		if (teamImage != null)
		{
			// Indexed by the team's enum value, so the sprite list must follow the enum's order,
			// including NONE.
			teamImage.sprite = teamSprites[(int) team];

			if (locked)
			{
				teamImage.gameObject.SetActive(false);
			}
			else
			{
				teamImage.gameObject.SetActive(true);
				teamImage.color = new Color32(255, 255, 255, 255);
			}
		}

		if (backgroundImage != null)
		{
			backgroundImage.color = locked ? new Color32(0, 77, 17, 100) : new Color32(0, 188, 41, 255);
		}

		if (buttonText != null)
		{
			switch (team)
			{
				case UserInfo.Team.NONE:
					buttonText.text = "Select a Team";
					break;

				case UserInfo.Team.ABRADOODLE:
					buttonText.text = "Team Abra";
					break;

				case UserInfo.Team.HOOPS:
					buttonText.text = "Team Hoops";
					break;
			}
		}
	}
}
