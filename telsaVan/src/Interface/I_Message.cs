using System.Collections.Generic;
using telsaVan.Entity;

namespace telsaVan.Interface
{
    /// <summary>
    /// The view contract for a single message form.
    /// </summary>
    interface I_Message
    {
        /// <summary>
        /// Pobraine lub ustawienie listy użytkowników
        /// </summary>
        List<ClE_DictionaryObject> UsersList
        {
            // Possible recipients.
            get;
            // Replaced as a whole list.
            set;
        }
        /// <summary>
        /// Pobranie lub ustawienie wiadomości
        /// </summary>
        ClE_Message Message
        {
            // The message being edited.
            get;
            // Set when the form opens.
            set;
        }
    }
}
