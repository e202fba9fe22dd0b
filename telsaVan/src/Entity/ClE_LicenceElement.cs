/*
 * Describes one licence element: a type code, a status code, a count, an optional expiry date and
 * the owning user. It is filled either property by property or from a Hashtable row read by the
 * second constructor. LicenceName, Code and Desc all switch on the same LicenceType codes (1-6,
 * 9-12 and 15) to give a display name, a lowercase key and a description. StatusName maps
 * ElementStatus the same way. A new type code has to be added to all three type switches.
 */
using System;
using System.Collections;

namespace telsaVan.Entity
{
    /// <summary>
    /// Licencja
    /// </summary>
    public class ClE_LicenceElement
    {
        public ClE_LicenceElement()
        {

        }


        /// <summary>
        /// Every read goes through Convert, so a missing key gives null and becomes 0 for the
        /// numeric fields. A non-numeric string throws FormatException. Used is not set here and
        /// stays 0.
        /// </summary>
        public ClE_LicenceElement(Hashtable vrpLicence)
        {
            Id = Convert.ToInt32(vrpLicence["mce_id"]);
            // The key mce_me_id supplies LicenceType, while mce_licencetype supplies
            // ElementStatus.
            LicenceType = Convert.ToInt32(vrpLicence["mce_me_id"]);
            ElementStatus = Convert.ToInt32(vrpLicence["mce_licencetype"]);
            Amount = Convert.ToInt32(vrpLicence["mce_count"]);
            // A positive mce_licencenotermin marks an element with no expiry, and Due stays null.
            // Otherwise the date is read from mce_licencetermin, and a missing value there becomes
            // DateTime.MinValue rather than null.
            if (Convert.ToInt32(vrpLicence["mce_licencenotermin"]) > 0)
            {
                Due = null;
            }
            else
            {
                Due = Convert.ToDateTime(vrpLicence["mce_licencetermin"]);
            }//if
            // The plain "status" key fills UsedStatus as a short, so a value outside the short
            // range throws OverflowException.
            UsedStatus = Convert.ToInt16(vrpLicence["status"]);
            UserId = Convert.ToInt32(vrpLicence["us_id"]);
        }
        /// <summary>
        /// Id
        /// </summary>
        public int Id { get; set; }
        /// <summary>
        /// Typ licencji
        /// </summary>
        public int LicenceType { get; set; }
        /// <summary>
        /// Nazwa typu licencji
        /// </summary>
        public string LicenceName
        {
            get
            {
                // Any code outside the listed ones, such as 7, 8, 13 or 14, gives an empty string,
                // so an unknown type looks the same as a blank name.
                switch (LicenceType)
                {
                    case 1: return "Preselling";
                    case 2: return "Indyw. ceny";
                    case 3: return "Vanselling";
                    case 4: return "Opakowania";
                    case 5: return "CRM";
                    case 6: return "CYTAFEN ind. ceny";
                    case 9: return "Wielopodmiotowość";
                    case 10: return "BRAREVEL ind. ceny";
                    case 11: return "Piekarnia";
                    case 12: return "Nowe ind. ceny";
                    case 15: return "Magazyn";
                    default: return String.Empty;
                }
            }
        }
        /// <summary>
        /// Ilość w licencji
        /// </summary>
        public int Amount { get; set; }
        /// <summary>
        /// Termin ważność
        /// </summary>
        public DateTime? Due { get; set; }
        /// <summary>
        /// Status licencji
        /// </summary>
        public int ElementStatus { get; set; }
        
        /// <summary>
        /// Nazwa statusu licecnji
        /// </summary>
        public string StatusName
        {
            get
            {
                // Two pairs of codes share a name: 0 and 4 both give "Testowa", and 5 and 6 both
                // give "Nieaktywna", so StatusName cannot be mapped back to a single
                // ElementStatus. Other codes give an empty string.
                switch (ElementStatus)
                {
                    case 0: return "Testowa";
                    case 1: return "Darmowa";
                    case 2: return "Nieopłacona";
                    case 3: return "Opłacona";
                    case 4: return "Testowa";
                    case 5: return "Nieaktywna";
                    case 6: return "Nieaktywna";
                    default: return String.Empty;
                }
            }
        }
        /// <summary>
        /// Używane programy
        /// </summary>
        public int Used { get; set; }
        /// <summary>
        /// Status licecni
        /// </summary>
        public short UsedStatus { get; set; }
        /// <summary>
        /// Użytkownik, do którego należna earchiwum
        /// </summary>
        public int UserId { get; set; }

        /// <summary>
        /// Kod licencji
        /// </summary>
        public string Code
        {
            get
            {
                // Gives the lowercase key for the same type codes as LicenceName. Any other code
                // returns an empty string.
                switch (LicenceType)
                {
                    case 1: return "preselling";
                    case 2: return "individualprices";
                    case 3: return "vanselling";
                    case 4: return "packages";
                    case 5: return "crm";
                    case 6: return "individualpricespawbol";
                    case 9: return "manycompany";
                    case 10: return "leoprices";
                    case 11: return "bakery";
                    case 12: return "individualpricesnew";
                    case 15: return "warehouse";
                    default: return String.Empty;
                }
            }
        }

        /// <summary>
        /// Opis licencji
        /// </summary>
        public string Desc
        {
            get
            {
                // Returns the description for the same type codes. Keep this switch in step with
                // LicenceName and Code when adding a type.
                switch (LicenceType)
                {
                    case 1: return "Składanie zamówień i synchronizacja ich z serwerem";
                    case 2: return "Obsługa indywidualnych cen";
                    case 3: return "Wystawianie faktur i paragonów oraz drukowanie ich z poziomu urzadzenia";
                    case 4: return "Ewidencja opakowań";
                    case 5: return "Integracja z Gestorem GT";
                    case 6: return "Obsługa indywidualnych cen Pawbolu";
                    case 9: return "Umożliwia tworzenie dodatkowych podmiotów.";
                    case 10: return "Indywidualne ceny BRAREVEL";
                    case 11: return "Obsługa zamawiania do centrali";
                    case 12: return "Obsługa indywidualnych cen od wersji 1.19";
                    case 15: return "Dodawanie i obsługa dokumentów magazynowych";
                    default: return String.Empty;
                }
            }
        }
    }
}
