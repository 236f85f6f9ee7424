/*
 * Opens and closes the powerup shop popup. open asks the popup manager for the popup, fills its
 * trade slots from the powerup IAP list, and shows the powerup display only after the show
 * animation finishes. close hides that display first, then animates the popup out before the base
 * close runs.
 */
using System.Collections.Generic;
using UnityEngine;

using com.absolute.system;

public class PowerupShop : Popup
{
    [SerializeField]
    private GameObject powerupDisplay;

    [SerializeField]
    List<TradeDisplayItem> _displayItems = new List<TradeDisplayItem> ();

    public static void open ()
    {
        PopupManager.instance.openPopup<PowerupShop> (PopupManager.PopupId.POWERUP_SHOP, (popup) => {
            popup.init ();
            popup.show (true, () => {
                if (popup.powerupDisplay != null)
                {
                    popup.powerupDisplay.SetActive (true);
                }
            });
        });
    }

    public override void close ()
    {
        if (!canClose)
        {
            return;
        }

        if (powerupDisplay != null)
        {
            powerupDisplay.SetActive (false);
        }

        show (false, delegate {
            base.close ();
        });
    }

    private void init ()
    {
        List<IAPContext> powerups = MainGame.instance.getIapsByType (CurrencyContext.CurrencyType.POWERUPS);
        // Slots and powerups are paired by index. With 4 slots and 3 powerups, slot 3 is hidden;
        // powerups past the slot count get no slot.
        for (int i = 0; i < _displayItems.Count; i++)
        {
            if (i < powerups.Count)
            {
                _displayItems [i].init (powerups [i]);
            } else
            {
                _displayItems [i].gameObject.SetActive (false);
            }
        }
    }

    public void onPowerupHelpClick ()
    {
        PowerupHelpPopup.open (true);
    }
}
