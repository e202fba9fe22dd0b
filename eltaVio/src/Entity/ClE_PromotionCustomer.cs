/*
 * Links one customer to one promotion under its own Id.
 */
namespace eltaVio.Entity
{
    public class ClE_PromotionCustomer
    {
        public int Id { get; set; }
        public int PromotionId { get; set; }
        public int CustomerId { get; set; }
    }
}
