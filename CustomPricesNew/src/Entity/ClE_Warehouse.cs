/*
 * Holds three integer properties with no behavior, shaped like ClE_Product.
 */
namespace CustomPricesNew.Entity
{
    public class ClE_Warehouse
    {
        public int PmId { get; set; }
        public int PrId { get; set; }
        public int MagId { get; set; }
    }
}
