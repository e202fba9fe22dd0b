/*
 * Provides the rows of a top-buyers report and a list of customer groups. ReportDataGet sends a
 * groups CSV, a month and a year to a stored procedure and turns each row into a pair of kh_Symbol
 * and sprzedaz. GetCustomerGroups reads sl_GrupaKh directly into dictionary objects and adds no
 * extra entries. Each method opens its own connection per call and rethrows failures unchanged.
 */
using System;
using System.Collections.Generic;
using telsaVan.Entity;
using System.Data.SqlClient;
using System.Data;
using telsaVan.Utilities;

namespace telsaVan.Business.Reports
{
    class ClM_TopBuyers
    {
        /// <summary>
        /// Get report data
        /// </summary>
        /// <returns>data</returns>
        internal static List<KeyValuePair<string, decimal>> ReportDataGet(string vrpGroupsCsv, int vrpMonth, int vrpYear)
        {
            try
            {
                // Pairs stay in row order because this method does not sort; a symbol that repeats
                // stays as separate pairs.
                List<KeyValuePair<string, decimal>> res = new List<KeyValuePair<string, decimal>>();

                using (SqlConnection sqlConn = new SqlConnection(Cl_Common.GetConnectionString()))
                {
                    sqlConn.Open();
                    SqlCommand sqlCom = new SqlCommand("sp_mob_ReportTopBuyers");
                    sqlCom.Connection = sqlConn;
                    sqlCom.CommandType = CommandType.StoredProcedure;

                    using (SqlCommand sqlCommand = sqlCom)
                    {
                        // @groups is sent as VarChar with no size, and month and year as integers;
                        // none of them is range-checked here.
                        SqlParameter Param0 = new SqlParameter("@groups", SqlDbType.VarChar);
                        Param0.Value = vrpGroupsCsv;
                        SqlParameter Param1 = new SqlParameter("@month", SqlDbType.Int);
                        Param1.Value = vrpMonth;
                        SqlParameter Param2 = new SqlParameter("@year", SqlDbType.Int);
                        Param2.Value = vrpYear;
                        sqlCommand.Parameters.Add(Param0);
                        sqlCommand.Parameters.Add(Param1);
                        sqlCommand.Parameters.Add(Param2);

                        using (SqlDataReader dataReader = sqlCommand.ExecuteReader())
                        {
                            while (dataReader.Read())
                            {
                                string productSymbol = string.Empty;
                                decimal productNo;
                                // A null sprzedaz counts as 0 and a null kh_Symbol as an empty
                                // string, so every row yields one pair. For example, kh_Symbol
                                // null with sprzedaz 12.5 gives ("", 12.5).
                                if (dataReader["sprzedaz"] != DBNull.Value)
                                {
                                    productNo = Convert.ToDecimal(dataReader["sprzedaz"]);
                                }
                                else
                                {
                                    productNo = 0;
                                }
                                if (dataReader["kh_Symbol"] != DBNull.Value)
                                {
                                    productSymbol = Convert.ToString(dataReader["kh_Symbol"]);
                                }
                                res.Add(new KeyValuePair<string, decimal>(productSymbol, productNo));
                            }
                        }
                    }
                }


                return res;
            }
            catch
            {
                // Rethrows with the original stack trace after the using block has closed the
                // connection.
                throw;
            }
        }

        /// <summary>
        /// Get customer groups
        /// </summary>
        internal static List<ClE_DictionaryObject> GetCustomerGroups()
        {
            // No fixed entries are added, unlike the user list in the sales report, so an empty
            // table gives an empty list.
            List<ClE_DictionaryObject> res = new List<ClE_DictionaryObject>();
            using (SqlConnection sqlConn = new SqlConnection(Cl_Common.GetConnectionString()))
            {
                SqlCommand sqlCom = new SqlCommand("SELECT grk_Id, grk_Nazwa FROM sl_GrupaKh");
                sqlCom.Connection = sqlConn;
                sqlCom.CommandType = CommandType.Text;

                using (SqlCommand sqlCommand = sqlCom)
                {
                    try
                    {
                        sqlConn.Open();

                        using (SqlDataReader dataReader = sqlCommand.ExecuteReader())
                        {
                            while (dataReader.Read())
                            {
                                ClE_DictionaryObject newEl = new ClE_DictionaryObject();
                                // Null id or name columns keep the object's defaults, and IsUsed
                                // and Curr are not set for any group.
                                if (dataReader["grk_Id"] != DBNull.Value)
                                {
                                    newEl.ObjectId = Convert.ToInt32(dataReader["grk_Id"]);
                                }
                                if (dataReader["grk_Nazwa"] != DBNull.Value)
                                {
                                    newEl.PrimaryName = Convert.ToString(dataReader["grk_Nazwa"]);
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
                        // The finally block releases the connection after success and after
                        // failure.
                        sqlConn.Close();
                        sqlConn.Dispose();
                    }
                }
            }
        }
    }
}
