/*
 * Loads configuration rows from two stored procedures and maps them onto ClE_Params objects.
 * GetNumerationParameters returns one ClE_Params per row, each filled from numbering,
 * document-type, price-type and inventory columns converted to Int16. ObjectsParametersList
 * instead merges every row into a single ClE_Params and uses each row's table column to choose
 * between customer and product field names. Both need an open connection from the caller and leave
 * it open; only the command they create is disposed.
 */
using MobileBase.Buisness;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using eltaVio.Entity;

namespace eltaVio.Buisness
{
    /// <summary>
    /// Biznesowa klasa parametry
    /// </summary>
    static class ClM_Parameters
    {
        /// <summary>
        /// Parametry dotyczące numerowania dokumentów
        /// </summary>
        /// <param name="vrpConnection">Połączenie do bazy</param>
        /// <returns>Lista parametrów</returns>
        internal static List<ClE_Params> GetNumerationParameters(SqlConnection vrpConnection)
        {
            // No parameters are passed, so the procedure alone decides which rows come back.
            SqlCommand oSqlCommand = new SqlCommand("sp_mob_ParametersGet");
            oSqlCommand.CommandType = CommandType.StoredProcedure;
            oSqlCommand.Connection = vrpConnection;

            using (SqlCommand cmd = oSqlCommand)
            {
                List<ClE_Params> oParams = new List<ClE_Params>();
                ClE_Params oParam = null;

                try
                {
                    // Rows are read one at a time, and the list keeps the order in which the
                    // procedure returns them.
                    using (var dr = cmd.ExecuteReader())
                    {
                        while (dr.Read())
                        {
                            // A new object is made for each row. A DBNull column is skipped and
                            // leaves its property at the constructor's default.
                            oParam = new ClE_Params();

                            // Every column named in this loop must exist in the result set,
                            // because indexing the reader by a missing name throws
                            // IndexOutOfRangeException.
                            if (dr["np_NrRok"] != System.DBNull.Value)
                            {
                                // Every column in this method goes through Convert.ToInt16. A
                                // value outside -32768..32767 throws OverflowException, and a
                                // non-numeric string throws FormatException. Either one reaches
                                // the caller through the rethrowing catch.
                                oParam.Year = Convert.ToInt16(dr["np_NrRok"]);
                            }

                            if (dr["np_NrMiesiac"] != System.DBNull.Value)
                            {
                                oParam.Month = Convert.ToInt16(dr["np_NrMiesiac"]);
                            }

                            if (dr["np_NrSymbolRej"] != System.DBNull.Value)
                            {
                                oParam.RegistryExtension = Convert.ToInt16(dr["np_NrSymbolRej"]);
                            }

                            if (dr["np_Typ"] != System.DBNull.Value)
                            {
                                oParam.DocType = Convert.ToInt16(dr["np_Typ"]);
                            }

                            if (dr["np_NrRoz"] != System.DBNull.Value)
                            {
                                oParam.Extensible = Convert.ToInt16(dr["np_NrRoz"]);
                            }

                            if (dr["np_NrSymbolUzyt"] != System.DBNull.Value)
                            {
                                oParam.UserExtension = Convert.ToInt16(dr["np_NrSymbolUzyt"]);
                            }

                            if (dr["np_NrRodzaj"] != System.DBNull.Value)
                            {
                                oParam.NumerationType = Convert.ToInt16(dr["np_NrRodzaj"]);
                            }

                            // The price type and the four inventory columns come from the same row
                            // and are mapped the same way as the numbering fields above.
                            if (dr["dkp_CenyTyp"] != System.DBNull.Value)
                            {
                                oParam.DocumentCalculationTypeNetto = Convert.ToInt16(dr["dkp_CenyTyp"]);
                            }

                            if (dr["income"] != System.DBNull.Value)
                            {
                                oParam.IncomeDocumentInventory = Convert.ToInt16(dr["income"]);
                            }

                            if (dr["outcome"] != System.DBNull.Value)
                            {
                                oParam.OutcomeDocumentInventory = Convert.ToInt16(dr["outcome"]);
                            }

                            if (dr["movement"] != System.DBNull.Value)
                            {
                                oParam.MovementDocumentInventory = Convert.ToInt16(dr["movement"]);
                            }

                            if (dr["sale"] != System.DBNull.Value)
                            {
                                oParam.SaleDocumentInventory = Convert.ToInt16(dr["sale"]);
                            }

                            // Every row is added, even one whose columns were all DBNull.
                            oParams.Add(oParam);
                        }
                        dr.Close();
                    }
                    // A result with no rows gives an empty list rather than null.
                    return oParams;
                }
                catch
                {
                    throw;
                }
            }
        }
        /// <summary>
        /// Parametry obiektów 
        /// </summary>
        /// <param name="vrpConnection">Połączenie do bazy</param>
        /// <returns>Parametry</returns>
        internal static ClE_Params ObjectsParametersList(SqlConnection vrpConnection)
        {
            // Unlike GetNumerationParameters, this method folds all rows into one result object
            // instead of producing one object per row.
            SqlCommand oSqlCommand = new SqlCommand("sp_mob_ObjectsParametersGet");
            oSqlCommand.CommandType = CommandType.StoredProcedure;
            oSqlCommand.Connection = vrpConnection;

            using (SqlCommand cmd = oSqlCommand)
            {
                // The object is created before reading, so an empty result set still returns a
                // non-null ClE_Params whose fields keep their defaults.
                ClE_Params oParam = new ClE_Params();
                try
                {
                    using (var dr = cmd.ExecuteReader())
                    {
                        while (dr.Read())
                        {
                            // A row whose table value is DBNull is skipped entirely, including its
                            // name columns.
                            if (dr["table"] != System.DBNull.Value)
                            {
                                string cTable = Convert.ToString(dr["table"]);

                                // The table value picks which group of eight fields the columns
                                // name1..name8 fill. "khp" sets CustomerField1..8, "twp" sets
                                // ProductField1..8, and any other value is ignored. The comparison
                                // is exact and case-sensitive.
                                if (cTable == "khp")
                                {
                                    if (dr["name1"] != System.DBNull.Value)
                                    {
                                        // If two "khp" rows arrive, the later row overwrites each
                                        // field for which it has a non-null value, and a DBNull
                                        // column keeps the earlier row's value. For example, a
                                        // first row with name1 "A" followed by a second row with
                                        // name1 DBNull and name2 "B" ends with CustomerField1 "A"
                                        // and CustomerField2 "B".
                                        oParam.CustomerField1 = Convert.ToString(dr["name1"]);
                                    }

                                    if (dr["name2"] != System.DBNull.Value)
                                    {
                                        oParam.CustomerField2 = Convert.ToString(dr["name2"]);
                                    }

                                    if (dr["name3"] != System.DBNull.Value)
                                    {
                                        oParam.CustomerField3 = Convert.ToString(dr["name3"]);
                                    }

                                    if (dr["name4"] != System.DBNull.Value)
                                    {
                                        oParam.CustomerField4 = Convert.ToString(dr["name4"]);
                                    }

                                    if (dr["name5"] != System.DBNull.Value)
                                    {
                                        oParam.CustomerField5 = Convert.ToString(dr["name5"]);
                                    }

                                    if (dr["name6"] != System.DBNull.Value)
                                    {
                                        oParam.CustomerField6 = Convert.ToString(dr["name6"]);
                                    }

                                    if (dr["name7"] != System.DBNull.Value)
                                    {
                                        oParam.CustomerField7 = Convert.ToString(dr["name7"]);
                                    }

                                    if (dr["name8"] != System.DBNull.Value)
                                    {
                                        // name8 is the last column read for this branch, and any
                                        // further name columns are not mapped.
                                        oParam.CustomerField8 = Convert.ToString(dr["name8"]);
                                    }
                                }
                                else if (cTable == "twp")
                                {
                                    if (dr["name1"] != System.DBNull.Value)
                                    {
                                        // The mapping from columns to fields is the same as in the
                                        // customer branch, and repeated "twp" rows follow the same
                                        // overwrite rule.
                                        oParam.ProductField1 = Convert.ToString(dr["name1"]);
                                    }

                                    if (dr["name2"] != System.DBNull.Value)
                                    {
                                        oParam.ProductField2 = Convert.ToString(dr["name2"]);
                                    }

                                    if (dr["name3"] != System.DBNull.Value)
                                    {
                                        oParam.ProductField3 = Convert.ToString(dr["name3"]);
                                    }

                                    if (dr["name4"] != System.DBNull.Value)
                                    {
                                        oParam.ProductField4 = Convert.ToString(dr["name4"]);
                                    }

                                    if (dr["name5"] != System.DBNull.Value)
                                    {
                                        oParam.ProductField5 = Convert.ToString(dr["name5"]);
                                    }

                                    if (dr["name6"] != System.DBNull.Value)
                                    {
                                        oParam.ProductField6 = Convert.ToString(dr["name6"]);
                                    }

                                    if (dr["name7"] != System.DBNull.Value)
                                    {
                                        oParam.ProductField7 = Convert.ToString(dr["name7"]);
                                    }

                                    if (dr["name8"] != System.DBNull.Value)
                                    {
                                        oParam.ProductField8 = Convert.ToString(dr["name8"]);
                                    }
                                }
                            }
                        }
                        dr.Close();
                    }
                    // The merged object carries both customer and product names when the procedure
                    // returns rows for both table values, and only one group when it returns rows
                    // for one.
                    return oParam;
                }
                catch
                {
                    throw;
                }
            }
        }
    }
}
