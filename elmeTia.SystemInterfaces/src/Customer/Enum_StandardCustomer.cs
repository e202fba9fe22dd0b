/*
 * Defines int-backed enumerations for customer settings. E_Excise and E_ExcisuStatus carry the
 * same numbers, in the same order of meaning, as InsERT.KontrahentPodatekAkcyzowyEnum and
 * InsERT.KontrahentStatusAkcyzowyEnum, so a cast keeps the meaning; for example,
 * (InsERT.KontrahentPodatekAkcyzowyEnum)E_Excise.UseExemption is
 * gtaKontrahentPodatekAkcyzowyZwolnij, value 2.
 */
namespace elmeTia.SystemInterfaces.Customer
{
#pragma warning disable 1591
    public enum E_CustomerKind
    {
        SupplierRecipient = 0,
        Supplier = 1,
        Recipient = 2,
        NoSupplierNoRecipient = 3
    }
    public enum E_DefaultCustomerDeductionMode
    {
        Total = 0,
        Proportional = 1,
        NoDeduction = 2
    }
    public enum E_DefalutCustomerSalesKind
    {
        All = 0,
        Investment = 1,
        Supplies = 2,
        Cost = 3
    }
    public enum E_ExcisuStatus
    {
        Indefinite = 0,
        SubjectIntermediary = 1,
        PurchaserFinal = 2
    }
    public enum E_Excise
    {
        NoCharge = 0,
        ByCardIndexProduct = 1,
        UseExemption = 2,
        Charge = 3
    }
    public enum E_DefaultMonthDeductionPurchase
    {
        CurrentMonth = 0,
        NextMonth = 1
    }
    /// <summary>
    /// Each value equals its number of months, from 0 for CurrentMonth to 12 for TwelveMonth.
    /// </summary>
    public enum E_DefaultMonthDeductionSales
    {
        CurrentMonth = 0,
        OneMonth = 1,
        TwoMonth = 2,
        ThreeMonth =3,
        FourMonth = 4,
        FiveMonth = 5,
        SixMonth = 6,
        SeventMonth = 7,
        EightMonth = 8,
        NineMonth = 9,
        TenMonth = 10,
        ElevenMonth = 11,
        TwelveMonth = 12
    }
#pragma warning restore 1591
}
