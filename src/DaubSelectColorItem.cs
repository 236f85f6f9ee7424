/*
 * Drives one daub-color button in the color picker popup, with locked and unlocked colors behaving
 * differently. init records whether this color is the user's current one, hooks into UserInfo and
 * popup events, and binds the UI. A locked color always sits in its expanded layout with its price
 * shown. It can be previewed by press-and-hold, and clicking it offers a purchase. An unlocked
 * color expands with a checkmark when selected and collapses otherwise, and clicking it selects or
 * previews it. Popup and UserInfo events re-run bindUI or animateSelection, and the popup's close
 * event detaches every handler.
 */
using System;
using System.Collections.Generic;
using com.absolute.data;
using com.absolute.system;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class DaubSelectColorItem : MonoBehaviour, IPointerDownHandler, IPointerUpHandler {
    /// <summary>
    /// Backing width and swatch x position for the expanded layout; expand uses 0 for both when
    /// collapsing.
    /// </summary>
    private const float EXPANDED_BACKING_WIDTH = 319.6f;
    private const float EXPANDED_COLOR_POS_X = -107.3f;

    [SerializeField] private GameObject checkmark;

    [SerializeField] private RectTransform _backingRect;

    [SerializeField] private CanvasGroup _statusCanvasGroup;

    [SerializeField] private Image buttonImage;

    [SerializeField] private TMPro.TMP_Text coinAmountText;

    [SerializeField] private DaubContext.Color color;

    private DaubSelectPopup _daubSelectPopup;
    /// <summary>
    /// Built per color in init so StopByName cancels only this item's scale tween and leaves
    /// sibling items' tweens alone.
    /// </summary>
    private string _scaleTweenName;
    /// <summary>
    /// Set when a preview event names this color; the next click then only clears it and does
    /// nothing else.
    /// </summary>
    private bool _previewing;
    /// <summary>
    /// Tracks the current hookup so repeated subscribe or unsubscribe calls never add or remove the
    /// handlers twice.
    /// </summary>
    private bool _subscribedToEvents;

    private bool _selected;

    /// <summary>
    /// Read live on every access, so it turns false as soon as a purchase adds this color to the
    /// unlocked set.
    /// </summary>
    private bool locked {
        get { return !UserInfo.instance.Collections.UnlockedDaubColors.Contains(color); }
    }

    /// <summary>
    /// The settings cost array is indexed by the color enum's int value.
    /// </summary>
    public int coinCost {
        get { return MainGame.instance.settingsContext.daubColorCosts[(int) color]; }
    }

    public void init(DaubSelectPopup popup_) {
        _scaleTweenName = $"ScaleColor{color}";

        _daubSelectPopup = popup_;
        // Selection starts from the saved daub color; later changes arrive through the popup's
        // ColorSelectedEvent.
        _selected = color == UserInfo.instance.DaubColor;

        subscribeToEvents(true);
        bindUI();
    }

    private void bindUI() {
        // Unity's overloaded == treats a destroyed component as null, so a late event after
        // destruction returns here instead of touching dead UI.
        if (this == null) {
            return;
        }

        if (locked) {
            // Affordability styling: with a cost of 500 and 300 coins the price turns red and the
            // status fades to 0.7 alpha; with 500 or more coins it stays white at full alpha.
            if (coinCost > UserInfo.instance.Coins) {
                coinAmountText.color = Color.red;
                _statusCanvasGroup.alpha = 0.7f;
            } else {
                coinAmountText.color = Color.white;
                _statusCanvasGroup.alpha = 1;
            }

            coinAmountText.text = coinCost.ToString("n0");

            // Locked colors snap straight to the expanded layout, showing the price instead of the
            // checkmark.
            expand(true, true, () => {
                checkmark.SetActive(false);
                coinAmountText.gameObject.SetActive(true);
            });
        } else {
            // Unlocked colors snap, without animation, to their selected or collapsed state.
            animateSelection(true);
        }
    }

    private void subscribeToEvents(bool subscribe) {
        if (_subscribedToEvents == subscribe) {
            return;
        }

        _subscribedToEvents = subscribe;

        if (subscribe) {
            UserInfo.instance.UserInfoUpdatedEvent += onUserInfoUpdated;

            // Popup events are only hooked when a popup is set; init assigns it before
            // subscribing.
            if (_daubSelectPopup != null) {
                _daubSelectPopup.ColorSelectedEvent += onColorSelected;
                _daubSelectPopup.CloseEvent += onParentClose;
                _daubSelectPopup.ColorPreviewEvent += onColorPreview;
            }
        } else {
            UserInfo.instance.UserInfoUpdatedEvent -= onUserInfoUpdated;

            if (_daubSelectPopup != null) {
                _daubSelectPopup.ColorSelectedEvent -= onColorSelected;
                _daubSelectPopup.CloseEvent -= onParentClose;
                _daubSelectPopup.ColorPreviewEvent -= onColorPreview;
            }
        }
    }

    private void onUserInfoUpdated(UserInfo.UserInfoData data) {
        // Ignores events that arrive after the popup closed and handlers were detached.
        if (!_subscribedToEvents) {
            return;
        }

        // Only full or coin updates rebind, since coins decide the price color and a purchase
        // changes the lock state.
        switch (data) {
            case UserInfo.UserInfoData.ALL:
            case UserInfo.UserInfoData.COINS:
                bindUI();
                break;
        }
    }

    private void onColorSelected(DaubContext.Color selectedColor) {
        // Locked items keep their price layout whatever color gets selected.
        if (locked) {
            return;
        }

        _selected = color == selectedColor;
        animateSelection();
    }

    private void onColorPreview(DaubContext.Color previewColor) {
        // Every item, matching or not, eases back to full scale, which undoes the 0.75 shrink from
        // a press.
        _previewing = previewColor == color;

        LeanTween.StopByName(_scaleTweenName);
        LeanTween.ScaleTo(gameObject, Vector3.one, 0.75f).setEase(LeanTweenType.easeOutElastic)
            .setName(_scaleTweenName);
    }

    private void onParentClose() {
        // Detaches from the UserInfo singleton as well, so it stops calling into this item once
        // the popup is gone.
        subscribeToEvents(false);
    }

    public void OnPointerDown(PointerEventData eventData) {
        // Press-and-hold preview only applies to locked colors.
        if (!locked) {
            return;
        }

        LeanTween.StopByName(_scaleTweenName);
        LeanTween.ScaleTo(gameObject, Vector3.one * 0.75f, 0.25f).setEase(LeanTweenType.easeOutQuad)
            .setName(_scaleTweenName);

        // Hands the held color to the popup, which handles the preview.
        _daubSelectPopup.onColorHoldStart(color);
    }

    public void OnPointerUp(PointerEventData eventData) {
        if (!locked) {
            return;
        }

        LeanTween.StopByName(_scaleTweenName);
        LeanTween.ScaleTo(gameObject, Vector3.one, 0.75f).setEase(LeanTweenType.easeOutElastic)
            .setName(_scaleTweenName);

        _daubSelectPopup.onColorHoldEnd();
    }

    public void onClick() {
        // The order matters: a click right after a preview is used up by clearing the flag, before
        // any select, preview or buy logic runs.
        if (_previewing) {
            _previewing = false;
        } else if (_selected) {
            // Clicking the color that is already selected asks the popup to preview it.
            _daubSelectPopup.previewColor(color);
        } else if (locked) {
            // Not enough coins shows the low-coins notice and skips the purchase dialog.
            if (UserInfo.instance.Coins < coinCost) {
                UserInfo.instance.notifyLowCoins(
                    "You need more Coins to get this color :(\n<size=+20><color=#FFEB04>GET MORE!</size></color>");
                return;
            }

            Error.showMessage("Buy Color",
                string.Format(
                    "<b>Would you like to purchase this daub color for <color=yellow>{0} coins</color> ?<size=60></b>\n\n<color=#00F4FFFF>(You can <color=yellow>preview a color</color> before buying it by <color=yellow>PRESSING & HOLdING</color> down on them!)</color></size>",
                    coinCost.ToString("n0")),
                "Yes",
                "No",
                error => {
                    // Purchase path: deduct the cost, unlock and equip the color, save, reopen the
                    // popup, then log the purchase to analytics.
                    UserInfo.instance.Coins -= coinCost;
                    UserInfo.instance.Collections.UnlockedDaubColors.Add(color);
                    UserInfo.instance.DaubColor = color;
                    UserInfo.instance.save(false);

                    DaubSelectPopup.open(true);

                    //now send the color purchased event
                    var colorPurchased = new Dictionary<string, string>();
                    // Analytics parameters are the color's enum name and the first-session flag as
                    // strings.
                    colorPurchased.Add("ColorPurchased", color.ToString());
                    colorPurchased.Add("FirstSession", UserInfo.instance.firstSession.ToString());
                    AnalyticsManager.instance.LogEvent("DaubColorPurchased", colorPurchased);
                }, error => { DaubSelectPopup.open(true); },
                true);
        } else {
            // An unlocked color that isn't selected is chosen through the popup, which raises the
            // selection event for every item.
            _daubSelectPopup.selectColor(color, true);
        }
    }

    private void animateSelection(bool instant = false) {
        // Returns early when the checkmark reference is missing, since every later step uses it.
        if (checkmark == null) {
            return;
        }

        // Resets the scale so an interrupted checkmark pop doesn't leave it part-scaled.
        checkmark.transform.localScale = Vector3.one;

        if (_selected) {
            expand(true, instant, () => {
                _statusCanvasGroup.alpha = 1;
                checkmark.SetActive(true);

                // The checkmark tween is named per color, so restarting it only stops this item's
                // earlier pop.
                LeanTween.StopByName("daubSelect" + (int) color);
                // ScaleFrom runs from zero up to the scale set above, 1, over one second with an
                // elastic ease.
                LeanTween.ScaleFrom(checkmark, new Vector3(0, 0, 0), 1)
                    .setEase(LeanTweenType.easeOutElastic).setName("daubSelect" + (int) color);

                coinAmountText.gameObject.SetActive(false);
            });
        } else {
            // The status fade-out runs alongside the collapse tween rather than after it.
            LeanTween.alphaCanvas(_statusCanvasGroup, 0, 0.15f);
            expand(false, instant, () => {
                checkmark.SetActive(false);
                coinAmountText.gameObject.SetActive(false);
            });
        }
    }

    private void expand(bool shouldExpand, bool instant, Action onComplete = null) {
        var backingEndWidth = shouldExpand ? EXPANDED_BACKING_WIDTH : 0;
        var colorEndPosX = shouldExpand ? EXPANDED_COLOR_POS_X : 0f;

        // The instant path sets the final values and calls onComplete synchronously, before expand
        // returns.
        if (instant) {
            //Setting
            _backingRect.sizeDelta = new Vector2(backingEndWidth, _backingRect.sizeDelta.y);
            buttonImage.transform.localPosition = new Vector3(colorEndPosX, 0, 0);

            if (onComplete != null) {
                onComplete();
            }
        } else {
            // Width tweens from its current value, so a reversed expand continues smoothly;
            // onComplete is attached only to the move tween, and both tweens last 0.25 s.
            LeanTween.ValueTo(gameObject, _backingRect.sizeDelta.x, backingEndWidth, 0.25f)
                .setOnUpdate(value => { _backingRect.sizeDelta = new Vector2(value, _backingRect.sizeDelta.y); })
                .setEase(LeanTweenType.easeOutBack);
            LeanTween.MoveXToLocal(buttonImage.gameObject, colorEndPosX, 0.25f).setEase(LeanTweenType.easeOutBack)
                .setOnComplete(onComplete);
        }
    }
}
