/*
 * Popup shown when the player has no powerups. It plays the error sound, fills its trade item with
 * the first powerup purchase offer and then shows. Closing stops input and closes after the hide
 * animation.
 */
using com.absolute.data;
using com.absolute.system;
using TMPro;
using UnityEngine;

public class NoPowerupsPopup : com.absolute.system.Popup
{
    #region Bindings

    [SerializeField]
    private TradeDisplayItem _displayItem;

    #endregion

    #region Setup

    public static void open()
    {
        PopupManager.instance.openPopup<NoPowerupsPopup>(PopupManager.PopupId.NO_POWERUPS, popup => {
            SoundManager.instance.playSound(SoundManager.Sound.ERROR);
            popup.init();
            popup.show();
        });
    }

    private void init()
    {
        // Takes element 0 of the powerup purchase list, so that list needs at least one entry.
        _displayItem.init(MainGame.instance.getIapsByType(CurrencyContext.CurrencyType.POWERUPS)[0]);
    }

    public override void close()
    {
        // Input is turned off at once so the popup cannot be clicked again while its hide
        // animation runs.
        _canvasGroup.interactable = false;
        show(false, () => base.close());
    }
    #endregion
}
