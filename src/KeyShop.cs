/*
 * A popup listing the key offers. open fills one display item per key IAP from MainGame, hides
 * leftover items, animates in, and then reveals the key counter. close, if allowed, hides the
 * counter and animates out, calling base close only when the animation finishes.
 */
using System.Collections.Generic;
using com.absolute.data;
using com.absolute.system;
using UnityEngine;

public class KeyShop : Popup
{
	[SerializeField] List<TradeDisplayItem> _displayItems = new List<TradeDisplayItem> ();
	[SerializeField] GameObject keyDisplay;

    public static void open()
    {
        PopupManager.instance.openPopup<KeyShop>(PopupManager.PopupId.KEY_SHOP, (popup) =>
        {
            popup.init();

            popup.show(true, () =>
            {
                if (popup.keyDisplay != null)
                {
                    popup.keyDisplay.SetActive(true);
                }
            });
        });
    }

    public override void close()
    {
        if (!this.canClose)
            return;

        if (keyDisplay != null)
        {
            keyDisplay.SetActive(false);
        }

        show(false, () =>
        {
            base.close();
        });
    }

    void init()
    {
        List<IAPContext> iaps = MainGame.instance.getIapsByType(CurrencyContext.CurrencyType.KEYS);
        
        // Items are matched to offers by index; offers beyond the item count are not shown.
        for(int i = 0; i < _displayItems.Count; i++)
        {
            if (i < iaps.Count)
            {
                _displayItems [i].init (iaps[i]);
            }
            else
            {
                _displayItems [i].gameObject.SetActive (false);
            }
        }
    }
}
