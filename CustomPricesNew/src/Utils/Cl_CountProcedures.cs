/*
 * Holds the names of the stored procedures that return record counts, one per synchronised list,
 * given as plain text to count lookups such as the GetCount calls in ClM_Product.
 */
namespace CustomPricesNew.Utils
{
    public static class Cl_CountProcedures
    {
        public const string cnsCustomer = "zzs_mob_CustomPricesNewCustomerCount";
        public const string cnsCustomerCategory = "zzs_mob_CustomPricesNewCuCategoryCount";
        public const string cnsCustomPrice = "zzs_mob_CustomPricesNewCount";
        public const string cnsWarehouse = "zzs_mob_CustomPricesNewWarehouseCount";
        public const string cnsAdditional = "zzs_mob_CustomPricesNewAdditionalCount";
        public const string cnsObjectType = "zzs_mob_CustomPricesNewPriorityCount";
        public const string cnsValues = "zzs_mob_CustomPricesNewValueCount";
        /// <summary>
        /// ClM_Product uses these two for its product and category counts; changing a value changes
        /// which procedure is run.
        /// </summary>
        public const string cnsProduct = "zzs_mob_CustomPricesNewProductCount";
        public const string cnsProductCategory = "zzs_mob_CustomPricesNewPrCategoryCount";
    }//Cl_CountProcedures
}//namespace
