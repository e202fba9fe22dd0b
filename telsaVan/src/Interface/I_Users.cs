using System.Collections.Generic;
using telsaVan.Entity;

namespace telsaVan.Interface
{
    /// <summary>
    /// Interface dla obsługi listy użytkowników
    /// </summary>
    interface I_Users
    {
        /// <summary>
        /// Ustawienie listy użytkowników
        /// </summary>
        List<ClE_User> UsersList
        {
            // Write-only. FillForm takes the same list.
            set;
        }
        /// <summary>
        /// Wypełnienie formularza 
        /// </summary>
        /// <param name="vrpUsers">Lista użytkowników aplikacji</param>
        void FillForm(List<ClE_User> vrpUsers);
    }
}
