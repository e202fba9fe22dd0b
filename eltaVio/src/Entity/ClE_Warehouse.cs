/*
 * Id, symbol, name and city of one warehouse; plain data.
 */
namespace eltaVio.Entity
{
    public class ClE_Warehouse
    {
        public int Id { get; set; }
        public string Symbol { get; set; }
        public string Name { get; set; }
        public string City { get; set; }
    }
}
