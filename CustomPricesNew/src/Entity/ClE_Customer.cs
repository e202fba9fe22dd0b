/*
 * Holds one customer row as filled by ClM_Customer.CustomersList.
 */
namespace CustomPricesNew.Entity
{
    public class ClE_Customer
    {
        public int PkId { get; set; }
        public int PrId { get; set; }
        public int KhId { get; set; }
    }
}
