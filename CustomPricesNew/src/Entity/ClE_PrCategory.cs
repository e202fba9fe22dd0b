/*
 * Holds three integer properties with no behavior, shaped like ClE_CuCategory.
 */
namespace CustomPricesNew.Entity
{
    public class ClE_PrCategory
    {
        public int PgtId { get; set; }
        public int PrId { get; set; }
        public int GrtId { get; set; }
    }
}
