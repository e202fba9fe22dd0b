/*
 * Static entry points that pass a SqlConnection, a device id and paging values to business classes
 * and return their results, mostly as JSON strings. Most data sets come as a group of methods. A
 * count method asks a stored procedure how many records are pending and runs the set's END method
 * itself when that count is zero. A list method returns one packet. An OK method and an END method
 * hand the set's own one to three name strings to ClM_Object.ProcedureOK or ProcedureEND.
 * Change-tracked sets repeat the pattern with a packet number and a timestamp, through
 * GetChangesCount, ProcedureModifiedOK and ProcedureModifiedEND; the variants suffixed New drop
 * the packet number. The class declares no fields, so any state shared between calls lives in the
 * database or in the business classes.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data.SqlClient;
using eltaVio.Entity;
using eltaVio.Buisness;
using MobileBase.Buisness;
using ClE_ChangesCount = MobileBase.Entity.ClE_ChangesCount;
using ClM_Object = MobileBase.Buisness.ClM_Object;

namespace eltaVio
{
    /// <summary>
    /// The Class Variables region is empty and every member is static, so nothing links two calls
    /// except the connection and device id the caller passes; the aliases for ClE_ChangesCount and
    /// ClM_Object above make the unqualified names mean the MobileBase types, even if an imported
    /// namespace declares types with the same names.
    /// </summary>
    public class Cl_eltaVio
    {
        #region Class Variables
        #endregion
        #region Methods
        #region Class Interface Methods

        /// <summary>
        /// Reads the order history for one customer and one product, passing vrpType through
        /// unchanged, and serializes the result with ClM_ProductOrderHistory.ConvertToJSON; no
        /// device id is involved, so this read is not tied to any packet bookkeeping.
        /// </summary>
        public static string ListProductOrdersHistory(
                           SqlConnection vrpConnection,
                           int vrpCustomerId,
                           int vrpProductId,
                           byte vrpType)
        {
            return ClM_ProductOrderHistory.ConvertToJSON(ClM_ProductOrderHistory.ListProductOrdersHistory(vrpConnection, vrpCustomerId, vrpProductId, vrpType));

        }

        /// <summary>
        /// END step for the order-history set, keyed on the pair "ob_Id" and "tw_Id" with the third
        /// name left null; ProductOrdersHistoryOK below passes the same pair, so both calls name
        /// the same set.
        /// </summary>
        public static void ProductOrdersHistoryEND(
                            SqlConnection vrpConnection,
                            string vrpDeviceId)
        {
            MobileBase.Buisness.ClM_Object.ProcedureEND(vrpConnection, vrpDeviceId, "ob_Id", "tw_Id", null);

        }

        /// <summary>
        /// OK step for the order-history set: forwards the caller's record count and device id with
        /// the same "ob_Id"/"tw_Id" pair used by ProductOrdersHistoryEND.
        /// </summary>
        public static void ProductOrdersHistoryOK(
                          SqlConnection vrpConnection,
                          int vrpNumberOfRecords,
                          string vrpDeviceId)
        {
            MobileBase.Buisness.ClM_Object.ProcedureOK(vrpConnection, vrpNumberOfRecords, vrpDeviceId, "ob_Id", "tw_Id", null);

        }

        /// <summary>
        /// Reads extra customer data for one customer id and serializes it with
        /// ClM_Customer.ConvertToJSONMoreData, a different converter from the one ListCustomer
        /// uses.
        /// </summary>
        public static string GetCustomerMoreData(
                          SqlConnection vrpConnection,
                          int vrpCustomerId)
        {
            return ClM_Customer.ConvertToJSONMoreData(ClM_Customer.GetCustomerMoreData(vrpConnection, vrpCustomerId));

        }

        /// <summary>
        /// Unlike the other count methods this returns the raw count as an int, not JSON, and adds
        /// no packet offset; when the count is zero DocumentPositionEND has already run by the time
        /// the caller sees the result.
        /// </summary>
        public static int DocumentPositionCount(SqlConnection vrpConnection,
                                                int vrpPacketSize,
                                                string vrpDeviceId,
                                                int vrpDocumentId,
                                                int vrpDocumentType)
        {
            // ClM_DocumentPosition.GetCount is given the document id and document type in place of
            // an existing-packet count, so the count is scoped to one document.
            int lrcDocCount = ClM_DocumentPosition.GetCount(vrpConnection, vrpDeviceId, "sp_mob_DocumentPositionCount", vrpDocumentId, vrpDocumentType);

            // Check Count of Document
            if (lrcDocCount == 0)
            {
                // Call END Package
                DocumentPositionEND(vrpConnection, vrpDeviceId);
            }

            // Return Mound of Documents
            return lrcDocCount;
        }

        /// <summary>
        /// Returns an ArrayList rather than a string, since ClM_DocumentPosition.ConvertToJSON
        /// produces that type; note the business call takes the device id before the record count,
        /// the reverse of this method's parameters.
        /// </summary>
        public static ArrayList ListDocumentPosition(SqlConnection vrpConnection,
                                                     int vrpNumberOfRecords,
                                                     string vrpDeviceId,
                                                     int vrpDocumentType)
        {
            return ClM_DocumentPosition.ConvertToJSON(ClM_DocumentPosition.ListDocumentPosition(vrpConnection, vrpDeviceId, vrpNumberOfRecords, vrpDocumentType));
        }

        /// <summary>
        /// END step for document positions, keyed on "ob_Id" alone; the order-history END also
        /// starts with "ob_Id" but adds "tw_Id", which is what tells the two sets apart.
        /// </summary>
        public static void DocumentPositionEND(SqlConnection vrpConnection,
                                             string vrpDeviceId)
        {
            MobileBase.Buisness.ClM_Object.ProcedureEND(vrpConnection, vrpDeviceId, "ob_Id", null, null);
        }

        /// <summary>
        /// OK step for document positions with the single name "ob_Id", matching
        /// DocumentPositionEND.
        /// </summary>
        public static void DocumentPositionOK(SqlConnection vrpConnection,
                                           int vrpNumberOfRecords,
                                           string vrpDeviceId)
        {
            MobileBase.Buisness.ClM_Object.ProcedureOK(vrpConnection, vrpNumberOfRecords, vrpDeviceId, "ob_Id", null, null);
        }

        /// <summary>
        /// Count pattern shared by most data sets: GetCount runs the named stored procedure for the
        /// device, given vrpExistingCount, which is read as packets because it is multiplied by the
        /// packet size. A zero count triggers CustomerPersonEND. The reported total is pending plus
        /// already-held records: 30 pending with 2 packets of 50 held gives 30 + 2 * 50 = 130, sent
        /// with packet size 50. The multiplication is int arithmetic and wraps silently past
        /// int.MaxValue in the default unchecked context.
        /// </summary>
        public static string CustomerPersonCount(SqlConnection vrpConnection,
                                                int vrpPacketSize,
                                                string vrpDeviceId,
                                                int vrpExistingCount)
        {
            // ClM_Object here is the MobileBase class through the alias at the top, the same class
            // the fully qualified calls below use.
            int lrcDocCount = ClM_Object.GetCount(vrpConnection, vrpDeviceId, "sp_mob_CustomerPersonsCount", vrpExistingCount);

            // Check Count of Document
            if (lrcDocCount == 0)
            {
                // Call END Package
                CustomerPersonEND(vrpConnection, vrpDeviceId);
            }

            // Return Document Count
            return MobileBase.Buisness.ClM_Object.ConvertCountToJSON((lrcDocCount + vrpExistingCount * vrpPacketSize), vrpPacketSize);
        }

        /// <summary>
        /// Reads one packet of customer persons; the business call takes the device id before the
        /// record count, so the argument order differs from this method's signature.
        /// </summary>
        public static string CustomerPersonList(SqlConnection vrpConnection,
                                               int vrpNumberOfRecords,
                                               string vrpDeviceId
                                               )
        {
            return ClM_CustomerPerson.ConvertToJSON(ClM_CustomerPerson.ListCustomerPerson(vrpConnection, vrpDeviceId, vrpNumberOfRecords));
        }

        /// <summary>
        /// END step for customer persons, keyed on "pk_Id"; CustomerPersonCount calls this itself
        /// when no records remain.
        /// </summary>
        public static void CustomerPersonEND(SqlConnection vrpConnection,
                                            string vrpDeviceId)
        {
            MobileBase.Buisness.ClM_Object.ProcedureEND(vrpConnection, vrpDeviceId, "pk_Id", null, null);
        }

        /// <summary>
        /// OK step for customer persons with the same "pk_Id" name as CustomerPersonEND; the method
        /// name is plural while the END method's is singular, so callers must use these exact
        /// spellings.
        /// </summary>
        public static void CustomerPersonsOK(SqlConnection vrpConnection,
                                           int vrpNumberOfRecords,
                                           string vrpDeviceId)
        {
            MobileBase.Buisness.ClM_Object.ProcedureOK(vrpConnection, vrpNumberOfRecords, vrpDeviceId, "pk_Id", null, null);
        }

        /// <summary>
        /// Reads one packet of discounts and serializes it; the record count goes before the device
        /// id in the business call.
        /// </summary>
        public static string ListDiscount(SqlConnection vrpConnection,
                                               int vrpNumberOfRecords,
                                               string vrpDeviceId)
        {
            return ClM_Discount.ConvertToJSON(ClM_Discount.ListDiscount(vrpConnection, vrpNumberOfRecords, vrpDeviceId));
        }

        /// <summary>
        /// Reads one packet of prices for the device and serializes it with
        /// ClM_Price.ConvertToJSON, the converter the price change lists also use.
        /// </summary>
        public static string ListPrice(SqlConnection vrpConnection,
                                               int vrpNumberOfRecords,
                                               string vrpDeviceId)
        {
            return ClM_Price.ConvertToJSON(ClM_Price.ListPrice(vrpConnection, vrpNumberOfRecords, vrpDeviceId));
        }

        /// <summary>
        /// Reads the prices of a single product without any device id and serializes them with
        /// ConvertToJSONProductPrices, not the packet converter.
        /// </summary>
        public static string GetProductPrices(
                        SqlConnection vrpConnection,
                        int vrpProductId)
        {
            return ClM_Price.ConvertToJSONProductPrices(ClM_Price.ProductPrice(vrpConnection, vrpProductId));
        }

        /// <summary>
        /// Reads stock for one product for this device; vrpAccuracy is passed straight to
        /// ClM_Inventory, which decides what it affects.
        /// </summary>
        public static string GetProductInventory(SqlConnection vrpConnection, int vrpProductId, string vrpDeviceId, byte vrpAccuracy)
        {
            return ClM_Inventory.ConvertToJSON(ClM_Inventory.GetProductInventory(vrpConnection, vrpProductId, vrpDeviceId, vrpAccuracy));
        }

        /// <summary>
        /// Same count pattern as CustomerPersonCount, on "sp_mob_DiscountsCount"; a zero count runs
        /// DiscountEND, so the "rt_Id" set is closed before the JSON is returned.
        /// </summary>
        public static string GetDiscountCount(SqlConnection vrpConnection,
                                                int vrpPacketSize,
                                                string vrpDeviceId,
                                                int vrpExistingCount)
        {
            // The stored procedure name is the only thing that selects the data set inside
            // GetCount; the END call below must name the matching set.
            int lrcDocCount = ClM_Object.GetCount(vrpConnection, vrpDeviceId, "sp_mob_DiscountsCount", vrpExistingCount);

            // Check Count of Document
            if (lrcDocCount == 0)
            {
                // Call END Package
                DiscountEND(vrpConnection, vrpDeviceId);
            }

            // Return Document Count
            return MobileBase.Buisness.ClM_Object.ConvertCountToJSON((lrcDocCount + vrpExistingCount * vrpPacketSize), vrpPacketSize);
        }

        /// <summary>
        /// Changes-count pattern: GetChangesCount is given up to three name strings and the device
        /// id, and its ClE_ChangesCount result is turned into JSON together with the packet size.
        /// "rt_Id" is the same name DiscountOK, DiscountEND and the discount change OK and END use.
        /// </summary>
        public static string GetDiscountChangesCount(
                  SqlConnection vrpConnection, int vrpPacketSize, string vrpDeviceId)
        {
            ClE_ChangesCount lrcChangesCount = new ClE_ChangesCount();

            return MobileBase.Buisness.ClM_Object.ConvertChangesCountToJSON(ClM_Object.GetChangesCount(vrpConnection, "rt_Id", null, null, vrpDeviceId), vrpPacketSize);
        }

       /// <summary>
       /// Returns the string from ClM_Product.GetProductFullDesc as it is, with no separate
       /// conversion step.
       /// </summary>
       public static string GetProductFullDesc(
                       SqlConnection vrpConnection,
                       int vrpProductId)
       {
           return ClM_Product.GetProductFullDesc(vrpConnection, vrpProductId);
       }

       /// <summary>
       /// Count pattern on "sp_mob_CustomerCount"; a zero count runs CustomerEND, which uses the
       /// same "kh_Id" name as CustomerOK.
       /// </summary>
       public static string GetCustomerCount(SqlConnection vrpConnection,
                                              int vrpPacketSize,
                                              string vrpDeviceId,
                                              int vrpExistingCount)
       {
           int lrcDocCount = ClM_Object.GetCount(vrpConnection, vrpDeviceId, "sp_mob_CustomerCount", vrpExistingCount);

           // Check Count of Document
           if (lrcDocCount == 0)
           {
               // Call END Package
               
               CustomerEND(vrpConnection, vrpDeviceId);
           }

           // Return Document Count
           return MobileBase.Buisness.ClM_Object.ConvertCountToJSON((lrcDocCount + vrpExistingCount * vrpPacketSize), vrpPacketSize);
       }

       /// <summary>
       /// Counts customer changes for the device under "kh_Id"; the customer settlement sets also
       /// start with "kh_Id" but add "zobowiazania" and "naleznosci", which keeps them apart.
       /// </summary>
       public static string GetCustomerChangesCount(
                  SqlConnection vrpConnection, int vrpPacketSize, string vrpDeviceId)
       {
           ClE_ChangesCount lrcChangesCount = new ClE_ChangesCount();

           return MobileBase.Buisness.ClM_Object.ConvertChangesCountToJSON(ClM_Object.GetChangesCount(vrpConnection, "kh_Id", null, null, vrpDeviceId), vrpPacketSize);
       }

       /// <summary>
       /// Returns one customer as JSON, with the keys of CustomerGet.
       /// </summary>
       public static string GetCustomer(
                         SqlConnection vrpConnection,
                         int vrpCustomerId)
       {
          // JSON.JSON.JsonEncode serializes the Hashtable from ClM_Customer.CustomerGet as it is,
          // whereas the CustomerGet method further down returns that Hashtable without serializing
          // it.
          return JSON.JSON.JsonEncode(ClM_Customer.CustomerGet(vrpConnection, vrpCustomerId));
       }

       /// <summary>
       /// Reads one packet of customers and serializes it with ClM_Customer.ConvertToJSON, the same
       /// converter ListCustomerChanges uses, so full and change packets share one JSON shape.
       /// </summary>
       public static string ListCustomer(SqlConnection vrpConnection,
                                              int vrpNumberOfRecords,
                                              string vrpDeviceId)
       {
           return ClM_Customer.ConvertToJSON(ClM_Customer.ListCustomer(vrpConnection, vrpNumberOfRecords, vrpDeviceId));
       }

       /// <summary>
       /// Change-list pattern: one packet of changed customers chosen by packet number and
       /// timestamp. The same vrpPacketNumber and vrpTimestamp are what CustomerChangesOK expects
       /// afterwards, and CustomerChangesEND takes the timestamp alone.
       /// </summary>
       public static string ListCustomerChanges(SqlConnection vrpConnection,
                                          int vrpNumberOfRecords,
                                          int vrpPacketNumber,
                                          long vrpTimestamp,
                                          string vrpDeviceId)
       {
           return ClM_Customer.ConvertToJSON(ClM_Customer.ListCustomerChanges(vrpConnection, vrpNumberOfRecords, vrpPacketNumber, vrpTimestamp, vrpDeviceId));
       }

       /// <summary>
       /// Count pattern on "sp_mob_WarehousesCount"; a zero count runs WarehouseEND ("mag_Id").
       /// </summary>
       public static string GetWarehouseCount(SqlConnection vrpConnection,
                                      int vrpPacketSize,
                                      string vrpDeviceId,
                                      int vrpExistingCount)
       {
           int lrcDocCount = ClM_Object.GetCount(vrpConnection, vrpDeviceId, "sp_mob_WarehousesCount", vrpExistingCount);

           // Check Count of Document
           if (lrcDocCount == 0)
           {
               // Call END Package
               
               WarehouseEND(vrpConnection, vrpDeviceId);
           }

           // Return Document Count
           return MobileBase.Buisness.ClM_Object.ConvertCountToJSON((lrcDocCount + vrpExistingCount * vrpPacketSize), vrpPacketSize);
       }

       /// <summary>
       /// Counts warehouse changes under "mag_Id", matching WarehouseChangesOK and
       /// WarehouseChangesEND.
       /// </summary>
       public static string GetWarehouseChangesCount(
                 SqlConnection vrpConnection, int vrpPacketSize, string vrpDeviceId)
       {
           ClE_ChangesCount lrcChangesCount = new ClE_ChangesCount();

           return MobileBase.Buisness.ClM_Object.ConvertChangesCountToJSON(ClM_Object.GetChangesCount(vrpConnection, "mag_Id", null, null, vrpDeviceId), vrpPacketSize);
       }

       /// <summary>
       /// Count pattern on "sp_mob_WarehousesPricesCount"; a zero count runs WarehousePriceEND,
       /// keyed on "tw_Id" plus "cenynamagazynie".
       /// </summary>
       public static string GetWarehousePriceCount(SqlConnection vrpConnection,
                                                    int vrpPacketSize,
                                                    string vrpDeviceId,
                                                    int vrpExistingCount)
       {
           int lrcDocCount = ClM_Object.GetCount(vrpConnection, vrpDeviceId, "sp_mob_WarehousesPricesCount", vrpExistingCount);

           // Check Count of Document
           if (lrcDocCount == 0)
           {
               // Call END Package

               WarehousePriceEND(vrpConnection, vrpDeviceId);
           }

           // Return Document Count
           return MobileBase.Buisness.ClM_Object.ConvertCountToJSON((lrcDocCount + vrpExistingCount * vrpPacketSize), vrpPacketSize);
       }

       /// <summary>
       /// Overload taking (int packet size, string device id); the overload further down takes
       /// (string device id, int packet size). Both pass "tw_Id" and "cenynamagazynie" to
       /// GetChangesCount, so they give the same result and differ only in argument order.
       /// </summary>
       public static string GetWarehousePricesChangesCount(
                     SqlConnection vrpConnection, int vrpPacketSize, string vrpDeviceId)
       {
           ClE_ChangesCount lrcChangesCount = new ClE_ChangesCount();

           return MobileBase.Buisness.ClM_Object.ConvertChangesCountToJSON(ClM_Object.GetChangesCount(vrpConnection, "tw_Id", "cenynamagazynie", null, vrpDeviceId), vrpPacketSize);
       }

       /// <summary>
       /// Reads one packet of warehouses and serializes it with ClM_Warehouse.ConvertToJSON, shared
       /// with ListWarehouseChanges.
       /// </summary>
       public static string ListWarehouse(SqlConnection vrpConnection,
                                              int vrpNumberOfRecords,
                                              string vrpDeviceId)
       {
           return ClM_Warehouse.ConvertToJSON(ClM_Warehouse.ListWarehouse(vrpConnection, vrpNumberOfRecords, vrpDeviceId));
       }

       /// <summary>
       /// Reads one packet of warehouse prices; ListWarehousePriceChanges uses the same converter.
       /// </summary>
       public static string ListWarehousePrice(SqlConnection vrpConnection,
                                              int vrpNumberOfRecords,
                                              string vrpDeviceId)
       {
           return ClM_WarehousePrice.ConvertToJSON(ClM_WarehousePrice.ListWarehousePrice(vrpConnection, vrpNumberOfRecords, vrpDeviceId));
       }

        /// <summary>
        /// Count pattern, but the count comes from ClM_Inventory.GetCount rather than ClM_Object; a
        /// zero count runs InventoryEND with the pair "st_TowId" and "st_MagId".
        /// </summary>
        public static string GetInventoryCount(SqlConnection vrpConnection,
                                               int vrpPacketSize,
                                               string vrpDeviceID,
                                               int vrpExistingCount)
       {

            // The parameter is spelled vrpDeviceID here; it is passed on unchanged, and the same
            // variable is also handed to InventoryEND below.
            int lrcDocCount = ClM_Inventory.GetCount(vrpConnection, vrpDeviceID, "sp_mob_InventoryCount", vrpExistingCount);

            // Check Count of Document
            if (lrcDocCount == 0)
            {
                // Call END Package
                InventoryEND(vrpConnection, vrpDeviceID);
            }

            // Return Document Count
           return MobileBase.Buisness.ClM_Object.ConvertCountToJSON((lrcDocCount + vrpExistingCount * vrpPacketSize), vrpPacketSize);
       }

       /// <summary>
       /// Counts stock changes under the pair "st_TowId" and "st_MagId", the same pair
       /// InventoryChangesOK and InventoryChangesEND use.
       /// </summary>
       public static string GetInventoryChangesCount(
                     SqlConnection vrpConnection, int vrpPacketSize, string vrpDeviceId)
       {
           ClE_ChangesCount lrcChangesCount = new ClE_ChangesCount();

           return MobileBase.Buisness.ClM_Object.ConvertChangesCountToJSON(ClM_Object.GetChangesCount(vrpConnection, "st_TowId", "st_MagId", null, vrpDeviceId), vrpPacketSize);
       }

        /// <summary>
        /// New variant: same pair, but through GetChangesCountNew, which belongs with the
        /// packet-number-free calls ListInventoryChangesNew, InventoryChangesOKNew and
        /// InventoryChangesENDNew.
        /// </summary>
        public static string GetInventoryChangesCountNew(
                    SqlConnection vrpConnection, int vrpPacketSize, string vrpDeviceId)
        {
            ClE_ChangesCount lrcChangesCount = new ClE_ChangesCount();

            return MobileBase.Buisness.ClM_Object.ConvertChangesCountToJSON(ClM_Object.GetChangesCountNew(vrpConnection, "st_TowId", "st_MagId", null, vrpDeviceId), vrpPacketSize);
        }


        /// <summary>
        /// Returns the product image string from ClM_Product.ProductImegeGet unchanged; the method
        /// name there is spelled as shown.
        /// </summary>
        public static string GetProdImage(SqlConnection vrpConnection, int vrpProductId)
        {
            return ClM_Product.ProductImegeGet(vrpConnection, vrpProductId);
        }

        /// <summary>
        /// Reads the device's price levels and serializes them; there is no record count, so this
        /// call is not paged.
        /// </summary>
        public static string GetPriceLevel(SqlConnection vrpConnection, string vrpDeviceId)
        {
            return ClM_PriceLevel.ConvertToJSON(ClM_PriceLevel.GetPriceLevel(vrpConnection, vrpDeviceId));
        }

        /// <summary>
        /// Counts price level changes under "twp_Id", the name PriceLevelOK and PriceLevelEND also
        /// use.
        /// </summary>
        public static string GetPriceLevelsChangesCount(
             SqlConnection vrpConnection, int vrpPacketSize, string vrpDeviceId)
        {
            ClE_ChangesCount lrcChangesCount = new ClE_ChangesCount();

            return MobileBase.Buisness.ClM_Object.ConvertChangesCountToJSON(ClM_Object.GetChangesCount(vrpConnection, "twp_Id", null, null, vrpDeviceId), vrpPacketSize);
        }

        /// <summary>
        /// Reads one packet of customer settlements; ListCustomerSettlementChanges reuses the same
        /// converter.
        /// </summary>
        public static string ListCustomerSettlement(SqlConnection vrpConnection,
                                                    int vrpNumberOfRecords,
                                                    string vrpDeviceId)
        {
            return ClM_CustomerSettlement.ConvertToJSON(ClM_CustomerSettlement.ListCustomerSettlement(vrpConnection, vrpNumberOfRecords, vrpDeviceId));

        }
        /// <summary>
        /// Count pattern with the count taken from ClM_Price.GetCount on "sp_mob_PricesCount"; a
        /// zero count runs PriceEND ("tc_Id").
        /// </summary>
        public static string GetPriceCount(SqlConnection vrpConnection,
                                               int vrpPacketSize,
                                               string vrpDeviceId,
                                               int vrpExistingCount)
        {

            int lrcDocCount = ClM_Price.GetCount(vrpConnection, vrpDeviceId, "sp_mob_PricesCount", vrpExistingCount);

            // Check Count of Document
            if (lrcDocCount == 0)
            {
                // Call END Package
                PriceEND(vrpConnection, vrpDeviceId);
            }

            // Return Document Count
            return MobileBase.Buisness.ClM_Object.ConvertCountToJSON((lrcDocCount + vrpExistingCount * vrpPacketSize), vrpPacketSize);
        }

        /// <summary>
        /// Counts price changes under "tc_Id" and passes the returned ClE_ChangesCount object to
        /// the converter with the packet size.
        /// </summary>
        public static string GetPricesChangesCount(
             SqlConnection vrpConnection, int vrpPacketSize, string vrpDeviceId)
        {
            ClE_ChangesCount lrcChangesCount = new ClE_ChangesCount();

            // The changes count is kept in a local before conversion instead of being passed
            // inline as in most sibling methods.
            ClE_ChangesCount lrcCount = ClM_Object.GetChangesCount(vrpConnection, "tc_Id", null, null, vrpDeviceId);

            lrcCount.Count = lrcCount.Count;

            return MobileBase.Buisness.ClM_Object.ConvertChangesCountToJSON(lrcCount, vrpPacketSize);
        }

         /// <summary>
         /// New variant of the price changes count, using GetChangesCountNew with the same "tc_Id"
         /// name; it pairs with ListPricesChangesNew, PriceChangesOKNew and PriceChangesENDNew.
         /// </summary>
         public static string GetPricesChangesCountNew(
          SqlConnection vrpConnection, int vrpPacketSize, string vrpDeviceId)
        {
            ClE_ChangesCount lrcChangesCount = new ClE_ChangesCount();

            ClE_ChangesCount lrcCount = ClM_Object.GetChangesCountNew(vrpConnection, "tc_Id", null, null, vrpDeviceId); 

            lrcCount.Count = lrcCount.Count;

            return MobileBase.Buisness.ClM_Object.ConvertChangesCountToJSON(lrcCount, vrpPacketSize);
        }

        /// <summary>
        /// Unlike most count methods here, the JSON total is lrcDocCount alone with no packet
        /// offset: 30 pending with 2 packets of 50 held reports 30, not 130. A zero count still
        /// runs ProductEND ("tw_Id").
        /// </summary>
        public static string GetProductsCount(SqlConnection vrpConnection,
                                              int vrpPacketSize,
                                              string vrpDeviceId,
                                              int vrpExisitingCount)
        {
            // The count comes from ClM_Product.GetCount; the parameter is spelled
            // vrpExisitingCount and is forwarded unchanged.
            int lrcDocCount = ClM_Product.GetCount(vrpConnection, vrpDeviceId, "sp_mob_ProductsCount", vrpExisitingCount);

            // Check Count of Document
            if (lrcDocCount == 0)
            {
                // Call END Package
                ProductEND(vrpConnection, vrpDeviceId);
            }

            // Return Document Count
            return MobileBase.Buisness.ClM_Object.ConvertCountToJSON(lrcDocCount, vrpPacketSize);
        }

        /// <summary>
        /// Counts product changes under "tw_Id" alone; the warehouse-price calls use "tw_Id" with
        /// "cenynamagazynie", so the second name is what separates those sets.
        /// </summary>
        public static string GetProductsChangesCount(
             SqlConnection vrpConnection, int vrpPacketSize, string vrpDeviceId)
        {
            ClE_ChangesCount lrcChangesCount = new ClE_ChangesCount();

            return MobileBase.Buisness.ClM_Object.ConvertChangesCountToJSON(ClM_Object.GetChangesCount(vrpConnection, "tw_Id", null, null, vrpDeviceId), vrpPacketSize);
        }

        /// <summary>
        /// Reads one packet of products; ListProductChanges uses the same converter, so full and
        /// change packets share a shape.
        /// </summary>
        public static string ListProduct(SqlConnection vrpConnection,
                                              int vrpNumberOfRows,
                                              string vrpDeviceId)
        {
            return ClM_Product.ConvertToJSON(ClM_Product.ListProduct(vrpConnection, vrpNumberOfRows, vrpDeviceId)); ;

        }

        /// <summary>
        /// Reads one packet of promotions; ListPromotionChanges uses the same
        /// ClM_Promotion.ConvertToJSON.
        /// </summary>
        public static string ListPromotion(SqlConnection vrpConnection,
                                              int vrpNumberOfRecords,
                                              string vrpDeviceId)
        {
            return ClM_Promotion.ConvertToJSON(ClM_Promotion.ListPromotion(vrpConnection, vrpNumberOfRecords, vrpDeviceId));
        }

        /// <summary>
        /// Count pattern on "sp_mob_PromotionsCount"; a zero count runs PromotionEND ("pc_Id").
        /// </summary>
        public static string GetPromotionCount(SqlConnection vrpConnection,
                                               int vrpPacketSize,
                                               string vrpDeviceId,
                                               int vrpExistingCount)
        {

            int lrcDocCount = ClM_Object.GetCount(vrpConnection, vrpDeviceId, "sp_mob_PromotionsCount", vrpExistingCount);

            // Check Count of Document
            if (lrcDocCount == 0)
            {
                // Call END Package
                PromotionEND(vrpConnection, vrpDeviceId);
            }

            // Return Document Count
            return MobileBase.Buisness.ClM_Object.ConvertCountToJSON((lrcDocCount + vrpExistingCount * vrpPacketSize), vrpPacketSize);
        }

        /// <summary>
        /// Counts promotion changes under "pc_Id", the name the promotion OK, END and changes
        /// OK/END calls share.
        /// </summary>
        public static string GetPromotionChangesCount(
          SqlConnection vrpConnection, int vrpPacketSize, string vrpDeviceId)
        {
            return MobileBase.Buisness.ClM_Object.ConvertChangesCountToJSON(ClM_Object.GetChangesCount(vrpConnection, "pc_Id", null, null, vrpDeviceId), vrpPacketSize);
        }

        /// <summary>
        /// Reads a packet of changed promotions; the business call takes the device id first, then
        /// record count, packet number and timestamp.
        /// </summary>
        public static string ListPromotionChanges(SqlConnection vrpConnection,
                                              int vrpNumberOfRecords,
                                              int vrpPacketNumber,
                                              long vrpTimestamp,
                                              String vrpDeviceId)
        {
            return ClM_Promotion.ConvertToJSON(ClM_Promotion.ListPromotionChanges(vrpConnection, vrpDeviceId, vrpNumberOfRecords, vrpPacketNumber, vrpTimestamp));
        }

        /// <summary>
        /// Acknowledges a promotion change packet: ProcedureModifiedOK gets the record count,
        /// device, name "pc_Id" and the packet number and timestamp of the packet being
        /// acknowledged.
        /// </summary>
        public static void PromotionChangesOK(SqlConnection vrpConnection,
                                      int vrpNumberOfRecords,
                                      string vrpDeviceId, int vrpPacketNumber, long vrpTimestamp)
        {
            MobileBase.Buisness.ClM_Object.ProcedureModifiedOK(vrpConnection, vrpNumberOfRecords, vrpDeviceId, "pc_Id", null, null, vrpPacketNumber, vrpTimestamp);
        }

        /// <summary>
        /// Ends the promotion change transfer for the given timestamp; no packet number is needed
        /// at this step.
        /// </summary>
        public static void PromotionChangesEND(SqlConnection vrpConnection,
                                            string vrpDeviceId,long vrpTimestamp)
        {
            MobileBase.Buisness.ClM_Object.ProcedureModifiedEND(vrpConnection, vrpDeviceId, vrpTimestamp, "pc_Id", null, null);
        }

        /// <summary>
        /// Count pattern on "sp_mob_PromotionCustomersCount"; a zero count runs
        /// PromotionCustomerEND ("pck_Id").
        /// </summary>
        public static string GetPromotionCustomerCount(SqlConnection vrpConnection,
                                               int vrpPacketSize,
                                               string vrpDeviceId,
                                               int vrpExistingCount)
        {

            int lrcDocCount = ClM_Object.GetCount(vrpConnection, vrpDeviceId, "sp_mob_PromotionCustomersCount", vrpExistingCount);

            // Check Count of Document
            if (lrcDocCount == 0)
            {
                // Call END Package
                PromotionCustomerEND(vrpConnection, vrpDeviceId);
            }

            // Return Document Count
            return MobileBase.Buisness.ClM_Object.ConvertCountToJSON((lrcDocCount + vrpExistingCount * vrpPacketSize), vrpPacketSize);
        }

        /// <summary>
        /// Counts promotion-customer changes under "pck_Id".
        /// </summary>
        public static string GetPromotionCustomerChangesCount(
          SqlConnection vrpConnection, int vrpPacketSize, string vrpDeviceId)
        {
            ClE_ChangesCount lrcChangesCount = new ClE_ChangesCount();

            return MobileBase.Buisness.ClM_Object.ConvertChangesCountToJSON(ClM_Object.GetChangesCount(vrpConnection, "pck_Id", null, null, vrpDeviceId), vrpPacketSize);
        }

        /// <summary>
        /// Reads a packet of changed promotion customers; the device id is passed first to the
        /// business call.
        /// </summary>
        public static string ListPromotionCustomerChanges(SqlConnection vrpConnection,
                                              int vrpNumberOfRecords,
                                              int vrpPacketNumber,
                                              long vrpTimestamp,
                                              String vrpDeviceId)
        {
            return ClM_PromotionCustomer.ConvertToJSON(ClM_PromotionCustomer.ListPromotionCustomerChanges(vrpConnection, vrpDeviceId, vrpNumberOfRecords, vrpPacketNumber, vrpTimestamp));
        }

        /// <summary>
        /// Acknowledges a promotion-customer change packet under "pck_Id" with its packet number
        /// and timestamp.
        /// </summary>
        public static void PromotionCustomerChangesOK(SqlConnection vrpConnection,
                                              int vrpNumberOfRecords,
                                              string vrpDeviceId, int vrpPacketNumber, long vrpTimestamp)
        {
            MobileBase.Buisness.ClM_Object.ProcedureModifiedOK(vrpConnection, vrpNumberOfRecords, vrpDeviceId, "pck_Id", null, null, vrpPacketNumber, vrpTimestamp);
        }

        /// <summary>
        /// Ends promotion-customer change transfer for the timestamp under "pck_Id".
        /// </summary>
        public static void PromotionCustomerChangesEND(SqlConnection vrpConnection,
                                            string vrpDeviceId, long vrpTimestamp)
        {
            MobileBase.Buisness.ClM_Object.ProcedureModifiedEND(vrpConnection, vrpDeviceId, vrpTimestamp, "pck_Id", null, null);
        }

        /// <summary>
        /// Count pattern on "sp_mob_CustomersSettlementCount"; a zero count runs
        /// CustomerSettlementEND, which passes all three names "kh_Id", "zobowiazania" and
        /// "naleznosci".
        /// </summary>
        public static string GetCustomerSettlementCount(SqlConnection vrpConnection,
                                                 int vrpPacketSize,
                                                 string vrpDeviceId,
                                                 int vrpExistingCount)
        {
            int lrcDocCount = ClM_Object.GetCount(vrpConnection, vrpDeviceId, "sp_mob_CustomersSettlementCount", vrpExistingCount);

            // Check Count of Document
            if (lrcDocCount == 0)
            {
                // Call END Package
                CustomerSettlementEND(vrpConnection, vrpDeviceId);
            }

            // Return Document Count
            return MobileBase.Buisness.ClM_Object.ConvertCountToJSON((lrcDocCount + vrpExistingCount * vrpPacketSize), vrpPacketSize);
        }

        /// <summary>
        /// One of the few calls that fills all three name slots: "kh_Id", "zobowiazania" and
        /// "naleznosci", the same triple the customer settlement OK, END and changes OK/END use.
        /// </summary>
        public static string GetCustomerSettlementChangesCount(
             SqlConnection vrpConnection, int vrpPacketSize, string vrpDeviceId)
        {
            ClE_ChangesCount lrcChangesCount = new ClE_ChangesCount();

            return MobileBase.Buisness.ClM_Object.ConvertChangesCountToJSON(ClM_Object.GetChangesCount(vrpConnection, "kh_Id", "zobowiazania", "naleznosci", vrpDeviceId), vrpPacketSize);
        }

        /// <summary>
        /// Reads one packet of promotion customers; here the record count precedes the device id,
        /// unlike in the change list.
        /// </summary>
        public static string ListPromotionCustomer(SqlConnection vrpConnection,
                                               int vrpNumberOfRecords,
                                               String vrpDeviceId)
        {
            return ClM_PromotionCustomer.ConvertToJSON(ClM_PromotionCustomer.ListPromotionCustomer(vrpConnection, vrpNumberOfRecords, vrpDeviceId));
        }

        /// <summary>
        /// Count pattern on "sp_mob_PromotionProductsCount"; a zero count runs PromotionProductEND
        /// ("pct_Id").
        /// </summary>
        public static string GetPromotionProductCount(SqlConnection vrpConnection,
                                               int vrpPacketSize,
                                               string vrpDeviceId,
                                               int vrpExistingCount)
        {

            int lrcDocCount = ClM_Object.GetCount(vrpConnection, vrpDeviceId, "sp_mob_PromotionProductsCount", vrpExistingCount);

            // Check Count of Document
            if (lrcDocCount == 0)
            {
                // Call END Package
                PromotionProductEND(vrpConnection, vrpDeviceId);
            }

            // Return Document Count
            return MobileBase.Buisness.ClM_Object.ConvertCountToJSON((lrcDocCount + vrpExistingCount * vrpPacketSize), vrpPacketSize);
        }

        /// <summary>
        /// Counts promotion-product changes under "pct_Id".
        /// </summary>
        public static string GetPromotionProductChangesCount(
         SqlConnection vrpConnection, int vrpPacketSize, string vrpDeviceId)
        {
            ClE_ChangesCount lrcChangesCount = new ClE_ChangesCount();

            return MobileBase.Buisness.ClM_Object.ConvertChangesCountToJSON(ClM_Object.GetChangesCount(vrpConnection, "pct_Id", null, null, vrpDeviceId), vrpPacketSize);
        }

        /// <summary>
        /// Reads a packet of changed promotion products, device id first in the business call.
        /// </summary>
        public static string ListPromotionProductChanges(SqlConnection vrpConnection,
                                                 int vrpNumberOfRecords,
                                                 int vrpPacketNumber,
                                                 long vrpTimestamp,
                                                 String vrpDeviceId)
        {
            return ClM_PromotionProduct.ConvertToJSON(ClM_PromotionProduct.ListPromotionProductChanges(vrpConnection, vrpDeviceId, vrpNumberOfRecords, vrpPacketNumber, vrpTimestamp));
        }

        /// <summary>
        /// Acknowledges a promotion-product change packet under "pct_Id".
        /// </summary>
        public static void PromotionProductChangesOK(SqlConnection vrpConnection,
                                              int vrpNumberOfRecords,
                                              string vrpDeviceId, int vrpPacketNumber, long vrpTimestamp)
        {
            MobileBase.Buisness.ClM_Object.ProcedureModifiedOK(vrpConnection, vrpNumberOfRecords, vrpDeviceId, "pct_Id", null, null, vrpPacketNumber, vrpTimestamp);
        }

        /// <summary>
        /// Ends promotion-product change transfer for the timestamp.
        /// </summary>
        public static void PromotionProductChangesEND(SqlConnection vrpConnection,
                                            string vrpDeviceId, long vrpTimestamp)
        {
            MobileBase.Buisness.ClM_Object.ProcedureModifiedEND(vrpConnection, vrpDeviceId, vrpTimestamp, "pct_Id", null, null);
        }

        /// <summary>
        /// Reads one packet of promotion products with ClM_PromotionProduct, the converter the
        /// change list also uses.
        /// </summary>
        public static string ListPromotionProduct(SqlConnection vrpConnection,
                                               int vrpNumberOfRecords,
                                               String vrpDeviceId)
        {
            return ClM_PromotionProduct.ConvertToJSON(ClM_PromotionProduct.ListPromotionProduct(vrpConnection, vrpNumberOfRecords, vrpDeviceId));
        }

        /// <summary>
        /// Count pattern on "sp_mob_ProductCategoriesCount"; a zero count runs ProductCategoryEND
        /// ("grt_Id").
        /// </summary>
        public static string GetProductCategoryCount(SqlConnection vrpConnection,
                                       int vrpPacketSize,
                                       string vrpDeviceId,
                                       int vrpExistingCount)
        {
            int lrcDocCount = ClM_Object.GetCount(vrpConnection, vrpDeviceId, "sp_mob_ProductCategoriesCount", vrpExistingCount);

            // Check Count of Document
            if (lrcDocCount == 0)
            {
                // Call END Package
                ProductCategoryEND(vrpConnection, vrpDeviceId);
            }

            // Return Document Count
            return MobileBase.Buisness.ClM_Object.ConvertCountToJSON((lrcDocCount + vrpExistingCount * vrpPacketSize), vrpPacketSize);
        }

        /// <summary>
        /// Counts product category changes under "grt_Id".
        /// </summary>
        public static string GetProductCategoryChangesCount(
              SqlConnection vrpConnection, int vrpPacketSize, string vrpDeviceId)
        {
            ClE_ChangesCount lrcChangesCount = new ClE_ChangesCount();

            return MobileBase.Buisness.ClM_Object.ConvertChangesCountToJSON(ClM_Object.GetChangesCount(vrpConnection, "grt_Id", null, null, vrpDeviceId), vrpPacketSize);
        }

        /// <summary>
        /// Reads one packet of customer categories; ListCustomerCategoriesChanges shares the
        /// converter.
        /// </summary>
        public static string ListCustomerCategory(SqlConnection vrpConnection,
                                            int vrpNumberOfRecords,
                                            String vrpDeviceId)
        {
            return ClM_CustomerCategory.ConvertToJSON(ClM_CustomerCategory.ListCustomerCategory(vrpConnection, vrpNumberOfRecords, vrpDeviceId));
        }

        /// <summary>
        /// Reads one packet of product categories; ListProductCategoryChanges shares the converter.
        /// </summary>
        public static string ListProductCategory(SqlConnection vrpConnection,
                                            int vrpNumberOfRecords,
                                            String vrpDeviceId)
        {
            return ClM_ProductCategory.ConvertToJSON(ClM_ProductCategory.ListProductCategory(vrpConnection, vrpNumberOfRecords, vrpDeviceId));
        }

        /// <summary>
        /// Reads one packet of stock rows; vrpAccuracy is forwarded as in GetProductInventory.
        /// </summary>
        public static string ListInventory(SqlConnection vrpConnection,
                                           int vrpNumberOfRecords,
                                           string vrpDeviceId,
                                           byte vrpAccuracy)
        {
            return ClM_Inventory.ConvertToJSON(ClM_Inventory.ListInventory(vrpConnection, vrpNumberOfRecords, vrpDeviceId, vrpAccuracy));
        }

        /// <summary>
        /// Returns the device status number from ClM_Device.GetDeviceStatus as an int, without
        /// JSON.
        /// </summary>
        public static int CheckDeviceStatus(SqlConnection vrpConnection, string vrpDeviceId)
        {
            return ClM_Device.GetDeviceStatus(vrpConnection, vrpDeviceId);
        }
     
        /// <summary>
        /// Builds the activation answer in four steps: activate the device, then read the
        /// numeration parameters and the object parameters, then merge all three into one JSON
        /// string. The steps run in this order, so if ActivateDevice throws, neither parameter read
        /// runs.
        /// </summary>
        public static string ActivateDevice(SqlConnection vrpConnection, string vrpDeviceId, string vrpLicenceKey, byte vrpAccuracy)
        {
            // The licence key and accuracy are used only by this first call; the two parameter
            // reads below need only the connection.
            ClE_Params lrcBuisnessPar = ClM_Device.ActivateDevice(vrpConnection, vrpDeviceId, vrpLicenceKey, vrpAccuracy);

            // Buisness here resolves inside namespace eltaVio, so this is the local business
            // layer's ClM_Parameters.
            List<ClE_Params> lrcPars = Buisness.ClM_Parameters.GetNumerationParameters(vrpConnection);

            ClE_Params lrcParameter = Buisness.ClM_Parameters.ObjectsParametersList(vrpConnection);

            // ConvertToJSONParams combines the device result, the numeration list and the object
            // parameters into a single string.
            string lrcJSon = ClM_Device.ConvertToJSONParams(lrcBuisnessPar, lrcPars, lrcParameter);

            return lrcJSon;
        }

        /// <summary>
        /// Same four-step shape as ActivateDevice, but the first step is
        /// ClM_Device.UserParametersGet, which also receives the client's version string.
        /// </summary>
        public static string UserParametersGet(SqlConnection vrpConnection, string vrpDeviceId, byte vrpAccuracy, string vrpVersion)
        {
            ClE_Params lrcBuisnessPar = ClM_Device.UserParametersGet(vrpConnection, vrpDeviceId, vrpAccuracy, vrpVersion);

            List<ClE_Params> lrcPars = Buisness.ClM_Parameters.GetNumerationParameters(vrpConnection);

            ClE_Params lrcParameter = Buisness.ClM_Parameters.ObjectsParametersList(vrpConnection);

            string lrcJSon = ClM_Device.ConvertToJSONParams(lrcBuisnessPar, lrcPars, lrcParameter);

            return lrcJSon;
        }
        
        /// <summary>
        /// Deactivates the device with its licence key and serializes the result with
        /// ConvertToJSONDeactive.
        /// </summary>
        public static string DeactivateDevice(SqlConnection vrpConnection, string vrpDeviceId, string vrpLicenseKey)
        {
            return ClM_Device.ConvertToJSONDeactive(ClM_Device.DeactivateDevice(vrpConnection, vrpDeviceId, vrpLicenseKey));
        }

        /// <summary>
        /// Count pattern on "sp_mob_DocumentsSettlementCount"; a zero count runs
        /// DocumentSettlementEND ("dok_Id" plus "nierozliczone").
        /// </summary>
        public static string GetDocumentSettlementCount(SqlConnection vrpConnection,
                                               int vrpPacketSize,
                                               string vrpDeviceId,
                                               int vrpExistingCount)
        {

            int lrcDocCount = ClM_Object.GetCount(vrpConnection, vrpDeviceId, "sp_mob_DocumentsSettlementCount", vrpExistingCount);

            // Check Count of Document
            if (lrcDocCount == 0)
            {
                // Call END Package
                DocumentSettlementEND(vrpConnection, vrpDeviceId);
            }

            // Return Document Count
            return MobileBase.Buisness.ClM_Object.ConvertCountToJSON((lrcDocCount + vrpExistingCount * vrpPacketSize), vrpPacketSize);
        }

        /// <summary>
        /// Counts document settlement changes under "dok_Id" and "nierozliczone", the pair the
        /// settlement OK, END and changes calls share.
        /// </summary>
        public static string GetDocumentSettlementrChangesCount(
          SqlConnection vrpConnection, int vrpPacketSize, string vrpDeviceId)
        {
            ClE_ChangesCount lrcChangesCount = new ClE_ChangesCount();

            return MobileBase.Buisness.ClM_Object.ConvertChangesCountToJSON(ClM_Object.GetChangesCount(vrpConnection, "dok_Id", "nierozliczone", null, vrpDeviceId), vrpPacketSize);
        }

        /// <summary>
        /// Count pattern with the count taken from ClM_User.GetContactsCount; a zero count runs
        /// ContactsListEND ("adr_Id" plus "uzytkownicy").
        /// </summary>
        public static string GetContactsCount(SqlConnection vrpConnection,
                                              int vrpPacketSize,
                                              string vrpDeviceId,
                                              int vrpExistingCount)
        {
            int lrcDocCount = ClM_User.GetContactsCount(vrpConnection, vrpDeviceId, "sp_mob_ContactsCount", vrpExistingCount);

            // Check Count of Document
            if (lrcDocCount == 0)
            {
                // Call END Package
                ContactsListEND(vrpConnection, vrpDeviceId);
            }

            // Return Document Count
            return MobileBase.Buisness.ClM_Object.ConvertCountToJSON((lrcDocCount + vrpExistingCount * vrpPacketSize), vrpPacketSize);
        }

        /// <summary>
        /// Reads one packet of contacts; the boolean vrpSubiektOnly is passed through to
        /// ClM_User.ListContacts unchanged.
        /// </summary>
        public static string ListContacts(SqlConnection vrpConnection,
                                       int vrpNumberOfRecords,
                                       string vrpDeviceId,
                                       bool vrpSubiektOnly)
        {
            return ClM_User.ConvertContactsToJSON(ClM_User.ListContacts(vrpConnection, vrpNumberOfRecords, vrpDeviceId, vrpSubiektOnly));
        }

        /// <summary>
        /// Reads one packet of document settlements; ListDocumentSettlementChanges shares the
        /// converter.
        /// </summary>
        public static string ListDocumentSettlement(SqlConnection vrpConnection,
                                                    int vrpNumberOfRecords,
                                                    string vrpDeviceId)
        {
            return ClM_DocumentSettlement.ConvertToJSON(ClM_DocumentSettlement.ListDocumentSettlement(vrpConnection, vrpNumberOfRecords, vrpDeviceId));
        }

        /// <summary>
        /// Reads a packet of changed document settlements; here the device id comes last in the
        /// business call.
        /// </summary>
        public static string ListDocumentSettlementChanges(SqlConnection vrpConnection,
                                                    int vrpNumberOfRecords,
                                                    int vrpPacketNumber,
                                                    long vrpTimestamp,
                                                    string vrpDeviceId)
        {
            return ClM_DocumentSettlement.ConvertToJSON(ClM_DocumentSettlement.ListDocumentSettlementChanges(vrpConnection, vrpNumberOfRecords, vrpPacketNumber, vrpTimestamp, vrpDeviceId));
        }

        /// <summary>
        /// Acknowledges a settlement change packet with the pair "dok_Id" and "nierozliczone".
        /// </summary>
        public static void DocumentSettlementChangesOK(SqlConnection vrpConnection,
                                      int vrpNumberOfRecords,
                                      string vrpDeviceId, int vrpPacketNumber, long vrpTimestamp)
        {
            MobileBase.Buisness.ClM_Object.ProcedureModifiedOK(vrpConnection, vrpNumberOfRecords, vrpDeviceId, "dok_Id", "nierozliczone", null, vrpPacketNumber, vrpTimestamp);
        }

        /// <summary>
        /// Ends settlement change transfer for the timestamp with the same pair.
        /// </summary>
        public static void DocumentSettlementChangesEND(SqlConnection vrpConnection,
                                            string vrpDeviceId, long vrpTimestamp)
        {
            MobileBase.Buisness.ClM_Object.ProcedureModifiedEND(vrpConnection, vrpDeviceId, vrpTimestamp, "dok_Id", "nierozliczone", null);
        }

        /// <summary>
        /// OK step for the full customer list, keyed on "kh_Id" alone.
        /// </summary>
        public static void CustomerOK(SqlConnection vrpConnection,
                                      int vrpNumberOfRecords,
                                      string vrpDeviceId)
        {
            MobileBase.Buisness.ClM_Object.ProcedureOK(vrpConnection, vrpNumberOfRecords, vrpDeviceId, "kh_Id", null, null);
        }

        /// <summary>
        /// END step for customers with "kh_Id"; GetCustomerCount calls it when no records remain.
        /// </summary>
        public static void CustomerEND(SqlConnection vrpConnection,
                                            string vrpDeviceId)
        {
            MobileBase.Buisness.ClM_Object.ProcedureEND(vrpConnection, vrpDeviceId, "kh_Id", null, null);
        }

        /// <summary>
        /// Count pattern on "sp_mob_CustomerCategoriesCount"; the connection parameter is spelled
        /// vrpConection and a zero count runs CustomerCategoryEND ("grk_Id").
        /// </summary>
        public static string GetCustomerCategoriesCount(SqlConnection vrpConection, int vrpPacketSize, string vrpDeviceId, int vrpExistingCount)
        {
            int lrcDocCount = ClM_Object.GetCount(vrpConection, vrpDeviceId, "sp_mob_CustomerCategoriesCount", vrpExistingCount);

            // Check Count of Document
            if (lrcDocCount == 0)
            {
                // Call END Package
                CustomerCategoryEND(vrpConection, vrpDeviceId);
            }

            // Return Document Count
            return MobileBase.Buisness.ClM_Object.ConvertCountToJSON((lrcDocCount + vrpExistingCount * vrpPacketSize), vrpPacketSize);
        }

        /// <summary>
        /// Counts customer category changes under "grk_Id"; the method name is spelled Chage as
        /// shown.
        /// </summary>
        public static string GetCustomerCategoriesChageCount(SqlConnection vrpConnection, int vrpPacketSize, string vrpDeviceID)
        {
            return MobileBase.Buisness.ClM_Object.ConvertChangesCountToJSON(ClM_Object.GetChangesCount(vrpConnection, "grk_Id", null, null, vrpDeviceID), vrpPacketSize);
        }

        /// <summary>
        /// Count pattern on "sp_mob_VATCount"; a zero count runs VATEND ("vat_Id").
        /// </summary>
        public static string GetVatCount(SqlConnection vrpConnection,
                                          int vrpPacketSize,
                                          string vrpDeviceId,
                                          int vrpExistingCount)
        {
            int lrcDocCount = ClM_Object.GetCount(vrpConnection, vrpDeviceId, "sp_mob_VATCount", vrpExistingCount);

            // Check Count of Document
            if (lrcDocCount == 0)
            {
                // Call END Package
                VATEND(vrpConnection, vrpDeviceId);
            }
            // Return Document Count
            return MobileBase.Buisness.ClM_Object.ConvertCountToJSON((lrcDocCount + vrpExistingCount * vrpPacketSize), vrpPacketSize);
        }
        /// <summary>
        /// Reads one packet of VAT rates through ClM_VAT.ListVAT and serializes it.
        /// </summary>
        public static string ListVat(SqlConnection vrpConnection, int vrpNumberOfRecords, string vrpDeviceId)
        {
            return ClM_VAT.ConvertToJSON(ClM_VAT.ListVAT(vrpConnection, vrpNumberOfRecords, vrpDeviceId));
        }
        /// <summary>
        /// END step for VAT rates with the name "vat_Id".
        /// </summary>
        public static void VATEND(SqlConnection vrpConnection, string vrpDeviceId)
        {
            MobileBase.Buisness.ClM_Object.ProcedureEND(vrpConnection, vrpDeviceId, "vat_Id", null, null);
        }
        /// <summary>
        /// OK step for VAT rates with the same "vat_Id" name.
        /// </summary>
        public static void VATOK(SqlConnection vrpConnection, int vrpNumberOfRecords, string vrpDeviceId)
        {
            MobileBase.Buisness.ClM_Object.ProcedureOK(vrpConnection, vrpNumberOfRecords, vrpDeviceId, "vat_Id", null, null);
        }
        /// <summary>
        /// OK step for customer categories under "grk_Id", the name the category changes count also
        /// uses.
        /// </summary>
        public static void CustomerCategoryOK(SqlConnection vrpConnection,
                                      int vrpNumberOfRecords,
                                      string vrpDeviceId)
        {
            MobileBase.Buisness.ClM_Object.ProcedureOK(vrpConnection, vrpNumberOfRecords, vrpDeviceId, "grk_Id", null, null);
        }

        /// <summary>
        /// END step for customer categories under "grk_Id".
        /// </summary>
        public static void CustomerCategoryEND(SqlConnection vrpConnection,
                                            string vrpDeviceId)
        {
            MobileBase.Buisness.ClM_Object.ProcedureEND(vrpConnection, vrpDeviceId, "grk_Id", null, null);
        }

        /// <summary>
        /// OK step for discounts under "rt_Id".
        /// </summary>
        public static void DiscountOK(SqlConnection vrpConnection,
                                      int vrpNumberOfRecords,
                                      string vrpDeviceId)
        {
            MobileBase.Buisness.ClM_Object.ProcedureOK(vrpConnection, vrpNumberOfRecords, vrpDeviceId, "rt_Id", null, null);
        }

        /// <summary>
        /// END step for discounts under "rt_Id"; GetDiscountCount runs it on a zero count.
        /// </summary>
        public static void DiscountEND(SqlConnection vrpConnection,
                                            string vrpDeviceId)
        {
            MobileBase.Buisness.ClM_Object.ProcedureEND(vrpConnection, vrpDeviceId, "rt_Id", null, null);
        }

        /// <summary>
        /// OK step for stock with the pair "st_TowId" and "st_MagId".
        /// </summary>
        public static void InventoryOK(SqlConnection vrpConnection,
                                      int vrpNumberOfRecords,
                                      string vrpDeviceId)
        {
            MobileBase.Buisness.ClM_Object.ProcedureOK(vrpConnection, vrpNumberOfRecords, vrpDeviceId, "st_TowId", "st_MagId", null);
        }

        /// <summary>
        /// END step for stock with the same pair; GetInventoryCount runs it on a zero count.
        /// </summary>
        public static void InventoryEND(SqlConnection vrpConnection,
                                            string vrpDeviceId)
        {
            MobileBase.Buisness.ClM_Object.ProcedureEND(vrpConnection, vrpDeviceId, "st_TowId", "st_MagId", null);
        }

        /// <summary>
        /// OK step for prices under "tc_Id", but the record count is divided by 10 before it is
        /// passed on.
        /// </summary>
        public static void PriceOK(SqlConnection vrpConnection,
                                      int vrpNumberOfRecords,
                                      string vrpDeviceId)
        {
            // Integer division: 100 becomes 10, 25 becomes 2 and any count below 10 becomes 0;
            // PriceChangesOK and PriceChangesOKNew pass their counts undivided.
            MobileBase.Buisness.ClM_Object.ProcedureOK(vrpConnection, vrpNumberOfRecords /10, vrpDeviceId, "tc_Id", null, null);
        }

        /// <summary>
        /// END step for prices under "tc_Id"; GetPriceCount runs it on a zero count.
        /// </summary>
        public static void PriceEND(SqlConnection vrpConnection,
                                            string vrpDeviceId)
        {
            MobileBase.Buisness.ClM_Object.ProcedureEND(vrpConnection, vrpDeviceId, "tc_Id", null, null);
        }

        /// <summary>
        /// END step for price levels under "twp_Id".
        /// </summary>
        public static void PriceLevelEND(SqlConnection vrpConnection,
                                            string vrpDeviceId)
        {
            MobileBase.Buisness.ClM_Object.ProcedureEND(vrpConnection, vrpDeviceId, "twp_Id", null, null);
        }

        /// <summary>
        /// OK step for price levels under "twp_Id".
        /// </summary>
        public static void PriceLevelOK(SqlConnection vrpConnection,
                                      int vrpNumberOfRows,
                                      string vrpDeviceId)
        {
            MobileBase.Buisness.ClM_Object.ProcedureOK(vrpConnection, vrpNumberOfRows, vrpDeviceId, "twp_Id", null, null);
        }

        /// <summary>
        /// OK step for products under "tw_Id" alone.
        /// </summary>
        public static void ProductOK(SqlConnection vrpConnection,
                                      int vrpNumberOfRows,
                                      string vrpDeviceId)
        {
            MobileBase.Buisness.ClM_Object.ProcedureOK(vrpConnection, vrpNumberOfRows, vrpDeviceId, "tw_Id", null, null);
        }

        /// <summary>
        /// END step for products under "tw_Id"; GetProductsCount runs it on a zero count.
        /// </summary>
        public static void ProductEND(SqlConnection vrpConnection,
                                      string vrpDeviceId)
        {
            MobileBase.Buisness.ClM_Object.ProcedureEND(vrpConnection, vrpDeviceId, "tw_Id", null, null);
        }

        /// <summary>
        /// OK step for product categories under "grt_Id".
        /// </summary>
        public static void ProductCategoryOK(SqlConnection vrpConnection,
                              int vrpNumberOfRecords,
                              string vrpDeviceId)
        {
            MobileBase.Buisness.ClM_Object.ProcedureOK(vrpConnection, vrpNumberOfRecords, vrpDeviceId, "grt_Id", null, null);
        }

        /// <summary>
        /// END step for product categories under "grt_Id".
        /// </summary>
        public static void ProductCategoryEND(SqlConnection vrpConnection,
                                              string vrpDeviceId)
        {
            MobileBase.Buisness.ClM_Object.ProcedureEND(vrpConnection, vrpDeviceId, "grt_Id", null, null);
        }

        /// <summary>
        /// OK step for promotions under "pc_Id".
        /// </summary>
        public static void PromotionOK(SqlConnection vrpConnection,
                                      int vrpNumberOfRecords,
                                      string vrpDeviceId)
        {
            MobileBase.Buisness.ClM_Object.ProcedureOK(vrpConnection, vrpNumberOfRecords, vrpDeviceId, "pc_Id", null, null);
        }

        /// <summary>
        /// END step for promotions under "pc_Id".
        /// </summary>
        public static void PromotionEND(SqlConnection vrpConnection,
                                            string vrpDeviceId)
        {
            MobileBase.Buisness.ClM_Object.ProcedureEND(vrpConnection, vrpDeviceId, "pc_Id", null, null);
        }

        /// <summary>
        /// OK step for promotion customers under "pck_Id".
        /// </summary>
        public static void PromotionCustomerOK(SqlConnection vrpConnection,
                                      int vrpNumberOfRecords,
                                      string vrpDeviceId)
        {
            MobileBase.Buisness.ClM_Object.ProcedureOK(vrpConnection, vrpNumberOfRecords, vrpDeviceId, "pck_Id", null, null);
        }

        /// <summary>
        /// END step for promotion customers under "pck_Id".
        /// </summary>
        public static void PromotionCustomerEND(SqlConnection vrpConnection,
                                            string vrpDeviceId)
        {
            MobileBase.Buisness.ClM_Object.ProcedureEND(vrpConnection, vrpDeviceId, "pck_Id", null, null);
        }

        /// <summary>
        /// OK step for promotion products under "pct_Id".
        /// </summary>
        public static void PromotionProductOK(SqlConnection vrpConnection,
                                      int vrpNumberOfRecords,
                                      string vrpDeviceId)
        {
            MobileBase.Buisness.ClM_Object.ProcedureOK(vrpConnection, vrpNumberOfRecords, vrpDeviceId, "pct_Id", null, null);
        }

        /// <summary>
        /// END step for promotion products under "pct_Id".
        /// </summary>
        public static void PromotionProductEND(SqlConnection vrpConnection,
                                            string vrpDeviceId)
        {
            MobileBase.Buisness.ClM_Object.ProcedureEND(vrpConnection, vrpDeviceId, "pct_Id", null, null);
        }

        /// <summary>
        /// OK step for warehouses under "mag_Id".
        /// </summary>
        public static void WarehouseOK(SqlConnection vrpConnection,
                                      int vrpNumberOfRecords,
                                      string vrpDeviceId)
        {
            MobileBase.Buisness.ClM_Object.ProcedureOK(vrpConnection, vrpNumberOfRecords, vrpDeviceId, "mag_Id", null, null);
        }

        /// <summary>
        /// END step for warehouses under "mag_Id".
        /// </summary>
        public static void WarehouseEND(SqlConnection vrpConnection,
                                            string vrpDeviceId)
        {
            MobileBase.Buisness.ClM_Object.ProcedureEND(vrpConnection, vrpDeviceId, "mag_Id", null, null);
        }

        /// <summary>
        /// OK step for warehouse prices with "tw_Id" and "cenynamagazynie"; without the second name
        /// it would name the same set as ProductOK.
        /// </summary>
        public static void WarehousePriceOK(SqlConnection vrpConnection,
                                      int vrpNumberOfRecords,
                                      string vrpDeviceId)
        {
            MobileBase.Buisness.ClM_Object.ProcedureOK(vrpConnection, vrpNumberOfRecords, vrpDeviceId, "tw_Id", "cenynamagazynie", null);
        }

        /// <summary>
        /// END step for warehouse prices with the same pair.
        /// </summary>
        public static void WarehousePriceEND(SqlConnection vrpConnection,
                                            string vrpDeviceId)
        {
            MobileBase.Buisness.ClM_Object.ProcedureEND(vrpConnection, vrpDeviceId, "tw_Id", "cenynamagazynie", null);
        }

        /// <summary>
        /// OK step for customer settlements with the full triple "kh_Id", "zobowiazania",
        /// "naleznosci".
        /// </summary>
        public static void CustomerSettlementOK(SqlConnection vrpConnection,
                                      int vrpNumberOfRecords,
                                      string vrpDeviceId)
        {
            MobileBase.Buisness.ClM_Object.ProcedureOK(vrpConnection, vrpNumberOfRecords, vrpDeviceId, "kh_Id", "zobowiazania", "naleznosci");
        }

        /// <summary>
        /// END step for customer settlements with the same triple.
        /// </summary>
        public static void CustomerSettlementEND(SqlConnection vrpConnection,
                                            string vrpDeviceId)
        {
            MobileBase.Buisness.ClM_Object.ProcedureEND(vrpConnection, vrpDeviceId, "kh_Id", "zobowiazania", "naleznosci");
        }

        /// <summary>
        /// OK step for document settlements with "dok_Id" and "nierozliczone".
        /// </summary>
        public static void DocumentSettlementOK(SqlConnection vrpConnection,
                                      int vrpNumberOfRecords,
                                      string vrpDeviceId)
        {
            MobileBase.Buisness.ClM_Object.ProcedureOK(vrpConnection, vrpNumberOfRecords, vrpDeviceId, "dok_Id", "nierozliczone", null);
        }

        /// <summary>
        /// END step for document settlements with the same pair.
        /// </summary>
        public static void DocumentSettlementEND(SqlConnection vrpConnection,
                                            string vrpDeviceId)
        {
            MobileBase.Buisness.ClM_Object.ProcedureEND(vrpConnection, vrpDeviceId, "dok_Id", "nierozliczone", null);
        }

        /// <summary>
        /// END step for contacts with "adr_Id" and "uzytkownicy"; customer addresses also start
        /// with "adr_Id" but pair it with "adr_type".
        /// </summary>
        public static void ContactsListEND(SqlConnection vrpConnection,
                                            string vrpDeviceId)
        {
            MobileBase.Buisness.ClM_Object.ProcedureEND(vrpConnection, vrpDeviceId, "adr_Id", "uzytkownicy", null);
        }
        
        /// <summary>
        /// OK step for contacts with the same "adr_Id"/"uzytkownicy" pair.
        /// </summary>
        public static void ContactsListOK(SqlConnection vrpConnection,
                                      int vrpNumberOfRecords,
                                      string vrpDeviceId)
        {
            MobileBase.Buisness.ClM_Object.ProcedureOK(vrpConnection, vrpNumberOfRecords, vrpDeviceId, "adr_Id", "uzytkownicy", null);
        }

              /// <summary>
              /// Passes the posted order position data as a Hashtable to
              /// ClM_Document.DocumentPositionBuffer and returns its string.
              /// </summary>
              public static string OrderPositionBuffer(SqlConnection vrpConnection, Hashtable vrpData)
        {
            return ClM_Document.DocumentPositionBuffer(vrpConnection, vrpData);

        }

        /// <summary>
        /// Forwards an order to ClM_Document.DocumentAdd; the strings go in the order user,
        /// password, system, connection string, while DocumentSettlementAdd takes system first, so
        /// the compiler cannot catch a swapped argument.
        /// </summary>
        public static string OrderAdd(SqlConnection vrpConnection, Hashtable vrpData, string vrpSferaUser, string vrpSferaPass, string vrpSystem, string vrpConnectionString)
        {
            return ClM_Document.DocumentAdd(vrpConnection, vrpData, vrpSferaUser, vrpSferaPass, vrpSystem, vrpConnectionString);

        }

        /// <summary>
        /// Overload for a list of geo checks, with a flag for documents and the device id,
        /// forwarded to ClM_Device.GeoCheckAdd.
        /// </summary>
        public static string GeoCheckAdd(SqlConnection vrpConnection, ArrayList vrpData, bool vrpDocument, string vrpDeviceId)
        {
            return ClM_Device.GeoCheckAdd(vrpConnection, vrpData, vrpDocument, vrpDeviceId);
        }

        /// <summary>
        /// Overload for a single geo check as a Hashtable; the argument type alone selects between
        /// the two overloads.
        /// </summary>
        public static string GeoCheckAdd(SqlConnection vrpConnection, Hashtable vrpData)
        {
            return ClM_Device.GeoCheckAdd(vrpConnection, vrpData);
        }

        /// <summary>
        /// END step for calendar entries with "zd_Id" and "zadanie"; the image calls share "zd_Id"
        /// but use "zdjecie".
        /// </summary>
        public static void CalendarEND(SqlConnection vrpConnection,
                                            string vrpDeviceID)
        {
            MobileBase.Buisness.ClM_Object.ProcedureEND(vrpConnection, vrpDeviceID, "zd_Id", "zadanie", null);
        }

        /// <summary>
        /// OK step for calendar entries with the same pair.
        /// </summary>
        public static void CalendarOK(SqlConnection vrpConnection,
                                      int vrpNumberOfRecords,
                                      string vrpDeviceId)
        {
            MobileBase.Buisness.ClM_Object.ProcedureOK(vrpConnection, vrpNumberOfRecords, vrpDeviceId, "zd_Id", "zadanie", null);
        }

        /// <summary>
        /// Count pattern on "sp_mob_CalendarCount"; a zero count runs CalendarEND.
        /// </summary>
        public static string GetCalendarCount(SqlConnection vrpConnection,
                                              int vrpPacketSize,
                                              string vrpDeviceId,
                                              int vrpExistingCount)
        {
            int lrcDocCount = ClM_Object.GetCount(vrpConnection, vrpDeviceId, "sp_mob_CalendarCount", vrpExistingCount);

            // Check Count of Document
            if (lrcDocCount == 0)
            {
                // Call END Package
                CalendarEND(vrpConnection, vrpDeviceId);
            }

            // Return Document Count
            return MobileBase.Buisness.ClM_Object.ConvertCountToJSON((lrcDocCount + vrpExistingCount * vrpPacketSize), vrpPacketSize);
        }

        /// <summary>
        /// Reads one packet of calendar entries through ClM_Calendar.sp_mob_CalendarList, which
        /// takes the device id before the record count.
        /// </summary>
        public static string ListCalendar(SqlConnection vrpConnection,
                                           int vrpNumberOfRecords,
                                           string vrpDeviceId)
        {
            return ClM_Calendar.ConvertToJSON(ClM_Calendar.sp_mob_CalendarList(vrpConnection, vrpDeviceId, vrpNumberOfRecords));
        }

        /// <summary>
        /// Counts calendar changes; this method takes the device id before the packet size, the
        /// reverse of GetCustomerChangesCount and similar methods.
        /// </summary>
        public static string GetCalendarChangesCount(SqlConnection vrpConnection, string vrpDeviceId, int vrpPacketSize)
        {
            return MobileBase.Buisness.ClM_Object.ConvertChangesCountToJSON(ClM_Object.GetChangesCount(vrpConnection, "zd_Id", "zadanie", null, vrpDeviceId), vrpPacketSize);
        }

        /// <summary>
        /// Returns one packet of changed calendar entries. The business call takes the device id
        /// before the record count.
        /// </summary>
        public static string ListCalendarChanges(SqlConnection vrpConnection,
                                                 int vrpNumberOfRecords,
                                                 int vrpPacketNumber,
                                                 long vrpTimestamp,
                                                 string vrpDeviceId)
        {
            // ConvertToJSON gets an extra true argument here that ListCalendar does not pass, so
            // full and change packets may be serialized differently.
            return ClM_Calendar.ConvertToJSON(ClM_Calendar.sp_mob_CalendarChangesList(vrpConnection, vrpDeviceId, vrpNumberOfRecords, vrpPacketNumber, vrpTimestamp), true);
        }

        /// <summary>
        /// Acknowledges a packet of calendar changes keyed on "zd_Id" and "zadanie", as counted by
        /// GetCalendarChangesCount.
        /// </summary>
        public static void CalendarChangesOK(SqlConnection vrpConnection,
                                      int vrpNumberOfRecords,
                                      string vrpDeviceId, int vrpPacketNumber, long vrpTimestamp)
        {
            // The second name, "zadanie", is what separates calendar acknowledgements from the
            // image ones, which also start with "zd_Id".
            MobileBase.Buisness.ClM_Object.ProcedureModifiedOK(vrpConnection, vrpNumberOfRecords, vrpDeviceId, "zd_Id", "zadanie", null, vrpPacketNumber, vrpTimestamp);
        }

        /// <summary>
        /// Closes the calendar change transfer for this timestamp.
        /// </summary>
        public static void CalendarChangesEND(SqlConnection vrpConnection,
                                            string vrpDeviceId, long vrpTimestamp)
        {
            // Takes only the timestamp; the packet number is needed by the OK step, not here.
            MobileBase.Buisness.ClM_Object.ProcedureModifiedEND(vrpConnection, vrpDeviceId, vrpTimestamp, "zd_Id", "zadanie", null);
        }

        /// <summary>
        /// Counts VAT changes under "vat_Id"; there are no VAT change list, OK or END methods in
        /// this class.
        /// </summary>
        public static string GetVatChangesCount(SqlConnection vrpConnection, string vrpDeviceId, int vrpPacketSize)
        {
            return MobileBase.Buisness.ClM_Object.ConvertChangesCountToJSON(ClM_Object.GetChangesCount(vrpConnection, "vat_Id", null, null, vrpDeviceId), vrpPacketSize);
        }

        /// <summary>
        /// Second overload of GetWarehousePricesChangesCount with device id before packet size;
        /// same names and same result as the earlier one.
        /// </summary>
        public static string GetWarehousePricesChangesCount(SqlConnection vrpConnection, string vrpDeviceId, int vrpPacketSize)
        {
            return MobileBase.Buisness.ClM_Object.ConvertChangesCountToJSON(
              ClM_Object.GetChangesCount(vrpConnection, "tw_Id", "cenynamagazynie", null, vrpDeviceId), vrpPacketSize);
        }

        /// <summary>
        /// Acknowledges a customer change packet under "kh_Id" with its packet number and
        /// timestamp.
        /// </summary>
        public static void CustomerChangesOK(SqlConnection vrpConnection,
                                      int vrpNumberOfRecords,
                                      string vrpDeviceId,int vrpPacketNumber,long vrpTimestamp)
        {
            MobileBase.Buisness.ClM_Object.ProcedureModifiedOK(vrpConnection, vrpNumberOfRecords, vrpDeviceId, "kh_Id", null, null, vrpPacketNumber, vrpTimestamp);
        }

        /// <summary>
        /// Ends customer change transfer for the timestamp under "kh_Id".
        /// </summary>
        public static void CustomerChangesEND(SqlConnection vrpConnection,
                                            string vrpDeviceId, long vrpTimestamp)
        {
            MobileBase.Buisness.ClM_Object.ProcedureModifiedEND(vrpConnection, vrpDeviceId, vrpTimestamp, "kh_Id", null, null);
        }

        /// <summary>
        /// Reads a packet of changed customer categories, device id first in the business call.
        /// </summary>
        public static string ListCustomerCategoriesChanges(SqlConnection vrpConnection,
                                       int vrpNumberOfRecords,
                                       int vrpPacketNumber,
                                       long vrpTimestamp,
                                       String vrpDeviceId)
        {
            return ClM_CustomerCategory.ConvertToJSON(ClM_CustomerCategory.ListCustomerCategoryChanges(vrpConnection, vrpDeviceId, vrpNumberOfRecords, vrpPacketNumber, vrpTimestamp));
        }

        /// <summary>
        /// Acknowledges a customer category change packet under "grk_Id".
        /// </summary>
        public static void CustomerCategoriesChangesOK(SqlConnection vrpConnection,
                                       int vrpNumberOfRecords,
                                       string vrpDeviceId, int vrpPacketNumber, long vrpTimestamp)
        {
            MobileBase.Buisness.ClM_Object.ProcedureModifiedOK(vrpConnection, vrpNumberOfRecords, vrpDeviceId, "grk_Id", null, null, vrpPacketNumber, vrpTimestamp);
        }

        /// <summary>
        /// Ends customer category change transfer under "grk_Id".
        /// </summary>
        public static void CustomerCategoriesChangesEND(SqlConnection vrpConnection,
                                            string vrpDeviceId, long vrpTimestamp)
        {
            MobileBase.Buisness.ClM_Object.ProcedureModifiedEND(vrpConnection, vrpDeviceId, vrpTimestamp, "grk_Id", null, null);
        }

        /// <summary>
        /// Reads a packet of changed customer settlements, device id last in the business call.
        /// </summary>
        public static string ListCustomerSettlementChanges(SqlConnection vrpConnection,
                                                    int vrpNumberOfRecords,
                                                    int vrpPacketNumber,
                                                    long vrpTimestamp,
                                                    string vrpDeviceId)
        {
            return ClM_CustomerSettlement.ConvertToJSON(ClM_CustomerSettlement.ListCustomerSettlementChanges(vrpConnection, vrpNumberOfRecords, vrpPacketNumber, vrpTimestamp, vrpDeviceId));
        }

        /// <summary>
        /// Acknowledges a customer settlement change packet with the full triple of names.
        /// </summary>
        public static void CustomerSettlementChangesOK(SqlConnection vrpConnection,
                                      int vrpNumberOfRecords,
                                      string vrpDeviceId, int vrpPacketNumber, long vrpTimestamp)
        {
            MobileBase.Buisness.ClM_Object.ProcedureModifiedOK(vrpConnection, vrpNumberOfRecords, vrpDeviceId, "kh_Id", "zobowiazania", "naleznosci", vrpPacketNumber, vrpTimestamp);
        }

        /// <summary>
        /// Ends customer settlement change transfer with the full triple.
        /// </summary>
        public static void CustomerSettlementChangesEND(SqlConnection vrpConnection,
                                            string vrpDeviceId, long vrpTimestamp)
        {
            MobileBase.Buisness.ClM_Object.ProcedureModifiedEND(vrpConnection, vrpDeviceId, vrpTimestamp, "kh_Id", "zobowiazania", "naleznosci");
        }

        /// <summary>
        /// Reads a packet of changed discounts, device id first in the business call.
        /// </summary>
        public static string ListDiscountChanges(SqlConnection vrpConnection,
                                              int vrpNumberOfRecords,
                                              int vrpPacketNumber,
                                              long vrpTimestamp,
                                              string vrpDeviceId)
        {
            return ClM_Discount.ConvertToJSON(ClM_Discount.ListDiscountChanges(vrpConnection, vrpDeviceId, vrpNumberOfRecords, vrpPacketNumber, vrpTimestamp));
        }

        /// <summary>
        /// Acknowledges a discount change packet under "rt_Id".
        /// </summary>
        public static void DiscountsChangesOK(SqlConnection vrpConnection,
                                      int vrpNumberOfRecords,
                                      string vrpDeviceId, int vrpPacketNumber, long vrpTimestamp)
        {
            MobileBase.Buisness.ClM_Object.ProcedureModifiedOK(vrpConnection, vrpNumberOfRecords, vrpDeviceId, "rt_Id", null, null, vrpPacketNumber, vrpTimestamp);
        }

        /// <summary>
        /// Ends discount change transfer under "rt_Id".
        /// </summary>
        public static void DiscountsChangesEND(SqlConnection vrpConnection,
                                            string vrpDeviceId, long vrpTimestamp)
        {
            MobileBase.Buisness.ClM_Object.ProcedureModifiedEND(vrpConnection, vrpDeviceId, vrpTimestamp, "rt_Id", null, null);
        }

        /// <summary>
        /// The parameter order here is record count, timestamp, device, packet number, accuracy,
        /// unlike most change lists where the packet number comes before the timestamp.
        /// </summary>
        public static string ListInventoryChanges(SqlConnection vrpConnection,
                                              int vrpNumberOfRecords,
                                              long vrpTimestamp,
                                              string vrpDeviceId, int vrpPacketNumber, byte vrpAccuracy)
        {
            return ClM_Inventory.ConvertToJSON(ClM_Inventory.ListInventoryChanges(vrpConnection, vrpNumberOfRecords, vrpTimestamp, vrpDeviceId, vrpPacketNumber, vrpAccuracy));
        }

        /// <summary>
        /// New variant without a packet number; pairs with InventoryChangesOKNew and
        /// InventoryChangesENDNew.
        /// </summary>
        public static string ListInventoryChangesNew(SqlConnection vrpConnection,
                                              int vrpNumberOfRecords,
                                              long vrpTimestamp,
                                              string vrpDeviceId, byte vrpAccuracy)
        {
            return ClM_Inventory.ConvertToJSON(ClM_Inventory.ListInventoryChangesNew(vrpConnection, vrpNumberOfRecords, vrpTimestamp, vrpDeviceId, vrpAccuracy));
        }
        

        /// <summary>
        /// Acknowledges a stock change packet with "st_TowId" and "st_MagId" plus packet number and
        /// timestamp.
        /// </summary>
        public static void InventoryChangesOK(SqlConnection vrpConnection,
                                      int vrpNumberOfRecords,
                                      string vrpDeviceId, int vrpPacketNumber, long vrpTimestamp)
        {
            MobileBase.Buisness.ClM_Object.ProcedureModifiedOK(vrpConnection, vrpNumberOfRecords, vrpDeviceId, "st_TowId", "st_MagId", null, vrpPacketNumber, vrpTimestamp);
        }

        /// <summary>
        /// Ends stock change transfer for the timestamp with the same pair.
        /// </summary>
        public static void InventoryChangesEND(SqlConnection vrpConnection,
                                            string vrpDeviceId, long vrpTimestamp)
        {
            MobileBase.Buisness.ClM_Object.ProcedureModifiedEND(vrpConnection, vrpDeviceId, vrpTimestamp, "st_TowId", "st_MagId", null);
        }

        /// <summary>
        /// New variant: ProcedureModifiedOKNew gets no packet number, matching
        /// ListInventoryChangesNew.
        /// </summary>
        public static void InventoryChangesOKNew(SqlConnection vrpConnection,
                                      int vrpNumberOfRecords,
                                      string vrpDeviceId,  long vrpTimestamp)
        {
            MobileBase.Buisness.ClM_Object.ProcedureModifiedOKNew(vrpConnection, vrpNumberOfRecords, vrpDeviceId, "st_TowId", "st_MagId", null, vrpTimestamp);
        }

        /// <summary>
        /// New variant of the END step through ProcedureModifiedENDNew.
        /// </summary>
        public static void InventoryChangesENDNew(SqlConnection vrpConnection,
                                            string vrpDeviceId, long vrpTimestamp)
        {
            MobileBase.Buisness.ClM_Object.ProcedureModifiedENDNew(vrpConnection, vrpDeviceId, vrpTimestamp, "st_TowId", "st_MagId", null);
        }

        /// <summary>
        /// New variant of the price change list, without a packet number.
        /// </summary>
        public static string ListPricesChangesNew(SqlConnection vrpConnection,
                                            int vrpNumberOfRecords,
                                            long vrpTimestamp,
                                            string vrpDeviceId)
        {
            return ClM_Price.ConvertToJSON(ClM_Price.ListPriceChangesNew(vrpConnection, vrpNumberOfRecords, vrpTimestamp, vrpDeviceId));
        }

        /// <summary>
        /// Acknowledges a New-style price change packet under "tc_Id" without a packet number; the
        /// count is not divided, unlike in PriceOK.
        /// </summary>
        public static void PriceChangesOKNew(SqlConnection vrpConnection,
                                       int vrpNumberOfRecords,
                                       string vrpDeviceId, long vrpTimestamp)
        {
            MobileBase.Buisness.ClM_Object.ProcedureModifiedOKNew(vrpConnection, vrpNumberOfRecords, vrpDeviceId, "tc_Id", null, null, vrpTimestamp);
        }

        /// <summary>
        /// Ends New-style price change transfer under "tc_Id".
        /// </summary>
        public static void PriceChangesENDNew(SqlConnection vrpConnection,
                                            string vrpDeviceId, long vrpTimestamp)
        {
            MobileBase.Buisness.ClM_Object.ProcedureModifiedENDNew(vrpConnection, vrpDeviceId, vrpTimestamp, "tc_Id", null, null);
        }

        /// <summary>
        /// In this signature the timestamp comes before the packet number, and both are passed on
        /// in that order.
        /// </summary>
        public static string ListPricesChanges(SqlConnection vrpConnection,
                                          int vrpNumberOfRecords,
                                          long vrpTimestamp, int vrpPacketNumber,
                                          string vrpDeviceId)
        {
            return ClM_Price.ConvertToJSON(ClM_Price.ListPriceChanges(vrpConnection, vrpNumberOfRecords, vrpTimestamp, vrpPacketNumber, vrpDeviceId));
        }

        /// <summary>
        /// Acknowledges a price change packet under "tc_Id" with the caller's count unchanged.
        /// </summary>
        public static void PriceChangesOK(SqlConnection vrpConnection,
                                       int vrpNumberOfRecords,
                                       string vrpDeviceId, int vrpPacketNumber, long vrpTimestamp)
        {
            MobileBase.Buisness.ClM_Object.ProcedureModifiedOK(vrpConnection, vrpNumberOfRecords, vrpDeviceId, "tc_Id", null, null, vrpPacketNumber, vrpTimestamp);
        }

        /// <summary>
        /// Ends price change transfer under "tc_Id".
        /// </summary>
        public static void PriceChangesEND(SqlConnection vrpConnection,
                                            string vrpDeviceId, long vrpTimestamp)
        {
            MobileBase.Buisness.ClM_Object.ProcedureModifiedEND(vrpConnection, vrpDeviceId, vrpTimestamp, "tc_Id", null, null);
        }

        /// <summary>
        /// Reads a packet of changed warehouses, device id last in the business call.
        /// </summary>
        public static string ListWarehouseChanges(SqlConnection vrpConnection,
                                      int vrpNumberOfRecords,
                                      int vrpPacketNumber,
                                      long vrpTimestamp,
                                      string vrpDeviceId)
        {
            return ClM_Warehouse.ConvertToJSON(ClM_Warehouse.ListWarehouseChanges(vrpConnection, vrpNumberOfRecords, vrpPacketNumber, vrpTimestamp, vrpDeviceId));
        }

        /// <summary>
        /// Acknowledges a warehouse change packet under "mag_Id".
        /// </summary>
        public static void WarehouseChangesOK(SqlConnection vrpConnection,
                                      int vrpNumberOfRecords,
                                      string vrpDeviceId, int vrpPacketNumber, long vrpTimestamp)
        {
            MobileBase.Buisness.ClM_Object.ProcedureModifiedOK(vrpConnection, vrpNumberOfRecords, vrpDeviceId, "mag_Id", null, null, vrpPacketNumber, vrpTimestamp);
        }

        /// <summary>
        /// Ends warehouse change transfer under "mag_Id".
        /// </summary>
        public static void WarehouseChangesEND(SqlConnection vrpConnection,
                                            string vrpDeviceId, long vrpTimestamp)
        {
            MobileBase.Buisness.ClM_Object.ProcedureModifiedEND(vrpConnection, vrpDeviceId, vrpTimestamp, "mag_Id", null, null);
        }

        /// <summary>
        /// Reads a packet of changed product categories.
        /// </summary>
        public static string ListProductCategoryChanges(SqlConnection vrpConnection,
                                                           int vrpNumberOfRecords,
                                                           int vrpPacketNumber,
                                                           long vrpTimestamp,
                                                           string vrpDeviceId)
        {
            return ClM_ProductCategory.ConvertToJSON(ClM_ProductCategory.ListProductCategoryChanges(vrpConnection, vrpNumberOfRecords, vrpPacketNumber, vrpTimestamp, vrpDeviceId));
        }

        /// <summary>
        /// Acknowledges a product category change packet under "grt_Id".
        /// </summary>
        public static void ProductCategoryChangesOK(SqlConnection vrpConnection,
                                      int vrpNumberOfRecords,
                                      string vrpDeviceId, int vrpPacketNumber, long vrpTimestamp)
        {
            MobileBase.Buisness.ClM_Object.ProcedureModifiedOK(vrpConnection, vrpNumberOfRecords, vrpDeviceId, "grt_Id", null, null, vrpPacketNumber, vrpTimestamp);
        }

        /// <summary>
        /// Ends product category change transfer under "grt_Id".
        /// </summary>
        public static void ProductCategoryChangesEND(SqlConnection vrpConnection,
                                            string vrpDeviceId, long vrpTimestamp)
        {
            MobileBase.Buisness.ClM_Object.ProcedureModifiedEND(vrpConnection, vrpDeviceId, vrpTimestamp, "grt_Id", null, null);
        }

        /// <summary>
        /// Reads a packet of changed products with the ConvertToJSON used by ListProduct.
        /// </summary>
        public static string ListProductChanges(SqlConnection vrpConnection,
                                                   int vrpNumberOfRecords,
                                                   int vrpPacketNumber,
                                                   long vrpTimestamp,
                                                   string vrpDeviceId)
        {
            return ClM_Product.ConvertToJSON(ClM_Product.ListProductChanges(vrpConnection, vrpNumberOfRecords, vrpPacketNumber, vrpTimestamp, vrpDeviceId));

        }

        /// <summary>
        /// Acknowledges a product change packet under "tw_Id".
        /// </summary>
        public static void ProductChangesOK(SqlConnection vrpConnection,
                                     int vrpNumberOfRecords,
                                     string vrpDeviceId, int vrpPacketNumber, long vrpTimestamp)
        {
            MobileBase.Buisness.ClM_Object.ProcedureModifiedOK(vrpConnection, vrpNumberOfRecords, vrpDeviceId, "tw_Id", null, null, vrpPacketNumber, vrpTimestamp);
        }

        /// <summary>
        /// Ends product change transfer under "tw_Id".
        /// </summary>
        public static void ProductChangesEND(SqlConnection vrpConnection,
                                            string vrpDeviceId, long vrpTimestamp)
        {
            MobileBase.Buisness.ClM_Object.ProcedureModifiedEND(vrpConnection, vrpDeviceId, vrpTimestamp, "tw_Id", null, null);
        }

        /// <summary>
        /// Hashtable overload of DocumentSettlementAdd, handled by ClM_Document.SettlementAdd; the
        /// ArrayList overload further down goes to ClM_DocumentSettlement instead, so the argument
        /// type picks both the overload and the business class.
        /// </summary>
        public static string DocumentSettlementAdd(SqlConnection vrpConnection, Hashtable vrpData, string vrpSystem, string vrpSferaUser, string vrpSferaPass, string vrpConnectionString)
        {
            return ClM_Document.SettlementAdd(vrpConnection, vrpData, vrpSystem, vrpSferaUser, vrpSferaPass, vrpConnectionString);
        }

        /// <summary>
        /// Reads one packet of Instynkt customers and serializes them with ConvertCustomersToJSON.
        /// </summary>
        public static string ListInstynktCustomer(SqlConnection vrpConnection,
                                 int vrpNumberOfRecords,
                                 string vrpDeviceId)
        {
            return ClM_Instynkt.ConvertCustomersToJSON(ClM_Instynkt.ListCustomerInstynkt(vrpConnection, vrpNumberOfRecords, vrpDeviceId));
        }

        /// <summary>
        /// OK step for Instynkt customers with "khx_IdSource" and "khx_Entry".
        /// </summary>
        public static void InstynktCustomerListOK(SqlConnection vrpConnection,
                                                        int vrpNumberOfRecords,
                                                        string vrpDeviceId)
        {
            MobileBase.Buisness.ClM_Object.ProcedureOK(vrpConnection, vrpNumberOfRecords, vrpDeviceId, "khx_IdSource", "khx_Entry", null);
        }

        /// <summary>
        /// END step for Instynkt customers with the same pair.
        /// </summary>
        public static void InstynktCustomerListEND(SqlConnection vrpConnection,
                                            string vrpDeviceId)
        {
            MobileBase.Buisness.ClM_Object.ProcedureEND(vrpConnection, vrpDeviceId, "khx_IdSource", "khx_Entry", null);
        }

        /// <summary>
        /// Reads one packet of Instynkt products and serializes them with ConvertProductsToJSON.
        /// </summary>
        public static string ListInstynktProduct(SqlConnection vrpConnection,
                                int vrpNumberOfRecords,
                                string vrpDeviceId)
        {
            return ClM_Instynkt.ConvertProductsToJSON(ClM_Instynkt.ListProductInstynkt(vrpConnection, vrpNumberOfRecords, vrpDeviceId));
        }

        /// <summary>
        /// OK step for Instynkt products with "twx_IdSource" and "twx_Entry".
        /// </summary>
        public static void InstynktProductListOK(SqlConnection vrpConnection,
                                                       int vrpNumberOfRecords,
                                                       string vrpDeviceId)
        {
            MobileBase.Buisness.ClM_Object.ProcedureOK(vrpConnection, vrpNumberOfRecords, vrpDeviceId, "twx_IdSource", "twx_Entry", null);
        }

        /// <summary>
        /// END step for Instynkt products with the same pair.
        /// </summary>
        public static void InstynktProductListEND(SqlConnection vrpConnection,
                                           string vrpDeviceId)
        {
            MobileBase.Buisness.ClM_Object.ProcedureEND(vrpConnection, vrpDeviceId, "twx_IdSource", "twx_Entry", null);
        }

        /// <summary>
        /// Count pattern on "sp_mob_InstynktProductsCount"; a zero count runs
        /// InstynktProductListEND.
        /// </summary>
        public static string GetInstynktProductsCount(SqlConnection vrpConnection,
                                                        int vrpPacketSize,
                                                        string vrpDeviceId,
                                                        int vrpExistingCount)
        {
            int lrcDocCount = ClM_Object.GetCount(vrpConnection, vrpDeviceId, "sp_mob_InstynktProductsCount", vrpExistingCount);

            // Check Count of Document
            if (lrcDocCount == 0)
            {
                // Call END Package
                InstynktProductListEND(vrpConnection, vrpDeviceId);
            }

            // Return Document Count
            return MobileBase.Buisness.ClM_Object.ConvertCountToJSON((lrcDocCount + vrpExistingCount * vrpPacketSize), vrpPacketSize);
        }

        /// <summary>
        /// Count pattern on "sp_mob_InstynktCustomersCount"; a zero count runs
        /// InstynktCustomerListEND.
        /// </summary>
        public static string GetInstynktCustomersCount(SqlConnection vrpConnection,
                                                        int vrpPacketSize,
                                                        string vrpDeviceId,
                                                        int vrpExistingCount)
        {
            int lrcDocCount = ClM_Object.GetCount(vrpConnection, vrpDeviceId, "sp_mob_InstynktCustomersCount", vrpExistingCount);

            // Check Count of Document
            if (lrcDocCount == 0)
            {
                // Call END Package
                InstynktCustomerListEND(vrpConnection, vrpDeviceId);
            }

            // Return Document Count
            return MobileBase.Buisness.ClM_Object.ConvertCountToJSON((lrcDocCount + vrpExistingCount * vrpPacketSize), vrpPacketSize);
        }

        /// <summary>
        /// Parameter order differs from the other count methods (device, existing count, packet
        /// size), and the total adds vrpExistingCount directly without multiplying by the packet
        /// size: 5 pending and 3 existing with packet size 10 reports 8, not 35.
        /// </summary>
        public static string GetImagesCount(SqlConnection vrpConnection,
                                                    string vrpDeviceId,
                                                    int vrpExistingCount,
                                                    int vrpPacketSize)
        {
            // A zero count runs ImagesListEND with "zd_Id" and "zdjecie".
            int lrcDocCount = ClM_Object.GetCount(vrpConnection, vrpDeviceId, "sp_mob_ImagesCount", vrpExistingCount);

            // Check Count of Document
            if (lrcDocCount == 0)
            {
                // Call END Package
                ImagesListEND(vrpConnection, vrpDeviceId);
            }

            // Return Document Count
            return MobileBase.Buisness.ClM_Object.ConvertCountToJSON((lrcDocCount + vrpExistingCount), vrpPacketSize);
        }


        /// <summary>
        /// END step for images with "zd_Id" and "zdjecie".
        /// </summary>
        public static void ImagesListEND(SqlConnection vrpConnection,
                                           string vrpDeviceId)
        {
            MobileBase.Buisness.ClM_Object.ProcedureEND(vrpConnection, vrpDeviceId, "zd_Id", "zdjecie", null);
        }

        /// <summary>
        /// OK step for images; the value passed as the record count is vrpPacketSize, and the
        /// device id comes before it in this signature.
        /// </summary>
        public static void ImagesListOK(SqlConnection vrpConnection,
                                                       string  vrpDeviceId,
                                                       int vrpPacketSize)
        {
            MobileBase.Buisness.ClM_Object.ProcedureOK(vrpConnection, vrpPacketSize, vrpDeviceId, "zd_Id", "zdjecie", null);
        }

        /// <summary>
        /// Returns the image string from ClM_Images.GetImages directly; the photo size, packet size
        /// and packet number are forwarded in that order.
        /// </summary>
        public static string ListImages(SqlConnection vrpConnection,
                                                string vrpDeviceId,                                                        
                                                int vrpPhotoSize
                                                ,int vrpPacketSize
                                                ,int vrpPacketNumber)
        {
            return Buisness.ClM_Images.GetImages(vrpConnection, vrpDeviceId, vrpPhotoSize, vrpPacketSize, vrpPacketNumber);
        }

        /// <summary>
        /// Count pattern on "sp_mob_UsersCount"; a zero count runs UsersListEND ("uz_Id").
        /// </summary>
        public static string GetUsersCount(SqlConnection vrpConnection,
                                              int vrpPacketSize,
                                              string vrpDeviceId,
                                              int vrpExistingCount)
        {
            int lrcDocCount = ClM_Object.GetCount(vrpConnection, vrpDeviceId, "sp_mob_UsersCount", vrpExistingCount);

            // Check Count of Document
            if (lrcDocCount == 0)
            {
                // Call END Package
                UsersListEND(vrpConnection, vrpDeviceId);
            }

            // Return Document Count
            return MobileBase.Buisness.ClM_Object.ConvertCountToJSON((lrcDocCount + vrpExistingCount * vrpPacketSize), vrpPacketSize);
        }

        /// <summary>
        /// Reads one packet of users and serializes them with ClM_User.ConvertUsersToJSON.
        /// </summary>
        public static string ListUsers(SqlConnection vrpConnection,
                                       int vrpNumberOfRecords,
                                       string vrpDeviceId)
        {
            return ClM_User.ConvertUsersToJSON(ClM_User.ListUsers(vrpConnection, vrpNumberOfRecords, vrpDeviceId));
        }

        /// <summary>
        /// END step for users under "uz_Id".
        /// </summary>
        public static void UsersListEND(SqlConnection vrpConnection,
                                            string vrpDeviceId)
        {
            MobileBase.Buisness.ClM_Object.ProcedureEND(vrpConnection, vrpDeviceId, "uz_Id", null, null);
        }

        /// <summary>
        /// OK step for users under "uz_Id".
        /// </summary>
        public static void UsersListOK(SqlConnection vrpConnection,
                                      int vrpNumberOfRecords,
                                      string vrpDeviceId)
        {
            MobileBase.Buisness.ClM_Object.ProcedureOK(vrpConnection, vrpNumberOfRecords, vrpDeviceId, "uz_Id", null, null);
        }
        
        /// <summary>
        /// Reads the device's messages and serializes them; the list is not paged.
        /// </summary>
        public static string ListMessages(SqlConnection vrpConnection, string vrpDeviceId)
        {
            List<ClE_Message> lrcMessages = new List<ClE_Message>();

            return ClM_Messages.ConvertToJSON(ClM_Messages.ListMessages(vrpConnection, vrpDeviceId));
        }

        /// <summary>
        /// Passes the list of message ids to ClM_Messages.AcknowledgeMessages; nothing is returned
        /// to the caller.
        /// </summary>
        public static void ACKMessages(SqlConnection vrpConnection, System.Collections.ArrayList vrpIds)
        {
            ClM_Messages.AcknowledgeMessages(vrpConnection, vrpIds);
        }

        /// <summary>
        /// Forwards the visit packet and device id to ClM_CRM.VisitPacketSend and returns its
        /// string.
        /// </summary>
        public static string VisitPacketSend(SqlConnection vrpConnection,
                                             System.Collections.ArrayList vrpData,
                                             string vrpDeviceId)
        {

            return Buisness.ClM_CRM.VisitPacketSend(vrpConnection, vrpData, vrpDeviceId);
        }
        /// <summary>
        /// ArrayList overload of DocumentSettlementAdd, handled by ClM_DocumentSettlement with the
        /// device id.
        /// </summary>
        public static string DocumentSettlementAdd(SqlConnection vrpConnection, 
                                                   System.Collections.ArrayList vrpData,
                                                   string vrpDeviceId)
        {
            return ClM_DocumentSettlement.DocumentSettlementAdd(vrpConnection, vrpData, vrpDeviceId);
        }
        /// <summary>
        /// Returns the document changes string from ClM_Document for one document id and type; the
        /// version parameter is spelled vrlVersion and is forwarded last.
        /// </summary>
        public static string DocumentChangesGet(SqlConnection vrpConnection,
                                                int vrpDocId,
                                                string vrpDeviceId, 
                                                int vrpDocType,
                                                byte vrpAccuracy,
                                                string vrlVersion)
        {
            return ClM_Document.DocumentChangesGet(vrpConnection, vrpDocId, vrpDeviceId, vrpDocType, vrpAccuracy, vrlVersion);
        }

        /// <summary>
        /// Saves the posted customers through ClM_Customer.CustomerSave and returns its string.
        /// </summary>
        public static string CustomerPacketSend(SqlConnection vrpConnection,
                                                System.Collections.ArrayList vrpCustomers,
                                                string vrpDeviceId)
        {
            return ClM_Customer.CustomerSave(vrpConnection, vrpCustomers, vrpDeviceId);
        }

        /// <summary>
        /// Reads the user's cash state for the device and serializes it with ConvertCashBoxToJSON.
        /// </summary>
        public static string UserCashState(SqlConnection vrpConnection, string vrpDeviceId)
        {
            return ClM_Device.ConvertCashBoxToJSON(ClM_Device.UserCashStateGet(vrpConnection, vrpDeviceId));
        }

        /// <summary>
        /// Calls ClM_Document.DisposeThreads; it needs no connection, so it acts only on what
        /// ClM_Document holds.
        /// </summary>
        public static void DisposeThread()
        {
            ClM_Document.DisposeThreads();
        }

        /// <summary>
        /// Counts Instynkt customer changes with "khx_IdSource" and "khx_Entry"; device id comes
        /// before packet size here.
        /// </summary>
        public static string GetInstynktCustomersChangesCount(
                    SqlConnection vrpConnection, string vrpDeviceId, int vrpPacketSize)
        {
            return MobileBase.Buisness.ClM_Object.ConvertChangesCountToJSON(ClM_Object.GetChangesCount(vrpConnection, "khx_IdSource", "khx_Entry", null, vrpDeviceId), vrpPacketSize);
        }

        /// <summary>
        /// Reads a packet of changed Instynkt customers; the value named vrpPacketSize is the
        /// record count given to the business call.
        /// </summary>
        public static string ListInstynktCustomerChanges(SqlConnection vrpConnection,                                        
                                        int vrpPacketSize,
                                        int vrpPacketNumber,
                                        long vrpTimestamp,
                                        String vrpDeviceId)
        {
            return ClM_Instynkt.ConvertCustomersToJSON(ClM_Instynkt.ListCustomerInstynktChanges(vrpConnection, vrpPacketSize, vrpPacketNumber, vrpTimestamp, vrpDeviceId));
        }

        /// <summary>
        /// Acknowledges an Instynkt customer change packet with its pair of names.
        /// </summary>
        public static void InstynktCustomerChangesOK(SqlConnection vrpConnection,
                                     int vrpNumberOfRecords,
                                     string vrpDeviceId, int vrpPacketNumber, long vrpTimestamp)
        {
            MobileBase.Buisness.ClM_Object.ProcedureModifiedOK(vrpConnection, vrpNumberOfRecords, vrpDeviceId, "khx_IdSource", "khx_Entry", null, vrpPacketNumber, vrpTimestamp);
        }

        /// <summary>
        /// Ends Instynkt customer change transfer with the same pair.
        /// </summary>
        public static void InstynktCustomerChangesEND(SqlConnection vrpConnection,
                                            string vrpDeviceId, long vrpTimestamp)
        {
            MobileBase.Buisness.ClM_Object.ProcedureModifiedEND(vrpConnection, vrpDeviceId, vrpTimestamp, "khx_IdSource", "khx_Entry", null);
        }

        /// <summary>
        /// Counts Instynkt product changes with "twx_IdSource" and "twx_Entry".
        /// </summary>
        public static string GetInstynktProductsChangesCount(
                    SqlConnection vrpConnection, string vrpDeviceId, int vrpPacketSize)
        {
            return MobileBase.Buisness.ClM_Object.ConvertChangesCountToJSON(ClM_Object.GetChangesCount(vrpConnection, "twx_IdSource", "twx_Entry", null, vrpDeviceId), vrpPacketSize);
        }

        /// <summary>
        /// Reads a packet of changed Instynkt products, packet size used as the record count.
        /// </summary>
        public static string ListInstynktProductsChanges(SqlConnection vrpConnection,
                                        int vrpPacketSize,
                                        int vrpPacketNumber,
                                        long vrpTimestamp,
                                        String vrpDeviceId)
        {
            return ClM_Instynkt.ConvertProductsToJSON(ClM_Instynkt.ListProductInstynktChanges(vrpConnection, vrpPacketSize, vrpPacketNumber, vrpTimestamp, vrpDeviceId));
        }

        /// <summary>
        /// Acknowledges an Instynkt product change packet.
        /// </summary>
        public static void InstynktProductsChangesOK(SqlConnection vrpConnection,
                                     int vrpNumberOfRecords,
                                     string vrpDeviceId, int vrpPacketNumber, long vrpTimestamp)
        {
            MobileBase.Buisness.ClM_Object.ProcedureModifiedOK(vrpConnection, vrpNumberOfRecords, vrpDeviceId, "twx_IdSource", "twx_Entry", null, vrpPacketNumber, vrpTimestamp);
        }

        /// <summary>
        /// Ends Instynkt product change transfer.
        /// </summary>
        public static void InstynktProductsChangesEND(SqlConnection vrpConnection,
                                            string vrpDeviceId, long vrpTimestamp)
        {
            MobileBase.Buisness.ClM_Object.ProcedureModifiedEND(vrpConnection, vrpDeviceId, vrpTimestamp, "twx_IdSource", "twx_Entry", null);
        }

        /// <summary>
        /// Image changes are counted by ClM_Images rather than ClM_Object, because the photo size
        /// is also passed; the names are "zd_Id" and "zdjecie" and the result goes to
        /// ClM_Images.ConvertChangesCountToJSON.
        /// </summary>
        public static string GetBinaryChangesCount(SqlConnection vrpConnection, 
                                                   string vrpDeviceId, 
                                                   int vrpPacketSize,
                                                   int vrpPhotoSize)
        {
            return Buisness.ClM_Images.ConvertChangesCountToJSON(ClM_Images.GetChangesCount(vrpConnection, "zd_Id", "zdjecie" , null , vrpDeviceId, vrpPhotoSize),vrpPacketSize);
        }

        /// <summary>
        /// New variant of the image changes count through ClM_Images.GetChangesCountNew.
        /// </summary>
        public static string GetBinaryChangesCountNew(SqlConnection vrpConnection,
                                                   string vrpDeviceId,
                                                   int vrpPacketSize,
                                                   int vrpPhotoSize)
        {
            return Buisness.ClM_Images.ConvertChangesCountToJSON(ClM_Images.GetChangesCountNew(vrpConnection, "zd_Id", "zdjecie", null, vrpDeviceId, vrpPhotoSize), vrpPacketSize);
        }
        
        /// <summary>
        /// Takes no record count; the packet number, timestamp, device and photo size alone decide
        /// what ClM_Images.GetImagesChanges returns.
        /// </summary>
        public static string ListBinaryChanges(SqlConnection vrpConnection, 
                                               int vrpPacketNumber,
                                               long vrpTimestamp,
                                               string vrpDeviceId,
                                               int vrpPhotoSize)
        {
            return  Buisness.ClM_Images.GetImagesChanges(vrpConnection, vrpPacketNumber, vrpTimestamp, vrpDeviceId, vrpPhotoSize);
        }

        /// <summary>
        /// New variant without a packet number.
        /// </summary>
        public static string ListBinaryChangesNew(SqlConnection vrpConnection,
                                               long vrpTimestamp,
                                               string vrpDeviceId,
                                               int vrpPhotoSize)
        {
            return Buisness.ClM_Images.GetImagesChangesNew(vrpConnection, vrpTimestamp, vrpDeviceId, vrpPhotoSize);
        }

        /// <summary>
        /// The count passed to ProcedureModifiedOK is the constant 1 rather than
        /// vrpNumberOfRecords, so an image packet is acknowledged as one record.
        /// </summary>
        public static void BinaryChangesOK(SqlConnection vrpConnection,
                                     int vrpNumberOfRecords,
                                     string vrpDeviceId, int vrpPacketNumber, long vrpTimestamp)
        {
            MobileBase.Buisness.ClM_Object.ProcedureModifiedOK(vrpConnection, 1, vrpDeviceId, "zd_Id", "zdjecie", null, vrpPacketNumber, vrpTimestamp);
        }

        /// <summary>
        /// Ends image change transfer with "zd_Id" and "zdjecie".
        /// </summary>
        public static void BinaryChangesEND(SqlConnection vrpConnection,
                                            string vrpDeviceId, long vrpTimestamp)
        {
            MobileBase.Buisness.ClM_Object.ProcedureModifiedEND(vrpConnection, vrpDeviceId, vrpTimestamp, "zd_Id", "zdjecie", null);
        }

        /// <summary>
        /// New variant: also passes the constant 1, and the packet number is not forwarded because
        /// ProcedureModifiedOKNew takes none.
        /// </summary>
        public static void BinaryChangesOKNew(SqlConnection vrpConnection,
                             int vrpNumberOfRecords,
                             string vrpDeviceId, int vrpPacketNumber, long vrpTimestamp)
        {
            MobileBase.Buisness.ClM_Object.ProcedureModifiedOKNew(vrpConnection, 1, vrpDeviceId, "zd_Id", "zdjecie", null,  vrpTimestamp);
        }

        /// <summary>
        /// Ends New-style image change transfer.
        /// </summary>
        public static void BinaryChangesENDNew(SqlConnection vrpConnection,
                                            string vrpDeviceId, long vrpTimestamp)
        {
            MobileBase.Buisness.ClM_Object.ProcedureModifiedENDNew(vrpConnection, vrpDeviceId, vrpTimestamp, "zd_Id", "zdjecie", null);
        }




        /// <summary>
        /// Reads a packet of changed warehouse prices, packet size used as the record count.
        /// </summary>
        public static string ListWarehousePriceChanges(SqlConnection vrpConnection,
                                        int vrpPacketSize,
                                        int vrpPacketNumber,
                                        long vrpTimestamp,
                                        String vrpDeviceId)
        {
            return ClM_WarehousePrice.ConvertToJSON(ClM_WarehousePrice.ListWarehousePriceChanges(vrpConnection, vrpPacketSize, vrpPacketNumber, vrpTimestamp, vrpDeviceId));
        }

        /// <summary>
        /// Acknowledges a warehouse price change packet with "tw_Id" and "cenynamagazynie".
        /// </summary>
        public static void WarehousePriceChangesOK(SqlConnection vrpConnection,
                                     int vrpNumberOfRecords,
                                     string vrpDeviceId, int vrpPacketNumber, long vrpTimestamp)
        {
            MobileBase.Buisness.ClM_Object.ProcedureModifiedOK(vrpConnection, vrpNumberOfRecords, vrpDeviceId, "tw_Id", "cenynamagazynie", null, vrpPacketNumber, vrpTimestamp);
        }

        /// <summary>
        /// Ends warehouse price change transfer with the same pair.
        /// </summary>
        public static void WarehousePriceChangesEND(SqlConnection vrpConnection,
                                            string vrpDeviceId, long vrpTimestamp)
        {
            MobileBase.Buisness.ClM_Object.ProcedureModifiedEND(vrpConnection, vrpDeviceId, vrpTimestamp, "tw_Id", "cenynamagazynie", null);
        }

        /// <summary>
        /// Count pattern on "sp_mob_CustomerAdressCount" (spelled as shown); a zero count runs
        /// CustomerAddressListEND.
        /// </summary>
        public static string CustomerAddressCount(SqlConnection vrpConnection,
                                     int vrpPacketSize,
                                     string vrpDeviceId,
                                     int vrpExistingCount)
        {

            int lrcDocCount = ClM_Object.GetCount(vrpConnection, vrpDeviceId, "sp_mob_CustomerAdressCount", vrpExistingCount);

            // Check Count of Document
            if (lrcDocCount == 0)
            {
                // Call END Package
                CustomerAddressListEND(vrpConnection, vrpDeviceId);
            }

            // Return Document Count
            return MobileBase.Buisness.ClM_Object.ConvertCountToJSON((lrcDocCount + vrpExistingCount * vrpPacketSize), vrpPacketSize);

        }

        /// <summary>
        /// Reads one packet of customer addresses; the change list uses the same converter.
        /// </summary>
        public static string CustomerAddressList(SqlConnection vrpConnection,
                                              int vrpNumberOfRecords,
                                              string vrpDeviceId)
        {
            return ClM_CustomerAddress.ConvertToJSON(ClM_CustomerAddress.ListCustomerAddress(vrpConnection, vrpNumberOfRecords, vrpDeviceId));
        }

        /// <summary>
        /// OK step for the full address list with "adr_Id" and "adr_type".
        /// </summary>
        public static void CustomerAddressListOK(SqlConnection vrpConnection,
                                     int vrpNumberOfRecords,
                                     string vrpDeviceId)
        {
           MobileBase.Buisness.ClM_Object.ProcedureOK(vrpConnection, vrpNumberOfRecords, vrpDeviceId, "adr_Id", "adr_type", null);
        }

        /// <summary>
        /// END step for the full address list with the same pair.
        /// </summary>
        public static void CustomerAddressListEND(SqlConnection vrpConnection,
                                            string vrpDeviceId)
        {
            MobileBase.Buisness.ClM_Object.ProcedureEND(vrpConnection, vrpDeviceId, "adr_Id", "adr_type", null);
        }

        /// <summary>
        /// The address change calls use "adr_Id" alone, while the full-list OK and END add
        /// "adr_type".
        /// </summary>
        public static string CustomerAddressChangesCount(
                                        SqlConnection vrpConnection, 
                                        string vrpDeviceId, int vrpPacketSize)
        {
            return MobileBase.Buisness.ClM_Object.ConvertChangesCountToJSON(ClM_Object.GetChangesCount(vrpConnection, "adr_Id", null, null, vrpDeviceId), vrpPacketSize);
        }

        /// <summary>
        /// Reads a packet of changed addresses, packet size used as the record count.
        /// </summary>
        public static string CustomerAddressChangesList(SqlConnection vrpConnection,
                                       int vrpPacketSize,
                                       int vrpPacketNumber,
                                       long vrpTimestamp,
                                       String vrpDeviceId)
        {
            return ClM_CustomerAddress.ConvertToJSON(ClM_CustomerAddress.ListCustomerAddressChanges(vrpConnection, vrpPacketSize, vrpPacketNumber, vrpTimestamp, vrpDeviceId));
        }

        /// <summary>
        /// Acknowledges an address change packet under "adr_Id" alone.
        /// </summary>
        public static void CustomerAddressChangesOK(SqlConnection vrpConnection,
                                     int vrpNumberOfRecords,
                                     string vrpDeviceId, int vrpPacketNumber, long vrpTimestamp)
        {
            MobileBase.Buisness.ClM_Object.ProcedureModifiedOK(vrpConnection, vrpNumberOfRecords, vrpDeviceId, "adr_Id", null, null, vrpPacketNumber, vrpTimestamp);
        }

        /// <summary>
        /// Ends address change transfer under "adr_Id" alone.
        /// </summary>
        public static void CustomerAddressChangesEND(SqlConnection vrpConnection,
                                            string vrpDeviceId, long vrpTimestamp)
        {
            MobileBase.Buisness.ClM_Object.ProcedureModifiedEND(vrpConnection, vrpDeviceId, vrpTimestamp, "adr_Id", null, null);
        }

        /// <summary>
        /// Saves posted addresses through ClM_CustomerAddress.SaveCustomerAddress; no device id is
        /// passed.
        /// </summary>
        public static string CustomerAddresSave(SqlConnection vrpConnection,
                                                System.Collections.ArrayList vrpData)
        {
            return ClM_CustomerAddress.SaveCustomerAddress(vrpConnection, vrpData);
        }

        /// <summary>
        /// Count pattern on "sp_mob_CustomerPhonesCount"; a zero count runs CustomerPhonesListEND
        /// ("tel_Id").
        /// </summary>
        public static string CustomerPhonesCount(SqlConnection vrpConnection,
                                     int vrpPacketSize,
                                     string vrpDeviceId,
                                     int vrpExistingCount)
        {

            int lrcDocCount = ClM_Object.GetCount(vrpConnection, vrpDeviceId, "sp_mob_CustomerPhonesCount", vrpExistingCount);

            // Check Count of Document
            if (lrcDocCount == 0)
            {
                // Call END Package
                CustomerPhonesListEND(vrpConnection, vrpDeviceId);
            }

            // Return Document Count
            return MobileBase.Buisness.ClM_Object.ConvertCountToJSON((lrcDocCount + vrpExistingCount * vrpPacketSize), vrpPacketSize);

        }

        /// <summary>
        /// Reads one packet of customer phones with the converter the change list also uses.
        /// </summary>
        public static string CustomerPhonesList(SqlConnection vrpConnection,
                                              int vrpNumberOfRecords,
                                              string vrpDeviceId)
        {
            return ClM_CustomerPhone.ConvertToJSON(ClM_CustomerPhone.ListCustomerPhones(vrpConnection, vrpNumberOfRecords, vrpDeviceId));
        }

        /// <summary>
        /// OK step for phones under "tel_Id".
        /// </summary>
        public static void CustomerPhonesListOK(SqlConnection vrpConnection,
                                     int vrpNumberOfRecords,
                                     string vrpDeviceId)
        {
           MobileBase.Buisness.ClM_Object.ProcedureOK(vrpConnection, vrpNumberOfRecords, vrpDeviceId, "tel_Id", null, null);
        }

        /// <summary>
        /// END step for phones under "tel_Id".
        /// </summary>
        public static void CustomerPhonesListEND(SqlConnection vrpConnection,
                                            string vrpDeviceId)
        {
            MobileBase.Buisness.ClM_Object.ProcedureEND(vrpConnection, vrpDeviceId, "tel_Id", null, null);
        }

        /// <summary>
        /// Counts phone changes under "tel_Id", the same single name as the full-list calls.
        /// </summary>
        public static string CustomerPhonesChangesCount(
                                        SqlConnection vrpConnection, 
                                        string vrpDeviceId, int vrpPacketSize)
        {
            return MobileBase.Buisness.ClM_Object.ConvertChangesCountToJSON(ClM_Object.GetChangesCount(vrpConnection, "tel_Id", null, null, vrpDeviceId), vrpPacketSize);
        }

        /// <summary>
        /// Reads a packet of changed phones.
        /// </summary>
        public static string CustomerPhonesChangesList(SqlConnection vrpConnection,
                                       int vrpPacketSize,
                                       int vrpPacketNumber,
                                       long vrpTimestamp,
                                       String vrpDeviceId)
        {
            return ClM_CustomerPhone.ConvertToJSON(ClM_CustomerPhone.ListCustomerPhonesChanges(vrpConnection, vrpPacketSize, vrpPacketNumber, vrpTimestamp, vrpDeviceId));
        }

        /// <summary>
        /// Acknowledges a phone change packet under "tel_Id".
        /// </summary>
        public static void CustomerPhonesChangesOK(SqlConnection vrpConnection,
                                     int vrpNumberOfRecords,
                                     string vrpDeviceId, int vrpPacketNumber, long vrpTimestamp)
        {
            MobileBase.Buisness.ClM_Object.ProcedureModifiedOK(vrpConnection, vrpNumberOfRecords, vrpDeviceId, "tel_Id", null, null, vrpPacketNumber, vrpTimestamp);
        }

        /// <summary>
        /// Ends phone change transfer under "tel_Id".
        /// </summary>
        public static void CustomerPhonesChangesEND(SqlConnection vrpConnection,
                                            string vrpDeviceId, long vrpTimestamp)
        {
            MobileBase.Buisness.ClM_Object.ProcedureModifiedEND(vrpConnection, vrpDeviceId, vrpTimestamp, "tel_Id", null, null);
        }

        /// <summary>
        /// Saves posted phones through ClM_CustomerPhone.CustomerPhoneSave.
        /// </summary>
        public static string CustomerPhonesSave(SqlConnection vrpConnection,
                                                System.Collections.ArrayList vrpPhones)
        {
            return ClM_CustomerPhone.CustomerPhoneSave(vrpConnection, vrpPhones);

        }

        /// <summary>
        /// Returns the string from ClM_Document.GetValRest for one document id.
        /// </summary>
        public static string GetValRest(SqlConnection vrpConnection,int vrpDocId)
        {
            return ClM_Document.GetValRest(vrpConnection, vrpDocId);
        }

        /// <summary>
        /// Count pattern on "sp_mob_AttributesCount"; a zero count runs AttributesListEND.
        /// </summary>
        public static string AttributesCountGet(SqlConnection vrpConnection,
                                     int vrpPacketSize,
                                     string vrpDeviceId,
                                     int vrpExistingCount)
        {

            int lrcDocCount = ClM_Object.GetCount(vrpConnection, vrpDeviceId, "sp_mob_AttributesCount", vrpExistingCount);

            // Check Count of Document
            if (lrcDocCount == 0)
            {
                // Call END Package
                AttributesListEND(vrpConnection, vrpDeviceId);
            }

            // Return Document Count
            return MobileBase.Buisness.ClM_Object.ConvertCountToJSON((lrcDocCount + vrpExistingCount * vrpPacketSize), vrpPacketSize);

        }

        /// <summary>
        /// Reads one packet of attributes; the business call takes the device id before the count.
        /// </summary>
        public static string AttributesList(SqlConnection vrpConnection,
                                              int vrpNumberOfRecords,
                                              string vrpDeviceId)
        {
            return ClM_Attributes.ConvertToJSON(ClM_Attributes.ListAttributes(vrpConnection, vrpDeviceId, vrpNumberOfRecords));
        }

        /// <summary>
        /// OK step for attributes; the name passed is "ckh_id".
        /// </summary>
        public static void AttributesListOK(SqlConnection vrpConnection,
                                     int vrpNumberOfRecords,
                                     string vrpDeviceId)
        {
           MobileBase.Buisness.ClM_Object.ProcedureOK(vrpConnection, vrpNumberOfRecords, vrpDeviceId, "ckh_id", null, null);
        }

        /// <summary>
        /// END step for attributes; the name passed is "ckh_Id".
        /// </summary>
        public static void AttributesListEND(SqlConnection vrpConnection,
                                            string vrpDeviceId)
        {
            MobileBase.Buisness.ClM_Object.ProcedureEND(vrpConnection, vrpDeviceId, "ckh_Id", null, null);
        }

        /// <summary>
        /// Count pattern on "sp_mob_CustomerAttributesCount"; a zero count runs
        /// CustomerAttributesListEND.
        /// </summary>
        public static string CustomerAttributesCountGet(SqlConnection vrpConnection,
                                     int vrpPacketSize,
                                     string vrpDeviceId,
                                     int vrpExistingCount)
        {

            int lrcDocCount = ClM_Object.GetCount(vrpConnection, vrpDeviceId, "sp_mob_CustomerAttributesCount", vrpExistingCount);

            // Check Count of Document
            if (lrcDocCount == 0)
            {
                // Call END Package
                CustomerAttributesListEND(vrpConnection, vrpDeviceId);
            }

            // Return Document Count
            return MobileBase.Buisness.ClM_Object.ConvertCountToJSON((lrcDocCount + vrpExistingCount * vrpPacketSize), vrpPacketSize);

        }

        /// <summary>
        /// Reads one packet of customer attributes with the converter ListAttributes uses.
        /// </summary>
        public static string CustomerAttributesList(SqlConnection vrpConnection,
                                              int vrpNumberOfRecords,
                                              string vrpDeviceId)
        {
            return ClM_Attributes.ConvertToJSON(ClM_Attributes.ListCustomerAttributes(vrpConnection, vrpDeviceId, vrpNumberOfRecords));
        }

        /// <summary>
        /// OK step for customer attributes with the name "ck_id".
        /// </summary>
        public static void CustomerAttributesListOK(SqlConnection vrpConnection,
                                     int vrpNumberOfRecords,
                                     string vrpDeviceId)
        {
           MobileBase.Buisness.ClM_Object.ProcedureOK(vrpConnection, vrpNumberOfRecords, vrpDeviceId, "ck_id", null, null);
        }

        /// <summary>
        /// END step for customer attributes with the name "ck_Id".
        /// </summary>
        public static void CustomerAttributesListEND(SqlConnection vrpConnection,
                                            string vrpDeviceId)
        {
            MobileBase.Buisness.ClM_Object.ProcedureEND(vrpConnection, vrpDeviceId, "ck_Id", null, null);
        }


        /// <summary>
        /// Saves posted customer attributes through ClM_Attributes.CustomerAttributeSave.
        /// </summary>
        public static string CustomerAttributesPacketSend(SqlConnection vrpConnection,
                                                System.Collections.ArrayList vrpData)
        {
            return ClM_Attributes.CustomerAttributeSave(vrpConnection, vrpData);
        }

        /// <summary>
        /// Count pattern on "sp_mob_CustomerSectorsCount"; a zero count runs SectorsListEND.
        /// </summary>
        public static string CustomerSectorCountGet(SqlConnection vrpConnection,
                                     int vrpPacketSize,
                                     string vrpDeviceId,
                                     int vrpExistingCount)
        {

            int lrcDocCount = ClM_Object.GetCount(vrpConnection, vrpDeviceId, "sp_mob_CustomerSectorsCount", vrpExistingCount);

            // Check Count of Document
            if (lrcDocCount == 0)
            {
                // Call END Package
                SectorsListEND(vrpConnection, vrpDeviceId);
            }

            // Return Document Count
            return MobileBase.Buisness.ClM_Object.ConvertCountToJSON((lrcDocCount + vrpExistingCount * vrpPacketSize), vrpPacketSize);

        }

        /// <summary>
        /// Reads one packet of sectors, device id before count in the business call.
        /// </summary>
        public static string CustomerSectorsList(SqlConnection vrpConnection,
                                              int vrpNumberOfRecords,
                                              string vrpDeviceId)
        {
            return ClM_CustomerSector.ConvertToJSON(ClM_CustomerSector.ListSectors(vrpConnection, vrpDeviceId, vrpNumberOfRecords));
        }

        /// <summary>
        /// OK step for sectors with the name "bra_id".
        /// </summary>
        public static void SectorsListOK(SqlConnection vrpConnection,
                                     int vrpNumberOfRecords,
                                     string vrpDeviceId)
        {
           MobileBase.Buisness.ClM_Object.ProcedureOK(vrpConnection, vrpNumberOfRecords, vrpDeviceId, "bra_id", null, null);
        }

        /// <summary>
        /// END step for sectors with the name "bra_Id".
        /// </summary>
        public static void SectorsListEND(SqlConnection vrpConnection,
                                            string vrpDeviceId)
        {
            MobileBase.Buisness.ClM_Object.ProcedureEND(vrpConnection, vrpDeviceId, "bra_Id", null, null);
        }


        /// <summary>
        /// Saves posted sectors through ClM_CustomerSector.SectorAdd.
        /// </summary>
        public static string CustomerSectorPacketSend(SqlConnection vrpConnection,
                                                System.Collections.ArrayList vrpData)
        {
            return ClM_CustomerSector.SectorAdd(vrpConnection, vrpData);
        }

        /// <summary>
        /// Counts attribute changes under "ckh_id".
        /// </summary>
        public static string AttributesChangesCount(SqlConnection vrpConnection, string vrpDeviceId, int vrpPacketSize)
        {
            return MobileBase.Buisness.ClM_Object.ConvertChangesCountToJSON(ClM_Object.GetChangesCount(vrpConnection, "ckh_id", null, null, vrpDeviceId), vrpPacketSize);
        }

        /// <summary>
        /// Reads a packet of changed attributes.
        /// </summary>
        public static string AttributesChangesList(SqlConnection vrpConnection,
                                       int vrpPacketSize,
                                       int vrpPacketNumber,
                                       long vrpTimestamp,
                                       String vrpDeviceId)
        {
            return ClM_Attributes.ConvertToJSON(ClM_Attributes.ListAttributesChanges(vrpConnection, vrpPacketSize, vrpPacketNumber, vrpTimestamp, vrpDeviceId));
        }

        /// <summary>
        /// Acknowledges an attribute change packet under "ckh_id".
        /// </summary>
        public static void AttributesChangesOK(SqlConnection vrpConnection,
                                     int vrpNumberOfRecords,
                                     string vrpDeviceId, int vrpPacketNumber, long vrpTimestamp)
        {
            MobileBase.Buisness.ClM_Object.ProcedureModifiedOK(vrpConnection, vrpNumberOfRecords, vrpDeviceId, "ckh_id", null, null, vrpPacketNumber, vrpTimestamp);
        }

        /// <summary>
        /// Ends attribute change transfer under "ckh_id".
        /// </summary>
        public static void AttributesChangesEND(SqlConnection vrpConnection,
                                            string vrpDeviceId, long vrpTimestamp)
        {
            MobileBase.Buisness.ClM_Object.ProcedureModifiedEND(vrpConnection, vrpDeviceId, vrpTimestamp, "ckh_id", null, null);
        }

        /// <summary>
        /// Counts customer attribute changes under "ck_id".
        /// </summary>
        public static string CustomerAttributesChangesCount(SqlConnection vrpConnection, string vrpDeviceId, int vrpPacketSize)
        {
            return MobileBase.Buisness.ClM_Object.ConvertChangesCountToJSON(ClM_Object.GetChangesCount(vrpConnection, "ck_id", null, null, vrpDeviceId), vrpPacketSize);
        }

        /// <summary>
        /// Reads a packet of changed customer attributes.
        /// </summary>
        public static string CustomerAttributesChangesList(SqlConnection vrpConnection,
                                       int vrpPacketSize,
                                       int vrpPacketNumber,
                                       long vrpTimestamp,
                                       String vrpDeviceId)
        {
            return ClM_Attributes.ConvertToJSON(ClM_Attributes.ListCustomerAttributesChanges(vrpConnection, vrpPacketSize, vrpPacketNumber, vrpTimestamp, vrpDeviceId));
        }

        /// <summary>
        /// Acknowledges a customer attribute change packet under "ck_id".
        /// </summary>
        public static void CustomerAttributesChangesOK(SqlConnection vrpConnection,
                                     int vrpNumberOfRecords,
                                     string vrpDeviceId, int vrpPacketNumber, long vrpTimestamp)
        {
            MobileBase.Buisness.ClM_Object.ProcedureModifiedOK(vrpConnection, vrpNumberOfRecords, vrpDeviceId, "ck_id", null, null, vrpPacketNumber, vrpTimestamp);
        }

        /// <summary>
        /// Ends customer attribute change transfer under "ck_id".
        /// </summary>
        public static void CustomerAttributesChangesEND(SqlConnection vrpConnection,
                                            string vrpDeviceId, long vrpTimestamp)
        {
            MobileBase.Buisness.ClM_Object.ProcedureModifiedEND(vrpConnection, vrpDeviceId, vrpTimestamp, "ck_id", null, null);
        }

        /// <summary>
        /// Counts sector changes under "bra_id".
        /// </summary>
        public static string SectorsChangesCount(SqlConnection vrpConnection, string vrpDeviceId, int vrpPacketSize)
        {
            return MobileBase.Buisness.ClM_Object.ConvertChangesCountToJSON(ClM_Object.GetChangesCount(vrpConnection, "bra_id", null, null, vrpDeviceId), vrpPacketSize);
        }

        /// <summary>
        /// Reads a packet of changed sectors.
        /// </summary>
        public static string SectorsChangesList(SqlConnection vrpConnection,
                                       int vrpPacketSize,
                                       int vrpPacketNumber,
                                       long vrpTimestamp,
                                       String vrpDeviceId)
        {
            return ClM_CustomerSector.ConvertToJSON(ClM_CustomerSector.ListSectorChanges(vrpConnection, vrpPacketSize, vrpPacketNumber, vrpTimestamp, vrpDeviceId));
        }

        /// <summary>
        /// Acknowledges a sector change packet under "bra_id".
        /// </summary>
        public static void SectorsChangesOK(SqlConnection vrpConnection,
                                     int vrpNumberOfRecords,
                                     string vrpDeviceId, int vrpPacketNumber, long vrpTimestamp)
        {
            MobileBase.Buisness.ClM_Object.ProcedureModifiedOK(vrpConnection, vrpNumberOfRecords, vrpDeviceId, "bra_id", null, null, vrpPacketNumber, vrpTimestamp);
        }

        /// <summary>
        /// Ends sector change transfer under "bra_id".
        /// </summary>
        public static void SectorsChangesEND(SqlConnection vrpConnection,
                                            string vrpDeviceId, long vrpTimestamp)
        {
            MobileBase.Buisness.ClM_Object.ProcedureModifiedEND(vrpConnection, vrpDeviceId, vrpTimestamp, "bra_id", null, null);
        }

        /// <summary>
        /// Returns the customer Hashtable itself, not JSON; GetCustomer above serializes the same
        /// call's result.
        /// </summary>
        public static Hashtable CustomerGet(SqlConnection vrpConnection,
                                            int vrpCuId)
        {
            return ClM_Customer.CustomerGet(vrpConnection, vrpCuId);
        }

        /// <summary>
        /// Returns one document settlement as a Hashtable without serializing it.
        /// </summary>
        public static Hashtable DocumentSettlementGet(SqlConnection vrpConnection,
                                                      int vrpDocId)
        {
            return ClM_DocumentSettlement.DocumentGet(vrpConnection, vrpDocId);
        }

        /// <summary>
        /// Saves posted customer persons through ClM_CustomerPerson.CustomerPersonSave.
        /// </summary>
        public static string CustomerPersonSave(SqlConnection vrpConnection,
                                                System.Collections.ArrayList vrpData)
        {
            return ClM_CustomerPerson.CustomerPersonSave(vrpConnection, vrpData);
        }

        /// <summary>
        /// vrpCustomerId is a nullable int and is forwarded as it is, so a call without a customer
        /// reaches ClM_Price.GetOnlinePrices as null.
        /// </summary>
        public static string GetOnLinePrices(SqlConnection vrpConnection, 
                                             string vrpDeviceId,
                                             int vrpProductId,
                                             int? vrpCustomerId)
        {
            return ClM_Price.ConvertOnLineToJSON(ClM_Price.GetOnlinePrices(vrpConnection, vrpDeviceId, vrpProductId, vrpCustomerId));
        }

        /// <summary>
        /// Prices a list of products in one call; the business method returns the string directly,
        /// and the customer id may be null as in GetOnLinePrices.
        /// </summary>
        public static string OnLinePricesList(SqlConnection vrpConnection,
                                             string vrpDeviceId,
                                             System.Collections.ArrayList vrpProducts,
                                             int? vrpCustomerId)
        {
            return ClM_Price.OnLinePricesList(vrpConnection, vrpDeviceId, vrpProducts, vrpCustomerId);
        }

        /// <summary>
        /// Count pattern on "sp_mob_ProductAttributesDictionaryCount"; a zero count runs
        /// ProductAttrDictionaryListEND ("ctw_id").
        /// </summary>
        public static string ProductAttrDictionaryCountGet(SqlConnection vrpConnection,
                                     int vrpPacketSize,
                                     string vrpDeviceId,
                                     int vrpExistingCount)
        {

            int lrcDocCount = ClM_Object.GetCount(vrpConnection, vrpDeviceId, "sp_mob_ProductAttributesDictionaryCount", vrpExistingCount);

            // Check Count of Document
            if (lrcDocCount == 0)
            {
                // Call END Package
                ProductAttrDictionaryListEND(vrpConnection, vrpDeviceId);
            }

            // Return Document Count
            return MobileBase.Buisness.ClM_Object.ConvertCountToJSON((lrcDocCount + vrpExistingCount * vrpPacketSize), vrpPacketSize);

        }

        /// <summary>
        /// Reads one packet of the attribute dictionary and serializes it with
        /// ConvertDictionaryToJSON.
        /// </summary>
        public static string ProductAttrDictionaryList(SqlConnection vrpConnection,
                                              int vrpNumberOfRecords,
                                              string vrpDeviceId)
        {
            return ClM_ProductAttributes.ConvertDictionaryToJSON(ClM_ProductAttributes.AttributesDictionaryList(vrpConnection, vrpDeviceId, vrpNumberOfRecords));
        }

        /// <summary>
        /// OK step for the attribute dictionary under "ctw_id".
        /// </summary>
        public static void ProductAttrDictionaryListOK(SqlConnection vrpConnection,
                                     int vrpNumberOfRecords,
                                     string vrpDeviceId)
        {
           MobileBase.Buisness.ClM_Object.ProcedureOK(vrpConnection, vrpNumberOfRecords, vrpDeviceId, "ctw_id", null, null);
        }

        /// <summary>
        /// END step for the attribute dictionary under "ctw_id".
        /// </summary>
        public static void ProductAttrDictionaryListEND(SqlConnection vrpConnection,
                                            string vrpDeviceId)
        {
            MobileBase.Buisness.ClM_Object.ProcedureEND(vrpConnection, vrpDeviceId, "ctw_id", null, null);
        }

        /// <summary>
        /// Count pattern on "sp_mob_ProductAttributesCount"; a zero count runs ProductAttrListEND
        /// ("cht_id").
        /// </summary>
        public static string ProductAttrCountGet(SqlConnection vrpConnection,
                                     int vrpPacketSize,
                                     string vrpDeviceId,
                                     int vrpExistingCount)
        {

            int lrcDocCount = ClM_Object.GetCount(vrpConnection, vrpDeviceId, "sp_mob_ProductAttributesCount", vrpExistingCount);

            // Check Count of Document
            if (lrcDocCount == 0)
            {
                // Call END Package
                ProductAttrListEND(vrpConnection, vrpDeviceId);
            }

            // Return Document Count
            return MobileBase.Buisness.ClM_Object.ConvertCountToJSON((lrcDocCount + vrpExistingCount * vrpPacketSize), vrpPacketSize);

        }

        /// <summary>
        /// Reads one packet of product attributes and serializes it with ConvertAttributesToJSON.
        /// </summary>
        public static string ProductAttrList(SqlConnection vrpConnection,
                                              int vrpNumberOfRecords,
                                              string vrpDeviceId)
        {
            return ClM_ProductAttributes.ConvertAttributesToJSON(ClM_ProductAttributes.ProductAttributesList(vrpConnection, vrpDeviceId, vrpNumberOfRecords));
        }

        /// <summary>
        /// OK step for product attributes under "cht_id".
        /// </summary>
        public static void ProductAttrListOK(SqlConnection vrpConnection,
                                     int vrpNumberOfRecords,
                                     string vrpDeviceId)
        {
           MobileBase.Buisness.ClM_Object.ProcedureOK(vrpConnection, vrpNumberOfRecords, vrpDeviceId, "cht_id", null, null);
        }

        /// <summary>
        /// END step for product attributes under "cht_id".
        /// </summary>
        public static void ProductAttrListEND(SqlConnection vrpConnection,
                                            string vrpDeviceId)
        {
            MobileBase.Buisness.ClM_Object.ProcedureEND(vrpConnection, vrpDeviceId, "cht_id", null, null);
        }

        /// <summary>
        /// Count pattern on "sp_mob_CashRegistersCount"; a zero count runs CashRegistersListEND
        /// ("ks_id").
        /// </summary>
        public static string CashRegisterCountGet(SqlConnection vrpConnection,
                                     int vrpPacketSize,
                                     string vrpDeviceId,
                                     int vrpExistingCount)
        {

            int lrcDocCount = ClM_Object.GetCount(vrpConnection, vrpDeviceId, "sp_mob_CashRegistersCount", vrpExistingCount);

            // Check Count of Document
            if (lrcDocCount == 0)
            {
                // Call END Package
                CashRegistersListEND(vrpConnection, vrpDeviceId);
            }

            // Return Document Count
            return MobileBase.Buisness.ClM_Object.ConvertCountToJSON((lrcDocCount + vrpExistingCount * vrpPacketSize), vrpPacketSize);

        }

        /// <summary>
        /// Reads one packet of cash registers.
        /// </summary>
        public static string CashRegistersList(SqlConnection vrpConnection,
                                              int vrpNumberOfRecords,
                                              string vrpDeviceId)
        {
            return ClM_CashRegister.ConvertToJSON(ClM_CashRegister.CashRegisterList(vrpConnection, vrpNumberOfRecords, vrpDeviceId));
        }

        /// <summary>
        /// OK step for cash registers under "ks_id".
        /// </summary>
        public static void CashRegistersListOK(SqlConnection vrpConnection,
                                     int vrpNumberOfRecords,
                                     string vrpDeviceId)
        {
           MobileBase.Buisness.ClM_Object.ProcedureOK(vrpConnection, vrpNumberOfRecords, vrpDeviceId, "ks_id", null, null);
        }

        /// <summary>
        /// END step for cash registers under "ks_id".
        /// </summary>
        public static void CashRegistersListEND(SqlConnection vrpConnection,
                                            string vrpDeviceId)
        {
            MobileBase.Buisness.ClM_Object.ProcedureEND(vrpConnection, vrpDeviceId, "ks_id", null, null);
        }

        /// <summary>
        /// Counts attribute dictionary changes under "ctw_id".
        /// </summary>
        public static string ProductAttributesDicChangesCount(SqlConnection vrpConnection, string vrpDeviceId, int vrpPacketSize)
        {
            return MobileBase.Buisness.ClM_Object.ConvertChangesCountToJSON(ClM_Object.GetChangesCount(vrpConnection, "ctw_id", null, null, vrpDeviceId), vrpPacketSize);
        }

        /// <summary>
        /// Reads a packet of changed dictionary entries with the dictionary converter.
        /// </summary>
        public static string ProductAttrDicChangesList(SqlConnection vrpConnection,
                                       int vrpPacketSize,
                                       int vrpPacketNumber,
                                       long vrpTimestamp,
                                       String vrpDeviceId)
        {
            return ClM_ProductAttributes.ConvertDictionaryToJSON(ClM_ProductAttributes.ListProductAttrDicChanges(vrpConnection, vrpPacketSize, vrpPacketNumber, vrpTimestamp, vrpDeviceId));
        }

        /// <summary>
        /// Acknowledges a dictionary change packet under "ctw_id".
        /// </summary>
        public static void ProductAttrDicChangesOK(SqlConnection vrpConnection,
                                     int vrpNumberOfRecords,
                                     string vrpDeviceId, int vrpPacketNumber, long vrpTimestamp)
        {
            MobileBase.Buisness.ClM_Object.ProcedureModifiedOK(vrpConnection, vrpNumberOfRecords, vrpDeviceId, "ctw_id", null, null, vrpPacketNumber, vrpTimestamp);
        }

        /// <summary>
        /// Ends dictionary change transfer under "ctw_id".
        /// </summary>
        public static void ProductAttrDicChangesEND(SqlConnection vrpConnection,
                                            string vrpDeviceId, long vrpTimestamp)
        {
            MobileBase.Buisness.ClM_Object.ProcedureModifiedEND(vrpConnection, vrpDeviceId, vrpTimestamp, "ctw_id", null, null);
        }

        /// <summary>
        /// Counts product attribute changes under "cht_id".
        /// </summary>
        public static string ProductAttrChangesCount(SqlConnection vrpConnection, string vrpDeviceId, int vrpPacketSize)
        {
            return MobileBase.Buisness.ClM_Object.ConvertChangesCountToJSON(ClM_Object.GetChangesCount(vrpConnection, "cht_id", null, null, vrpDeviceId), vrpPacketSize);
        }

        /// <summary>
        /// Reads a packet of changed product attributes; the business call takes the device id
        /// before the packet size.
        /// </summary>
        public static string ProductAttrChangesList(SqlConnection vrpConnection,
                                       int vrpPacketSize,
                                       int vrpPacketNumber,
                                       long vrpTimestamp,
                                       String vrpDeviceId)
        {
            return ClM_ProductAttributes.ConvertAttributesToJSON(ClM_ProductAttributes.ListProductAttributesChanges(vrpConnection, vrpDeviceId, vrpPacketSize, vrpPacketNumber, vrpTimestamp));
        }

        /// <summary>
        /// Acknowledges a product attribute change packet; the name passed is "cht_Id".
        /// </summary>
        public static void ProductAttrChangesOK(SqlConnection vrpConnection,
                                     int vrpNumberOfRecords,
                                     string vrpDeviceId, int vrpPacketNumber, long vrpTimestamp)
        {
            MobileBase.Buisness.ClM_Object.ProcedureModifiedOK(vrpConnection, vrpNumberOfRecords, vrpDeviceId, "cht_Id", null, null, vrpPacketNumber, vrpTimestamp);
        }

        /// <summary>
        /// Ends product attribute change transfer with "cht_Id".
        /// </summary>
        public static void ProductAttrChangesEND(SqlConnection vrpConnection,
                                            string vrpDeviceId, long vrpTimestamp)
        {
            MobileBase.Buisness.ClM_Object.ProcedureModifiedEND(vrpConnection, vrpDeviceId, vrpTimestamp, "cht_Id", null, null);
        }

        /// <summary>
        /// Count pattern, but ClM_Target.TargetCount gets no stored procedure name; a zero count
        /// runs TargetsListEND ("st_id").
        /// </summary>
        public static string TargetCountGet(SqlConnection vrpConnection,
                                     int vrpPacketSize,
                                     string vrpDeviceId,
                                     int vrpExistingCount)
        {

            int lrcDocCount = ClM_Target.TargetCount(vrpConnection, vrpDeviceId, vrpExistingCount);

            // Check Count of Document
            if (lrcDocCount == 0)
            {
                // Call END Package
                TargetsListEND(vrpConnection, vrpDeviceId);
            }

            // Return Document Count
            return MobileBase.Buisness.ClM_Object.ConvertCountToJSON((lrcDocCount + vrpExistingCount * vrpPacketSize), vrpPacketSize);

        }

        /// <summary>
        /// Returns the targets string from ClM_Target.TargetsList directly, with no separate
        /// converter.
        /// </summary>
        public static string TargetsList(SqlConnection vrpConnection,
                                              int vrpPacketSize,
                                              string vrpDeviceId)
        {
            return ClM_Target.TargetsList(vrpConnection, vrpPacketSize, vrpDeviceId);
        }

        /// <summary>
        /// OK step for targets under "st_id".
        /// </summary>
        public static void TargetListOK(SqlConnection vrpConnection,
                                     int vrpNumberOfRecords,
                                     string vrpDeviceId)
        {
           MobileBase.Buisness.ClM_Object.ProcedureOK(vrpConnection, vrpNumberOfRecords, vrpDeviceId, "st_id", null, null);
        }

        /// <summary>
        /// END step for targets under "st_id".
        /// </summary>
        public static void TargetsListEND(SqlConnection vrpConnection,
                                            string vrpDeviceId)
        {
            MobileBase.Buisness.ClM_Object.ProcedureEND(vrpConnection, vrpDeviceId, "st_id", null, null);
        }

        /// <summary>
        /// Count pattern on "sp_mob_PrintLayoutsCount"; a zero count runs PrintLayoutListEND
        /// ("pl_id").
        /// </summary>
        public static string PrintLayoutCountGet(SqlConnection vrpConnection,
                                     int vrpPacketSize,
                                     string vrpDeviceId,
                                     int vrpExistingCount)
        {

            int lrcDocCount = ClM_Object.GetCount(vrpConnection, vrpDeviceId, "sp_mob_PrintLayoutsCount", vrpExistingCount);

            // Check Count of Document
            if (lrcDocCount == 0)
            {
                // Call END Package
                PrintLayoutListEND(vrpConnection, vrpDeviceId);
            }

            // Return Document Count
            return MobileBase.Buisness.ClM_Object.ConvertCountToJSON((lrcDocCount + vrpExistingCount * vrpPacketSize), vrpPacketSize);

        }

        /// <summary>
        /// Returns the print layout string from ClM_PrintLayout.PrintLayoutList, called with the
        /// connection and device id.
        /// </summary>
        public static string PrintLayoutList(SqlConnection vrpConnection,
                                              int vrpNumberOfRecords,
                                              string vrpDeviceId)
        {
            return ClM_PrintLayout.PrintLayoutList(vrpConnection, vrpDeviceId);
        }

        /// <summary>
        /// OK step for print layouts under "pl_id".
        /// </summary>
        public static void PrintLayoutListOK(SqlConnection vrpConnection,
                                     int vrpNumberOfRecords,
                                     string vrpDeviceId)
        {
           MobileBase.Buisness.ClM_Object.ProcedureOK(vrpConnection, vrpNumberOfRecords, vrpDeviceId, "pl_id", null, null);
        }

        /// <summary>
        /// END step for print layouts under "pl_id".
        /// </summary>
        public static void PrintLayoutListEND(SqlConnection vrpConnection,
                                            string vrpDeviceId)
        {
            MobileBase.Buisness.ClM_Object.ProcedureEND(vrpConnection, vrpDeviceId, "pl_id", null, null);
        }

        /// <summary>
        /// Passes the tax number string to ClM_Customer.TINCheck and returns its answer.
        /// </summary>
        public static string TinCheck(SqlConnection vrpConnection, string vrpTIN)
        {

            return Buisness.ClM_Customer.TINCheck(vrpConnection, vrpTIN);
        }

        /// <summary>
        /// Count pattern with the count from ClM_Product.GetCount on "sp_mob_ProductBarcodesCount";
        /// unlike GetProductsCount it does add the packet offset.
        /// </summary>
        public static string ProductBarcodesCountGet(SqlConnection vrpConnection,
                                     int vrpPacketSize,
                                     string vrpDeviceId,
                                     int vrpExistingCount)
        {

            int lrcDocCount = ClM_Product.GetCount(vrpConnection, vrpDeviceId, "sp_mob_ProductBarcodesCount", vrpExistingCount);

            // Check Count of Document
            if (lrcDocCount == 0)
            {
                // Call END Package
                ProductBarcodesListEND(vrpConnection, vrpDeviceId);
            }

            // Return Document Count
            return MobileBase.Buisness.ClM_Object.ConvertCountToJSON((lrcDocCount + vrpExistingCount * vrpPacketSize), vrpPacketSize);

        }

        /// <summary>
        /// Returns the barcode packet string from ClM_Product directly.
        /// </summary>
        public static string ProductBarcodesList(SqlConnection vrpConnection,
                                              int vrpNumberOfRecords,
                                              string vrpDeviceId)
        {
            return ClM_Product.ProductBarcodesList(vrpConnection, vrpNumberOfRecords, vrpDeviceId);
        }

        /// <summary>
        /// OK step for barcodes under "kk_Id".
        /// </summary>
        public static void ProductBarcodesListOK(SqlConnection vrpConnection,
                                     int vrpNumberOfRecords,
                                     string vrpDeviceId)
        {
            MobileBase.Buisness.ClM_Object.ProcedureOK(vrpConnection, vrpNumberOfRecords, vrpDeviceId, "kk_Id", null, null);
        }

        /// <summary>
        /// END step for barcodes under "kk_Id".
        /// </summary>
        public static void ProductBarcodesListEND(SqlConnection vrpConnection,
                                            string vrpDeviceId)
        {
            MobileBase.Buisness.ClM_Object.ProcedureEND(vrpConnection, vrpDeviceId, "kk_Id", null, null);
        }


        //Zwraca Ilo produktu w dostawie 

       public static string ProducInDeliveryCntGet(SqlConnection vrpConnection,
                                                      int vrpProductId)
       {
          // Returns the string from ClM_Product.ProductInDeliveryCountGet for one product id; no
          // device id is involved.
          return ClM_Product.ProductInDeliveryCountGet(vrpConnection, vrpProductId);
       }

       /// <summary>
       /// Count pattern on "sp_mob_FlagsCount"; a zero count runs FlagsListEND ("flg_Id").
       /// </summary>
       public static string FlagsCount(SqlConnection vrpConnection,
                                int vrpPacketSize,
                                string vrpDeviceId,
                                int vrpExistingCount)
       {

           int lrcDocCount = ClM_Object.GetCount(vrpConnection, vrpDeviceId, "sp_mob_FlagsCount", vrpExistingCount);

           // Check Count of Document
           if (lrcDocCount == 0)
           {
               // Call END Package
               FlagsListEND(vrpConnection, vrpDeviceId);
           }

           // Return Document Count
           return MobileBase.Buisness.ClM_Object.ConvertCountToJSON((lrcDocCount + vrpExistingCount * vrpPacketSize), vrpPacketSize);

       }

       /// <summary>
       /// Reads one packet of flags and serializes them with ClM_Flag.ConvertToJSON.
       /// </summary>
       public static string FlagsList(SqlConnection vrpConnection,
                                              int vrpNumberOfRecords,
                                              string vrpDeviceId)
       {
           return ClM_Flag.ConvertToJSON(ClM_Flag.FlagsList(vrpConnection, vrpNumberOfRecords, vrpDeviceId));
       }

       /// <summary>
       /// OK step for flags under "flg_Id".
       /// </summary>
       public static void FlagsListOK(SqlConnection vrpConnection,
                                     int vrpNumberOfRecords,
                                     string vrpDeviceId)
       {
           MobileBase.Buisness.ClM_Object.ProcedureOK(vrpConnection, vrpNumberOfRecords, vrpDeviceId, "flg_Id", null, null);
       }

       /// <summary>
       /// END step for flags under "flg_Id".
       /// </summary>
       public static void FlagsListEND(SqlConnection vrpConnection,
                                           string vrpDeviceId)
       {
           MobileBase.Buisness.ClM_Object.ProcedureEND(vrpConnection, vrpDeviceId, "flg_Id", null, null);
       }

       /// <summary>
       /// Counts flag changes under "flg_Id".
       /// </summary>
       public static string FlagsChangesCount(
                                       SqlConnection vrpConnection,
                                       string vrpDeviceId, int vrpPacketSize)
       {
           return MobileBase.Buisness.ClM_Object.ConvertChangesCountToJSON(ClM_Object.GetChangesCount(vrpConnection, "flg_Id", null, null, vrpDeviceId), vrpPacketSize);
       }

       /// <summary>
       /// Returns one packet of changed flags, read as FlagsList reads flags; the row's
       /// db_operationtype is its syncType, so a deleted flag (0) goes out as "id".
       /// </summary>
       public static string FlagsChangesList(SqlConnection vrpConnection,
                                      int vrpPacketSize,
                                      int vrpPacketNumber,
                                      long vrpTimestamp,
                                      String vrpDeviceId)
       {
           // Collects one ClE_Flag per returned row; when the procedure returns no rows the empty
           // list is still serialized.
           List<ClE_Flag> lrcFlags = new List<ClE_Flag>();

           // using disposes the command, and the reader below, even when a read or a conversion
           // throws; the connection is the caller's and stays open, and ExecuteReader requires it
           // to be open already.
           using (SqlCommand lrcCommand = new SqlCommand("sp_mob_FlagsChangesList", vrpConnection))
           {
               // As a stored procedure the command text is just the procedure name, and the four
               // values are bound as named parameters rather than written into SQL.
               lrcCommand.CommandType = System.Data.CommandType.StoredProcedure;
               // The packet size is what the procedure receives as @numberofrecords.
               lrcCommand.Parameters.Add("@numberofrecords", System.Data.SqlDbType.Int).Value = vrpPacketSize;
               // No size is given for the VarChar parameter, so ADO.NET takes it from the length
               // of the device id string.
               lrcCommand.Parameters.Add("@device_id", System.Data.SqlDbType.VarChar).Value = vrpDeviceId;
               lrcCommand.Parameters.Add("@packetnumber", System.Data.SqlDbType.Int).Value = vrpPacketNumber;
               // BigInt matches the long timestamp without narrowing.
               lrcCommand.Parameters.Add("@timestamp", System.Data.SqlDbType.BigInt).Value = vrpTimestamp;

               // The reader is disposed before ConvertToJSON runs, so every row is already in the
               // list by then.
               using (SqlDataReader lrcReader = lrcCommand.ExecuteReader())
               {
                   // Read returns false once the last row has been read, which ends the loop.
                   while (lrcReader.Read())
                   {
                       // A fresh flag per row; a field whose column is DBNull keeps whatever
                       // default ClE_Flag gives it.
                       ClE_Flag lrcFlag = new ClE_Flag();

                       // Each column is tested against DBNull.Value first because Convert.ToInt32
                       // and the other converters throw InvalidCastException on DBNull.
                       if (lrcReader["flg_Id"] != DBNull.Value)
                       {
                           lrcFlag.Id = Convert.ToInt32(lrcReader["flg_Id"]);
                       }
                       if (lrcReader["flg_Numer"] != DBNull.Value)
                       {
                           // flg_Numer fills Number and flg_Text below fills Text, both through
                           // the same null test.
                           lrcFlag.Number = Convert.ToInt32(lrcReader["flg_Numer"]);
                       }
                       if (lrcReader["flg_Text"] != DBNull.Value)
                       {
                           lrcFlag.Text = Convert.ToString(lrcReader["flg_Text"]);
                       }
                       if (lrcReader["flg_IdGrupy"] != DBNull.Value)
                       {
                           // flg_IdGrupy is stored in the ObjectType property.
                           lrcFlag.ObjectType = Convert.ToInt32(lrcReader["flg_IdGrupy"]);
                       }
                       if (lrcReader["db_operationtype"] != DBNull.Value)
                       {
                           // Convert.ToInt16 throws OverflowException for a value outside -32768
                           // to 32767.
                           lrcFlag.SyncType = Convert.ToInt16(lrcReader["db_operationtype"]);
                       }

                       // The flag is added even when every column was null.
                       lrcFlags.Add(lrcFlag);
                   }
               }
           }

           // Uses the same ClM_Flag.ConvertToJSON as FlagsList and FlagValuesList, so change
           // packets and full packets share one shape.
           return ClM_Flag.ConvertToJSON(lrcFlags);
       }

       /// <summary>
       /// Acknowledges a flag change packet under "flg_Id".
       /// </summary>
       public static void FlagsChangesOK(SqlConnection vrpConnection,
                                    int vrpNumberOfRecords,
                                    string vrpDeviceId, int vrpPacketNumber, long vrpTimestamp)
       {
           MobileBase.Buisness.ClM_Object.ProcedureModifiedOK(vrpConnection, vrpNumberOfRecords, vrpDeviceId, "flg_Id", null, null, vrpPacketNumber, vrpTimestamp);
       }

       /// <summary>
       /// Ends flag change transfer under "flg_Id".
       /// </summary>
       public static void FlagsChangesEND(SqlConnection vrpConnection,
                                           string vrpDeviceId, long vrpTimestamp)
       {
            MobileBase.Buisness.ClM_Object.ProcedureModifiedEND(vrpConnection, vrpDeviceId, vrpTimestamp, "flg_Id", null, null);
       }

       /// <summary>
       /// Count pattern on "sp_mob_FlagValueCount"; a zero count runs FlagValuesListEND with three
       /// names.
       /// </summary>
       public static string FlagValuesCount(SqlConnection vrpConnection,
                                                 int vrpPacketSize,
                                                 string vrpDeviceId,
                                                 int vrpExistingCount)
       {

           int lrcDocCount = ClM_Object.GetCount(vrpConnection, vrpDeviceId, "sp_mob_FlagValueCount", vrpExistingCount);

           // Check Count of Document
           if (lrcDocCount == 0)
           {
               // Call END Package
               FlagValuesListEND(vrpConnection, vrpDeviceId);
           }

           // Return Document Count
           return MobileBase.Buisness.ClM_Object.ConvertCountToJSON((lrcDocCount + vrpExistingCount * vrpPacketSize), vrpPacketSize);

       }

       /// <summary>
       /// Reads one packet of flag values with the flag converter.
       /// </summary>
       public static string FlagValuesList(SqlConnection vrpConnection,
                                              int vrpNumberOfRecords,
                                              string vrpDeviceId)
       {
           return ClM_Flag.ConvertToJSON(ClM_Flag.FlagValuesList(vrpConnection, vrpNumberOfRecords, vrpDeviceId));
       }

       /// <summary>
       /// OK step for flag values; all three name slots are used: "flw_IdGrupy", "flw_IdObiektu",
       /// "flw_IdFlagi".
       /// </summary>
       public static void FlagValuesListOK(SqlConnection vrpConnection,
                                     int vrpNumberOfRecords,
                                     string vrpDeviceId)
       {
           MobileBase.Buisness.ClM_Object.ProcedureOK(vrpConnection, vrpNumberOfRecords, vrpDeviceId, "flw_IdGrupy", "flw_IdObiektu", "flw_IdFlagi");
       }

       /// <summary>
       /// END step for flag values with the same three names.
       /// </summary>
       public static void FlagValuesListEND(SqlConnection vrpConnection,
                                           string vrpDeviceId)
       {
           MobileBase.Buisness.ClM_Object.ProcedureEND(vrpConnection, vrpDeviceId, "flw_IdGrupy", "flw_IdObiektu", "flw_IdFlagi");
       }

       /// <summary>
       /// Counts flag value changes with the same three names as the list OK and END.
       /// </summary>
       public static string FlagValuesChangesCount(
                                       SqlConnection vrpConnection,
                                       string vrpDeviceId, int vrpPacketSize)
       {
           return MobileBase.Buisness.ClM_Object.ConvertChangesCountToJSON(ClM_Object.GetChangesCount(vrpConnection, "flw_IdGrupy", "flw_IdObiektu", "flw_IdFlagi", vrpDeviceId), vrpPacketSize);
       }

       /// <summary>
       /// Reads a packet of changed flag values through ClM_Flag.FlagValuesChangesList.
       /// </summary>
       public static string FlagValuesChangesList(SqlConnection vrpConnection,
                                      int vrpPacketSize,
                                      int vrpPacketNumber,
                                      long vrpTimestamp,
                                      String vrpDeviceId)
       {
           return ClM_Flag.ConvertToJSON(ClM_Flag.FlagValuesChangesList(vrpConnection, vrpPacketSize, vrpPacketNumber, vrpTimestamp, vrpDeviceId));
       }

       /// <summary>
       /// Acknowledges a flag value change packet with all three names.
       /// </summary>
       public static void FlagValuesChangesOK(SqlConnection vrpConnection,
                                    int vrpNumberOfRecords,
                                    string vrpDeviceId, int vrpPacketNumber, long vrpTimestamp)
       {
           MobileBase.Buisness.ClM_Object.ProcedureModifiedOK(vrpConnection, vrpNumberOfRecords, vrpDeviceId, "flw_IdGrupy", "flw_IdObiektu", "flw_IdFlagi", vrpPacketNumber, vrpTimestamp);
       }

       /// <summary>
       /// Ends flag value change transfer with all three names.
       /// </summary>
       public static void FlagValuesChangesEND(SqlConnection vrpConnection,
                                           string vrpDeviceId, long vrpTimestamp)
       {
           MobileBase.Buisness.ClM_Object.ProcedureModifiedEND(vrpConnection, vrpDeviceId, vrpTimestamp, "flw_IdGrupy", "flw_IdObiektu", "flw_IdFlagi");
       }

        /// <summary>
        /// Count pattern on "sp_mob_DocumentCategoryCount"; on a zero count it calls
        /// ClM_Object.ProcedureEND directly with "Id" and "wd_mob_DocumentCategories", the same
        /// arguments DocumentCategoriesListEND passes, so a change to one should be made to both.
        /// </summary>
        public static string GetDocumentCategoriesCount(SqlConnection vrpConnection,
                                        int vrpPacketSize,
                                        string vrpDeviceId,
                                        int vrpExistingCount)
        {
            int lrcDocCount = ClM_Object.GetCount(vrpConnection, vrpDeviceId, "sp_mob_DocumentCategoryCount", vrpExistingCount);

            // Check Count of Document
            if (lrcDocCount == 0)
            {
                // Call END Package
                ClM_Object.ProcedureEND(vrpConnection, vrpDeviceId, "Id", "wd_mob_DocumentCategories", null);
            }

            // Return Document Count
            return MobileBase.Buisness.ClM_Object.ConvertCountToJSON((lrcDocCount + vrpExistingCount * vrpPacketSize), vrpPacketSize);
        }

        /// <summary>
        /// Serializes the category list with Newtonsoft.Json.JsonConvert.SerializeObject instead of
        /// a business-class converter, so the JSON follows that library's default naming of the
        /// properties.
        /// </summary>
        public static string DocumentCategoriesList(SqlConnection vrpConnection,
                                                int vrpNumberOfRecords,
                                                string vrpDeviceId)
        {
            return Newtonsoft.Json.JsonConvert.SerializeObject(ClM_DocumentCategory.ListDocumentCategory(vrpConnection, vrpNumberOfRecords, vrpDeviceId));
        }

        /// <summary>
        /// OK step for document categories with "Id" and "wd_mob_DocumentCategories".
        /// </summary>
        public static void DocumentCategoriesListOK(SqlConnection vrpConnection,
                                     int vrpNumberOfRecords,
                                     string vrpDeviceId)
        {
            ClM_Object.ProcedureOK(vrpConnection, vrpNumberOfRecords, vrpDeviceId, "Id", "wd_mob_DocumentCategories", null);
        }

        /// <summary>
        /// END step for document categories with the same pair as GetDocumentCategoriesCount's
        /// direct call.
        /// </summary>
        public static void DocumentCategoriesListEND(SqlConnection vrpConnection,
                                            string vrpDeviceId)
        {
           ClM_Object.ProcedureEND(vrpConnection, vrpDeviceId, "Id", "wd_mob_DocumentCategories", null);
        }
        #endregion

        #endregion
    }
}
