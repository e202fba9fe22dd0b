/*
 * Reads product and product-category rows for one device from stored procedures, maps each row
 * onto an entity and encodes the list as a JSON array of hashtables. The count methods pass a
 * count procedure name and the caller's existing count to the base class GetCount. When that count
 * is zero they call the matching END method, then report a total that also covers pages already
 * delivered. The OK and END wrappers pass the base class the key "cp_pt_idN" for products or
 * "cp_pgt_idN" for categories. Every method works on the caller's connection, which is never
 * opened or closed here, so it must already be open.
 */
using CustomPricesNew.Entity;
using System;
using System.Collections.Generic;
using System.Collections;
using System.Data.SqlClient;
using System.Data;
using MobileBase.Buisness;
using CustomPricesNew.Utils;
using JSON;

namespace CustomPricesNew.Buisness
{
    public class ClM_Product : ClM_Object
    {
        /// <summary>
        /// Runs the product list procedure with the device id and record limit and returns the rows
        /// as JSON; the command is disposed when the method leaves, by return or by exception.
        /// </summary>
        public static string ProductsList(SqlConnection vrpConnection, string vrpDeviceId, int vrpNumberOfRecords)
        {
            using (SqlCommand lclcmdProducts = new SqlCommand("zzs_mob_CustomPricesNewProductList"))
            {
                List<ClE_Product> l_cltProducts = new List<ClE_Product>();
                ClE_Product l_objProduct = null;

                lclcmdProducts.CommandType = CommandType.StoredProcedure;
                lclcmdProducts.Connection = vrpConnection;
                SqlParameter lclsqlparam1 = new SqlParameter("@device_id", SqlDbType.VarChar)
                {
                    Value = vrpDeviceId
                };
                SqlParameter lclsqlparam2 = new SqlParameter("@numberofrecords", SqlDbType.Int)
                {
                    Value = vrpNumberOfRecords
                };

                lclcmdProducts.Parameters.Add(lclsqlparam1);
                lclcmdProducts.Parameters.Add(lclsqlparam2);

                try
                {
                    using (SqlDataReader lclsdrProducts = lclcmdProducts.ExecuteReader())
                    {
                        while (lclsdrProducts.Read())
                        {
                            // A new entity is made for each row; a NULL column is skipped, so that
                            // property keeps whatever value a new ClE_Product starts with, and if
                            // that is 0 a NULL reads the same as a stored zero in ConvertToJSON.
                            l_objProduct = new ClE_Product();

                            if (lclsdrProducts["pt_id"] != DBNull.Value)
                            {
                                l_objProduct.PtId = Convert.ToInt32(lclsdrProducts["pt_id"]);
                            }

                            if (lclsdrProducts["pt_pr_id"] != DBNull.Value)
                            {
                                l_objProduct.PrId = Convert.ToInt32(lclsdrProducts["pt_pr_id"]);
                            }

                            if (lclsdrProducts["pt_tw_id"] != DBNull.Value)
                            {
                                l_objProduct.TwId = Convert.ToInt32(lclsdrProducts["pt_tw_id"]);
                            }

                            l_cltProducts.Add(l_objProduct);
                        }
                        lclsdrProducts.Close();
                    }

                    // The reader is already closed here, so encoding works only on the in-memory
                    // list; no rows gives an empty list to encode.
                    return ConvertToJSON(l_cltProducts);
                }
                catch (Exception Ex)
                {
                    // Any failure from the command or reader goes back to the caller.
                    throw Ex;
                }
            }//using SqlCommand
        }//ProductsList

        /// <summary>
        /// The zero check on GetCount's result is what triggers ProductListEND, so the end step
        /// runs as a side effect of asking for the count.
        /// </summary>
        public static string ProductCount(SqlConnection vrpConnection, int vrpPacketSize, string vrpDeviceId, int vrpExistingCount)
        {
            int l_intCount = GetCount(vrpConnection, vrpDeviceId, Cl_CountProcedures.cnsProduct, vrpExistingCount);

            if (l_intCount == 0)
            {
                ProductListEND(vrpConnection, vrpDeviceId);
            }

            // Example: GetCount returns 7, existing count 2 and packet size 50 give 7 + 2 * 50 =
            // 107, which goes to ConvertCountToJSON together with 50.
            return ConvertCountToJSON(l_intCount + (vrpExistingCount * vrpPacketSize), vrpPacketSize);
        }//ProductCount 

        /// <summary>
        /// Forwards to ProcedureOK with the product key; the category wrappers pass "cp_pgt_idN"
        /// instead.
        /// </summary>
        public static void ProductListOK(SqlConnection vrpConnection, int vrpNumberOfRecords, string vrpDeviceId)
        {
            ProcedureOK(vrpConnection, vrpNumberOfRecords, vrpDeviceId, "cp_pt_idN");
        }//ProductsOK

        public static void ProductListEND(SqlConnection vrpConnection, string vrpDeviceId)
        {
            ProcedureEND(vrpConnection, vrpDeviceId, "cp_pt_idN");
        }//ProductsEND

        /// <summary>
        /// Same steps as ProductsList but for the category procedure, mapping pgt_id, pgt_pr_id and
        /// pgt_grt_id onto ClE_PrCategory.
        /// </summary>
        public static string ProductCategoriesList(SqlConnection vrpConnection, string vrpDeviceId, int vrpNumberOfRecords)
        {
            using (SqlCommand lclcmdProdCategories = new SqlCommand("zzs_mob_CustomPricesNewPrCategoryList"))
            {
                List<ClE_PrCategory> l_cltProdCategories = new List<ClE_PrCategory>();
                ClE_PrCategory l_objProdCategory = null;

                lclcmdProdCategories.CommandType = CommandType.StoredProcedure;
                lclcmdProdCategories.Connection = vrpConnection;
                SqlParameter lclsqlparam1 = new SqlParameter("@device_id", SqlDbType.VarChar)
                {
                    Value = vrpDeviceId
                };
                SqlParameter lclsqlparam2 = new SqlParameter("@numberofrecords", SqlDbType.Int)
                {
                    Value = vrpNumberOfRecords
                };

                lclcmdProdCategories.Parameters.Add(lclsqlparam1);
                lclcmdProdCategories.Parameters.Add(lclsqlparam2);

                try
                {
                    using (SqlDataReader lclsdrProdCategories = lclcmdProdCategories.ExecuteReader())
                    {
                        while (lclsdrProdCategories.Read())
                        {
                            l_objProdCategory = new ClE_PrCategory();

                            if (lclsdrProdCategories["pgt_id"] != DBNull.Value)
                            {
                                l_objProdCategory.PgtId = Convert.ToInt32(lclsdrProdCategories["pgt_id"]);
                            }

                            if (lclsdrProdCategories["pgt_pr_id"] != DBNull.Value)
                            {
                                l_objProdCategory.PrId = Convert.ToInt32(lclsdrProdCategories["pgt_pr_id"]);
                            }

                            if (lclsdrProdCategories["pgt_grt_id"] != DBNull.Value)
                            {
                                l_objProdCategory.GrtId = Convert.ToInt32(lclsdrProdCategories["pgt_grt_id"]);
                            }
                            
                            l_cltProdCategories.Add(l_objProdCategory);
                        }
                        lclsdrProdCategories.Close();
                    }

                    return ConvertToJSON(l_cltProdCategories);
                }
                catch (Exception Ex)
                {
                    throw Ex;
                }
            }//using SqlCommand
        }//ProductCategoriesList

        public static string ProductCategoryCount(SqlConnection vrpConnection, int vrpPacketSize, string vrpDeviceId, int vrpExistingCount)
        {
            // Same flow as ProductCount, using the category count procedure and
            // ProductCategoryListEND.
            int l_intCount = GetCount(vrpConnection, vrpDeviceId, Cl_CountProcedures.cnsProductCategory, vrpExistingCount);

            if (l_intCount == 0)
            {
                ProductCategoryListEND(vrpConnection, vrpDeviceId);
            }

            return ConvertCountToJSON(l_intCount + (vrpExistingCount * vrpPacketSize), vrpPacketSize);
        }//ProductCategoryCount 

        public static void ProductCategoryListOK(SqlConnection vrpConnection, int vrpNumberOfRecords, string vrpDeviceId)
        {
            ProcedureOK(vrpConnection, vrpNumberOfRecords, vrpDeviceId, "cp_pgt_idN");
        }//ProductCategoriesOK

        public static void ProductCategoryListEND(SqlConnection vrpConnection, string vrpDeviceId)
        {
            ProcedureEND(vrpConnection, vrpDeviceId, "cp_pgt_idN");
        }//ProductCategoriesEND
        
        /// <summary>
        /// Builds one hashtable per product: when both PrId and TwId are 0 the id is stored under
        /// "id" with syncType 0, otherwise under "pt_id" with syncType 1; pt_pr_id and pt_tw_id are
        /// added in both cases.
        /// </summary>
        private static string ConvertToJSON(List<ClE_Product> vrpProducts)
        {
            ArrayList l_arrProducts = new ArrayList();
            bool lcl_add;

            foreach (ClE_Product l_objProduct in vrpProducts)
            {
                // Example: PtId 5, PrId 0, TwId 3 fails this test and yields pt_id 5, syncType 1,
                // pt_pr_id 0, pt_tw_id 3.
                if ((l_objProduct.PrId == 0) && (l_objProduct.TwId == 0))
                {
                    lcl_add = true;
                }
                else
                {
                    lcl_add = false;
                }

                Hashtable l_htbProduct = new Hashtable();

                if (!lcl_add)
                {
                    l_htbProduct.Add("pt_id", l_objProduct.PtId);
                    l_htbProduct.Add("syncType", 1);
                }

                if (lcl_add)
                {
                    l_htbProduct.Add("id", l_objProduct.PtId);
                    l_htbProduct.Add("syncType", 0);
                }
                
                l_htbProduct.Add("pt_pr_id", l_objProduct.PrId);
                l_htbProduct.Add("pt_tw_id", l_objProduct.TwId);
                
                l_arrProducts.Add(l_htbProduct);
            }

            // Each element is a Hashtable, which keeps no key order, so field order inside each
            // JSON object is not fixed.
            return JSON.JSON.JsonEncode(l_arrProducts);
        }//ConverttoJSON

        /// <summary>
        /// Category version of the same rule, testing PrId and GrtId; example: PgtId 9 with PrId 0
        /// and GrtId 0 yields id 9, syncType 0, pgt_pr_id 0, pgt_grt_id 0.
        /// </summary>
        private static string ConvertToJSON(List<ClE_PrCategory> vrpProdCategories)
        {
            ArrayList l_arrProdCategories = new ArrayList();
            bool lcl_add;

            foreach (ClE_PrCategory l_objProdCategory in vrpProdCategories)
            {
                if ((l_objProdCategory.PrId == 0) && (l_objProdCategory.GrtId == 0))
                {
                    lcl_add = true;
                }
                else
                {
                    lcl_add = false;
                }

                Hashtable l_htbProdCategory = new Hashtable();

                if (!lcl_add)
                {
                    l_htbProdCategory.Add("pgt_id", l_objProdCategory.PgtId);
                    l_htbProdCategory.Add("syncType", 1);
                }

                if (lcl_add)
                {
                    l_htbProdCategory.Add("id", l_objProdCategory.PgtId);
                    l_htbProdCategory.Add("syncType", 0);
                }
                
                l_htbProdCategory.Add("pgt_pr_id", l_objProdCategory.PrId);
                l_htbProdCategory.Add("pgt_grt_id", l_objProdCategory.GrtId);
                
                l_arrProdCategories.Add(l_htbProdCategory);
            }

            return JSON.JSON.JsonEncode(l_arrProdCategories);
        }//ConverttoJSON
        
    }//ClM_Product
}//namespace
