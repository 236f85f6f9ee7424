using System;
using UnityEngine;
using UnityEngine.UI;
using com.absolute.data;
using com.absolute.system;

/// <summary>
/// The achievement meter and its chest on the daily tab of the achievements popup. Turned-in
/// dailies add points; every 10 points open the chest for an avatar, a daub or coins and tickets.
/// The points and collects are kept by AchievementManager.
/// </summary>
public class Awardometer : MonoBehaviour
{
    /// <summary>
    /// Same order as SettingsContext.awardometerOdds.
    /// </summary>
    public enum AwardometerReward
    {
        AVATAR,
        DAUB,
        COINS_AND_TICKETS
    }

    [SerializeField]
    private Image _meterImage;
    [SerializeField]
    private Chest _chest;
    [SerializeField]
    private AwardometerRewardPanel _rewardPopup;

    private bool _animating;

    public bool animating { get { return _animating; } }
    public AwardometerRewardPanel rewardPopup { get { return _rewardPopup; } }

    public void init()
    {
        _animating = false;
        _rewardPopup.gameObject.SetActive(false);
        _chest.switchType(Chest.ChestType.NORMAL, true);
        bindUI(true);
    }

    /// <summary>
    /// Runs after the popup hides.
    /// </summary>
    public void reset()
    {
        LeanTween.StopByName("awardometerFill");
        _animating = false;
        _rewardPopup.gameObject.SetActive(false);
    }

    /// <summary>
    /// The points are added and saved at once, because the caller reads canCollectAwardometer on
    /// the next line; only the meter animates.
    /// </summary>
    public void incrementAwardometer(int points)
    {
        AchievementManager.instance.context.totalAwardometerPoints += points;
        save();
        bindUI(false);
    }

    /// <summary>
    /// Opens the chest, rolls and grants the reward (plus the boost of the day's first collect),
    /// books the collect and shows the reward panel. onComplete runs when the panel is thanked away.
    /// </summary>
    public void openChest(Action onComplete)
    {
        _animating = true;
        _chest.switchState(Chest.ChestState.OPEN);
        SoundManager.instance.playSound(SoundManager.Sound.CHEST);

        Utils.leanSetTimeout(1f, () => {
            var settings = MainGame.instance.settingsContext;
            var reward = (AwardometerReward)Utils.weightedRandom(settings.awardometerOdds);
            int contentId = -1;

            if (reward == AwardometerReward.AVATAR) {
                contentId = AvatarContext.randomLockedAvatarByObtainMethod(ObtainMethod.AWARD_O_METER);
                if (contentId != -1) {
                    UserInfo.instance.gainAvatar(contentId);
                } else {
                    reward = AwardometerReward.COINS_AND_TICKETS;
                }
            } else if (reward == AwardometerReward.DAUB) {
                contentId = DaubContext.randomLockedDaubByObtainMethod(ObtainMethod.AWARD_O_METER);
                if (contentId != -1) {
                    UserInfo.instance.gainDaub(contentId);
                } else {
                    reward = AwardometerReward.COINS_AND_TICKETS;
                }
            }

            if (reward == AwardometerReward.COINS_AND_TICKETS) {
                UserInfo.instance.Coins += settings.coinsPerAwardometer;
                UserInfo.instance.Tickets += settings.ticketsPerAwardometer;
            }

            // The day's first collect also gives boost minutes; read before awardometerRewarded
            // stamps the day.
            if (AchievementManager.instance.awardometerBonusAvailable && settings.awardometerBonusBoostTime > 0) {
                BoostManager.instance.addMinutesByType(BoostManager.BoostType.DOUBLE_XP, settings.awardometerBonusBoostTime);
            }

            AchievementManager.instance.awardometerRewarded();
            save();

            _rewardPopup.init(reward, contentId, () => {
                _animating = false;
                bindUI(true);
                if (onComplete != null) {
                    onComplete();
                }
            });
        }, gameObject);
    }

    void save()
    {
        UserInfo.instance.AchievementStats = AchievementManager.instance.context;
        UserInfo.instance.save(false);
    }

    void bindUI(bool instant)
    {
        float fill = AchievementManager.instance.canCollectAwardometer ? 1f : AchievementManager.instance.awardometerProgressPercentage;
        LeanTween.StopByName("awardometerFill");
        if (instant) {
            _meterImage.fillAmount = fill;
        } else {
            LeanTween.ValueTo(gameObject, _meterImage.fillAmount, fill, 0.5f, 0f).setOnUpdate((float value) => {
                _meterImage.fillAmount = value;
            }).setName("awardometerFill");
        }

        _chest.switchState(AchievementManager.instance.canCollectAwardometer ? Chest.ChestState.READY : Chest.ChestState.NORMAL);
    }
}
