/*
 * Plain record pairing a cashbox Id with a decimal Amount.
 */
namespace eltaVio.Entity
{
    public class ClE_Cashbox
    {
        public int Id { get; set; }
        public decimal Amount { get; set; }
    }
}
