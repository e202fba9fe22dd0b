/*
 * Plain data holder for one line of an offer document, tied to its header by DocumentId and to a
 * product by ProductId.
 */
using System;

namespace calbeNo.Entity
{
    public class ClE_OfferDocumentLine
    {
        public int Id { get; set; }
        public int DocumentId { get; set; }
        public int ProductId { get; set; }
        public int VatId { get; set; }
        public decimal Quantity { get; set; }
        public int PriceLevel { get; set; }
        public String UoM { get; set; }
        public decimal PriceNetto { get; set; }
        /// <summary>
        /// Prices are kept both before and after discount, as net and gross decimals, alongside the
        /// line's net and gross values; nothing here keeps them consistent with Discount or
        /// Quantity.
        /// </summary>
        public decimal PriceNettoDiscount { get; set; }
        public decimal PriceGros { get; set; }
        public decimal PriceGrosDiscount { get; set; }
        public decimal ValueNetto { get; set; }
        public decimal ValueGros { get; set; }
        public String CurrencySymbol { get; set; }
        public decimal Discount { get; set; }
        public Int16 Single { get; set; }
        public String Description { get; set; }
        public int PositionId { get; set; }
        public String Note { get; set; }
        public Int16 SyncType { get; set; }
        public int SysId { get; set; }
    }
}
