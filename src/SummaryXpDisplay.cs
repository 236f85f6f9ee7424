/*
 * Shows an XP gain: init writes the amount, then at the given delay plays the XP sound, the intro
 * clip and every starfield twinkle, and fades the label in 0.2 seconds later.
 */
using TMPro;
using UnityEngine;
using System.Collections.Generic;

public class SummaryXpDisplay : SummaryDisplayItem
{
    private const string XP_ANIM = "Results_XP_Intro";
    
    [SerializeField] private Animator _animator;
    [SerializeField] private TMP_Text amountText;
    [SerializeField] private List<RandomStartAnim> starfieldTwinkles = new List<RandomStartAnim>();
    
    public override void init(int amount, float delay = 0f)
    {
        if (amountText != null)
        {
            amountText.text = $"{amount.ToString("n0")} XP";
        }
        
        animateStar(delay);
     
        animateStarField(delay);
        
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

    private void animateStar(float delay = 0f)
    {
        Utils.leanSetTimeout(delay, () =>
        {
            SoundManager.instance.playSound(SoundManager.Sound.XP_GAIN);
        }, gameObject);
        
        // The sound is scheduled before this check, so it still plays when there is no animator.
        if (_animator == null)
        {
            return;
        }
        
        // The clip starts through a delayed timeout tied to this object, not right away, so it
        // starts at the same moment as the sound.
        Utils.leanSetTimeout(delay, () =>
        {
            _animator.Play(XP_ANIM);
        }, gameObject);
    }

    private void animateStarField(float delay = 0f)
    {
        // When there are no twinkles, no timeout is scheduled.
        if (starfieldTwinkles.Count < 1)
        {
            return;
        }

        Utils.leanSetTimeout(delay, () =>
        {
            for (int i = 0; i < starfieldTwinkles.Count; i++)
            {
                starfieldTwinkles[i].playRandom();
            }
        }, gameObject);
    }
}
