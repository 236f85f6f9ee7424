/*
 * Popup shown when the player has no tickets; its buy button closes it and opens the ticket shop.
 */
using TMPro;
using UnityEngine;

public class NoTicketsPopup : com.absolute.system.Popup
{
    #region Setup

    public static void open()
    {
        com.absolute.system.PopupManager.instance.openPopup<NoTicketsPopup>(com.absolute.system.PopupManager.PopupId.NO_TICKETS, popup => {
            popup.show();
        });
    }

    public override void close()
    {
        show(false, () => base.close());
    }

    /// <summary>
    /// Starts this popup's close and then opens the ticket shop.
    /// </summary>
    public void buyNowClicked()
    {
        close();
        TicketShop.open();
    }
    #endregion
}
