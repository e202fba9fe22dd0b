/*
 * Header of a stocktaking document. It holds the warehouse and cumulative number, the status, and
 * a number split into Number, NumberExtension and NumberFull. It also holds the issue and
 * warehouse dates, the value, the issuer and approver, a category, titles, notes, a price level, a
 * Guid string, a timestamp and SyncType. NumberFull is stored on its own, and nothing here builds
 * it from the other two.
 */
using System;

namespace eltaVio.Entity
{
    public class ClE_StocktakingDocument
    {
        public int Id { get; set; }
        public int Type { get; set; }

        public int WarehouseId { get; set; }
        public string CumulativeStocktakingNo { get; set; }

        public int Status { get; set; }
        public int Number { get; set; }
        public string NumberExtension { get; set; }
        public string NumberFull { get; set; }

        public DateTime IssueDate { get; set; }
        public string IssueCity { get; set; }
        public DateTime WarehouseDate { get; set; }
        public decimal Value { get; set; }
        public string IssuedBy { get; set; }
        public string ApprovedBy { get; set; }

        public int CategoryId { get; set; }
        public string Title { get; set; }
        public string Subtitle { get; set; }
        public string Notes { get; set; }
        
        public int PriceLevel { get; set; }
        public string Guid { get; set; }
        public DateTime Timestamp { get; set; }
        public Int16 SyncType { get; set; }
    }
}
