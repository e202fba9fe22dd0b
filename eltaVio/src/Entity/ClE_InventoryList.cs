/*
 * Stock and reserve for one product in one warehouse, with a long Timestamp and an OperationType
 * byte.
 */
namespace eltaVio.Entity
{
    public class ClE_InventoryList
    {
        public int ProductId { get; set; }
        public int WarehouseId { get; set; }
        public decimal Inventory { get; set; }
        public decimal Reserve { get; set; }
        public long Timestamp { get; set; }
        public byte OperationType { get; set; }
    }
}
