/// <summary>
/// Serializable push-notification state whose constructor defaults give an empty token with both
/// flags false.
/// </summary>
[System.Serializable]
public class PushNotificationsContext
{
    public string token;
    public bool opt_out;
    public bool extra;

    public PushNotificationsContext(string token_ = "", bool opt_out_ = false, bool extra_ = false)
    {
        token = token_;
        opt_out = opt_out_;
        extra = extra_;
    }
}
