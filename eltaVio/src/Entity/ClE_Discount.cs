/*
 * Plain record of a discount id, its name and a decimal percentage.
 */
namespace eltaVio.Entity
{
    public class ClE_Discount
    {
        public int DiscountId { get; set; }
        public string DiscountName { get; set; }
        public decimal Percentage { get; set; }
    }
}
