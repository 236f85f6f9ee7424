/*
 * Shows one avatar tile in the trade popup with its count in the popup's current inventory. At
 * zero it greys the image and hides the count badge, and it bounces when the count changes between
 * binds. Clicking adds the avatar to the current trade, or bounces with a sound when none are
 * left.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class AvatarTradeInventoryItem : MonoBehaviour
{
	private AvatarTradePopup _tradePopup;

	[SerializeField]
	private AsyncAvatarImage _asyncAvatarImage;

	[SerializeField]
	private Image _amountContainerImage;

	[SerializeField]
	private TMP_Text _amountText;

	private int _avatarId;

	/// <summary>
	/// The -1 marks "never bound", so the first bindUI after init does not trigger a bounce.
	/// </summary>
	private int _lastAmount = -1;

	private int _scaleTweenId;

	public int avatarId
	{
		get
		{
			return this._avatarId;
		}
	}

	public void init(int avatarId, AvatarTradePopup tradePopup)
	{
		this._lastAmount = -1;
		this._tradePopup = tradePopup;
		this._avatarId = avatarId;
		this._asyncAvatarImage.Execute(this._avatarId, null);
		this.bindUI();
		base.gameObject.SetActive(true);
	}

	public void reset()
	{
		this._avatarId = -1;
		base.gameObject.SetActive(false);
	}

	public void bindUI()
	{
		// Reads the count from the popup's inventory dictionary keyed by avatar id.
		int amount = this._tradePopup.currentAvatarInventory[this._avatarId];
		this._amountText.text = amount.ToString();
		if (amount < 1)
		{
			this._asyncAvatarImage.avatarImage.material = this._tradePopup.grayScaleMaterial;
			this._amountContainerImage.gameObject.SetActive(false);
			this._asyncAvatarImage.avatarImage.color = new Color(0.5f, 0.5f, 0.5f, 1f);
		}
		else
		{
			this._asyncAvatarImage.avatarImage.material = null;
			this._amountContainerImage.gameObject.SetActive(true);
			this._asyncAvatarImage.avatarImage.color = Color.white;
		}
		if (this._lastAmount != amount && this._lastAmount != -1)
		{
			this.bounce();
		}
		this._lastAmount = amount;
	}

	public void bounce()
	{
		// Stops the previous bounce by id so that repeated calls restart cleanly from 0.7 scale to
		// 1 over one second.
		LeanTween.Stop(this._scaleTweenId);
		base.transform.localScale = Vector3.one * 0.7f;
		this._scaleTweenId = LeanTween.ScaleTo(base.gameObject, Vector3.one, 1f, 0f).setEase(LeanTweenType.easeOutElastic).uniqueId;
	}

	public void onClick()
	{
		int amount = this._tradePopup.currentAvatarInventory[this._avatarId];
		// With none left, the tile gives feedback instead of adding to the trade.
		if (amount < 1)
		{
			this.bounce();
			SoundManager.instance.playSound(SoundManager.Sound.CLICK3);
			return;
		}
		this._tradePopup.addToCurrentTrade(this._avatarId);
	}
}
