/*
 * Plain data for one promotion: PriveLevel, customer and product group ids, a name, a From and To
 * date, a Dicount value and three bool switches; no logic.
 */
using System;

namespace eltaVio.Entity
{
    public class ClE_Promotion
    {
        public int Id { get; set; }
        public int PriveLevel { get; set; }
        public int CuGroupId { get; set; }
        public int PrGroupId { get; set; }
        public string Name { get; set; }
        public DateTime From { get; set; }
        public DateTime To { get; set; }
        public decimal Dicount { get; set; }
        public bool CuChoice { get; set; }
        public bool PrChoice { get; set; }
        public bool Inactive { get; set; }
    }
}
