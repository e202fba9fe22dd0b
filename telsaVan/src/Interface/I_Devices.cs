using System.Collections.Generic;
using telsaVan.Entity;

namespace telsaVan.Interface
{
    /// <summary>
    /// Interface dla obsługi modułu zarządzania urządzeniami
    /// </summary>
    interface I_Devices
    {
        /// <summary>
        /// Ustawienie listy użytkowników urządzen
        /// </summary>
        List<ClE_DeviceUser> DevicesList
        {
            // Write-only. The view only shows the list.
            set;
        }
    }
}
