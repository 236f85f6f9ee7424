using System;
using System.Collections;
using UnityEngine;
using com.absolute.system;

namespace com.absolute
{
	/// <summary>
	/// Between the lobby and a round: puts the game room up behind the curtain while the
	/// location's sounds load, then hands over to the game once the curtain is shut.
	/// </summary>
	public class WaitingRoom : Popup
	{
		private Action _onOpened;

		/// <summary>
		/// BingoGame.instance exists (from the game-room prefab) by the time onOpened runs.
		/// </summary>
		public static void openBingoGame(Action onOpened)
		{
			PopupManager.instance.openPopup<WaitingRoom>(PopupManager.PopupId.WAITING_ROOM, (popup) =>
			{
				popup._onOpened = onOpened;
				popup.show(true, null);
				popup.StartCoroutine(popup.openGameRoom());
			});
		}

		public override void close()
		{
			show(false, () =>
			{
				base.close();
			});
		}

		private IEnumerator openGameRoom()
		{
			// BingoGame sets its instance and hides itself in Awake.
			Instantiate(MainGame.instance.GameRoomPrefab);

			// BingoGame.init plays the location's sounds, which MainGame is loading meanwhile.
			while (MainGame.instance.currentSoundContext == null)
			{
				yield return null;
			}

			if (Curtain.instance != null)
			{
				Curtain.instance.closeCurtain(enterGame);
			}
			else
			{
				enterGame();
			}
		}

		private void enterGame()
		{
			close();

			if (_onOpened != null)
			{
				_onOpened();
			}
		}
	}
}
