/*
 * Declared without an access modifier, so unlike the other entity classes it is internal and
 * usable only inside its own assembly; it has no behavior.
 */
namespace CustomPricesNew.Entity
{
    class ClE_Value
    {
        public int PwId { get; set; }
        public int PrId { get; set; }
        public int Lp { get; set; }
        public decimal IloscOd { get; set; }
        public decimal IloscDo { get; set; }
        public decimal Wartosc { get; set; }
        public int XvId { get; set; }
        public short Aktywny { get; set; }
        public string Description { get; set; }
    }
}
