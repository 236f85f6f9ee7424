/*
 * Opens the team selection popup with an animated show, and on close hides it before the base
 * close runs.
 */
using com.absolute.system;
using UnityEngine;

public class TeamSelectPopup : Popup
{
	public static void open()
	{
		PopupManager.instance.openPopup<TeamSelectPopup>(PopupManager.PopupId.TEAM_SELECT, popup =>
		{
			popup.show(true);
		});
	}

	public override void close()
	{
		show(false, () => base.close());
	}
}
