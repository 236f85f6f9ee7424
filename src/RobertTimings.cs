/*
 * Groups tunable delays, in seconds, as public inspector fields; the defaults range from one to
 * five seconds, and any caller may change them at run time.
 */
using UnityEngine;

[System.Serializable]
public class RobertTimings
{

    [Header("All timings are in seconds")]
    [Space(5f)]
    public float ftucCloseDelay = 1f;
    public float buyTicketsOnCompleteDelay = 2f;
    public float playLocationDelay = 2f;
    public float selectLocationDelay = 2f;
    public float usePowerupDelay = 1f;
    public float roundEarningsCloseDelay = 2f;
    public float levelUpCloseDelay = 3f;
    public float leaderboardCloseDelay = 3f;
    public float chestCloseDelay = 2f;
    public float stampCloseDelay = 2f;
    public float achievementCloseDelay = 5f;
    public float chestSpinOpenDelay = 3f;

    public float chestRewardOpenDelay = 5f;
    public float daubDelay = 2f;
}
