/*
 * Shows a popup that awards a given number of coins and tickets with staggered animations. open
 * stores the amounts, and Start then writes the labels, schedules the animations and shows the
 * popup. Coins are added when their icon finishes shrinking, at about 2.0 seconds. Tickets are
 * added 1.4 seconds after their icon shrinks, at about 3.7 seconds. The thanks button fades in at
 * 3.4 seconds, and the popup closes itself after 10 seconds.
 */
using UnityEngine;
using TMPro;
using com.absolute.system;
using com.absolute.data;

public class CollectionNotifPopup : Popup
{
	[SerializeField] private TMP_Text coinAmountText;
	[SerializeField] private TMP_Text ticketAmountText;
	[SerializeField] private GameObject coinplosion;
	[SerializeField] private GameObject ticketplosion;
	[SerializeField] private GameObject ticketDisplay;
	[SerializeField] private GameObject coinDisplay;
	[SerializeField] private GameObject coinAmountIcon;
	[SerializeField] private GameObject ticketAmountIcon;
	[SerializeField] private GameObject thanksButton;

	private int _coinAmount;
	private int _ticketAmount;

	private void OnDestroy()
	{
		// Stops any tweens still running on this object so they do not finish after it is gone.
		LeanTween.Stop(gameObject);
	}

	/// <summary>
	/// The amounts are only stored here. init reads them from Start, so they must be set before
	/// Start runs or the labels and rewards use zero.
	/// </summary>
	public static void open(int coinAmount_, int ticketAmount_)
	{
		PopupManager.instance.openPopup<CollectionNotifPopup>(PopupManager.PopupId.COLLECTION_NOTIF, (CollectionNotifPopup popup) =>
		{
			popup._coinAmount = coinAmount_;
			popup._ticketAmount = ticketAmount_;
		});
	}

	private void Start()
	{
		init();
		show(true, () =>
		{
			ticketDisplay.SetActive(true);
			coinDisplay.SetActive(true);
		});
	}

	public override void close()
	{
		ticketDisplay.SetActive(false);
		coinDisplay.SetActive(false);

		show(false, () =>
		{
			base.close();
		});
	}

	private void animateCoins(float delay = 0f)
	{
		// The icon shrinks over 0.5 seconds starting at delay, and the coins are credited when it
		// finishes. It grows back and fades to half alpha 2 seconds after delay.
		LeanTween.ScaleTo(coinAmountIcon, Vector3.zero, .5f, delay).setEase(LeanTweenType.easeInBack).setOnComplete(() =>
		{
			coinplosion.SetActive(true);
			UserInfo.instance.Coins += _coinAmount;
		});
		LeanTween.ScaleTo(coinAmountIcon, Vector3.one, .5f, delay + 2.0f).setEase(LeanTweenType.easeInQuad);
		LeanTween.FadeTo(coinAmountIcon, .5f, .5f, delay + 2.0f, true);
	}

	private void animateTickets(float delay = 0f)
	{
		LeanTween.ScaleTo(ticketAmountIcon, Vector3.zero, .5f, delay).setEase(LeanTweenType.easeInBack).setOnComplete(() =>
		{
			ticketplosion.SetActive(true);
			Utils.leanSetTimeout(1.4f, () =>
			{
				UserInfo.instance.Tickets += _ticketAmount;
			}, gameObject);
		});
		LeanTween.ScaleTo(ticketAmountIcon, Vector3.one, .5f, delay + 2.0f).setEase(LeanTweenType.easeInQuad);
		LeanTween.FadeTo(ticketAmountIcon, .5f, .5f, delay + 2.0f, true);
	}

	private void init()
	{
		if (coinAmountText != null)
		{
			coinAmountText.text = _coinAmount.ToString("n0");
		}
		if (ticketAmountText != null)
		{
			ticketAmountText.text = _ticketAmount.ToString("n0");
		}
		
		animateCoins(1.5f);
		animateTickets(1.8f);

		LeanTween.FadeTo(thanksButton, 1.0f, .5f, 3.4f, true).setOnStart(() =>
		{
			thanksButton.SetActive(true);
		});

		Utils.leanSetTimeout(10.0f, () =>
		{
			close();
		}, gameObject);
	}
}
