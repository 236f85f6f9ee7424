/*
 * Shows a coin reward. Only the overload that takes details does any work. It sets the amount and
 * details text, then stages three animations: the coin drop at the delay, the coin flip 0.5
 * seconds later, and the label fade and twinkle 0.7 seconds later. onInfoClick pops an info panel
 * that fades out and deactivates after three seconds.
 */
using TMPro;
using UnityEngine;
using System.Collections.Generic;

public class SummaryCoinDisplay : SummaryDisplayItem
{
    private const string TWINKLE_ANIM = "Results_Coin_Twinkles";

    [SerializeField] private GameObject coinIcon;
    [SerializeField] private GameObject infoPop;
    [SerializeField] private TMP_Text amountText;
    [SerializeField] private TMP_Text totalsText;
    [SerializeField] private List<GameObject> dropCoins = new List<GameObject>();
    [SerializeField] private Animator twinkleAnimator;
    [SerializeField] private CanvasGroup chipsGlowCanvasGroup;
    
    /// <summary>
    /// This overload is empty, so callers must use the overload with details to get any text or
    /// animation.
    /// </summary>
    public override void init(int amount, float delay = 0f) { }
    
    public override void init(int amount, string details, float delay = 0f)
    {
        if (amountText != null)
        {
            amountText.text = $"{amount} {Utils.pluralize("coin", amount)}";
        }

        if (totalsText != null)
        {
            totalsText.text = details;
        }
        
        animateCoinDrop(delay);

        animateCoinFlip(delay + 0.5f);
        
        animateAmount(delay + 0.7f);
    }

    private void animateAmount(float delay = 0f)
    {
        if (amountText == null)
        {
            return;
        }
        
        LeanTween.FadeTo(amountText.gameObject, 1f, 0.5f, delay, true);

        Utils.leanSetTimeout(delay, () =>
        {
            // Play the twinkle animation for the chips
            if (twinkleAnimator != null)
            {
                twinkleAnimator.Play(TWINKLE_ANIM);
            }
        }, gameObject);
    }

    private void animateCoinFlip(float delay = 0f)
    {
        if (coinIcon == null)
        {
            return;
        }
        
        Utils.leanSetTimeout(delay, () =>
        {
            SoundManager.instance.playSound(SoundManager.Sound.POWERUP_FREE_DAUB);
        }, gameObject);
        
        // The icon starts at zero scale, so the first ScaleTo grows it out of nothing.
        coinIcon.transform.localScale = Vector3.zero;
        
        // Two quarter-second rotations back to back make a full turn on Y: 0 to -180 at the delay,
        // then to -360 at delay+0.25. Over the same two windows the scale goes up to 1.5 and back
        // down to 1.
        LeanTween.RotateToLocal(coinIcon, new Vector3(0f, -180, 0f), 0.25f, delay).setEase(LeanTweenType.linear);

        LeanTween.RotateToLocal(coinIcon, new Vector3(0f, -360, 0f), 0.25f, delay + 0.25f).setEase(LeanTweenType.linear);
        
        LeanTween.ScaleTo(coinIcon, Vector3.one * 1.5f, 0.25f, delay).setEase(LeanTweenType.easeOutQuad);

        LeanTween.ScaleTo(coinIcon, Vector3.one, 0.25f, delay + 0.25f).setEase(LeanTweenType.easeOutQuad);
    }

    private void animateCoinDrop(float delay = 0f)
    {
        Utils.leanSetTimeout(delay, () =>
        {
            SoundManager.instance.playSound(SoundManager.Sound.COIN_GAIN);
        }, gameObject);

        // The sound is scheduled before this check, so it plays even when there are no drop coins.
        if (dropCoins.Count < 1)
        {
            return;
        }

        Vector3 up = new Vector3(0f, 200f, 0f);
        for (int i = 0; i < dropCoins.Count; i++)
        {
            // Each coin falls with a bounce from 200 units above where it rests, and each index
            // starts 0.02 seconds later. With a delay of 0, the fifth coin (i = 4) starts at 0.08
            // seconds.
            LeanTween.MoveFromLocal(dropCoins[i], dropCoins[i].transform.localPosition + up, 0.5f, delay + (i * 0.02f))
                              .setEase(LeanTweenType.easeOutBounce);
            LeanTween.FadeTo(dropCoins[i], 1f, 0.25f, delay + (i * 0.02f), false);
        }

        // The chip glow fades in over one second, starting one second after the drop begins.
        LeanTween.ValueTo(gameObject, 0f, 1f, 1f, delay + 1f)
                          .setOnUpdate((value) => { chipsGlowCanvasGroup.alpha = value; });
    }
    
    public void onInfoClick()
    {
        SoundManager.instance.playSound(SoundManager.Sound.POP);
        
        infoPop.SetActive(true);
        
        LeanTween.FadeTo(infoPop, 1f, 0.5f, 0f, true);

        LeanTween.ScaleFrom(infoPop, new Vector3(2f, 0.5f, 1f), 0.5f, 0f).setEase(LeanTweenType.easeOutBack);

        // Queued at a 3 second delay, this fade-out runs after the fade-in and stretch, and its
        // completion deactivates the panel.
        LeanTween.FadeTo(infoPop, 0f, 0.5f, 3f, true).setOnComplete(() => { infoPop.SetActive(false); });
    }
}
