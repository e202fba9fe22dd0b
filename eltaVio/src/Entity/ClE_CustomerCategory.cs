/*
 * Pairs a customer group id with its name; no logic.
 */
namespace eltaVio.Entity
{
    public class ClE_CustomerCategory
    {
        public int GroupId { get; set; }
        public string GroupName { get; set; }
    }
}
