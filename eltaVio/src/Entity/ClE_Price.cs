/*
 * Holds one product's prices with no logic: eleven net values, eleven gross values and eleven
 * currency strings, each numbered 0 to 10, plus ProductId, tc_Id, an OperationType byte and one
 * name string.
 */
namespace eltaVio.Entity
{
    public class ClE_Price
    {
        public int ProductId { get; set; }
        public int tc_Id { get; set; }
        public byte OperationType { get; set; }
        public string NazwaCeny1 { get; set; }
        /// <summary>
        /// Slots run from 0 to 10 here, but ClE_PriceLevel numbers its names 1 to 10, so anything
        /// that pairs the two has to settle which offset applies.
        /// </summary>
        public decimal CenaNetto0 { get; set; }
        public decimal CenaNetto1 { get; set; }
        public decimal CenaNetto2 { get; set; }
        public decimal CenaNetto3 { get; set; }
        public decimal CenaNetto4 { get; set; }
        public decimal CenaNetto5 { get; set; }
        public decimal CenaNetto6 { get; set; }
        public decimal CenaNetto7 { get; set; }
        public decimal CenaNetto8 { get; set; }
        public decimal CenaNetto9 { get; set; }
        public decimal CenaNetto10 { get; set; }
        public decimal CenaBrutto0 { get; set; }
        public decimal CenaBrutto1 { get; set; }
        public decimal CenaBrutto2 { get; set; }
        public decimal CenaBrutto3 { get; set; }
        public decimal CenaBrutto4 { get; set; }
        public decimal CenaBrutto5 { get; set; }
        public decimal CenaBrutto6 { get; set; }
        public decimal CenaBrutto7 { get; set; }
        public decimal CenaBrutto8 { get; set; }
        public decimal CenaBrutto9 { get; set; }
        public decimal CenaBrutto10 { get; set; }
        /// <summary>
        /// Currency ids are strings, one per slot, and stay null when a reader leaves a slot unset.
        /// </summary>
        public string IdWaluta0 { get; set; }
        public string IdWaluta1 { get; set; }
        public string IdWaluta2 { get; set; }
        public string IdWaluta3 { get; set; }
        public string IdWaluta4 { get; set; }
        public string IdWaluta5 { get; set; }
        public string IdWaluta6 { get; set; }
        public string IdWaluta7 { get; set; }
        public string IdWaluta8 { get; set; }
        public string IdWaluta9 { get; set; }
        public string IdWaluta10 { get; set; }
    }
}
