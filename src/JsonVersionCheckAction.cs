/// <summary>
/// The server's answer about the content file, sent as a number; a missing value reads as
/// UP_TO_DATE, which changes nothing.
/// </summary>
public enum JsonVersionCheckAction
{
    UP_TO_DATE,
    UPDATE_NEEDED
}
