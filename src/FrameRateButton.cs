/*
 * Button that toggles the player's frame-rate setting and shows the current frame rate on its
 * label. The label is set in Awake and refreshed whenever the settings context raises
 * SettingsChangedEvent, which Awake subscribes to and OnDestroy leaves. Picking the high frame
 * rate shows a battery notice, which is hidden again each time the object is enabled.
 */
using com.absolute;
using com.absolute.system;
using UnityEngine;

public class FrameRateButton : MonoBehaviour
{
    [SerializeField]
    private TMPro.TMP_Text _currentFPSText;

    [SerializeField]
    private Notif _batteryNotif;

    private bool _subscribedToEvents;

    void Awake()
    {
        subscribeToEvents(true);
        bindUI();
    }

    void OnDestroy()
    {
        subscribeToEvents(false);
    }

    void OnEnable()
    {
        _batteryNotif.hide();
    }

    private void subscribeToEvents(bool subscribe)
    {
        if (_subscribedToEvents == subscribe)
        {
            return;
        }

        _subscribedToEvents = subscribe;

        if (subscribe)
        {
            MainGame.instance.playerSettingsContext.SettingsChangedEvent += onSettingsChanged;
        }
        else
        {
            MainGame.instance.playerSettingsContext.SettingsChangedEvent -= onSettingsChanged;
        }
    }

    private void onSettingsChanged()
    {
        bindUI();
    }

    public void onClick()
    {
        SoundManager.instance.playSound(SoundManager.Sound.CLICK3);
        MainGame.instance.playerSettingsContext.toggleFPS();

        // Checked after the toggle, so the notice appears only when the new setting is the high
        // rate.
        if (MainGame.instance.playerSettingsContext.frameRate == PlayerSettingsContext.HIGH_FRAME_RATE)
        {
            _batteryNotif.show();
        }
    }

    private void bindUI()
    {
        _currentFPSText.text = MainGame.instance.playerSettingsContext.frameRate.ToString();
    }
} 
