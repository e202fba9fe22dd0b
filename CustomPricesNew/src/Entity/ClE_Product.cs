/*
 * Holds three integer properties with no behavior, shaped like ClE_Customer.
 */
namespace CustomPricesNew.Entity
{
    public class ClE_Product
    {
        public int PtId { get; set; }
        public int PrId { get; set; }
        public int TwId { get; set; }
    }
}
