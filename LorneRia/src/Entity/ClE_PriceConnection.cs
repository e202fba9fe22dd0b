/*
 * Holds one price connection row: its id, type, price id, object id and two decimal values, all of
 * which default to 0.
 */
using System;

namespace LorneRia.Entity
{
    public class ClE_PriceConnection
    {
        public int Id{get;set;}
        public int Type{get;set;}
        public int PriceId{get;set;}
        public int ObjectId{get;set;}
        public decimal Value1{get;set;}
        public decimal Value2{get;set;}
    }
}
