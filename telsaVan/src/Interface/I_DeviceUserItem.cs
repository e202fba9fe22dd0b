using System.Collections.Generic;
using telsaVan.Entity;
using System.Collections.ObjectModel;

namespace telsaVan.Interface
{
    /// <summary>
    /// Interface dla obsługi formularza dodaj/edytuj użytkownik+urządzenie
    /// </summary>
    interface I_DeviceUserItem
    {
        /// <summary>
        /// Pobranie lub ustawienie informacji na temat użytkownika urządzenia
        /// </summary>
        ClE_DeviceUser DeviceInformation
        {
            // The main edited object. The dictionaries below supply its choices.
            get;
            // Assigned when the form opens.
            set;
        }
        /// <summary>
        /// Pobranie lub ustawienie słownika magazynów
        /// </summary>
        List<ClE_DictionaryObject> WarehousesDictionary
        {
            // Warehouses to choose from.
            get;
            // Replaced as a whole list.
            set;
        }
        /// <summary>
        /// Pobranie lub ustawienie słownika cech profilowania kontrahenta
        /// </summary>
        List<ClE_DictionaryObject> CustomerProfilingDictionary
        {
            // Customer profiling features.
            get;
            // Replaced as a whole list.
            set;
        }
        /// <summary>
        /// Pobranie lub ustawienie słownika cech profilowania towaru
        /// </summary>
        List<ClE_DictionaryObject> ProductProfilingDictionary
        {
            // Product profiling features.
            get;
            // Replaced as a whole list.
            set;
        }
        /// <summary>
        /// Pobranie lub ustawienie słownika operatorów systemu subiekt GT
        /// </summary>
        List<ClE_DictionaryObject> SubiektUsersDictionary
        {
            // The operators of the ERP system.
            get;
            // Replaced as a whole list.
            set;
        }
        /// <summary>
        /// Pobranie lub ustawienie słownika użytkowników systemu inMobilus
        /// </summary>
        List<ClE_DictionaryObject> inMobilusUsersDictionary
        {
            // The users of the mobile system.
            get;
            // Replaced as a whole list.
            set;
        }
        /// <summary>
        /// Pobranie lub ustawienie słownika urządzeń
        /// </summary>
        List<ClE_DictionaryObject> DevicesDictionary
        {
            // Devices to choose from.
            get;
            // Replaced as a whole list.
            set;
        }
        /// <summary>
        /// Pobranie lub ustawienie słownika poziomów cen
        /// </summary>
        List<ClE_DictionaryObject> PriceLevelsDictionary
        {
            // Price levels to choose from.
            get;
            // Kept separate from the on-line price levels.
            set;
        }
        /// <summary>
        /// Pobranie lub ustawienie listy kas
        /// </summary>
        List<ClE_DictionaryObject> CashRegisters
        {
            // All cash registers.
            get;
            // Kept separate from AvailableCashRegistersDictionary.
            set;
        }
        /// <summary>
        /// Pobranie lub ustawienie słownika poziomów cen on-line
        /// </summary>
        List<ClE_DictionaryObject> OnLinePriceLevelsDictionary
        {
            // The on-line price levels.
            get;
            // Replaced as a whole list.
            set;
        }
        /// <summary>
        /// Pobranie lub ustawienie indywidualnych kont kontrahentów na których może operować użytkownik
        /// </summary>
        List<ClE_DictionaryObject> SingleCustomers
        {
            // The customer accounts this user may work with.
            get;
            // Replaced as a whole list.
            set;
        }
        /// <summary>
        /// Pobranie lub ustawienie listy kas dostępnych dla sprzedaży
        /// </summary>
        ObservableCollection<ClE_DictionaryObject> AvailableCashRegistersDictionary
        {
            // An ObservableCollection, so the bound UI sees items added or removed in place.
            get;
            // Replacing the whole collection needs the binding to be refreshed.
            set;
        }
    }
}
