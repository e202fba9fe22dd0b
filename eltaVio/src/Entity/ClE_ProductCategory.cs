/*
 * Pairs a product group id with its name; no logic.
 */
namespace eltaVio.Entity
{
    public class ClE_ProductCategory
    {
        public int GroupId { get; set; }
        public string GroupName { get; set; }
    }
}
