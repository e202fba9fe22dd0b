/*
 * Holds one category row as filled by ClM_Customer.CustomerCategoriesList.
 */
namespace CustomPricesNew.Entity
{
    public class ClE_CuCategory
    {
        public int PgkId { get; set; }
        public int PrId { get; set; }
        public int GrkId { get; set; }
    }
}
