/*
 * One customer's Owe and Have totals with a long Timestamp; no logic.
 */
namespace eltaVio.Entity
{
    public class ClE_CustomerSettlement
    {
        public int CustomerId { get; set; }
        public decimal Owe { get; set; }
        public decimal Have { get; set; }
        public long Timestamp { get; set; }
    }
}
