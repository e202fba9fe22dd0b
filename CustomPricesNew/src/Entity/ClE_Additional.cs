/*
 * Plain holder of four integer properties with no behavior of its own.
 */
namespace CustomPricesNew.Entity
{
    public class ClE_Additional
    {
        public int PdId { get; set; }
        public int PrId { get; set; }
        public int ObId { get; set; }
        public int ObTyp { get; set; }
    }
}
