/*
 * Carries one customer's values with no logic of its own: integer ids and limits, four short-typed
 * values, decimal limits and percentages, and text fields including eight generic Field slots.
 * Nothing is validated or defaulted, so any property its reader never assigns keeps the type
 * default: 0 for numbers, null for strings.
 */
namespace eltaVio.Entity
{
    public class ClE_Customer
    {
        public int Id { get; set; }
        public int Type { get; set; }
        public int GroupId { get; set; }
        public int SectorId { get; set; }
        public int DiscountId { get; set; }
        public int CaretakerId { get; set; }
        public int Price { get; set; }
        public int TerminPlatn { get; set; }
        public int LatenessMax { get; set; }
        public int CreditDocumentsMax { get; set; }
        public int RecieversPayer { get; set; }
        /// <summary>
        /// These four are short rather than bool, so a reader or encoder has to compare them as
        /// numbers instead of treating them as flags.
        /// </summary>
        public short CanPayByCredit { get; set; }
        public short Detalist { get; set; }
        public short IsPerson { get; set; }
        public short Single { get; set; }
        public decimal CreditMaxValue { get; set; }
        public decimal DocumentCreditMaxVal { get; set; }
        public decimal CardPerent { get; set; }
        public decimal CashPercent { get; set; }
        public decimal CreditPerent { get; set; }
        public decimal LeftPercent { get; set; }
        public decimal MoneyTransferPercent { get; set; }
        public string Name { get; set; }
        public string Symbol { get; set; }
        public string TIN { get; set; }
        public string PESEL { get; set; }
        public string Address { get; set; }
        public string City { get; set; }
        public string PostalCode { get; set; }
        public string Phone { get; set; }
        public string EMail { get; set; }
        public string Comment { get; set; }
        public string CompName { get; set; }
        public string CompNameFull { get; set; }
        public string Surename { get; set; }
        public string Message { get; set; }
        public string Worker { get; set; }
        /// <summary>
        /// Field1 to Field8 are untyped text slots; this class gives them no meaning beyond their
        /// position.
        /// </summary>
        public string Field1 { get; set; }
        public string Field2 { get; set; }
        public string Field3 { get; set; }
        public string Field4 { get; set; }
        public string Field5 { get; set; }
        public string Field6 { get; set; }
        public string Field7 { get; set; }
        public string Field8 { get; set; }
    }
}
