/*
 * Popup that shows a message and grants coins and tickets. open stores the values on the popup
 * instance given by the popup manager and calls init. init fills the text and adds the amounts to
 * the player's balance. Each reward row appears only when its amount is positive.
 */
using TMPro;
using UnityEngine;

public class MessageNotifPopup : com.absolute.system.Popup
{
    #region Bindings

    [SerializeField]
    private GameObject coinAttachment;

    [SerializeField]
    private GameObject powerupAttachment;

    [SerializeField]
    private GameObject unlockAttachment;

    [SerializeField]
    private GameObject ticketAttachment;

    [SerializeField]
    private TMP_Text messageText;

    [SerializeField]
    private TMP_Text coinText;

    [SerializeField]
    private TMP_Text powerupText;

    [SerializeField]
    private TMP_Text unlockText;

    [SerializeField]
    private TMP_Text ticketText;

    #endregion
    
    #region Variables

    private string _message;

    private int _coins;
    
    private int _tickets;
    
    #endregion
    
    /// <summary>
    /// The values are copied onto the popup before init, because init reads them from the instance
    /// fields.
    /// </summary>
    public static void open(string message_, int coins_, int tickets_)
    {
        com.absolute.system.PopupManager.instance.openPopup<MessageNotifPopup>(com.absolute.system.PopupManager.PopupId.MESSAGE_NOTIF, popup =>
        {
            popup._message = message_;
            popup._coins = coins_;
            popup._tickets = tickets_;
            popup.init();
        });
    }
    
    private void init()
    {
        messageText.text = _message;

        // A zero or negative amount changes neither the balance nor the visible rows.
        if (_coins > 0)
        {
            // Amounts of five or more digits (over 9999) get a smaller font so they fit.
            if (_coins > 9999)
            {
                coinText.fontSize = 55;
            }
            // The balance is credited when the popup is initialised, not when it is closed.
            com.absolute.data.UserInfo.instance.Coins += _coins;
            coinText.text = _coins.ToString();
            coinAttachment.SetActive(true);
        }

        if (_tickets > 0)
        {
            com.absolute.data.UserInfo.instance.Tickets += _tickets;
            ticketText.text = _tickets.ToString();
            ticketAttachment.SetActive(true);
        }
        
        show();
    }

    /// <summary>
    /// Plays the hide animation first and calls the base close only after it completes.
    /// </summary>
    public override void close()
    {
        show(false, () => base.close());
    }
}
