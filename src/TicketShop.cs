/*
 * A popup listing ticket purchases. open asks PopupManager for the popup, fills it and then
 * animates it in, and close animates it out before the base close runs.
 */
using UnityEngine;
using System.Collections.Generic;
using com.absolute.data;
using com.absolute.system;

public class TicketShop : Popup {
    [SerializeField]
    private List<PurchaseDisplayItem> _displayItems = new List<PurchaseDisplayItem>();

    public static void open() {
        PopupManager.instance.openPopup<TicketShop>(PopupManager.PopupId.TICKET_SHOP, (popup) => {
            popup.init();
            popup.show(true, () => {});
        });
    }

    public override void close() {
        show(false, () => {
            base.close();
        });
    }

    private void init() {
        List<IAPContext> iaps = MainGame.instance.getIapsByType(CurrencyContext.CurrencyType.TICKETS);

        // Slots pair with ticket IAPs by index. Slots beyond the IAP count are hidden, and IAPs
        // beyond the slot count are not shown.
        for (int i = 0; i < _displayItems.Count; i++) {
            if (i < iaps.Count) {
                _displayItems[i].init(iaps[i]);
            } else {
                _displayItems[i].gameObject.SetActive(false);
            }
        }
    }
}
