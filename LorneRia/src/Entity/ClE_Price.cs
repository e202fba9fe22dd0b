/*
 * Holds one price record: its id, name, start and end dates, and price level, as filled by
 * PricesList.
 */
using System;
namespace LorneRia.Entity
{
    public class ClE_Price
    {
        public int Id {get;set;}
        public string Name {get;set;}
        public DateTime StartDate {get;set;}
        public DateTime EndDate {get;set;}
        public int PriceLevel {get;set;}
        
    }
}
