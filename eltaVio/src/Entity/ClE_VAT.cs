/*
 * VAT rate record: its id, a decimal VatValue, a symbol and a name.
 */
namespace eltaVio.Entity
{
    public class ClE_VAT
    {
        public int VatId { get; set; }
        public decimal VatValue { get; set; }
        public string Symbol { get; set; }
        public string Name { get; set; }
    }
}
