/*
 * Provides the rows of a top-products report and a list of product groups. ReportDataGet calls a
 * stored procedure with a groups CSV, a month and a year. It pairs a label built from tw_Symbol
 * and tw_Nazwa with the ilosc value of each row. GetProductGroups reads sl_GrupaTw directly into
 * dictionary objects. Each method opens its own connection and rethrows any failure unchanged.
 */
using System;
using System.Collections.Generic;
using telsaVan.Entity;
using System.Data.SqlClient;
using System.Data;
using telsaVan.Utilities;

namespace telsaVan.Business.Reports
{
    class ClM_TopProducts
    {
        /// <summary>
        /// Get report data
        /// </summary>
        /// <returns>data</returns>
        internal static List<KeyValuePair<string, decimal>> ReportDataGet(string vrpGroupsCsv, int vrpMonth, int vrpYear)
        {
            try
            {
                // Pairs keep the procedure's row order; this method neither sorts nor merges them.
                List<KeyValuePair<string, decimal>> res = new List<KeyValuePair<string, decimal>>();

                using (SqlConnection sqlConn = new SqlConnection(Cl_Common.GetConnectionString()))
                {
                    sqlConn.Open();
                    SqlCommand sqlCom = new SqlCommand("sp_mob_ReportTopProducts");
                    sqlCom.Connection = sqlConn;
                    sqlCom.CommandType = CommandType.StoredProcedure;

                    using (SqlCommand sqlCommand = sqlCom)
                    {
                        // The groups CSV goes through unparsed as VarChar, and month and year as
                        // integers, with no checks here.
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
                                // A null ilosc becomes 0, so the row still appears in the result.
                                if (dataReader["ilosc"] != DBNull.Value)
                                {
                                    productNo = Convert.ToDecimal(dataReader["ilosc"]);
                                }
                                else 
                                {
                                    productNo = 0;
                                }
                                // Label examples: symbol X with name Y gives "X - Y"; a null
                                // symbol with name Y gives " - Y"; a null name leaves just "X";
                                // both null give an empty string.
                                if (dataReader["tw_Symbol"] != DBNull.Value)
                                {
                                    productSymbol = Convert.ToString(dataReader["tw_Symbol"]);
                                }
                                if (dataReader["tw_Nazwa"] != DBNull.Value)
                                {
                                    // The check uses tw_Nazwa and the read uses tw_nazwa;
                                    // SqlDataReader's name lookup falls back to a case-insensitive
                                    // match, so both reach the same column.
                                    productSymbol += " - " + Convert.ToString(dataReader["tw_nazwa"]);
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
                // The bare throw keeps the original stack trace for the caller.
                throw;
            }
        }

        /// <summary>
        /// Get product groups
        /// </summary>
        internal static List<ClE_DictionaryObject> GetProductGroups()
        {
            // No fixed entries are prepended, so the list holds only sl_GrupaTw rows in the order
            // they are read.
            List<ClE_DictionaryObject> res = new List<ClE_DictionaryObject>();
            using (SqlConnection sqlConn = new SqlConnection(Cl_Common.GetConnectionString()))
            {
                SqlCommand sqlCom = new SqlCommand("SELECT grt_Id, grt_Nazwa FROM sl_GrupaTw");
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
                                // and Curr stay unset.
                                if (dataReader["grt_Id"] != DBNull.Value)
                                {
                                    newEl.ObjectId = Convert.ToInt32(dataReader["grt_Id"]);
                                }
                                if (dataReader["grt_Nazwa"] != DBNull.Value)
                                {
                                    newEl.PrimaryName = Convert.ToString(dataReader["grt_Nazwa"]);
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
                        // The finally block closes the connection whether the read succeeded or
                        // threw.
                        sqlConn.Close();
                        sqlConn.Dispose();
                    }
                }
            }
        }

    }
}
