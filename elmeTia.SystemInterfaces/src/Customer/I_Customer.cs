/*
 * Declares a disposable customer record as a flat set of properties: identity, contact and consent
 * data, money and credit limits, excise and VAT settings, and three address blocks (main,
 * correspondence, delivery). Only Id is read-only, so every other value can be changed through the
 * interface. Codes such as Kind, Province, State, Group or Trade are plain ints, and no enum is
 * bound to them here, so the interface does not restrict their range.
 */
using System;

namespace elmeTia.SystemInterfaces.Customer
{
    public interface I_Customer : IDisposable
    {
        /// <summary>
        /// Id has no setter; callers can only read the value the implementation assigns.
        /// </summary>
        int Id { get; }
        string Symbol { get; set; }
        int Kind { get; set; }
        string Regon { get; set; }
        string SubjectEmployee { get; set; }
        string Pesel { get; set; }
        string DocumentNumber { get; set; }
        /// <summary>
        /// DateTime is a value type, so these date properties can never be null; an unset date has
        /// to be expressed by some DateTime value the implementation chooses.
        /// </summary>
        DateTime DocumentEditionDate { get; set; }

        string OrganDocumentEdition { get; set; }

        bool IsAuthorizationKadrCenter { get; set; }
        bool IsCustomerCreditInsitution { get; set; }
        string PreferredContact { get; set; }
        int StandardPriceSalesLevel { get; set; }
        int Discount { get; set; }
        string NumberBookAnalyticSupplier { get; set; }
        string NumberBookAnalyticRecipient { get; set; }
        string PersonName { get; set; }
        string PersonLastName { get; set; }
        string WebSite { get; set; }
        string GaduGadu { get; set; }
        string Skype { get; set; }
        string Email { get; set; }
        int RetailRecipient { get; set; }
        bool PotentialCustomer { get; set; }
        int Attendant { get; set; }
        int PersonPermision { get; set; }
        bool ProcessingPersonalDataPermision { get; set; }
        bool ProcessingPersonalDataTargetMarketingPermision { get; set; }
        bool ReceiveEmailPermision { get; set; }
        /// <summary>
        /// These amounts are decimal, so values such as 0.10 are held exactly instead of as binary
        /// fractions.
        /// </summary>
        decimal PaidCash { get; set; }
        decimal CreditCard { get; set; }
        decimal InstallmentLoan { get; set; }
        decimal PaidTransfer { get; set; }
        bool TradeCreditPermision { get; set; }
        decimal TradeCredit { get; set; }
        int TradeCreditPaymentTerm { get; set; }
        int MaximumCreditDocumentNumber { get; set; }
        decimal MaximumCreditDocumentValue { get; set; }
        decimal MaximumAllCreditValue { get; set; }
        int MaximiumLateDay { get; set; }
        int Group { get; set; }
        int Trade { get; set; }
        string Note { get; set; }
        bool IsStatement { get; set; }
        string Statement { get; set; }
        DateTime StatementDate { get; set; }
        bool IsAuthorizationVat { get; set; }
        DateTime DateAuthorizationVat { get; set; }
        DateTime DateAuthorizationVatTo { get; set; }
        int PersonAuthorizationVat { get; set; }
        bool IsTabPayerRegisterInUe { get; set; }
        string Welcome { get; set; }
        int SourceAcquisition { get; set; }
        DateTime DateAcquisition { get; set; }
        int EmployeeNumber { get; set; }
        DateTime CommemorativeDate { get; set; }
        bool IsPerson { get; set; }

        string KrsNUmber { get; set; }

        string Domain { get; set; }

        /// <summary>
        /// Excise and ExciseState use the InsERT enumerations rather than E_Excise and
        /// E_ExcisuStatus; since those enums share numeric values, a plain cast converts between
        /// them.
        /// </summary>
        InsERT.KontrahentPodatekAkcyzowyEnum Excise { get; set; }

        bool IsEInvoicePermision { get; set; }
        DateTime EInvoicePermisionDate { get; set; }
        bool IsCashMethod { get; set; }
        InsERT.KontrahentStatusAkcyzowyEnum ExciseState { get; set; }

        string Name { get; set; }
        string FullName { get; set; }
        string Street { get; set; }
        string HouseNumber { get; set; }
        string LocalNumber { get; set; }
        string ZipCode { get; set; }
        string City { get; set; }
        int Province { get; set; }
        int State { get; set; }
        int Region { get; set; }
        /// <summary>
        /// The correspondence and delivery blocks repeat the main address layout field for field,
        /// each with its own int Province and State; only the main block adds Region.
        /// </summary>
        string CorrespondenceAddressName { get; set; }
        string CorrespondenceAddressStreet { get; set; }
        string CorrespondenceAddressHouseNumber { get; set; }
        string CorrespondenceAddressLocalNumber { get; set; }
        string CorrespondenceAddressZipCode { get; set; }
        string CorrespondenceAddressCity { get; set; }
        int CorrespondenceAddressProvince { get; set; }
        int CorrespondenceAddressState { get; set; }
        string DeliveryAddressName { get; set; }
        string DeliveryAddressStreet { get; set; }
        string DeliveryAddressHouseNumber { get; set; }
        string DeliveryAddressLocalNumber { get; set; }
        string DeliveryAddressZipCode { get; set; }
        string DeliveryAddressCity { get; set; }
        int DeliveryAddressProvince { get; set; }
        int DeliveryAddressState { get; set; }
        /// <summary>
        /// This flag and IsCorrespondenceAddress are bools kept apart from their address text
        /// fields; nothing in the interface links a flag to those values, so the implementation
        /// decides how they interact.
        /// </summary>
        bool DeliveryAddress { get; set; }
        bool IsActive { get; set; }
        string Analytic { get; set; }
        bool IsCorrespondenceAddress { get; set; }
        string Nip { get; set; }
    }
}
