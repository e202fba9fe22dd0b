/*
 * Holds a product photo as raw bytes, with a main-photo flag and an Operation byte.
 */
namespace eltaVio.Entity
{
    public class ClE_Image
    {
        public int Id { get; set; }
        public int ProductId { get; set; }
        public byte[] Photo { get; set; }
        public bool MainPhoto { get; set; }
        public byte Operation { get; set; }
    }
}
