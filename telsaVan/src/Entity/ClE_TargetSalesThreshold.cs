/*
 * Sales target record: a name, user name and description, a DateFrom to DateTo period, Current and
 * Goal decimal values, a unit string UM, and an integer AmountType.
 */
using System;

namespace telsaVan.Entity
{
    public class ClE_TargetSalesThreshold
    {
        public int Id { get; set; }
        public string TargetName { get; set; }
        public string UserName { get; set; }
        public string Desc { get; set; }
        public DateTime DateFrom { get; set; }
        public DateTime DateTo { get; set; }
        public decimal Current { get; set; }
        public decimal Goal { get; set; }
        public string UM { get; set; }
        public int AmountType { get; set; }
    }
}
