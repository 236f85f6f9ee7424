/*
 * Shows a special-pattern count: init sets the label and plays an icon reveal, then fades the
 * label in 0.2 seconds later. The icon turns into view, pops in scale, and then pulses without
 * end. onInfoClick shows an info panel that hides itself after four seconds.
 */
using TMPro;
using UnityEngine;

public class SummaryPatternDisplay : SummaryDisplayItem
{
    [SerializeField] private GameObject patternIcon;
    [SerializeField] private GameObject infoPop;
    [SerializeField] private TMP_Text amountText;
    
    public override void init(int amount, float delay = 0f)
    {
        if (amountText != null)
        {
            amountText.text = $"{amount.ToString("n0")} {Utils.pluralize("Special Pattern", amount)}";
        }
        
        animatePatternIcon(delay);
        
        animateAmount(delay + 0.2f);
    }
    
    private void animateAmount(float delay = 0f)
    {
        if (amountText == null)
        {
            return;
        }
        
        LeanTween.FadeTo(amountText.gameObject, 1f, 0.5f, delay, true);
    }

    private void animatePatternIcon(float delay = 0f)
    {
        Utils.leanSetTimeout(delay, () =>
        {
            SoundManager.instance.playSound(SoundManager.Sound.LATE_BINGO);
        }, gameObject);
            
        // A Y angle of 270 degrees starts the icon edge-on, so rotating back to zero reads as a
        // turn into view.
        patternIcon.transform.localEulerAngles = new Vector3(0f, 270, 0f);
        
        LeanTween.RotateToLocal(patternIcon, new Vector3(0f, 0f, 0f), 0.5f, delay + 0.1f).setEase(LeanTweenType.linear);
        
        LeanTween.FadeTo(patternIcon, 1f, 0.25f, delay, true);
        
        LeanTween.ScaleFrom(patternIcon, Vector3.zero, 0.25f, delay).setEase(LeanTweenType.easeOutBack);
 
        // After the 0.25-second pop, starting at delay+0.5, the icon ping-pongs between its scale
        // and 1.15 times that scale, taking one second each way, and keeps looping.
        LeanTween.ScaleTo(patternIcon, Vector3.one * 1.15f, 1f, delay + 0.5f).setEase(LeanTweenType.easeInOutSine).setLoopPingPong();
    }
    
    public void onInfoClick()
    {
        SoundManager.instance.playSound(SoundManager.Sound.POP);
        
        infoPop.SetActive(true);
        
        LeanTween.FadeTo(infoPop, 1f, 0.5f, 0f, true);

        LeanTween.ScaleFrom(infoPop, new Vector3(2f, 0.5f, 1f), 0.5f, 0f).setEase(LeanTweenType.easeOutBack);

        // The fade-out is queued at 4 seconds and its completion deactivates the panel. This panel
        // stays one second longer than the coin and ticket panels.
        LeanTween.FadeTo(infoPop, 0f, 0.5f, 4f, true).setOnComplete(() => { infoPop.SetActive(false); });
    }
}
