/*
 * Data holder for one line of a document, tied to it by DocumentId. It holds the product, the
 * quantity and its unit, the net and gross price, a VAT id, the currency and a discount. Nothing
 * here derives one price from the other.
 */
namespace eltaVio.Entity
{
    public class ClE_DocumentPosition
    {
        public int Id { get; set; }
        public short Status { get; set; }
        public int DocumentId { get; set; }
        public int ProductId { get; set; }
        public decimal Quantity { get; set; }
        public string UnitOfMeasurement { get; set; }
        public decimal PriceNet { get; set; }
        public decimal PriceGros { get; set; }
        public int VatId { get; set; }
        public string Currnecy { get; set; }
        public decimal Discount { get; set; }
        public string Name { get; set; }
    }
}
