/*
 * One line of a stocktaking document, tied to its header by DocumentId and to a product by
 * ProductOd. It also carries the product symbol, name, unit and barcode as strings. Expected and
 * counted stock, movements, reservation, availability, lack, prices and values are all stored
 * decimals. No property computes one from another, so any relation among them is kept by whoever
 * fills them.
 */
using System;

namespace eltaVio.Entity
{
    public class ClE_StocktakingLine
    {
        public int Id { get; set; }
        public int Ordinal { get; set; }
        
        public string Description { get; set; }
        public decimal ExpectedInventory { get; set; }
        public decimal CountedInventory { get; set; }
        public decimal Expenditure { get; set; }
        public decimal Income { get; set; }
        public decimal Reservation { get; set; }
        public decimal Available { get; set; }
        public decimal Lack { get; set; }
        public decimal NetPrice { get; set; }
        public decimal GrosPrice { get; set; }
        public decimal NetValue { get; set; }
        public decimal GrosValue { get; set; }

        public int CategoryId { get; set; }
        public int ProductOd { get; set; }
        public int DocumentId { get; set; }
        public string Guid { get; set; }
        public DateTime Timestamp { get; set; }
        public Int16 SyncType { get; set; }

        public string ProductSymbol { get; set; }
        public string ProductName { get; set; }
        public string ProductUoM { get; set; }
        public string Barcode { get; set; }
    }
}
