/*
 * Shows what an awardometer chest gave and waits for the player to acknowledge it. init stores the
 * reward type and the thanks callback, turns on only the visual for that type, sets the text,
 * plays a gain sound and fades the panel in from transparent. onThanksClick works only while the
 * panel is active: it plays a click, hides the panel and runs the stored callback once. init must
 * be called before each showing, because onThanksClick clears the callback after using it.
 */
using System;
using TMPro;
using UnityEngine;
using com.absolute.system;

/// <summary>
/// The awardometer's reward panel inside the achievements popup (not a PopupManager popup). It
/// shows what the chest gave; onThanksClick hides it and lets the popup go on. Showing means its
/// GameObject is active.
/// </summary>
public class AwardometerRewardPanel : MonoBehaviour
{
    [SerializeField]
    private CanvasGroup _canvasGroup;
    [SerializeField]
    private TMP_Text _rewardText;
    [SerializeField]
    private AsyncAvatarImage _avatarImage;
    [SerializeField]
    private AsyncDaubberImage _daubImage;
    [SerializeField]
    private GameObject _coinsAndTicketsIcon;

    private Awardometer.AwardometerReward _rewardType;
    private Action _onThanks;

    public Awardometer.AwardometerReward rewardType { get { return _rewardType; } }

    /// <summary>
    /// contentId is the avatar or daub given, -1 for coins and tickets.
    /// </summary>
    public void init(Awardometer.AwardometerReward rewardType, int contentId, Action onThanks)
    {
        _rewardType = rewardType;
        _onThanks = onThanks;

        var settings = MainGame.instance.settingsContext;
        // Exactly one of the three visuals is left active for a known reward type; any other enum
        // value hides all three and, with no default case below, keeps the previous text.
        _avatarImage.gameObject.SetActive(rewardType == Awardometer.AwardometerReward.AVATAR);
        _daubImage.gameObject.SetActive(rewardType == Awardometer.AwardometerReward.DAUB);
        _coinsAndTicketsIcon.SetActive(rewardType == Awardometer.AwardometerReward.COINS_AND_TICKETS);

        switch (rewardType) {
            case Awardometer.AwardometerReward.AVATAR:
                _avatarImage.Execute(contentId);
                _rewardText.text = "<color=yellow>New avatar!</color>";
                break;
            case Awardometer.AwardometerReward.DAUB:
                _daubImage.Execute(contentId);
                _rewardText.text = "<color=yellow>New daub!</color>";
                break;
            case Awardometer.AwardometerReward.COINS_AND_TICKETS:
                // n0 adds group separators and drops decimals, so 25000 becomes 25,000 under an
                // English culture; the word after each amount comes from Utils.pluralize with that
                // count.
                _rewardText.text = string.Format("+{0} {1}\n+{2} {3}", settings.coinsPerAwardometer.ToString("n0"), Utils.pluralize("Coin", settings.coinsPerAwardometer),
                    settings.ticketsPerAwardometer.ToString("n0"), Utils.pluralize("Ticket", settings.ticketsPerAwardometer));
                break;
        }

        SoundManager.instance.playSound(rewardType == Awardometer.AwardometerReward.COINS_AND_TICKETS ? SoundManager.Sound.GAIN_SOMETHING : SoundManager.Sound.GAIN_AVATAR);

        // The panel is activated before the tween so the fade plays on a visible object; alpha is
        // reset to 0 each time so a panel shown again fades in from transparent instead of
        // starting at full alpha.
        gameObject.SetActive(true);
        _canvasGroup.alpha = 0f;
        LeanTween.alphaCanvas(_canvasGroup, 1f, 0.25f);
    }

    public void onThanksClick()
    {
        // A click while hidden does nothing, so the callback cannot run twice for one showing.
        if (!gameObject.activeSelf) {
            return;
        }

        SoundManager.instance.playSound(SoundManager.Sound.CLICK3);
        gameObject.SetActive(false);

        // The callback is taken and cleared before it is called, so it runs at most once per init
        // even if it calls init again and stores a new one.
        Action onThanks = _onThanks;
        _onThanks = null;
        if (onThanks != null) {
            onThanks();
        }
    }
}
