// Stand-in for BestHTTP.HTTPMethods (Best HTTP): the request verbs used.
namespace BestHTTP
{
    public enum HTTPMethods
    {
        Get,
        Post
    }
}
