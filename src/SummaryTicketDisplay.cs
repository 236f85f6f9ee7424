/*
 * Shows a ticket reward. Only the overload with details has behavior. At the delay it starts every
 * falling-ticket animation, spins and pops the ticket icon with its sound, and fades the label in
 * 0.2 seconds later. onInfoClick shows an info panel that fades out and deactivates after three
 * seconds.
 */
using System.Collections.Generic;
using TMPro;
using UnityEngine;

public class SummaryTicketDisplay : SummaryDisplayItem
{
    [SerializeField] private GameObject ticketIcon;
    [SerializeField] private GameObject infoPop;
    [SerializeField] private TMP_Text amountText;
    [SerializeField] private TMP_Text totalsText;
    [SerializeField] private List<RandomStartAnim> ticketAnims = new List<RandomStartAnim>();
    
    /// <summary>
    /// This overload is empty, so only the overload that takes details fills in and animates this
    /// display.
    /// </summary>
    public override void init(int amount, float delay = 0f) { }
    
    public override void init(int amount, string details, float delay = 0f)
    {
        if (amountText != null)
        {
            amountText.text = $"{amount.ToString("n0")} {Utils.pluralize("Ticket", amount)}";
        }
        
        if (totalsText != null)
        {
            totalsText.text = details;
        }
        
        startTicketFall(delay);
        
        animateTicketIcon(delay);
        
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

    private void animateTicketIcon(float delay = 0f)
    {
        Utils.leanSetTimeout(delay, () =>
        {
            SoundManager.instance.playSound(SoundManager.Sound.POWERUP_TICKET);
        }, gameObject);
            
        // An X angle of 90 degrees starts the icon edge-on. It then rotates flat while fading and
        // scaling in over the same quarter second.
        ticketIcon.transform.localEulerAngles = new Vector3(90, 0f, 0f);
        
        LeanTween.RotateToLocal(ticketIcon, new Vector3(0f, 0f, 0f), 0.25f, delay).setEase(LeanTweenType.linear);
        
        LeanTween.FadeTo(ticketIcon, 1f, 0.25f, delay, true);
        
        LeanTween.ScaleFrom(ticketIcon, Vector3.zero, 0.25f, delay).setEase(LeanTweenType.easeOutBack);
    }

    private void startTicketFall(float delay = 0f)
    {
        Utils.leanSetTimeout(delay, () =>
        {
            // All falling-ticket animations start together once the delay has passed.
            for (int i = 0; i < ticketAnims.Count; i++)
            {
                ticketAnims[i].playRandom();
            }
        }, gameObject);
    }

    public void onInfoClick()
    {
        SoundManager.instance.playSound(SoundManager.Sound.POP);
        
        infoPop.SetActive(true);
        
        LeanTween.FadeTo(infoPop, 1f, 0.5f, 0f, true);

        LeanTween.ScaleFrom(infoPop, new Vector3(2f, 0.5f, 1f), 0.5f, 0f).setEase(LeanTweenType.easeOutBack);

        // Queued at 3 seconds, this fade-out runs after the half-second fade-in, and its
        // completion hides the panel.
        LeanTween.FadeTo(infoPop, 0f, 0.5f, 3f, true).setOnComplete(() => { infoPop.SetActive(false); });
    }
}
