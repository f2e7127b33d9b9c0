/*
 * Carries the user name and expiry read from the authentication cookie. IsAuthenticated is always
 * true, so deciding whether the identity is still valid is left to callers comparing Expires with
 * the clock.
 */
using System;
using System.Security.Principal;

namespace IXTEREN.Navigation
{
    /// <summary>
    /// Identidade do usuário autenticado pelo cookie de JDCustomAuthentication
    /// </summary>
    [Serializable]
    public class JDCustomIdentity : IIdentity
    {
        public JDCustomIdentity(string pNome, DateTime pExpires)
        {
            Name = pNome;
            Expires = pExpires;
        }

        public string Name { get; private set; }

        /// <summary>
        /// Publicly settable, unlike Name, so the expiry can be moved while the same user name is
        /// kept.
        /// </summary>
        public DateTime Expires { get; set; }

        public string AuthenticationType
        {
            get { return "JDCustomAuthentication"; }
        }

        public bool IsAuthenticated
        {
            get { return true; }
        }
    }
}
