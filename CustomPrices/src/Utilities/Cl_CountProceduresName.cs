/*
 * Holds, as compile-time string constants, the names of the count stored procedures for the custom
 * prices data and for its customer, product, warehouse and priority lists.
 */
namespace CustomPrices.Utilities
{
    public static class Cl_CountProceduresName
    {
        public const string cnsCustomPrices = "zzs_mob_CustomPricesCount";
        public const string cnsCustomPricesCustomer = "zzs_mob_CustomPricesCustomerCount";
        public const string cnsCustomPricesProduct = "zzs_mob_CustomPricesProductCount";
        public const string cnsCustomPricesWarehouse = "zzs_mob_CustomPricesWarehouseCount";
        public const string cnsCustomPricesPriority = "zzs_mob_CustomPricesPriorityCount";
    }
}
