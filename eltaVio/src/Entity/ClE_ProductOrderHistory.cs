/*
 * One past order line of a product: document number, unit, issue date, quantity, net price and
 * discount, held as plain data.
 */
using System;

namespace eltaVio.Entity
{
    public class ClE_ProductOrderHistory
    {
        public string DocNumber { get; set; }
        public string UoM { get; set; }
        public DateTime IssueDate { get; set; }
        public decimal Quantity { get; set; }
        public decimal PriceNet { get; set; }
        public decimal Discount { get; set; }
    }
}
