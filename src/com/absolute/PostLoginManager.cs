using System;
using System.Collections;
using UnityEngine;
using com.absolute.data;
using com.absolute.system;

namespace com.absolute
{
	/// <summary>
	/// Runs the steps that follow login in the lobby, one after another: closes the login screen,
	/// shows the version prompt and the broadcast fetched at login, then loads the achievement and
	/// leaderboard managers, starts push messaging, and shows a new player round the lobby or asks
	/// a returning one for the e-mail.
	/// </summary>
	public class PostLoginManager : MonoBehaviour
	{
		/// <summary>
		/// The recommend and offer prompts come back at most once a day.
		/// </summary>
		private const double UPDATE_PROMPT_HOURS = 24;

		private static PostLoginManager _instance;

		private bool _complete;

		public static PostLoginManager instance
		{
			get { return _instance; }
		}

		public bool Complete
		{
			get { return _complete; }
		}

		private void Awake()
		{
			_instance = this;
		}

		public void Execute()
		{
			_complete = false;
			StartCoroutine(execute());
		}

		private IEnumerator execute()
		{
			// The lobby starts once the login screen's bar is full, after the broadcast is fetched.
			while (Login.instance != null && Login.instance.loading)
			{
				yield return null;
			}

			VersionCheckAction versionAction = VersionCheckAction.UP_TO_DATE;
			Broadcast broadcast = null;

			// Read before close: Login destroys itself once its fade is over.
			if (Login.instance != null)
			{
				versionAction = Login.instance.versionAction;
				broadcast = Login.instance.broadcast;
				Login.instance.close();
			}

			// The prompts come over the lobby once the login screen has faded out.
			while (Login.instance != null)
			{
				yield return null;
			}

			Utils.log(string.Format("POST LOGIN: version {0}, broadcast {1}", versionAction, broadcast != null ? "to show" : "none"));
			showVersionPrompt(versionAction, () =>
			{
				showBroadcast(broadcast, () =>
				{
					AchievementManager.instance.load();
					LeaderboardManager.instance.load();
					MessageManager.instance.tryInit();

					_complete = true;
					Utils.log("POST LOGIN: achievements, leaderboard and messaging loaded");

					if (UserInfo.instance.firstSession)
					{
						Ftux.showLobbyFTUX();
					}
					else if (!showOptIn())
					{
						showPromo();
					}
				});
			});
		}

		/// <summary>
		/// UP_TO_DATE is shown only to pay a pending update reward; FORCE_UPDATE always, and it
		/// cannot be closed; the other two once per UPDATE_PROMPT_HOURS.
		/// </summary>
		private void showVersionPrompt(VersionCheckAction action, Action onDone)
		{
			bool show;
			switch (action)
			{
				case VersionCheckAction.UP_TO_DATE:
					show = UserInfo.instance.Collections.RewardUpdate;
					break;
				case VersionCheckAction.FORCE_UPDATE:
					show = true;
					break;
				default:
					show = DateTime.UtcNow - UserInfo.instance.Collections.lastUpdatePromptDateTime >= TimeSpan.FromHours(UPDATE_PROMPT_HOURS);
					break;
			}

			if (!show)
			{
				onDone();
				return;
			}

			VersionUpdatePopup.open(action, onDone);
		}

		/// <summary>
		/// Asked once, of a player with no e-mail: saving or closing the form marks the player as
		/// asked in PP optInAsked (the form sets hasApprovedAds as soon as it opens).
		/// </summary>
		private bool showOptIn()
		{
			if (string.IsNullOrEmpty(UserInfo.instance.Email) && !PlayerPrefs.HasKey("optInAsked"))
			{
				OptInPopup.open(() => PlayerPrefs.SetInt("optInAsked", 1));
				return true;
			}

			return false;
		}

		/// <summary>
		/// The server's promo opens by itself once per promo (its md5), for a returning player who
		/// is not asked for the e-mail on this launch.
		/// </summary>
		private void showPromo()
		{
			DownloadContext downloadContext = DownloadManager.instance.downloadContext;
			if (!downloadContext.promo.shouldShow)
			{
				return;
			}

			downloadContext.lastPromoMd5 = downloadContext.promo.md5;
			downloadContext.save();
			PromoPopup.open();
		}

		private void showBroadcast(Broadcast broadcast, Action onDone)
		{
			if (broadcast == null)
			{
				onDone();
				return;
			}

			BroadcastPopup.open(broadcast, onDone);
		}
	}
}
