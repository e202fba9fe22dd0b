using System.Collections.Generic;
using telsaVan.Entity;

namespace telsaVan.Interface
{
    /// <summary>
    /// Interface dla modułu obsługi listy progów sprzedaży
    /// </summary>
    public interface I_SalesThresholds
    {
        /// <summary>
        /// Pobranie lub ustawienie listy użytkowników
        /// </summary>
        List<ClE_DictionaryObject> UsersList
        {
            // Users the thresholds can be assigned to.
            get;
            // Replaced as a whole list.
            set;
        }
        /// <summary>
        /// Pobranie identyfikatora progu sprzedaży
        /// </summary>
        int TargetId
        {
            // Read-only. It is the id of the edited threshold.
            get;
        }
    }
}
