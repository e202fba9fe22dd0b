using System;

namespace elmeTia.Utilities.Privilege.Utilities
{
    /// <summary>
    /// Reprezentuje wyjątek uprawnień.
    /// </summary>
    public class Cl_PrivilegeException : Exception
    {
        /// <summary>
        /// Inicjuje wyjątek.
        /// </summary>
        /// <param name="vrpUserId">Identyfikator użytkownika.</param>
        /// <param name="vrpUserName">Nazwa użytkownika.</param>
        /// <param name="vrpPrivilegeSymbol">Symbol uprawnienia.</param>
        /// <param name="vrpPrivilegeName">Nazwa uprawnienia.</param>
        public Cl_PrivilegeException(int vrpUserId, string vrpUserName, string vrpPrivilegeSymbol, string vrpPrivilegeName)
                :base(string.Format("Użytkownik {0} nie posiada uprawnienia \"{1}\".", vrpUserName, vrpPrivilegeName))
        {
            // The message shows only the user name and privilege name; the id and symbol are kept
            // as properties.
            PrivilegeSymbol = vrpPrivilegeSymbol;
            UserId = vrpUserId;
            UserName = vrpUserName;
            PrivilegeName = vrpPrivilegeName;
        }

        /// <summary>
        /// Pobiera identyfikator użytkownika, który nie posiada uprawnienia.
        /// </summary>
        public int UserId { get; private set; }
        /// <summary>
        /// Pobiera nazwę użytkownika, który nie posiada uprawnienia.
        /// </summary>
        public string UserName { get; private set; }
        /// <summary>
        /// Pobiera nazwę uprawnienia, które jest wymagane.
        /// </summary>
        public string PrivilegeName { get; private set; }
        /// <summary>
        /// Pobiera symbol uprawnienia, które jest wymagane.
        /// </summary>
        public string PrivilegeSymbol { get; private set; }
    }
}
