/*
 * Shows the result of one wheel spin and grants the reward. init decides whether to show the team
 * bonus, enables the icon for the reward type and starts the show animation. It then scales the
 * slice amount by the wheel multiplier when asked, grants the reward through gainReward, and
 * formats the amount text. onThanksClick hides the panel and hands control back to the wheel. From
 * the normal wheel it moves to the power wheel state; from any other state it closes the wheel.
 * show drives both directions with rotation and fade tweens that last 0.5 seconds.
 */
using System;
using System.Collections.Generic;
using com.absolute.data;
using TMPro;
using UnityEngine;

public class DailySpinRewardPanel : MonoBehaviour
{
    /// <summary>
    /// The wheel's state decides whether the team bonus applies, whether the subtitle changes, and
    /// what happens after the thanks click.
    /// </summary>
    [SerializeField]
    DailySpinWheel _wheel;
    [SerializeField]
    protected CanvasGroup _canvasGroup;
    [SerializeField] 
    GameObject mainPanel;
    [SerializeField] 
    GameObject _hoopsRewardIcon;
    [SerializeField] 
    GameObject _abraRewardIcon;
    [SerializeField] 
    GameObject _teamRewardContainer;
    [SerializeField]
    TMP_Text amountText;
    [SerializeField]
    TMP_Text _teamAmountText;
    [SerializeField]
    TMP_Text subtitleText;
    /// <summary>
    /// Indexed by the integer value of the reward type, so the entries must follow the enum's
    /// order.
    /// </summary>
    [SerializeField]
    List<GameObject> _rewardIcons = new List<GameObject>();

    /// <summary>
    /// The branch runs only after the hide animation completes, so the wheel never changes state
    /// while the panel is still visible.
    /// </summary>
    public void onThanksClick()
    {
        show(false, () =>
        {
            if (_wheel.state == DailySpinWheel.WheelState.NORMAL)
            {
                _wheel.switchState(_wheel.powerWheelState);
            }
            else
            {
                _wheel.hideAndClose();
            }
        });
    }

    /// <summary>
    /// Callers pass an amount that already includes any multiplier. With the default team of NONE,
    /// no team bonus is granted.
    /// </summary>
    void gainReward(DailySpinWheel.DailySpinRewardType rewardType, int amount, UserInfo.Team team = UserInfo.Team.NONE)
    {
        // Any state other than NORMAL marks the spin as purchased and changes the subtitle for the
        // panel being shown.
        if (_wheel.state != DailySpinWheel.WheelState.NORMAL)
        {
            UserInfo.instance.Collections.SpinPurchased = true;
            subtitleText.text = "You won:";
        }

        // Runs before any boost minutes are added below.
        BoostManager.instance.checkExpirations();

        // Team Boost
        if (team != UserInfo.Team.NONE && _wheel.state == DailySpinWheel.WheelState.NORMAL)
        {
            if (team == UserInfo.Team.ABRADOODLE)
            {
                UserInfo.instance.Tickets += 2;
            }
            else
            {
                BoostManager.instance.addMinutesByType(BoostManager.BoostType.UNLIMITED_POWERUPS, 5);
            }            
        }

        // Reward types without a case grant nothing here, but the sound, the analytics event and
        // the save still happen.
        switch (rewardType)
        {
            case DailySpinWheel.DailySpinRewardType.COINS:
                UserInfo.instance.Coins += amount;
                break;
            case DailySpinWheel.DailySpinRewardType.TICKETS:
                UserInfo.instance.Tickets += amount;
                break;
            case DailySpinWheel.DailySpinRewardType.KEYS:
                UserInfo.instance.Unlocks += amount;
                break;
            case DailySpinWheel.DailySpinRewardType.POWERUPS:
                UserInfo.instance.Powerups += amount;
                break;
            case DailySpinWheel.DailySpinRewardType.FAST_COLLECT:
                BoostManager.instance.addMinutesByType(BoostManager.BoostType.FAST_COLLECT, amount);
                break;
            case DailySpinWheel.DailySpinRewardType.AUTO_DAUB:
                BoostManager.instance.addMinutesByType(BoostManager.BoostType.AUTO_DAUB, amount);
                break;
            case DailySpinWheel.DailySpinRewardType.DOUBLE_XP:
                BoostManager.instance.addMinutesByType(BoostManager.BoostType.DOUBLE_XP, amount);
                break;
            case DailySpinWheel.DailySpinRewardType.UNLIMITED_POWERUPS:
                BoostManager.instance.addMinutesByType(BoostManager.BoostType.UNLIMITED_POWERUPS, amount);
                break;
        }
        
        SoundManager.instance.playSound(SoundManager.Sound.GAIN_SOMETHING);

        var parameters = new Dictionary<string, string>();
        parameters["Reward"] = rewardType.ToString();
        // Logs the wheel's current multiplier even when init did not apply it to the amount.
        parameters["Multiplier"] = _wheel.spinMultiplier.currentMultiplier.ToString();
        AnalyticsManager.instance.LogEvent("DailySpin", parameters);


        UserInfo.instance.save(false);
    }

    #region visual
    /// <summary>
    /// The reward is granted while the show animation is still running, since show only starts the
    /// tweens.
    /// </summary>
    public void init(DailySpinSliceContext sliceContext, bool useMultiplier)
    {
        UserInfo.Team team = UserInfo.instance.Collections.Team;
        // For ABRADOODLE the text is +2, matching the 2 tickets gainReward adds; any other team
        // shows 5 minutes of unlimited powerups.
        if (team != UserInfo.Team.NONE && _wheel.state == DailySpinWheel.WheelState.NORMAL)
        {
            _teamRewardContainer.SetActive(true);
            if (team == UserInfo.Team.ABRADOODLE)
            {
                _abraRewardIcon.SetActive(true);
                _teamAmountText.text = "+2";
            }
            else
            {
                _teamAmountText.text = "<size=-50><line-height=45%><color=yellow>Unlimited\nPowerups</color></line-height></size>\n<size=-40>5 Minutes</size>";
                _hoopsRewardIcon.SetActive(true);
            }               
        }
        else
        {
            _teamRewardContainer.SetActive(false);            
        }

        // Hides every icon first so only the one for this reward type stays visible.
        for (int i = 0; i < _rewardIcons.Count; i++)
        {
            _rewardIcons[i].SetActive(false);
        }
        // A reward type whose integer value is not below the list's count throws an out-of-range
        // exception.
        _rewardIcons[(int)sliceContext.rewardType].SetActive(true);

        show(true);

        // Multiply reward
        int totalAmount = sliceContext.amount;
        if (useMultiplier)
        {
            int multipler = _wheel.spinMultiplier.currentMultiplier;
            totalAmount *= multipler;
        }

        // Gain reward
        gainReward(sliceContext.rewardType, totalAmount, team);
       
        // Set text
        switch (sliceContext.rewardType)
        {
            // Count rewards display as a plus sign with group separators from the current culture,
            // for example 1500 shows as +1,500.
            case DailySpinWheel.DailySpinRewardType.COINS:
            case DailySpinWheel.DailySpinRewardType.TICKETS:
            case DailySpinWheel.DailySpinRewardType.KEYS:
            case DailySpinWheel.DailySpinRewardType.POWERUPS:
                amountText.text = $"+{totalAmount.ToString("n0")}";
                break;
            case DailySpinWheel.DailySpinRewardType.FAST_COLLECT:
                {
                    // Boost amounts are minutes. For example, 150 splits into 150 / 60 = 2 hours
                    // and 150 % 60 = 30, giving "2 hours and 30 Minutes"; 120 gives "2 hours"; 45
                    // stays "45 Minutes". Utils.pluralize chooses the hour wording.
                    if (totalAmount >= 60)
                    {
                        int hours = totalAmount / 60;
                        int minutes = totalAmount % 60;
                        if (minutes == 0)
                        {
                            amountText.text = $"<size=-50><line-height=45%><color=yellow>Fast Collect</color></line-height></size>\n<size=-35>{hours} {Utils.pluralize("hour", hours)}</size>";
                        }
                        else
                        {
                            amountText.text = $"<size=-50><line-height=45%><color=yellow>Fast Collect</color></line-height></size>\n<size=-35>{hours} {Utils.pluralize("hour", hours)} and {minutes} Minutes</size>";
                        }
                    }
                    else
                    {
                        amountText.text = $"<size=-50><line-height=45%><color=yellow>Fast Collect</color></line-height></size>\n<size=-35>{totalAmount} Minutes</size>";
                    }
                }
                break;
            // Uses the same hour and minute split as Fast Collect, with the Auto Daub title.
            case DailySpinWheel.DailySpinRewardType.AUTO_DAUB:
                {
                    if (totalAmount >= 60)
                    {
                        int hours = totalAmount / 60;
                        int minutes = totalAmount % 60;
                        if (minutes == 0)
                        {
                            amountText.text = $"<size=-50><line-height=45%><color=yellow>Auto Daub</color></line-height></size>\n<size=-35>{hours} {Utils.pluralize("hour", hours)}</size>";
                        }
                        else
                        {
                            amountText.text = $"<size=-50><line-height=45%><color=yellow>Auto Daub</color></line-height></size>\n<size=-35>{hours} {Utils.pluralize("hour", hours)} and {minutes} Minutes</size>";
                        }
                    }
                    else
                    {
                        amountText.text = $"<size=-50><line-height=45%><color=yellow>Auto Daub</color></line-height></size>\n<size=-35>{totalAmount} Minutes</size>";
                    }
                }
                break;
            // Uses the same hour and minute split as Fast Collect, with the Double XP title.
            case DailySpinWheel.DailySpinRewardType.DOUBLE_XP:
                {
                    if (totalAmount >= 60)
                    {
                        int hours = totalAmount / 60;
                        int minutes = totalAmount % 60;
                        if (minutes == 0)
                        {
                            amountText.text = $"<size=-50><line-height=45%><color=yellow>Double XP</color></line-height></size>\n<size=-35>{hours} {Utils.pluralize("hour", hours)}</size>";
                        }
                        else
                        {
                            amountText.text = $"<size=-50><line-height=45%><color=yellow>Double XP</color></line-height></size>\n<size=-35>{hours} {Utils.pluralize("hour", hours)} and {minutes} Minutes</size>";
                        }
                    }
                    else
                    {
                        amountText.text = $"<size=-50><line-height=45%><color=yellow>Double XP</color></line-height></size>\n<size=-35>{totalAmount} Minutes</size>";
                    }
                }
                break;
            // Uses the same hour and minute split as Fast Collect. The title wraps onto two lines.
            case DailySpinWheel.DailySpinRewardType.UNLIMITED_POWERUPS:
                {
                    if (totalAmount >= 60)
                    {
                        int hours = totalAmount / 60;
                        int minutes = totalAmount % 60;
                        if (minutes == 0)
                        {
                            amountText.text = $"<size=-50><line-height=45%><color=yellow>Unlimited\nPowerups</color></line-height></size>\n<size=-35>{hours} {Utils.pluralize("hour", hours)}</size>";
                        }
                        else
                        {
                            amountText.text = $"<size=-50><line-height=45%><color=yellow>Unlimited\nPowerups</color></line-height></size>\n<size=-35>{hours} {Utils.pluralize("hour", hours)} and {minutes} Minutes</size>";
                        }
                    }
                    else
                    {
                        amountText.text = $"<size=-50><line-height=45%><color=yellow>Unlimited\nPowerups</color></line-height></size>\n<size=-35>{totalAmount} Minutes</size>";
                    }
                }
                break;
        }
    }

    /// <summary>
    /// Showing activates the object first so the tweens are visible, then rotates the main panel
    /// back to zero and fades in. Hiding rotates the panel to (-90, -90, 0) and fades out.
    /// </summary>
    void show(bool shouldShow, Action onComplete = null)
    {
        float alpha = shouldShow ? 1.0f : 0f;
        LeanTweenType easeCurve = shouldShow ? LeanTweenType.easeOutQuad : LeanTweenType.easeInQuad;

        if (shouldShow)
        {
            this.gameObject.SetActive(true);
            LeanTween.RotateToLocal(mainPanel, new Vector3(0, 0, 0), 0.5f, 0).setEase(easeCurve);
        }
        else
        {
            LeanTween.RotateToLocal(mainPanel, new Vector3(-90, -90, 0), 0.5f, 0).setEase(easeCurve);
        }
        LeanTween.alphaCanvas(_canvasGroup, alpha, 0.5f);

        // The timeout matches the 0.5 second tween length, so onComplete runs once the animation
        // ends. On hide it runs before the object is deactivated.
        Utils.leanSetTimeout(0.5f, () =>
        {
            if (onComplete != null)
            {
                onComplete();
            }

            if (!shouldShow)
            {
                this.gameObject.SetActive(false);
            }
        });
    }

    #endregion
}
