/*
 * Popup that credits tickets and celebrates the gain. open adds the amount to the user's tickets
 * and saves before the popup shows, then fills the label and emits particles in the callback
 * passed to show; close hides the popup, then runs the caller's callback before the base close.
 */
using UnityEngine;
using TMPro;
using com.absolute.data;
using com.absolute.system;

public class TicketRewardPopup : Popup
{
    [SerializeField] TMP_Text                   _amountText;
    [SerializeField] ParticleSystem             _ticketPlosion;
    System.Action                               _onClose;

    public static void open(int amount, System.Action onClose = null){
        PopupManager.instance.openPopup<TicketRewardPopup>(PopupManager.PopupId.TICKET_REWARD, (popup) => {
            UserInfo.instance.Tickets += amount;
            UserInfo.instance.save(false);
            popup._onClose = onClose;
            popup.show(true, () =>
            {
                popup.init(amount);
            });
        });
    }

    void init(int amount){
        _amountText.text = string.Format("+{0}", amount.ToString("n0"));
        SoundManager.instance.playSound(SoundManager.Sound.SUCCESS_3);
        // Emits one particle per ticket, capped at 30; e.g. 500 tickets emit 30 and a negative
        // amount emits none.
        _ticketPlosion.Emit(Mathf.Clamp(amount, 0, 30));
    }

    public override void close(){
        SoundManager.instance.playSound(SoundManager.Sound.CLICK3);
        show(false, () => {
            if (_onClose != null) _onClose();
            base.close();
        });
    }
}
