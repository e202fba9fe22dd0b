/*
 * Looks up a document's system id, full number and value for a request coming from a mobile
 * client, and answers with a small JSON object. GetNewSysID reads the ids from the request
 * Hashtable and runs the lookup procedure on the caller's open connection. It fills a ClE_Temp
 * either from the first row or with fixed fallback values, then passes it to
 * ConvertNewSysIDToJSON.
 */
using System;
using System.Collections;
using eltaVio.Entity;
using System.Data;
using System.Data.SqlClient;
using JSON;

namespace eltaVio.Buisness
{
    public class ClM_Temp
    {
        public static string GetNewSysID(SqlConnection vrpConnection, Hashtable vrpData)
        {
            try
            {
                using (SqlCommand loCommand = new SqlCommand("sp_mob_NewIdGet"))
                {
                    loCommand.CommandType = CommandType.StoredProcedure;
                    loCommand.Connection = vrpConnection;

                    ClE_Temp loTemp = new ClE_Temp();

                    SqlParameter dokId = new SqlParameter("@dok_id", SqlDbType.Int);
                    // A missing io_idsys or io_dotyp key makes the Hashtable indexer return null,
                    // which Convert.ToInt32 turns into 0. A non-numeric string throws instead.
                    dokId.Value = Convert.ToInt32(vrpData["io_idsys"]);
                    SqlParameter dokType = new SqlParameter("@dok_type", SqlDbType.Int);
                    dokType.Value = Convert.ToInt32(vrpData["io_dotyp"]);
                    loCommand.Parameters.Add(dokId);
                    loCommand.Parameters.Add(dokType);

                    using (SqlDataReader loDataReader = loCommand.ExecuteReader())
                    {
                        if (loDataReader.HasRows)
                        {
                            loDataReader.Read();
                            // Each column is copied only when it is not NULL, so a NULL leaves
                            // that property at whatever value ClE_Temp starts with.
                            if (loDataReader["nzf_Id"] != DBNull.Value)
                            {
                                loTemp.NzfId = Convert.ToInt32(loDataReader["nzf_Id"]);
                            }
                            if (loDataReader["naleznosc"] != DBNull.Value)
                            {
                                loTemp.Value = Convert.ToDecimal(loDataReader["naleznosc"]);
                            }
                            if (loDataReader["nzf_NumerPelny"] != DBNull.Value)
                            {
                                loTemp.DocNumber = Convert.ToString(loDataReader["nzf_NumerPelny"]);
                            }
                            loTemp.IoId = Convert.ToInt32(vrpData["io_id"]);
                        }
                        else
                        {
                            // With no row, the reply carries NzfId -10, Value 0 and an empty
                            // DocNumber. io_id is echoed back in both branches.
                            loTemp.NzfId = -10;
                            loTemp.Value = 0;
                            loTemp.IoId = Convert.ToInt32(vrpData["io_id"]);
                            loTemp.DocNumber = string.Empty;
                        }
                    }
                    return ConvertNewSysIDToJSON(loTemp);
                }
            }
            catch
            {
                throw;
            }
        }

        internal static string ConvertNewSysIDToJSON(ClE_Temp vrpData)
        {
            // Renames the fields back to the request's io_ keys: NzfId goes out as io_idsys,
            // DocNumber as io_nrful and Value as io_valrest.
            return JSON.JSON.JsonEncode(new Hashtable { { "io_id", vrpData.IoId }, { "io_idsys", vrpData.NzfId }, { "io_nrful", vrpData.DocNumber }, { "io_valrest", vrpData.Value } });
        }
    }
}
