/*
 * Internal record of a product unit name with a decimal Conversion.
 */
namespace eltaVio.Entity
{
    class ClE_UM
    {
        public int Id { get; set; }
        public int ProductId { get; set; }
        public string UM { get; set; }
        public decimal Conversion { get; set; }
    }
}
