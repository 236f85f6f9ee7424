/// <summary>
/// How an avatar, daub or backer is obtained. Stored as a number in content and saves; NONE (0) is
/// the default-owned group.
/// </summary>
public enum ObtainMethod
{
    NONE,
    SHOP,
    COINS,
    CHEST,
    AWARD_O_METER,
    STAMPS,
    LEADERBOARD_1,
    LEADERBOARD_2
}
