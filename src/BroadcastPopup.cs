/*
 * Popup that shows a broadcast message and grants its attachments as soon as it is initialised.
 * open passes the broadcast and an optional close callback to the popup manager, whose ready
 * callback stores them and then runs init. init credits each positive currency count to UserInfo
 * and shows that count with a delayed particle burst. It then saves the user data and shows the
 * popup. A clear-cache attachment swaps the normal buttons for a quit button and clears the cache.
 * The close callback runs at most once: Reply hands it on to the support page, and close runs it
 * otherwise.
 */
using System;
using UnityEngine;
using TMPro;
using com.absolute.data;
using com.absolute.system;

public class BroadcastPopup : Popup
{
	private Broadcast _broadcast;

	[SerializeField]
	private GameObject coinAttachment;
	[SerializeField]
	private GameObject powerupAttachment;
	[SerializeField]
	private GameObject unlockAttachment;
	[SerializeField]
	private GameObject ticketAttachment;
	[SerializeField]
	private GameObject replyButton;
	[SerializeField]
	private GameObject thanksButton;
	[SerializeField]
	private GameObject closeButton;
	[SerializeField]
	private GameObject closeAppButton;
	[SerializeField]
	private TMP_Text responseText;
	[SerializeField]
	private TMP_Text coinText;
	[SerializeField]
	private TMP_Text powerupText;
	[SerializeField]
	private TMP_Text unlockText;
	[SerializeField]
	private TMP_Text ticketText;

	/// <summary>
	/// Nulled once it is run or handed on, so it never fires twice.
	/// </summary>
	private Action _onClose;

	public static void open (Broadcast broadcast_, Action onClose_ = null)
	{
		// The fields are set before init because init reads _broadcast straight away.
		PopupManager.instance.openPopup<BroadcastPopup> (PopupManager.PopupId.BROADCAST, (popup) => {
			popup._broadcast = broadcast_;
			popup._onClose = onClose_;
			popup.init ();
		});
	}

	private void init ()
	{
		responseText.text = _broadcast.Msg;

		var attach = _broadcast.Attached;
		if (attach != null) {
			if (attach.Coins > 0) {
				// Five-digit and larger amounts get a smaller font; for example, 10000 drops the
				// font to size 55.
				if (attach.Coins > 9999)
					coinText.fontSize = 55;

				// Credited the moment init runs, not on a button press.
				UserInfo.instance.Coins += _broadcast.Attached.Coins;
				coinText.text = _broadcast.Attached.Coins.ToString ();
				coinAttachment.SetActive (true);
				// The burst is spawned under the attachment and drawn above the popup with
				// sortingOrder 20. After 0.5s it is moved to z -1000 and emits one particle per 10
				// coins, capped at 100: 450 coins give 45 particles, 5000 give 100, and 5 give 0.
				GameObject coinPlosion = Instantiate (Resources.Load ("Plosions/Coinplosion"), coinAttachment.gameObject.transform) as GameObject;
				coinPlosion.GetComponent<ParticleSystem> ().GetComponent<Renderer> ().sortingOrder = 20;
				Utils.leanSetTimeout ((0.5f), () => {
					coinPlosion.transform.localPosition = new Vector3(0, 0, -1000);
					coinPlosion.GetComponent<ParticleSystem> ().Emit (Math.Min (100, attach.Coins / 10));
				}, gameObject);
			}

			if (attach.Powerups > 0) {
				UserInfo.instance.Powerups += _broadcast.Attached.Powerups;
				powerupText.text = _broadcast.Attached.Powerups.ToString ();
				powerupAttachment.SetActive (true);

				// Other currencies emit one particle per unit, capped at 100.
				GameObject powerupPlosion = Instantiate (Resources.Load ("Plosions/Powerplosion"), powerupAttachment.gameObject.transform) as GameObject;
				powerupPlosion.GetComponent<ParticleSystem> ().GetComponent<Renderer> ().sortingOrder = 20;
				Utils.leanSetTimeout ((0.5f), () => {
					powerupPlosion.transform.localPosition = new Vector3(0, 0, -1000);
					powerupPlosion.GetComponent<ParticleSystem> ().Emit (Math.Min (100, attach.Powerups));
				}, gameObject);
			}

			if (attach.Unlocks > 0) {
				UserInfo.instance.Unlocks += _broadcast.Attached.Unlocks;
				unlockText.text = _broadcast.Attached.Unlocks.ToString ();
				unlockAttachment.SetActive (true);

				GameObject keyPlosion = Instantiate (Resources.Load ("Plosions/Keyplosion"), unlockAttachment.gameObject.transform) as GameObject;
				keyPlosion.GetComponent<ParticleSystem> ().GetComponent<Renderer> ().sortingOrder = 20;
				Utils.leanSetTimeout ((0.5f), () => {
					keyPlosion.transform.localPosition = new Vector3(0, 0, -1000);
					keyPlosion.GetComponent<ParticleSystem> ().Emit (Math.Min (100, attach.Unlocks));
				}, gameObject);
			}

			if (attach.Tickets > 0) {
				UserInfo.instance.Tickets += _broadcast.Attached.Tickets;
				ticketText.text = _broadcast.Attached.Tickets.ToString ();
				ticketAttachment.SetActive (true);

				GameObject ticketPlosion = Instantiate (Resources.Load ("Plosions/Ticketplosion"), ticketAttachment.gameObject.transform) as GameObject;
				ticketPlosion.GetComponent<ParticleSystem> ().GetComponent<Renderer> ().sortingOrder = 20;
				Utils.leanSetTimeout ((0.5f), () => {
					ticketPlosion.transform.localPosition = new Vector3(0, 0, -1000);
					ticketPlosion.GetComponent<ParticleSystem> ().Emit (Math.Min (100, attach.Tickets));
				}, gameObject);
			}

			// Spin tokens are credited without any on-screen counter or effect.
			if (attach.SpinTokens > 0) {
				UserInfo.instance.SpinTokens += _broadcast.Attached.SpinTokens;
			}

			// Hides the close, reply and thanks buttons and shows quit in their place before
			// wiping the cache.
			if (attach.ClearCache) {
				closeButton.SetActive(false);
				replyButton.SetActive(false);
				thanksButton.SetActive(false);
				closeAppButton.SetActive(true);
				CacheManager.instance.clear();
			}

		}
		// Saved even when the broadcast has no attachment.
		UserInfo.instance.save (false);

		show ();
	}

	public void onReplyClick ()
	{
		// Hands _onClose to the support page and clears it, so the close call below does not run
		// it too.
		SupportCenterPopup.open (SupportCenterPopup.SupportPage.SUPPORT_MESSAGE, _onClose);
		_onClose = null;
		close ();
	}

	public void onCloseAppClick(){
		Application.Quit();
	}

	public override void close ()
	{
		// Runs before the hide animation starts, not after the popup is gone; once, even if a
		// close-all closes it again while it hides.
		var onClose = _onClose;
		_onClose = null;
		if (onClose != null)
			onClose ();

		// base.close runs only in the hide animation's completion callback.
		show (false, () => {
			base.close ();
		});
	}
}
