/*
 * Reads customer rows and customer-category rows for one device from stored procedures and turns
 * each list into a JSON array string. Each data set has the same four entry points: a List method
 * that reads a packet of rows, a Count method, and OK and END methods that pass a fixed marker
 * string to shared helpers inherited from ClM_Object. The Count methods call their END method
 * themselves when the count comes back as zero. The two private ConvertToJSON overloads decide per
 * row which id key and syncType value the client receives.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Data;
using CustomPricesNew.Entity;
using JSON;

namespace CustomPricesNew.Buisness
{
    public class ClM_Customer:MobileBase.Buisness.ClM_Object
    {
        #region klienci
        /// <summary>
        /// Runs the customer list procedure with the device id and requested record count, builds
        /// one ClE_Customer per returned row, and hands the list to the customer ConvertToJSON
        /// overload.
        /// </summary>
        public static string CustomersList(SqlConnection vrpConnection, string vrpDeviceId, int vrpNumberOfRecords)
        {
            using (SqlCommand mySqlCommand = new SqlCommand("zzs_mob_CustomPricesNewCustomerList"))
            {
                List<ClE_Customer> myCustomers = new List<ClE_Customer>();
                ClE_Customer myCustomer = null;

                mySqlCommand.CommandType = CommandType.StoredProcedure;
                mySqlCommand.Connection = vrpConnection;
                SqlParameter parDeviceId = new SqlParameter("@device_id", SqlDbType.VarChar) { Value = vrpDeviceId };
                SqlParameter parNumberOfRecords = new SqlParameter("@numberofrecords", SqlDbType.Int) { Value = vrpNumberOfRecords };
                mySqlCommand.Parameters.Add(parDeviceId);
                mySqlCommand.Parameters.Add(parNumberOfRecords);

                try
                {
                    using (SqlDataReader myReader = mySqlCommand.ExecuteReader())
                    {
                        while (myReader.Read())
                        {
                            myCustomer = new ClE_Customer();

                            // A column that is DBNull is skipped and its property stays at the int
                            // default of 0, so a row with null pk_pr_id and pk_kh_id is later sent
                            // as a syncType 0 row.
                            if (myReader["pk_id"] != DBNull.Value)
                                myCustomer.PkId = Convert.ToInt32(myReader["pk_id"]);

                            if (myReader["pk_pr_id"] != DBNull.Value)
                                myCustomer.PrId = Convert.ToInt32(myReader["pk_pr_id"]);

                            if (myReader["pk_kh_id"] != DBNull.Value)
                                myCustomer.KhId = Convert.ToInt32(myReader["pk_kh_id"]);

                            myCustomers.Add(myCustomer);
                        }
                        myReader.Close();
                    }
                    return ConvertToJSON(myCustomers);
                }
                catch (Exception x)
                {
                    throw x;
                }
            }
        }

        /// <summary>
        /// The returned total adds the packets already taken to the remaining count: with count 30,
        /// vrpExistingCount 2 and vrpPacketSize 50, ConvertCountToJSON receives 30 + 2 * 50 = 130
        /// along with the packet size.
        /// </summary>
        public static string CustomerCount(SqlConnection vrpConnection, int vrpPacketSize, string vrpDeviceId, int vrpExistingCount)
        {
            int count = GetCount(vrpConnection, vrpDeviceId, "zzs_mob_CustomPricesNewCustomerCount", vrpExistingCount);

            // A zero count triggers CustomerListEND before the JSON is built, so the caller gets
            // the count and the END call together.
            if (count == 0) CustomerListEND(vrpConnection, vrpDeviceId);

            return ConvertCountToJSON((count + vrpExistingCount * vrpPacketSize), vrpPacketSize);
        }

        /// <summary>
        /// Both OK and END pass the same "cp_pk_idN" marker, which ties them to the customer data
        /// set.
        /// </summary>
        public static void CustomerListOK(SqlConnection vrpConnection, int vrpNumberOfRecords, string vrpDeviceId)
        {
            ProcedureOK(vrpConnection, vrpNumberOfRecords, vrpDeviceId, "cp_pk_idN");
        }

        public static void CustomerListEND(SqlConnection vrpConnection, string vrpDeviceId)
        {
            ProcedureEND(vrpConnection, vrpDeviceId, "cp_pk_idN");
        }

        #endregion

        #region KATEGORIE KLIENTOW
        /// <summary>
        /// Mirrors CustomersList but for category rows, reading the pgk_* columns into
        /// ClE_CuCategory and using the category ConvertToJSON overload.
        /// </summary>
        public static string CustomerCategoriesList(SqlConnection vrpConnection, string vrpDeviceId, int vrpNumberOfRecords)
        {
            using (SqlCommand mySqlCommand = new SqlCommand("zzs_mob_CustomPricesNewCuCategoryList"))
            {
                List<ClE_CuCategory> myCustomers = new List<ClE_CuCategory>();
                ClE_CuCategory myCustomer = null;

                mySqlCommand.CommandType = CommandType.StoredProcedure;
                mySqlCommand.Connection = vrpConnection;
                SqlParameter parDeviceId = new SqlParameter("@device_id", SqlDbType.VarChar) { Value = vrpDeviceId };
                SqlParameter parNumberOfRecords = new SqlParameter("@numberofrecords", SqlDbType.Int) { Value = vrpNumberOfRecords };
                mySqlCommand.Parameters.Add(parDeviceId);
                mySqlCommand.Parameters.Add(parNumberOfRecords);

                try
                {
                    using (SqlDataReader myReader = mySqlCommand.ExecuteReader())
                    {
                        while (myReader.Read())
                        {
                            myCustomer = new ClE_CuCategory();

                            if (myReader["pgk_id"] != DBNull.Value)
                                myCustomer.PgkId = Convert.ToInt32(myReader["pgk_id"]);

                            if (myReader["pgk_pr_id"] != DBNull.Value)
                                myCustomer.PrId = Convert.ToInt32(myReader["pgk_pr_id"]);

                            if (myReader["pgk_grk_id"] != DBNull.Value)
                                myCustomer.GrkId = Convert.ToInt32(myReader["pgk_grk_id"]);

                            myCustomers.Add(myCustomer);
                        }
                        myReader.Close();
                    }
                    return ConvertToJSON(myCustomers);
                }
                catch (Exception x)
                {
                    throw x;
                }
            }
        }

        /// <summary>
        /// Uses the same arithmetic as CustomerCount, and ends the category set through
        /// CustomerCategoriesListEND when the count is zero.
        /// </summary>
        public static string CustomerCategoriesCount(SqlConnection vrpConnection, int vrpPacketSize, string vrpDeviceId, int vrpExistingCount)
        {
            int count = GetCount(vrpConnection, vrpDeviceId, "zzs_mob_CustomPricesNewCuCategoryCount", vrpExistingCount);

            if (count == 0) CustomerCategoriesListEND(vrpConnection, vrpDeviceId);

            return ConvertCountToJSON((count + vrpExistingCount * vrpPacketSize), vrpPacketSize);
        }

        public static void CustomerCategoriesListOK(SqlConnection vrpConnection, int vrpNumberOfRecords, string vrpDeviceId)
        {
            ProcedureOK(vrpConnection, vrpNumberOfRecords, vrpDeviceId, "cp_pgk_idN");
        }

        public static void CustomerCategoriesListEND(SqlConnection vrpConnection, string vrpDeviceId)
        {
            ProcedureEND(vrpConnection, vrpDeviceId, "cp_pgk_idN");
        }
        #endregion

        /// <summary>
        /// Each row becomes a Hashtable in an ArrayList that the JSON library encodes. A row whose
        /// PrId and KhId are both 0 puts its PkId under "id" with syncType 0. Any other row puts
        /// PkId under "pk_id" with syncType 1. Both kinds also carry pk_pr_id and pk_kh_id.
        /// </summary>
        private static string ConvertToJSON(List<ClE_Customer> vrpCustomers)
        {
            ArrayList myArray = new ArrayList();
            foreach (ClE_Customer myCustomer in vrpCustomers)
            {
                bool isforall;
                // For example, PkId 7, PrId 0, KhId 0 gives {"id":7,"syncType":0,...}, while PkId
                // 7, PrId 3, KhId 0 gives {"pk_id":7,"syncType":1,...}.
                if (myCustomer.PrId == 0 && myCustomer.KhId == 0)
                    isforall = true;
                else
                    isforall = false;

                Hashtable myHashtable = new Hashtable();

                if (!isforall)
                {
                    myHashtable.Add("pk_id", myCustomer.PkId);
                    myHashtable.Add("syncType", 1);
                }
                if (isforall)
                {
                    myHashtable.Add("id", myCustomer.PkId);
                    myHashtable.Add("syncType", 0);
                }

                myHashtable.Add("pk_pr_id", myCustomer.PrId);
                myHashtable.Add("pk_kh_id", myCustomer.KhId);

                myArray.Add(myHashtable);
            }
            return JSON.JSON.JsonEncode(myArray);
        }

        /// <summary>
        /// Applies the same rule to category rows, testing PrId and GrkId and choosing between "id"
        /// and "pgk_id".
        /// </summary>
        private static string ConvertToJSON(List<ClE_CuCategory> vrpCusCategories)
        {
            ArrayList myArray = new ArrayList();
            foreach (ClE_CuCategory myCusCategory in vrpCusCategories)
            {
                bool isforall;
                if (myCusCategory.PrId == 0 && myCusCategory.GrkId == 0)
                    isforall = true;
                else
                    isforall = false;

                Hashtable myHashtable = new Hashtable();

                if (!isforall)
                {
                    myHashtable.Add("pgk_id", myCusCategory.PgkId);
                    myHashtable.Add("syncType", 1);
                }
                if (isforall)
                {
                    myHashtable.Add("id", myCusCategory.PgkId);
                    myHashtable.Add("syncType", 0);
                }

                myHashtable.Add("pgk_pr_id", myCusCategory.PrId);
                myHashtable.Add("pgk_grk_id", myCusCategory.GrkId);

                myArray.Add(myHashtable);
            }
            return JSON.JSON.JsonEncode(myArray);
        }
    }
}
