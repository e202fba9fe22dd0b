/*
 * Plain record tying an AttributeId to a CuId, plus a Sync byte.
 */
namespace eltaVio.Entity
{
    public class ClE_Attribute
    {
        public int Id { get; set; }
        public int CuId { get; set; }
        public int AttributeId { get; set; }
        public byte Sync { get; set; }
    }
}
