using telsaVan.Entity;

namespace telsaVan.Interface
{
    /// <summary>
    /// The view contract for the start panel.
    /// </summary>
    interface I_Dashboard
    {
        /// <summary>
        /// Pobranie lub ustawienie informacji prezentownych w panelu rozpoczęcia
        /// </summary>
        ClE_Dashboard Informations
        {
            // Holds all of the dashboard data in one object.
            get;
            // Set in a single call.
            set;
        }
    }
}
