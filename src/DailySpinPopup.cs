/*
 * Opens the daily spin popup through PopupManager and initialises the wheel only after the show
 * animation has finished. Closing plays the hide animation first. If neither the daily nor the
 * premium spin is still available, it then opens CollectSelectionPopup before the base close runs.
 */
using UnityEngine;
using com.absolute.data;
using com.absolute.system;
using TMPro;

public class DailySpinPopup : Popup
{
    [SerializeField]  DailySpinWheel _wheel;
    [SerializeField]
    Camera _canvasCamera;
    public Camera canvasCamera { get { return _canvasCamera; } }

    public static void open()
    {
        PopupManager.instance.openPopup<DailySpinPopup>(PopupManager.PopupId.DAILY_SPIN, (popup) =>
        {
            popup.show(true, () =>
            {
                popup._wheel.init();
            });
        });
    }

    public override void close()
    {
        show(false, () =>
        {
            if ((!UserInfo.instance.dailySpinAvailable && !UserInfo.instance.premiumSpinAvailable))
            {
                CollectSelectionPopup.open();
            }

            base.close();
        });
    }
}
