/*
 * Pairs an identity with a list of role names. IsInRole looks the name up in that list through
 * each element's Equals, which for strings is an exact, case-sensitive match.
 */
using System.Collections;
using System.Security.Principal;

namespace IXTEREN.Navigation
{
    [System.Serializable]
    public class JDCustomPrincipal : IPrincipal
    {
        private readonly ArrayList roles;

        public JDCustomPrincipal(IIdentity pIdentity, ArrayList pRoles)
        {
            Identity = pIdentity;
            roles = pRoles;
        }

        public IIdentity Identity { get; private set; }

        public bool IsInRole(string role)
        {
            // A principal built with null roles throws NullReferenceException here.
            return roles.Contains(role);
        }
    }
}
