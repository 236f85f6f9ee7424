using System;

namespace BestHTTP.Authentication
{
    /// <summary>
    /// Simple class to hold user name and password information
    /// </summary>
    public sealed class Credentials
    {
        /// <summary>
        /// Type of the Authentication. It can't be None.
        /// </summary>
        public AuthenticationTypes Type { get; private set; }

        /// <summary>
        /// User's name for the (global, proxy or custom?) authentication.
        /// </summary>
        public string UserName { get; private set; }

        /// <summary>
        /// User's password for the (global, proxy or custom?) authentication.
        /// </summary>
        public string Password { get; private set; }

        /// <summary>
        /// Constructor that will set the Type property to AuthenticationTypes.Unknown.
        /// </summary>
        public Credentials(string userName, string password)
            :this(AuthenticationTypes.Unknown, userName, password)
        { }

        /// <summary>
        /// Constructor where all credential values can be specified.
        /// </summary>
        /// <param name="type">Type of the Authentication. It must not be AuthenticationTypes.None.</param>
        /// <param name="userName">User's name for the given authentication</param>
        /// <param name="password">User's password for the given authentication</param>
        public Credentials(AuthenticationTypes type, string userName, string password)
        {
            // The type isn't checked against None here, even though the parameter comment says it
            // must not be None.
            this.Type = type;
            this.UserName = userName;
            this.Password = password;
        }
    }
}
