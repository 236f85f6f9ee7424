/*
 * Shows one entry in the team list for the serialized team. Start records whether the user's team
 * matches it and binds the buttons and color. A click on an unselected entry asks for
 * confirmation: joining is free when the user has no team, and otherwise costs
 * settingsContext.teamSwitchCost coins. Both dialog answers reopen TeamSelectPopup.
 */
using com.absolute.data;
using com.absolute.system;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class TeamSelectItem : MonoBehaviour
{
	[SerializeField] private GameObject switchTeamButton;
	[SerializeField] private GameObject selectedText;
	[SerializeField] private GameObject selectButton;
	[SerializeField] private Image colorContainer;
	[SerializeField] private TMP_Text switchCostText;
	[SerializeField] private Color selectedColor;
	[SerializeField] private Color unselectedColor;
	[SerializeField] private UserInfo.Team team;
	private bool _selected;

	private void Start()
	{
		// Computed only here, so a later team change does not update this instance.
		_selected = UserInfo.instance.Collections.Team == team;

		bindUI();
	}

	public void onClick()
	{
		if (_selected)
		{
			return;
		}

		SoundManager.instance.playSound(SoundManager.Sound.CLICK3);

		// No team yet, FREE!
		if (UserInfo.instance.Collections.Team == UserInfo.Team.NONE)
		{
			Error.showMessage("Are you sure?",
				string.Format("\n<b><size=90>Would you like to join team <color=yellow>{0}</color> ?</size></b>\n\n<size=60>It will cost you <color=yellow>{1} coins</color> to switch teams later.</size>\n\n<color=yellow><size=80>The first time is free!</size></color>",
					team.ToString(),
					MainGame.instance.settingsContext.teamSwitchCost.ToString("n0")
				),
				"Yes!", "Cancel",
				error =>
				{
					UserInfo.instance.setTeam(team);
					TeamSelectPopup.open();
				},
				error =>
				{
					TeamSelectPopup.open();
				}
			);
		}
		else
		{
			// Checked before any dialog: when coins are short, only the low-coins notice is shown.
			if (UserInfo.instance.Coins < MainGame.instance.settingsContext.teamSwitchCost)
			{
				UserInfo.instance.notifyLowCoins("You don't have enough coins to switch teams!\n<color=yellow>GET MORE!</color>");
				return;
			}

			Error.showMessage("Are you sure?",
				string.Format("Would you like to switch to team <color=yellow>{0}</color> for <color=yellow>{1} coins</color>?",
					team.ToString(),
					MainGame.instance.settingsContext.teamSwitchCost.ToString("n0")
				),
				"Yes!", "Cancel",
				error =>
				{
					UserInfo.instance.Coins -= MainGame.instance.settingsContext.teamSwitchCost;
					UserInfo.instance.setTeam(team);
					SoundManager.instance.playSound(SoundManager.Sound.LATE_BINGO);
					SoundManager.instance.playSound(SoundManager.Sound.CHEER_2);
					TeamSelectPopup.open();
				},
				error =>
				{
					TeamSelectPopup.open();
				}
			);
		}
	}

	private void bindUI()
	{
		// Without a team, only the select button is turned on, and the switch button and selected
		// text keep their scene state. With a team, each unselected entry shows the cost formatted
		// with "n0", for example 25000 as 25,000 in an English culture.
		if (UserInfo.instance.Collections.Team == UserInfo.Team.NONE)
		{
			selectButton.SetActive(true);
		}
		else
		{
			switchTeamButton.SetActive(!_selected);
			selectedText.SetActive(_selected);

			if(!_selected)
			{
				switchCostText.text = MainGame.instance.settingsContext.teamSwitchCost.ToString("n0");
			}
		}

		colorContainer.color = _selected ? selectedColor : unselectedColor;
	}
}
