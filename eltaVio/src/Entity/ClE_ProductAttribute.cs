/*
 * Links a product to an attribute by id and carries the attribute's name.
 */
namespace eltaVio.Entity
{
    public class ClE_ProductAttribute
    {
        public int AttributeId { get; set; }
        public int ProductId { get; set; }
        public string AttributeName { get; set; }
        public int Id { get; set; }
    }
}
