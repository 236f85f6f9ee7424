/// <summary>
/// The server's answer about the app version, sent as a number; a missing value reads as
/// UP_TO_DATE.
/// </summary>
public enum VersionCheckAction
{
    UP_TO_DATE,
    RECOMMEND_UPDATE,
    OFFER_REWARDED_UPDATE,
    FORCE_UPDATE
}
