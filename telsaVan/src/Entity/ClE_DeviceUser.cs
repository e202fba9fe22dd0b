/*
 * Holds per-device or per-user settings as settable properties: identities, permission flags,
 * defaults and lookup arrays. Only SettingsPass has logic. It encodes into and decodes from
 * PassString, so the two always describe the same value.
 */
using System;
using System.Text;
using System.Net.NetworkInformation;

namespace telsaVan.Entity
{
    public class ClE_DeviceUser
    {
        public int DeviceId { get; set; }

        public String DeviceGUID { get; set; }

        public String DeviceName { get; set; }

        public String SubiektUser { get; set; }

        public int SubiektUserId { get; set; }

        public int inMobUserId { get; set; }

        public String inMobUserName { get; set; }

        public String DocumentExtension { get; set; }

        /// <summary>
        /// The type is plain Array, so elements carry no static type and readers must cast them.
        /// The same holds for the other Array-typed properties.
        /// </summary>
        public Array Warehouses { get; set; }

        public Array ProductsProfiling { get; set; }

        public Array CustomersProfiling { get; set; }

        public Array PriceLevels { get; set; }

        public Boolean ShowMargin { get; set; }

        public short Settlements { get; set; }

        public Boolean CanChangePaymentDate { get; set; }

        public String Color { get; set; }

        public short CanChangePrice { get; set; }

        public Boolean CanChangeDiscount { get; set; }

        public Boolean CanChangeSellingStrategy { get; set; }

        public Boolean CanSeeMargin { get; set; }
        public decimal MarginValue { get; set; }

        public short DefaultSellingStrategy { get; set; }

        public int PayedDocuments { get; set; }

        public Boolean Buffer { get; set; }

        public Boolean Cubby { get; set; }

        public int WarehouseID { get; set; }

        public String MaxDiscount { get; set; }

        public Boolean SetNumberInBuffer { get; set; }

        public Boolean CanDeleteFromBuffer { get; set; }

        public Boolean CashMethod { get; set; }

        public Boolean PhonesAdd { get; set; }

        public Boolean PhonesEdit { get; set; }

        /// <summary>
        /// Stores the Base64 text behind SettingsPass, not the plain string.
        /// </summary>
        public String PassString { get; set; }

        public String SettingsPass
        {
            // Decodes PassString as Base64 and then as UTF-8. A null PassString throws
            // ArgumentNullException, and text that is not valid Base64 throws FormatException.
            get { return System.Text.Encoding.UTF8.GetString(Convert.FromBase64String(PassString)); }
            set
            {
                // Encodes as UTF-8 and then as Base64. For example, "ab" becomes bytes 0x61 0x62
                // and is stored as "YWI=". A null value throws before PassString changes.
                PassString = Convert.ToBase64String(System.Text.Encoding.UTF8.GetBytes(value));
            }
        }

        public Boolean CustomerEdit { get; set; } 

        public Boolean CustomerAdd { get; set; }

        public Boolean CustomerAttrEdit { get; set; }

        public Boolean OneTimeCustomer { get; set; }

        public short OrderReservation { get; set; }

        public String OnlinePriceLevels { get; set; }

        public Boolean CustomerPaymentEdit { get; set; }

        public Array AvailableCashReg { get; set; }

        public Int32 OfflineCashReg { get; set; }

        public Int32 DefaultCashRegister { get; set; }

        public Boolean AutoSettlements { get; set; }

        public int MarginType { get; set; }

        public short NotSyncDocAction { get; set; }

        public Boolean CardPayment { get; set; }

        public Boolean OneTimeProduct { get; set; }

        public String Documents { get; set; }

        public int SingleCustomerId { get; set; }

        public short NotSyncDocsExitAction { get; set; }

        public bool CanChangeCalculationType { get; set; }

        public bool OverwriteVisitTime { get; set; }

        public String ApplicationModules { get; set; }
    }
}
