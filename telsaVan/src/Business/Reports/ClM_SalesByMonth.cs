/*
 * Builds the data for a sales-by-month report and a list of users. ReportDataGet passes CSV user
 * and document-type filters and a year to a stored procedure. It groups the returned rows by user
 * name into lists of month and brutto pairs. GetInMobUsers reads users from tb_mob_user with a
 * direct query and puts two fixed entries in front of them. Each method opens its own connection
 * and rethrows any failure unchanged.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using telsaVan.Entity;
using System.Data;
using telsaVan.Utilities;

namespace telsaVan.Business.Reports
{
    /// <summary>
    /// Report sales by monnth logic
    /// </summary>
    static class ClM_SalesByMonth
    {
        /// <summary>
        /// Get report data
        /// </summary>
        /// <returns>data</returns>
        internal static Dictionary<string, List<KeyValuePair<DateTime, decimal>>> ReportDataGet(string vrpUsersCsv, string vrpDocsCsv, int vrpYear)
        {
            try
            {
                // Keys are us_name values, and each list holds that user's months in row order.
                // For example, rows (U1, month 1, 100), (U2, month 1, 50), (U1, month 2, 80) give
                // U1 -> [(month 1, 100), (month 2, 80)] and U2 -> [(month 1, 50)], each date on
                // the first day of its month.
                Dictionary<string, List<KeyValuePair<DateTime, decimal>>> res = new Dictionary<string, List<KeyValuePair<DateTime, decimal>>>();

                using (SqlConnection sqlConn = new SqlConnection(Cl_Common.GetConnectionString()))
                {
                    sqlConn.Open();
                    SqlCommand sqlCom = new SqlCommand("sp_mob_ReportSaleByMonth");
                    sqlCom.Connection = sqlConn;
                    sqlCom.CommandType = CommandType.StoredProcedure;

                    using (SqlCommand sqlCommand = sqlCom)
                    {
                        // Both CSV strings are passed as they are; this method neither parses nor
                        // checks them.
                        SqlParameter Param0 = new SqlParameter("@users", SqlDbType.VarChar);
                        Param0.Value = vrpUsersCsv;
                        SqlParameter Param1 = new SqlParameter("@docTypes", SqlDbType.VarChar);
                        Param1.Value = vrpDocsCsv;
                        SqlParameter Param2 = new SqlParameter("@year", SqlDbType.Int);
                        Param2.Value = vrpYear;
                        sqlCommand.Parameters.Add(Param0);
                        sqlCommand.Parameters.Add(Param1);
                        sqlCommand.Parameters.Add(Param2);

                        using (SqlDataReader dataReader = sqlCommand.ExecuteReader())
                        {
                            while (dataReader.Read())
                            {
                                // Rows with a null us_name are skipped. In a kept row, a null
                                // yearCol, monthCol or brutto makes Convert throw, and a month
                                // outside 1 to 12 makes the DateTime constructor throw; either one
                                // ends the whole read.
                                if (dataReader["us_name"] != DBNull.Value)
                                {
                                    //if the user name assosiated with sales if exists in result dictionary.
                                    if (res.ContainsKey(Convert.ToString(dataReader["us_name"])))
                                    {
                                        //get list of results for given user
                                        List<KeyValuePair<DateTime, decimal>> curList = res[Convert.ToString(dataReader["us_name"])];
                                        //add monthly sales for given user
                                        KeyValuePair<DateTime, decimal> newMonthSale = new KeyValuePair<DateTime, decimal>(new DateTime(Convert.ToInt32(dataReader["yearCol"]), Convert.ToInt32(dataReader["monthCol"]), 1), Convert.ToDecimal(dataReader["brutto"]));
                                        // curList is the list already stored in the dictionary, so
                                        // this Add updates the user's entry directly.
                                        curList.Add(newMonthSale);
                                        res[Convert.ToString(dataReader["us_name"])] = curList;
                                    }
                                    else
                                    {
                                        //if given user not exists in result dictionary.

                                        //add monthly sales for given user
                                        KeyValuePair<DateTime, decimal> newMonthSale = new KeyValuePair<DateTime, decimal>(new DateTime(Convert.ToInt32(dataReader["yearCol"]),
                                            Convert.ToInt32(dataReader["monthCol"]), 1), 
                                            Convert.ToDecimal(dataReader["brutto"]));
                                        // The first row seen for a user creates that user's list
                                        // holding this single month.
                                        List<KeyValuePair<DateTime, decimal>> curList = 
                                            new List<KeyValuePair<DateTime, decimal>>();
                                        curList.Add(newMonthSale);
                                        res.Add(Convert.ToString(dataReader["us_name"]), 
                                            curList);
                                    }
                                }
                            }
                        }
                    }
                }
                return res;
            }
            catch
            {
                // The bare throw keeps the original stack trace; the using blocks have already
                // closed the connection.
                throw;
            }
        }

        /// <summary>
        /// Get users
        /// </summary>
        internal static List<ClE_DictionaryObject> GetInMobUsers()
        {
            List<ClE_DictionaryObject> res = new List<ClE_DictionaryObject>();
            using (SqlConnection sqlConn = new SqlConnection(Cl_Common.GetConnectionString()))
            {
                // The query aliases us_Id and us_Name to Id and Name, and the reader loop reads
                // them by those aliases.
                SqlCommand sqlCom = new SqlCommand("SELECT us_Id[Id], us_Name[Name] FROM tb_mob_user");
                sqlCom.Connection = sqlConn;
                sqlCom.CommandType = CommandType.Text;

                using (SqlCommand sqlCommand = sqlCom)
                {
                    try
                    {
                        // Two fixed entries come first, with ids -99 and -98, IsUsed false and
                        // Curr set to this same result list. Database users therefore start at
                        // index 2 and get neither IsUsed nor Curr set.
                        ClE_DictionaryObject empty = new ClE_DictionaryObject();
                        empty.ObjectId = -99;
                        empty.PrimaryName = "<żaden>";
                        empty.IsUsed = false;
                        empty.Curr = res;
                        res.Add(empty);

                        ClE_DictionaryObject allVal = new ClE_DictionaryObject();
                        allVal.ObjectId = -98;
                        allVal.PrimaryName = "<wszystkie>";
                        allVal.IsUsed = false;
                        allVal.Curr = res;
                        res.Add(allVal);

                        // The connection opens only after the fixed entries are added, but a
                        // failed open or query still rethrows, so the partial list is never
                        // returned.
                        sqlConn.Open();

                        using (SqlDataReader dataReader = sqlCommand.ExecuteReader())
                        {
                            while (dataReader.Read())
                            {
                                ClE_DictionaryObject newEl = new ClE_DictionaryObject();
                                // A null Id or Name leaves that property at the object's
                                // constructed default.
                                if (dataReader["Id"] != DBNull.Value)
                                {
                                    newEl.ObjectId = Convert.ToInt32(dataReader["Id"]);
                                }
                                if (dataReader["Name"] != DBNull.Value)
                                {
                                    newEl.PrimaryName = Convert.ToString(dataReader["Name"]);
                                }
                                res.Add(newEl);
                            }
                        }
                        return res;
                    }
                    catch
                    {
                        throw;
                    }
                    finally
                    {
                        sqlConn.Close();
                        sqlConn.Dispose();
                    }
                }
            }
        }
    }
}
