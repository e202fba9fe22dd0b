/*
 * Carries the application settings. These cover document numbering (last numbers, prefix, year,
 * month and extensions), company details, credit and lateness actions, price, margin and discount
 * rules, buffer behaviour, rights to edit customers, phones and payments, cash register defaults,
 * inventory handling for each document kind, bakery options, module lists, and eight free product
 * fields and eight free customer fields. The only logic is SettingsPass, which keeps its text
 * Base64-encoded in PassString and decodes it when read. Every other member is a plain
 * auto-property with no checks.
 */
using System;
using System.Text;

namespace eltaVio.Entity
{
    public class ClE_Params
    {
        public int LastPA { get; set; }
        public int LastFS { get; set; }
        public int LastWZ { get; set; }
        public string Prefix { get; set; }
        /// <summary>
        /// Status through Extensible are shorts rather than bools or enums, so each holds whatever
        /// numeric code is assigned. Nothing here limits their range.
        /// </summary>
        public short Status { get; set; }
        public short Year { get; set; }
        public short Month { get; set; }
        public short RegistryExtension { get; set; }
        public short DocType { get; set; }
        public short UserExtension { get; set; }
        public short NumerationType { get; set; }
        public short Extensible { get; set; }
        /// <summary>
        /// Margin is a bool. MarginValue and MarginLevel are separate fields, and nothing here ties
        /// them to it or to each other.
        /// </summary>
        public Boolean Margin { get; set; }
        public short Settlements { get; set; }
        public string CompanyName { get; set; }
        public string CompanyAddress { get; set; }
        public string CompanyCity { get; set; }
        public string CompanyPostal { get; set; }
        public string CompanyPhone { get; set; }
        public string CompanyNIP { get; set; }
        public string CompanyAccNumber { get; set; }
        public string CompanyBank { get; set; }
        /// <summary>
        /// This field and the other …Action shorts (LatenessMaxAction, ActionsForOrder,
        /// CreditDocCountAction, CreditDocSumAction, NotSyncDocAction, NotSyncDocsExitAction) are
        /// plain numeric codes that default to 0.
        /// </summary>
        public short CreditMaxOneDocAction { get; set; }
        public short LatenessMaxAction { get; set; }
        public short ActionsForOrder { get; set; }
        public bool CanChangePaymentDate { get; set; }
        /// <summary>
        /// Kept as a raw string and not parsed here, unlike the numeric MinPriceLvl,
        /// DefaultSellPrice and SystemPriceLevel.
        /// </summary>
        public string PriceLevels { get; set; }
        public Boolean Cubby { get; set; }
        public Boolean Buffer { get; set; }
        public decimal MarginValue { get; set; }
        public Boolean DiscountChange { get; set; }
        public short PriceChange { get; set; }
        public Boolean SellingStrategyChange { get; set; }
        public int OwnWarehouseId { get; set; }
        public short DefaultSellingStrategy { get; set; }
        public short DelayedPayments { get; set; }
        /// <summary>
        /// An int, so only whole numbers fit, unlike the decimal Markup and MarginValue.
        /// </summary>
        public int MaxDiscount { get; set; }
        public bool IndividualPricesLock { get; set; }
        public bool LockSellBeyoundInv { get; set; }
        public int MinPriceLvl { get; set; }
        public short CreditDocCountAction { get; set; }
        public short CreditDocSumAction { get; set; }       
        public int UserID { get; set; }
        public Boolean SetNumberInBuffer { get; set; }
        public Boolean OneTimeProduct { get; set; }
        /// <summary>
        /// A raw string that is not parsed or checked in this class.
        /// </summary>
        public string DocTypes { get; set; }
        public short InBufferInventory { get; set; }
        public Boolean OneDocInBuffer { get; set; }
        public Boolean CanDeleteFromBuffer { get; set; }
        public Boolean CashMethod { get; set; }
        public Boolean PhonesAdd { get; set; }
        public Boolean PhonesEdit { get; set; }
        /// <summary>
        /// A byte, so only 0 to 255 fit.
        /// </summary>
        public byte Precision { get; set; }
        /// <summary>
        /// Backing store for SettingsPass and holds the Base64 form. Setting it directly skips the
        /// encoding, and text that is not valid Base64 makes the SettingsPass getter throw
        /// FormatException.
        /// </summary>
        public string PassString { get; set; }
        /// <summary>
        /// Round trip example: setting "ab" stores the UTF-8 bytes 0x61 0x62 as "YWI=", and reading
        /// decodes them back to "ab".
        /// </summary>
        public string SettingsPass
        {
            get
            {
               // Both null and empty read back as string.Empty, so the getter never returns null.
               if(!string.IsNullOrEmpty ( PassString ))
               {
                   return Encoding.UTF8.GetString ( Convert.FromBase64String ( PassString ));
               }
               else
               {
                 return   string.Empty;
               }
            }
            set
            {
                // Null or empty stores string.Empty rather than null, so PassString is non-null
                // after any assignment through SettingsPass.
                if (!string.IsNullOrEmpty(value))
                {
                    PassString = Convert.ToBase64String(Encoding.UTF8.GetBytes(value));
                }
                else
                {
                    PassString = string.Empty;
                }
            }
        }
        public Boolean CustomerEdit { get; set; }
        public Boolean CustomerAdd { get; set; }
        public Boolean CustomerAttrEdit { get; set; }
        public Boolean OneTimeCustomer { get; set; }
        public short MarginLevel { get; set; }
        public short OrderReservation { get; set; }
        public bool AutoCustomerSymbol { get; set; }
        public int LastKP { get; set; }
        public int LastKW { get; set; }
        public bool CustomerPaymentEdit { get; set; }
        public int OfflineCashReg { get; set; }
        public int DefaultCashRegister { get; set; }
        public short NotSyncDocAction { get; set; }
        public bool CardPayment { get; set; }
        public int DefaultSellPrice { get; set; }
        public short TINControl { get; set; }
        public int SingleCustomerId { get; set; }
        public int BakeryIndivOrdCategory { get; set; }
        public int BakeryCakeOrdCategory { get; set; }
        public decimal Markup { get; set; }
        /// <summary>
        /// The four CustomPrices flags are independent bools, and nothing here checks how they
        /// combine.
        /// </summary>
        public bool CustomPricesUseCustomerDiscount { get; set; }
        public bool CustomPricesDiscountAtCustomPrice { get; set; }
        public bool CustomPricesOverwriteZeroPrice { get; set; }
        public bool CustomPricesAllowDafaultPrice { get; set; }
        public short NotSyncDocsExitAction { get; set; }
        public short DocumentCalculationTypeNetto { get; set; }
        public bool CanChangeCalculationType { get; set; }
        /// <summary>
        /// A raw string that is not parsed or checked here.
        /// </summary>
        public string CakeOrderRequiredFIleds { get; set; }
        public int BakeryDeliveryPointAttrId { get; set; }
        /// <summary>
        /// Four separate shorts, one each for income, outcome, movement and sale documents, each
        /// defaulting to 0.
        /// </summary>
        public short IncomeDocumentInventory { get; set; }
        public short OutcomeDocumentInventory { get; set; }
        public short MovementDocumentInventory { get; set; }
        public short SaleDocumentInventory { get; set; }
        public bool UseSytemPrices { get; set; }
        public short SystemPriceLevel { get; set; }
        public bool AllowZeroValueDOcument { get; set; }
        public bool OverwriteVisitTime { get; set; }
        /// <summary>
        /// Held as a string, so a reader must parse the period itself. No format is enforced here.
        /// </summary>
        public string TransferDocumentRemovePeriod { get; set; }
        public short BakeryReturnRequireConfirmation { get; set; }
        /// <summary>
        /// A string, while the related BakeryReturnRequireConfirmation is a short, so the two are
        /// read differently.
        /// </summary>
        public string BakeryDocumentRequireConfirmation { get; set; }
        public string AppModules { get; set; }

        /// <summary>
        /// Eight numbered string slots each for products and customers. Adding a ninth needs a new
        /// property.
        /// </summary>
        public string ProductField1 { get; set; }
        public string ProductField2 { get; set; }
        public string ProductField3 { get; set; }
        public string ProductField4 { get; set; }
        public string ProductField5 { get; set; }
        public string ProductField6 { get; set; }
        public string ProductField7 { get; set; }
        public string ProductField8 { get; set; }

        public string CustomerField1 { get; set; }
        public string CustomerField2 { get; set; }
        public string CustomerField3 { get; set; }
        public string CustomerField4 { get; set; }
        public string CustomerField5 { get; set; }
        public string CustomerField6 { get; set; }
        public string CustomerField7 { get; set; }
        public string CustomerField8 { get; set; }

        public int IndividualPricesDefaultPrice { get; set; }

        /// <summary>
        /// BrarevelRabatyUst1–3 and LeoRabatyUst1–3 are two parallel sets of three ints, with no
        /// range check.
        /// </summary>
        public int BrarevelRabatyUst1 { get; set; }
        public int BrarevelRabatyUst2 { get; set; }
        public int BrarevelRabatyUst3 { get; set; }

        /// <summary>
        /// Each bakery activity check pairs an enable flag with an int timer value. The timer
        /// values have no range check here.
        /// </summary>
        public bool BakeryCheckDocumentStatusActivityEnable { get; set; }
        public int BakeryCheckDocStatusActivityTimerValue { get; set; }
        public bool BakeryCheckDocumentPreparationActivityEnable { get; set; }
        public int BakeryCheckDocumentPreparationActivityTimerValue { get; set; }
        public int LeoRabatyUst1 { get; set; }
        public int LeoRabatyUst2 { get; set; }
        public int LeoRabatyUst3 { get; set; }
    }
}
