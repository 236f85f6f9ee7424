/*
 * Drives one avatar-colour button in the avatar select popup. It shows a checkmark for the current
 * colour and a coin price for locked colours, and runs the buy or select flow when clicked. init
 * stores the popup, subscribes to its select, preview and close events and to user-info updates,
 * then binds the UI. Those events feed back into bindUI or animateSelection. Both of those end in
 * expand, which widens or collapses the backing and slides the swatch. Press-and-hold on a locked
 * colour asks the popup to preview it, and the later click after that preview is swallowed.
 */
using System;
using System.Collections.Generic;
using com.absolute.data;
using com.absolute.system;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class AvatarSelectColorItem : MonoBehaviour, IPointerDownHandler, IPointerUpHandler, IEventSystemHandler
{
	[SerializeField]
	private GameObject checkmark;

	[SerializeField]
	private CanvasGroup _statusCanvasGroup;

	[SerializeField]
	private RectTransform _backingRect;

	[SerializeField]
	private Image buttonImage;

	[SerializeField]
	private TMP_Text coinAmountText;

	/// <summary>
	/// Also used as an index into the settings cost table and in tween names, so each item must
	/// have its own colour.
	/// </summary>
	[SerializeField]
	private AvatarContext.Color color;

	private AvatarSelectPopup _avatarSelectPopup;

	private string _scaleTweenName;

	private bool _subscribedToEvents;

	private bool _selected;

	private bool _previewing;

	private const float EXPANDED_BACKING_WIDTH = 319.6f;

	private const float EXPANDED_COLOR_POS_X = -107.3f;

	/// <summary>
	/// True while the colour is absent from the user's unlocked colour collection.
	/// </summary>
	private bool locked
	{
		get
		{
			return !UserInfo.instance.Collections.UnlockedAvatarColors.Contains(this.color);
		}
	}

	/// <summary>
	/// Looks up the price by the enum's integer value, so the cost table's order must match the
	/// enum.
	/// </summary>
	public int coinCost
	{
		get
		{
			return MainGame.instance.settingsContext.avatarColorCosts[(int)this.color];
		}
	}

	public void init(AvatarSelectPopup popup_)
	{
		// A per-colour tween name, so that stopping this item's scale tween leaves the other
		// items' tweens running.
		this._scaleTweenName = "ScaleColor" + this.color.ToString();
		this._avatarSelectPopup = popup_;
		this._selected = (this.color == UserInfo.instance.AvatarColor);
		this.subscribeToEvents(true);
		this.bindUI();
	}

	private void bindUI()
	{
		// Unity's overloaded equality makes a destroyed component compare equal to null, so a late
		// update exits here.
		if (this == null)
		{
			return;
		}
		// Unlocked colours show selection state only, applied instantly without animation.
		if (!this.locked)
		{
			this.animateSelection(true);
			return;
		}
		// Dims the price and turns it red when the user cannot afford it, for example a cost of
		// 500 with 300 coins.
		if (this.coinCost > UserInfo.instance.Coins)
		{
			this.coinAmountText.color = Color.red;
			this._statusCanvasGroup.alpha = 0.7f;
		}
		else
		{
			this.coinAmountText.color = Color.white;
			this._statusCanvasGroup.alpha = 1f;
		}
		// The "n0" format adds group separators and no decimals, so 1500 shows as "1,500" in a
		// culture that groups with commas.
		this.coinAmountText.text = this.coinCost.ToString("n0");
		this.expand(true, true, delegate
		{
			this.checkmark.SetActive(false);
			this.coinAmountText.gameObject.SetActive(true);
		});
	}

	private void subscribeToEvents(bool subscribe)
	{
		// Guards against double subscription or unsubscription, because each call adds or removes
		// the delegates once.
		if (this._subscribedToEvents == subscribe)
		{
			return;
		}
		this._subscribedToEvents = subscribe;
		if (subscribe)
		{
			if (this._avatarSelectPopup != null)
			{
				this._avatarSelectPopup.ColorSelectedEvent += this.onColorSelected;
				this._avatarSelectPopup.CloseEvent += this.onParentClose;
				this._avatarSelectPopup.ColorPreviewEvent += this.onColorPreview;
			}
			if (UserInfo.instance != null)
			{
				UserInfo.instance.UserInfoUpdatedEvent += this.onUserInfoUpdated;
				return;
			}
		}
		else
		{
			if (this._avatarSelectPopup != null)
			{
				this._avatarSelectPopup.ColorSelectedEvent -= this.onColorSelected;
				this._avatarSelectPopup.CloseEvent -= this.onParentClose;
				this._avatarSelectPopup.ColorPreviewEvent -= this.onColorPreview;
			}
			if (UserInfo.instance != null)
			{
				UserInfo.instance.UserInfoUpdatedEvent -= this.onUserInfoUpdated;
			}
		}
	}

	private void onParentClose()
	{
		this.subscribeToEvents(false);
	}

	private void onColorSelected(AvatarContext.Color selectedColor)
	{
		// Locked colours cannot be selected, so they keep their price layout.
		if (this.locked)
		{
			return;
		}
		this._selected = (this.color == selectedColor);
		this.animateSelection(false);
	}

	private void onUserInfoUpdated(UserInfo.UserInfoData data)
	{
		if (!this._subscribedToEvents)
		{
			return;
		}
		// Rebinding on coin changes keeps the affordability tint current and, after a purchase,
		// switches a newly unlocked colour to selection mode.
		if (data == UserInfo.UserInfoData.ALL || data == UserInfo.UserInfoData.COINS)
		{
			this.bindUI();
		}
	}

	public void OnPointerDown(PointerEventData eventData)
	{
		// Press-and-hold preview applies only to locked colours.
		if (!this.locked)
		{
			return;
		}
		// Stops the running scale tween first so the shrink does not fight an unfinished grow.
		LeanTween.StopByName(this._scaleTweenName);
		LeanTween.ScaleTo(base.gameObject, Vector3.one * 0.75f, 0.25f, 0f).setEase(LeanTweenType.easeOutQuad).setName(this._scaleTweenName);
		this._avatarSelectPopup.onColorHoldStart(this.color);
	}

	public void OnPointerUp(PointerEventData eventData)
	{
		if (!this.locked)
		{
			return;
		}
		LeanTween.StopByName(this._scaleTweenName);
		LeanTween.ScaleTo(base.gameObject, Vector3.one, 0.75f, 0f).setEase(LeanTweenType.easeOutElastic).setName(this._scaleTweenName);
		this._avatarSelectPopup.onColorHoldEnd();
	}

	private void onColorPreview(AvatarContext.Color previewColor)
	{
		// Marks this item when it is the previewed colour, so that onClick can tell the click that
		// follows the preview apart from a real tap.
		this._previewing = (previewColor == this.color);
		LeanTween.StopByName(this._scaleTweenName);
		LeanTween.ScaleTo(base.gameObject, Vector3.one, 0.75f, 0f).setEase(LeanTweenType.easeOutElastic).setName(this._scaleTweenName);
	}

	public void onClick()
	{
		// The first click after this colour was previewed only clears the flag.
		if (this._previewing)
		{
			this._previewing = false;
			return;
		}
		// Tapping the already selected colour asks the popup to preview it instead of reselecting
		// it.
		if (this._selected)
		{
			this._avatarSelectPopup.previewColor(this.color);
			return;
		}
		if (this.locked)
		{
			if (UserInfo.instance.Coins < this.coinCost)
			{
				UserInfo.instance.notifyLowCoins("You need more Coins to get this color :(\n<size=+20><color=#FFEB04>GET MORE!</size></color>");
				return;
			}
			Error.showMessage("Buy Color", string.Format("<b>Would you like to purchase this avatar color for <color=yellow>{0} coins</color> ?<size=60></b>\n\n<color=#00F4FFFF>(You can <color=yellow>preview a color</color> before buying it by <color=yellow>PRESSING & HOLdING</color> down on them!)</color></size>", this.coinCost.ToString("n0")), "Yes", "No", delegate(Error error)
			{
				UserInfo.instance.Coins -= this.coinCost;
				UserInfo.instance.Collections.UnlockedAvatarColors.Add(this.color);
				UserInfo.instance.AvatarColor = this.color;
				UserInfo.instance.save(false);
				AvatarSelectPopup.open(true);
				Dictionary<string, string> colorPurchased = new Dictionary<string, string>();
				colorPurchased.Add("ColorPurchased", this.color.ToString());
				colorPurchased.Add("FirstSession", UserInfo.instance.firstSession.ToString());
				AnalyticsManager.instance.LogEvent("AvatarColorPurchased", colorPurchased);
			}, delegate(Error error)
			{
				AvatarSelectPopup.open(true);
			}, true);
			return;
		}
		// Reached only for an unlocked colour that is not selected.
		this._avatarSelectPopup.selectColor(this.color, true);
	}

	private void animateSelection(bool instant = false)
	{
		if (this.checkmark == null)
		{
			return;
		}
		// Resets the checkmark scale so that a half-finished pop tween does not leave it shrunken.
		this.checkmark.transform.localScale = Vector3.one;
		if (this._selected)
		{
			// After the backing expands, the checkmark pops in from zero scale with an elastic
			// ease over one second.
			this.expand(true, instant, delegate
			{
				this._statusCanvasGroup.alpha = 1f;
				this.checkmark.SetActive(true);
				LeanTween.StopByName("avatarSelect" + (int)this.color);
				LeanTween.ScaleFrom(this.checkmark, Vector3.zero, 1f, 0f).setEase(LeanTweenType.easeOutElastic).setName("avatarSelect" + (int)this.color);
				this.coinAmountText.gameObject.SetActive(false);
			});
			return;
		}
		// Deselection fades the status group out while the backing collapses, then hides both
		// indicators.
		LeanTween.alphaCanvas(this._statusCanvasGroup, 0f, 0.15f);
		this.expand(false, instant, delegate
		{
			this.checkmark.SetActive(false);
			this.coinAmountText.gameObject.SetActive(false);
		});
	}

	private void expand(bool shouldExpand, bool instant, Action onComplete = null)
	{
		// Expanding targets a backing width of 319.6 and a swatch x of -107.3. Collapsing targets
		// 0 for both.
		float backingEndWidth = shouldExpand ? EXPANDED_BACKING_WIDTH : 0f;
		float colorEndPosX = shouldExpand ? EXPANDED_COLOR_POS_X : 0f;
		if (instant)
		{
			this._backingRect.sizeDelta = new Vector2(backingEndWidth, this._backingRect.sizeDelta.y);
			this.buttonImage.transform.localPosition = new Vector3(colorEndPosX, 0f, 0f);
			if (onComplete != null)
			{
				onComplete();
				return;
			}
		}
		else
		{
			// The width tween and the move tween both take 0.25 s, and onComplete runs when the
			// move finishes.
			LeanTween.ValueTo(base.gameObject, this._backingRect.sizeDelta.x, backingEndWidth, 0.25f, 0f).setOnUpdate(delegate(float value)
			{
				this._backingRect.sizeDelta = new Vector2(value, this._backingRect.sizeDelta.y);
			}).setEase(LeanTweenType.easeOutBack);
			LeanTween.MoveXToLocal(this.buttonImage.gameObject, colorEndPosX, 0.25f).setEase(LeanTweenType.easeOutBack).setOnComplete(onComplete);
		}
	}
}
