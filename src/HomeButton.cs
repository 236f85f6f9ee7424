/*
 * Handles a click on the home button by restarting a short elastic bounce, playing a click sound
 * and opening the settings popup.
 */
using UnityEngine;

public class HomeButton : MonoBehaviour
{
    public void onClick()
    {
        LeanTween.StopByName("homebounce");
        transform.localScale = Vector3.one;
        LeanTween.ScaleFrom(gameObject, new Vector3(0.85f, 0.85f, 0.85f), 0.5f, 0.0f).setEase(LeanTweenType.easeOutElastic).setName("homebounce");
        SoundManager.instance.playSound(SoundManager.Sound.CLICK3);
        SettingsPopup.open();
    }
}
