/*
 * One barcode of a product, with a decimal Amount for that code.
 */
namespace eltaVio.Entity
{
    public class ClE_ProductBarcode
    {
        public int Id { get; set; }
        public int ProductId { get; set; }
        public string Barcode { get; set; }
        public decimal Amount { get; set; }
    }
}
