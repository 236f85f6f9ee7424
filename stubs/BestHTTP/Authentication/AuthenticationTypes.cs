// Stand-in for BestHTTP.Authentication.AuthenticationTypes (Best HTTP): the kinds of credentials that src/BestHTTP/Authentication/Credentials.cs names.
namespace BestHTTP.Authentication
{
    public enum AuthenticationTypes
    {
        Unknown,
        Basic,
        Digest
    }
}
