/*
 * Plain property bag of integer, string and short fields with no behavior or validation, so any
 * value, null strings included, can be assigned.
 */
namespace CustomPricesNew.Entity
{
    public class ClE_ObjectType
    {
        public int XorId { get; set; }
        public string Symbol { get; set; }
        public string Name { get; set; }
        public string Description { get; set; }
        public int ObTyp { get; set; }
        public int ObTypPow { get; set; }
        public short Active { get; set; }
        public int Priorytet { get; set; }
        public string Shortcut { get; set; }
    }
}
