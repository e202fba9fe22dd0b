/*
 * Plain data holder for an offer document header, covering its parties, dates, amounts split by
 * payment form, numbering, status flags and sync type, with no logic of its own.
 */
using System;

namespace calbeNo.Entity
{
    public class ClE_OfferDocument
    {
        public int Id { get; set; }
        public int CustomerId { get; set; }
        public int RecipientId { get; set; }
        public int DocumentType { get; set; }
        public int DocumentType2 { get; set; }
        /// <summary>
        /// Date, DateReal and DatePay are non-nullable, so an unset date reads as DateTime.MinValue
        /// rather than null.
        /// </summary>
        public DateTime Date { get; set; }
        public DateTime DateReal { get; set; }
        public DateTime DatePay { get; set; }
        public String Title { get; set; }
        public String Note { get; set; }
        public String CurrencySymbol { get; set; }
        public decimal ValueNetto { get; set; }
        public decimal ValueGros { get; set; }
        public decimal ValRest { get; set; }
        public int PriceLevelId { get; set; }
        public int WarehouseId { get; set; }
        /// <summary>
        /// Card, Prepay, Cash, DelayedPay and MoneyTransfer are separate decimal amounts; nothing
        /// here ties their sum to ValueGros or ValRest.
        /// </summary>
        public decimal Card{ get; set; }
        public decimal Prepay{ get; set; }
        public decimal Cash{ get; set; }
        public decimal DelayedPay{ get; set; }
        public decimal MoneyTransfer{ get; set; }
        /// <summary>
        /// Reservation, RegisterStatus, CalcNetto, SystemPrice and SyncType are Int16 rather than
        /// bool, so values other than 0 and 1 fit.
        /// </summary>
        public Int16 Reservation{ get; set; }
        public String DocumentNumberFull { get; set; }
        public String OriginalNumber { get; set; }
        public int AddressId { get; set; }
        public int CategoryId{ get; set; }
        public int SysId { get; set; }
        public int IdSysReal { get; set; }
        public String WzNumber { get; set; }
        public Int16 RegisterStatus { get; set; }
        public int Status { get; set; }
        public int StatusEx { get; set; }
        public Int16 CalcNetto { get; set; }
        public Int16 SystemPrice { get; set; }
        public Int16 SyncType { get; set; }
        public int BuyerIdType { get; set; }
        public String BuyerIdNumber { get; set; }
    }
}
