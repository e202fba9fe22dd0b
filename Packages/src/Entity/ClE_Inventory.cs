/*
 * Plain data holder for one inventory row: customer and package ids, added and removed quantities,
 * and a timestamp.
 */
using System;

namespace Packages.Entity
{
    public class ClE_Inventory
    {
        #region Propriedades
        public int Id { get; set; }
        public int CustomerId { get; set; }
        public int PackageId { get; set; }
        public decimal QuantityPlus { get; set; }
        public decimal QuantityMinus { get; set; }
        public DateTime Timestamp { get; set; }
        #endregion
    }
}
