/*
 * Links one product to one promotion, through Promotionid, under its own Id.
 */
namespace eltaVio.Entity
{
    public class ClE_PromotionProduct
    {
        public int Id { get; set; }
        public int Promotionid { get; set; }
        public int ProductId { get; set; }
    }
}
