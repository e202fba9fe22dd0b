/*
 * Holds one set of configuration values as settable properties: connection and licence data, sync
 * and pricing switches, and numeric limits. The constructor sets starting values for only two of
 * them.
 */
using System;

namespace telsaVan.Entity
{
    public class ClE_Config
    {

        public ClE_Config()
        {
            // This starting value stays in place until a caller assigns another.
            MinPriceLevel = -1;
            // The property is nullable, so an unset value stays null and remains distinct from an
            // explicit false.
            MoreThanOneDocInBuffer = null;
        }
        public String ConnectionString { get; set; }

        /// <summary>
        /// Cl_Common.LogError reads this after ClM_Config.GetApplicationConfig fills the object,
        /// and passes it on with error reports.
        /// </summary>
        public String LicenseKey { get; set; }

        public String Address { get; set; }

        public String Port { get; set; }

        public String ProductProfiler { get; set; }

        public String CustomerProfiler { get; set; }

        public String PhotoSize { get; set; }

        public String SferaUser { get; set; }

        public String SferaPassword { get; set; }

        public bool Buffer { get; set; }

        public bool Cubby { get; set; }

        public bool PriceLevels { get; set; }

        public String System { get; set; }

        public bool LockSaleBeyoundInv { get; set; }

        public int MinPriceLevel { get; set; }

        public bool IndividualPriceLock { get; set; }

        public bool AutoSettlements { get; set; }

        public String RecieverPayerSQL { get; set; }

        public short InBufferInventory { get; set; }

        public Boolean? MoreThanOneDocInBuffer { get; set; }

        public String ProductTypes { get; set; }

        public String Accuracy { get; set; }

        public short Margin { get; set; }

        public short OrderReservation { get; set; }

        public bool AutoCustomerSymbol { get; set; }

        public int DefaultSellPrice { get; set; }
    }
}
