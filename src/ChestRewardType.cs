/// <summary>
/// Members are numbered 0 to 7 by position, so inserting or reordering renumbers them.
/// </summary>
public enum ChestRewardType
{
    AVATAR,
    DAUB,
    POWERUP,
    COIN,
    TICKET,
    KEY,
    XP,
    STAMP
}
