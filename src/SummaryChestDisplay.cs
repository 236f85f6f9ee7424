/*
 * Shows a chest reward on a results summary: init writes the count label, then starts the chest
 * reveal at the given delay and fades the label in 0.2 seconds later. initEpicChest sets the epic
 * flag before calling init, so both the label wording and the sound switch to the epic variant.
 */
using TMPro;
using UnityEngine;

public class SummaryChestDisplay : SummaryDisplayItem
{
    [SerializeField] private GameObject backgroundRays;
    [SerializeField] private GameObject chest;
    [SerializeField] private CanvasGroup chestCanvasGroup;
    [SerializeField] private TMP_Text amountText;

    /// <summary>
    /// Once set, this stays true because nothing here resets it, so a reused instance keeps the
    /// epic wording and sound.
    /// </summary>
    private bool _isEpic;
    
    public override void init(int amount, float delay = 0f)
    {
        if (amountText != null)
        {
            if (_isEpic)
            {
                amountText.text = $"{amount.ToString("n0")} {Utils.pluralize("Epic Chest", amount)}";
            }
            else
            {
                amountText.text = $"{amount.ToString("n0")} {Utils.pluralize("Chest", amount)}";
            }
        }

        animateChest(delay);
        
        animateAmount(delay + 0.2f);
    }
    
    public override void initEpicChest(int amount, float delay = 0f)
    {
        _isEpic = true;
        init(amount, delay);
    }

    private void animateAmount(float delay = 0f)
    {
        if (amountText == null)
        {
            return;
        }
        
        LeanTween.FadeTo(amountText.gameObject, 1f, 0.5f, delay, true);
    }
    
    private void animateChest(float delay = 0f)
    {
        Utils.leanSetTimeout(delay, () =>
        {
            SoundManager.instance.playSound(_isEpic ? SoundManager.Sound.CHEST_EPIC : SoundManager.Sound.CHEST);
        }, gameObject);
        
        if (chest == null || backgroundRays == null)
        {
            return;
        }
        
        LeanTween.FadeTo(backgroundRays, 1f, 0.25f, delay, true);
        
        // Ease-out-back grows the chest from zero scale past full size before it settles back.
        LeanTween.ScaleFrom(chest, Vector3.zero , 0.5f, delay).setEase(LeanTweenType.easeOutBack);

        // Fades the chest's canvas group from 0 to 1 over 0.25 seconds, starting at the same delay
        // as the scale pop.
        LeanTween.ValueTo(gameObject, 0f, 1f, 0.25f, delay)
                          .setOnUpdate((value) => { chestCanvasGroup.alpha = value; });
    }
}
