/*
 * Holds string constants whose values all start with sp_mob_ and end in Count; nothing here runs,
 * and callers read them as Cl_CountProceduresName.cnsX. Because they are const, each value is
 * copied into the calling assembly at compile time, so editing a string here changes callers only
 * after they are rebuilt.
 */
namespace eltaVio.Utilities
{
    public static class Cl_CountProceduresName
    {
        /// <summary>
        /// All 37 values differ from one another, so they can serve together as case labels in one
        /// switch without a duplicate-label error.
        /// </summary>
        public const string cnsCustomerSettlement = "sp_mob_CustomersSettlementCount";
        public const string cnsCustomerCount = "sp_mob_CustomerCount";
        public const string cnsCustomerCategory = "sp_mob_CustomerCategoriesCount";
        public const string cnsCustomerPerson = "sp_mob_CustomerPersonsCount";
        public const string cnsDiscount = "sp_mob_DiscountsCount";
        public const string cnsDocumentSettlement = "sp_mob_DocumentsSettlementCount";
        public const string cnsInventory = "sp_mob_InventoryCount";
        public const string cnsPrice = "sp_mob_PricesCount";
        public const string cnsProductCategory = "sp_mob_ProductCategoriesCount";
        public const string cnsPromotionCustomer = "sp_mob_PromotionCustomersCount";
        public const string cnsPromotionProduct = "sp_mob_PromotionProductsCount";
        /// <summary>
        /// Easily confused with cnsPromotionProduct and cnsPromotionCustomer above; the three
        /// values differ only in the word after sp_mob_Promotion.
        /// </summary>
        public const string cnsPromotions = "sp_mob_PromotionsCount";
        public const string cnsWarehousePrices = "sp_mob_WarehousesPricesCount";
        public const string cnsWarehouse = "sp_mob_WarehousesCount";
        public const string cnsProduct = "sp_mob_ProductsCount";
        public const string cnsDocumentPosition = "sp_mob_DocumentPositionCount";
        public const string cnsProductOrdersHistory = "sp_mob_ProductOrdersHistoryCount";
        public const string cnsContacts = "sp_mob_ContactsCount";
        public const string cnsVAT = "sp_mob_VATCount";
        public const string cnsCalendar = "sp_mob_CalendarCount";
        public const string cnsInstynktCu = "sp_mob_InstynktCustomersCount";
        public const string cnsInstynktPr = "sp_mob_InstynktProductsCount";
        public const string cnsImages = "sp_mob_ImagesCount";
        public const string cnsUsers = "sp_mob_UsersCount";
        public const string cnsCustomerAddress = "sp_mob_CustomerAdressCount";
        public const string cnsCustomerPhones = "sp_mob_CustomerPhonesCount";
        public const string cnsAttributes = "sp_mob_AttributesCount";
        public const string cnsCustomerAttributes = "sp_mob_CustomerAttributesCount";
        public const string cnsCustomerSectors = "sp_mob_CustomerSectorsCount";
        /// <summary>
        /// This value and cnsProductAttributes below share the start sp_mob_ProductAttributes, so a
        /// prefix match on that text would hit both.
        /// </summary>
        public const string cnsProductAttributesDictionary = "sp_mob_ProductAttributesDictionaryCount";
        public const string cnsProductAttributes = "sp_mob_ProductAttributesCount";
        public const string cnsCashRegisters = "sp_mob_CashRegistersCount";
        public const string cnsPrintLayouts = "sp_mob_PrintLayoutsCount";
        public const string cnsProductBarcodes = "sp_mob_ProductBarcodesCount";
        /// <summary>
        /// cnsFlags and cnsFlagValues differ in plural form and suffix: sp_mob_FlagsCount against
        /// sp_mob_FlagValueCount.
        /// </summary>
        public const string cnsFlags = "sp_mob_FlagsCount";
        public const string cnsFlagValues = "sp_mob_FlagValueCount";
        public const string cnsDocumentCategory = "sp_mob_DocumentCategoryCount";
    }
}
