/*
 * Ten price names and ten currency symbols, each numbered 1 to 10, kept as plain strings with no
 * logic; any unset entry stays null.
 */
namespace eltaVio.Entity
{
    public class ClE_PriceLevel
    {
        public string PriceName1 { get; set; }
        public string PriceName2 { get; set; }
        public string PriceName3 { get; set; }
        public string PriceName4 { get; set; }
        public string PriceName5 { get; set; }
        public string PriceName6 { get; set; }
        public string PriceName7 { get; set; }
        public string PriceName8 { get; set; }
        public string PriceName9 { get; set; }
        public string PriceName10 { get; set; }
        /// <summary>
        /// Symbols use the same 1 to 10 numbering as the names; there is no entry 0 here, unlike
        /// the 0 to 10 slots of ClE_Price.
        /// </summary>
        public string PriceCurSymbol1 { get; set; }
        public string PriceCurSymbol2 { get; set; }
        public string PriceCurSymbol3 { get; set; }
        public string PriceCurSymbol4 { get; set; }
        public string PriceCurSymbol5 { get; set; }
        public string PriceCurSymbol6 { get; set; }
        public string PriceCurSymbol7 { get; set; }
        public string PriceCurSymbol8 { get; set; }
        public string PriceCurSymbol9 { get; set; }
        public string PriceCurSymbol10 { get; set; }
    }
}
