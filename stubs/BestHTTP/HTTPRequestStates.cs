// Stand-in for BestHTTP.HTTPRequestStates (Best HTTP): where a request stands; the last five are final.
namespace BestHTTP
{
    public enum HTTPRequestStates
    {
        Initial,
        Processing,
        Finished,
        Error,
        Aborted,
        ConnectionTimedOut,
        TimedOut
    }
}
