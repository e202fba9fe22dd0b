/*
 * Data holder for one product: integer ids and counters, two short values, five decimal dimensions
 * and measures, and text identifiers, descriptions and eight generic Field slots. It has no logic,
 * so every unset number is 0 and every unset string is null.
 */
namespace eltaVio.Entity
{
    public class ClE_Product
    {
        public int ProductId { get; set; }
        public int GroupId { get; set; }
        public int DiscountId { get; set; }
        public int VATId { get; set; }
        public int ProducerId { get; set; }
        public int SupplierId { get; set; }
        public int ProductConnectedId { get; set; }
        public int PLU { get; set; }
        public int DeliveryTime { get; set; }
        /// <summary>
        /// Type and SplitPayment are short, not bool or enum, so they hold whatever numeric codes
        /// the reader stores.
        /// </summary>
        public short Type { get; set; }
        public short SplitPayment { get; set; }
        public decimal Depth { get; set; }
        public decimal Height { get; set; }
        public decimal Width { get; set; }
        public decimal Weight { get; set; }
        public decimal Volume { get; set; }
        public string Symbol { get; set; }
        public string Name { get; set; }
        public string Barcode { get; set; }
        public string CNcode { get; set; }
        public string Comment { get; set; }
        public string Description { get; set; }
        public string MeasurementUnit { get; set; }
        public string PKWiU { get; set; }
        public string Producer { get; set; }
        public string SaleUM { get; set; }
        /// <summary>
        /// Field1 to Field8 carry the same names as the eight Field slots of ClE_Customer.
        /// </summary>
        public string Field1 { get; set; }
        public string Field2 { get; set; }
        public string Field3 { get; set; }
        public string Field4 { get; set; }
        public string Field5 { get; set; }
        public string Field6 { get; set; }
        public string Field7 { get; set; }
        public string Field8 { get; set; }
    }
}
