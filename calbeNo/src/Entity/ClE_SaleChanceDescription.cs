/*
 * Holds a description text with its own id, a TransactionId and a sync type.
 */
using System;

namespace calbeNo.Entity
{
    public class ClE_SaleChanceDescription
    {
        public int Id { get; set; }
        public String Description { get; set; }
        public int TransactionId { get; set; }
        public Int16 SyncType { get; set; }
    }
}
