/*
 * Data holder for one settlement document: ids, a short Status, decimal gross, net and left-to-pay
 * values, four dates, and a document number, title and currency as text. Dates never set stay
 * DateTime.MinValue, since DateTime is a non-nullable struct.
 */
using System;

namespace eltaVio.Entity
{
    public class ClE_DocumentSettlement
    {
        public int Id { get; set; }
        public int Type { get; set; }
        public int PayerId { get; set; }
        public int RecieverId { get; set; }
        public int ConnectedDocId { get; set; }
        public int DocumentCategory { get; set; }
        public int WarehouseId { get; set; }
        public short Status { get; set; }
        public decimal GrossValue { get; set; }
        public decimal NettValue { get; set; }
        public decimal LeftToPay { get; set; }
        public DateTime IssueDate { get; set; }
        public DateTime SellDate { get; set; }
        public DateTime PaymentDate { get; set; }
        public DateTime RealisationDate { get; set; }
        public string DokNumber { get; set; }
        public string Title { get; set; }
        public string Currency { get; set; }
    }
}
