/*
 * A shared row holder with two ids, a type and a decimal value, all of which default to 0.
 */
using System;
namespace LorneRia.Entity
{
    public class ClE_Common
    {
        public int Id1 { get; set; }
        public int Id2 { get; set; }
        public int Type { get; set; }
        public decimal Value { get; set; }
    }
}
