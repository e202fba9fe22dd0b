/*
 * Plain data holder for a sales opportunity, covering customer, scenario and stage, who created,
 * modified and closed it, linked offer, order and end documents, amounts, terms and calendar
 * display settings.
 */
using System;

namespace calbeNo.Entity
{
    public class ClE_SaleChance
    {
        public int Id { get; set; }
        public String Name { get; set; }
        public int CustomerId { get; set; }
        public int State { get; set; }
        public int Status { get; set; }
        public int Scenario { get; set; }
        public int Stage { get; set; }
        /// <summary>
        /// The dates are non-nullable DateTime, so an unset CloseDate reads as DateTime.MinValue;
        /// RealisationDate, by contrast, is held as free text.
        /// </summary>
        public DateTime OpenDate { get; set; }
        public DateTime PlannedEndDate { get; set; }
        public DateTime CreationDate { get; set; }
        public int CreatedByUserId { get; set; }
        public DateTime ModifyDate { get; set; }
        public int ModifiedByUserId { get; set; }
        public DateTime CloseDate { get; set; }
        public int ClosedByUserId { get; set; }
        public int CaretakerId { get; set; }
        public int OfferId { get; set; }
        public decimal NettoValue { get; set; }
        public decimal GrosValue { get; set; }
        public decimal VatValue { get; set; }
        public String CurrwencySymbol { get; set; }
        public int EndDocumentType { get; set; }
        public int OrderId { get; set; }
        public int EndDocumentId { get; set; }
        public String OrderDocumentNumber { get; set; }
        public String EndDocumentNumber { get; set; }
        public int FailureId { get; set; }
        public String DeliveryConditions { get; set; }
        public String PaymentConditions { get; set; }
        public String RealisationDate { get; set; }
        public String Comment { get; set; }
        /// <summary>
        /// ShowInCalendar and SyncType are Int16 values, not bool.
        /// </summary>
        public Int16 ShowInCalendar { get; set; }
        public String Color { get; set; }
        public Int16 SyncType { get; set; }
    }
}
