/*
 * A named target for the span from DateFrom to DateTo. It holds Current against Goal as decimals,
 * with a UM unit string.
 */
using System;

namespace eltaVio.Entity
{
    public class ClE_Target
    {
        public int Id { get; set; }
        public string Name { get; set; }
        public string Desc { get; set; }
        public System.DateTime DateFrom { get; set; }
        public System.DateTime DateTo { get; set; }
        public decimal Current { get; set; }
        public decimal Goal { get; set; }
        public string UM { get; set; }
    }
}
