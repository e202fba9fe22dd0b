using System.Collections.Generic;
using telsaVan.Entity;

namespace telsaVan.Interface
{
    /// <summary>
    /// Interface dla obsługi listy lokalizacji
    /// </summary>
    interface I_Locations
    {
        /// <summary>
        /// Ustawienie lokalizacji dla formularza
        /// </summary>
        List<ClE_Location> Locations
        {
            // Write-only, assigned when the data is loaded.
            set;
        }
        /// <summary>
        /// Pobranie lub ustawienie listy użytkowników
        /// </summary>
        List<ClE_DictionaryObject> Users
        {
            // Users available for filtering.
            get;
            // Replaced as a whole list.
            set;
        }
    }
}
