/*
 * Coin shop popup. open asks PopupManager for the COIN_SHOP popup, fills its purchase slots from
 * the coin IAP list and shows it, and close plays the hide animation before the base close.
 */
using com.absolute.data;
using com.absolute.system;
using System;
using System.Collections.Generic;
using UnityEngine;

public class CoinShop : Popup {
	[SerializeField]
	private List<PurchaseDisplayItem> _displayItems = new List<PurchaseDisplayItem>();

	public static void open()
	{
		PopupManager.instance.openPopup(PopupManager.PopupId.COIN_SHOP, (CoinShop popup) => {
			popup.init();
			popup.show();
		});
	}

	public override void close()
	{
		show(false, delegate ()
		{
			base.close();
		});
	}

	private void init()
	{
		List<IAPContext> iapsByType = MainGame.instance.getIapsByType(CurrencyContext.CurrencyType.COINS);
		for (int index = 0; index < _displayItems.Count; ++index)
        {
			// Slots past the number of coin IAPs are hidden: six slots with four IAPs hide the
			// last two.
			if (index < iapsByType.Count)
            {
				_displayItems[index].init(iapsByType[index]);
            }
			else
            {
				_displayItems[index].gameObject.SetActive(false);
            }
        }
	}
}
