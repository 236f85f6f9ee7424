/*
 * A shop card that trades coins for an IAP's items after a confirmation dialog. When coins are
 * short it instead flips to a get-more face that leads to the coin shop. onClick hides the parent
 * popup, asks for confirmation, then reopens the popup, plays a particle burst, starts the trade
 * and keeps the popup locked open for two seconds. _animating blocks clicks during flips and
 * trades, and _getMoreActive marks the get-more face as showing.
 */
using System;
using UnityEngine;
using TMPro;
using com.absolute.system;
using com.absolute.data;

public class TradeDisplayItem : MonoBehaviour {
    [SerializeField]
    private Popup parentPopup;
    [SerializeField]
    private TMP_Text amountText;
    [SerializeField]
    private TMP_Text costText;
    [SerializeField]
    private GameObject getMorePanel;
    [SerializeField]
    private GameObject purchasePanel;
    [SerializeField]
    private GameObject backing;
    /// <summary>
    /// Not serialized: it holds the burst last used, either customPlosion or a prefab spawned under
    /// this card.
    /// </summary>
    private GameObject plosion;
    [SerializeField]
    private GameObject customPlosion;
    [SerializeField]
    private bool _closeParentOnTradeComplete;

    private IAPContext _iapContext;
    private bool _animating;
    private bool _getMoreActive;

    public void init(IAPContext context) {
        _iapContext = context;
        bindUI();
    }

    private void bindUI() {
        if (amountText != null) {
            // Shows the total of the IAP's own currency type; the same number sets the burst's
            // particle count.
            amountText.text = _iapContext.getTotalAmountByType(_iapContext.iaptype).ToString("n0");
        }

        if (costText != null) {
            costText.text = _iapContext.conversionCost.denomination.ToString("n0");
        }
    }

    public void onClick() {
        if (_animating) {
            return;
        }

        // A click on the get-more face goes to the coin shop, but only while the parent popup may
        // close. Otherwise the click falls through to the normal purchase checks.
        if (_getMoreActive && parentPopup.canClose) {
            SoundManager.instance.playSound(SoundManager.Sound.CLICK3);
            parentPopup.show(false, () => {
                parentPopup.close();

#pragma warning disable 618
                CoinShop.open();
#pragma warning restore 618
            });
            return;
        }

        // Only a cost strictly above the coin balance flips the card, so having exactly the cost
        // is enough.
        if (_iapContext.conversionCost.denomination > UserInfo.instance.Coins) {
            showGetMore();
            return;
        }

        parentPopup.show(false, () => {
            Error.showMessage("BUY " + _iapContext.currencies[0].type.ToString() + "?", "<b>Would you like to purchase <color=yellow>" + _iapContext.currencies[0].denomination.ToString("n0") + " " + _iapContext.currencies[0].type.ToString().ToLower() + "</color> for <color=yellow>" + _iapContext.conversionCost.denomination.ToString("n0") + " coins</color> ?<size=60></b></size>", "Yes", "No", (error) => {
                parentPopup.show(true, () => {
                    _animating = true;
                    // Locks the popup open so a close can't cut short the trade's burst and delay.
                    parentPopup.canClose = false;

                    // Removes the last burst, but keeps the custom one that every trade reuses.
                    if (plosion != null && plosion != customPlosion) {
                        Destroy(plosion);
                    }

                    if (customPlosion != null) {
                        plosion = customPlosion;
                    } else {
                        // With no custom burst, a prefab is spawned only for keys and powerups.
                        if (_iapContext.iaptype == CurrencyContext.CurrencyType.KEYS) {
                            plosion = Instantiate(Resources.Load("Plosions/Keyplosion"), gameObject.transform) as GameObject;
                        }

                        if (_iapContext.iaptype == CurrencyContext.CurrencyType.POWERUPS) {
                            plosion = Instantiate(Resources.Load("Plosions/Powerplosion"), gameObject.transform) as GameObject;
                        }
                    }

                    if (plosion != null) {
                        plosion.GetComponent<ParticleSystem>().Emit(_iapContext.getTotalAmountByType(_iapContext.iaptype));
                    }

                    // The trade starts after the burst. The two-second timeout below only restores
                    // clicks and closing, and it does not depend on the trade's outcome.
                    IAPManager.instance.initiateTrade(_iapContext);

                    Utils.leanSetTimeout(2, () => {
                        _animating = false;
                        parentPopup.canClose = true;

                        if (_closeParentOnTradeComplete == true) {
                            parentPopup.close();
                        }
                    });
                });
            }, (error) => {
                // this != null uses Unity's destroyed-object check, so a card or popup torn down
                // while the dialog was open is left alone.
                if (parentPopup != null && this != null) {
                    parentPopup.show(true);
                }
            });
        });
    }

    private void showGetMore() {
        _animating = true;
        SoundManager.instance.playSound(SoundManager.Sound.DISAPPOINT);
        // Four tweens run on one timeline. By 0.25 s the card turns edge-on and swaps to the
        // get-more panel, and by 0.5 s it turns back. At 4 s it turns edge-on again and swaps
        // back, lying flat by 4.5 s. Clicks are blocked during each flip, so the get-more face
        // accepts clicks only from 0.5 s to 4 s.
        LeanTween.RotateYTo(backing, 90f, 0.25f, 0f).setEase(LeanTweenType.linear).setOnComplete(() => {
            getMorePanel.SetActive(true);
            purchasePanel.SetActive(false);
        });
        LeanTween.RotateYTo(backing, 0f, 0.25f, 0.25f).setEase(LeanTweenType.linear).setOnComplete(() => {
            _animating = false;
            _getMoreActive = true;
        });
        LeanTween.RotateYTo(backing, 90f, 0.25f, 4f).setEase(LeanTweenType.linear).setOnStart(() => {
            _animating = true;
        }).setOnComplete(() => {
            getMorePanel.SetActive(false);
            purchasePanel.SetActive(true);
        });
        LeanTween.RotateYTo(backing, 0f, 0.25f, 4.25f).setEase(LeanTweenType.linear).setOnComplete(() => {
            _animating = false;
            _getMoreActive = false;
        });
    }
}
