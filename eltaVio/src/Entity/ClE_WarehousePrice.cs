/*
 * Internal record of six decimal prices, Price1 to Price6, for one product in one warehouse.
 */
namespace eltaVio.Entity
{
    internal class ClE_WarehousePrice
    {
        public int ProductId{get;set;}
        public int WarehouseId{get;set;}
        public decimal Price1{get;set;}
        public decimal Price2{get;set;}
        public decimal Price3{get;set;}
        public decimal Price4{get;set;}
        public decimal Price5{get;set;}
        public decimal Price6{get;set;}  
    }
}
