using System.Collections.Generic;
using telsaVan.Entity;

namespace telsaVan.Interface
{
    /// <summary>
    /// The view contract for the message list.
    /// </summary>
    interface I_Messages
    {
        /// <summary>
        /// Pobranie lub ustawienie listy wiadomości
        /// </summary>
        List<ClE_Message> MessagesList
        {
            // The messages that are shown.
            get;
            // Replaced as a whole list.
            set;
        }
    }
}
