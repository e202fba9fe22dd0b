/*
 * Reads a device's print layouts through the stored procedure sp_mob_PrintLayoutList and returns
 * them as a JSON array string. PrintLayoutList maps each row to a ClE_PrintLayout, ToTable turns
 * each one into a hashtable, and the JSON encoder serializes the list. ConvertToJSON wraps a
 * single layout the same way, so even the no-row case yields a one-element array.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using eltaVio.Entity;

namespace eltaVio.Buisness
{
    class ClM_PrintLayout : MobileBase.Buisness.ClM_Object
    {
        public static string PrintLayoutList(SqlConnection vrpConnection, string vrpDeviceId)
        {
            ClE_PrintLayout vrlPrintLayout = new ClE_PrintLayout();
            System.Collections.ArrayList vrlMainData = new System.Collections.ArrayList();
            SqlCommand vrlCommand = new SqlCommand("sp_mob_PrintLayoutList");
            vrlCommand.CommandType = CommandType.StoredProcedure;
            vrlCommand.Connection = vrpConnection;
            // The using block disposes the command once the reader finishes or an exception
            // escapes.
            using(vrlCommand)
            {
                SqlParameter vrlParam = new SqlParameter("@device_id", SqlDbType.VarChar)
                {
                    Direction = ParameterDirection.Input,
                    Value = vrpDeviceId
                };
                vrlCommand.Parameters.Add(vrlParam);

                try
                {
                    // The connection must already be open, since ExecuteReader throws
                    // InvalidOperationException on a closed connection.
                    using (SqlDataReader vrlReader = vrlCommand.ExecuteReader())
                    {
                        // Each row is read into its own object and added to the list.
                        while (vrlReader.Read())
                        {
                            vrlPrintLayout = new ClE_PrintLayout();
                            #region pl_Id
                            // A DBNull column leaves the default value.
                            if (vrlReader["pl_Id"] != System.DBNull.Value)
                            {
                                vrlPrintLayout.Id = Convert.ToInt32(vrlReader["pl_Id"]);
                            }
                            #endregion

                            #region pl_name
                            if (vrlReader["pl_name"] != System.DBNull.Value)
                            {
                                vrlPrintLayout.Name= Convert.ToString(vrlReader["pl_name"]);
                            }
                            #endregion

                            #region pl_type
                            if (vrlReader["pl_type"] != System.DBNull.Value)
                            {
                                // Convert.ToInt16 throws OverflowException for values outside
                                // -32768 to 32767.
                                vrlPrintLayout.Type = Convert.ToInt16(vrlReader["pl_type"]);
                            }
                            #endregion

                            #region pl_printLayout
                            if (vrlReader["pl_printLayout"] != System.DBNull.Value)
                            {
                                // The cast needs a binary column and throws InvalidCastException
                                // for any other type.
                                vrlPrintLayout.Worker = (byte[])vrlReader["pl_printLayout"];
                            }
                            #endregion
                            vrlMainData.Add(ToTable(vrlPrintLayout));
                        }
                    }
                }
                catch
                {
                    throw;
                }
            }

            // With no rows, vrlPrintLayout is still the default object created before the query,
            // so the caller gets a one-element array of defaults rather than an empty array.
            if (vrlMainData.Count == 0)
            {
                return ConvertToJSON(vrlPrintLayout);
            }
            return JSON.JSON.JsonEncode(vrlMainData);
        }

        internal static string ConvertToJSON(ClE_PrintLayout vrpLayout)
        {
            try
            {
                System.Collections.ArrayList vrlMainData = new System.Collections.ArrayList();
                vrlMainData.Add(ToTable(vrpLayout));

                return JSON.JSON.JsonEncode(vrlMainData);
            }
            catch
            {
                throw;
            }
        }

        private static System.Collections.Hashtable ToTable(ClE_PrintLayout vrpLayout)
        {
            System.Collections.Hashtable vrlTable = new System.Collections.Hashtable();
            // The JSON keys use the mpw_ prefix rather than the pl_ column names, so any client
            // reads these keys.
            vrlTable.Add("mpw_id", vrpLayout.Id);
            vrlTable.Add("mpw_name", vrpLayout.Name);
            vrlTable.Add("mpw_type", vrpLayout.Type);
            // Convert.ToBase64String throws ArgumentNullException for a null array, so Worker must
            // be set by this point; for example, bytes {1, 2, 3} encode as "AQID".
            vrlTable.Add("mpw_worker", Convert.ToBase64String(vrpLayout.Worker));
            return vrlTable;
        }
    }
}
