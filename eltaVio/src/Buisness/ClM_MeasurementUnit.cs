/*
 * Serves measurement-unit rows to a device in packets over an open SQL connection. GetUMCount
 * returns a JSON count that includes rows already delivered, and it calls ListEND once the
 * stored-procedure count comes back as zero. GetUMPacket reads up to the requested number of rows
 * through a stored procedure and encodes them as a JSON array. The count, end and OK steps are
 * passed to ClM_Object helpers with "jm_Id" as the key column.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data.SqlClient;
using eltaVio.Entity;
using MobileBase.Buisness;

namespace eltaVio.Buisness
{
    public class ClM_MeasurementUnit : ClM_Object
    {
        public static string GetUMCount(SqlConnection vrpConnection, string vrpDeviceId, int vrpPacketSize, int vrpExistingCount)
        {
            try
            {
                // The count comes from GetCount with the existing packet count passed through; a
                // zero result is the only case that triggers ListEND below.
                int int_CountNJ = GetCount(vrpConnection, vrpDeviceId, "sp_mob_MeasurementsPacketCount", vrpExistingCount);
                if (int_CountNJ == 0)
                {
                    ListEND(vrpConnection, vrpDeviceId);
                }
                // The reported total adds back the rows already sent in full packets, e.g. 7
                // counted with 3 existing packets of 50 gives 7 + 150 = 157.
                return ConvertCountToJSON((int_CountNJ + (vrpExistingCount * vrpPacketSize)), vrpPacketSize);
            }
            catch (Exception)
            {
                // A bare throw rethrows with the original stack trace kept.
                throw;
            }
        }
        public static void ListEND(SqlConnection vrpConnection, string vrpDeviceID)
        {
            ProcedureEND(vrpConnection, vrpDeviceID, "jm_Id", (string)null, (string)null);
        }
        public static void ListOK(SqlConnection vrpConnection, int vrpPacketSize, string vrpDeviceId)
        {
            // The packet size is passed on to ProcedureOK together with the same "jm_Id" key
            // column that ListEND uses.
            ProcedureOK(vrpConnection, vrpPacketSize, vrpDeviceId, "jm_Id", (string)null, (string)null);
        }
        public static string GetUMPacket(SqlConnection vrpConnection, string vrpDeviceId, int vrpNumOfRecords)
        {
            try
            {
                SqlCommand sqlComm = new SqlCommand("sp_mob_MeasurementList");
                sqlComm.CommandType = System.Data.CommandType.StoredProcedure;
                sqlComm.Connection = vrpConnection;

                // The command is disposed when this block exits, which happens after the reader is
                // closed and the JSON is built.
                using (sqlComm)
                {
                    List<ClE_UM> umList = new List<ClE_UM>();
                    SqlParameter sqlParam_Device_Id = new SqlParameter("@device_id", System.Data.SqlDbType.VarChar);
                    sqlParam_Device_Id.Value = vrpDeviceId;
                    SqlParameter sqlParam_NumOfRecords = new SqlParameter("@numberofrecords", System.Data.SqlDbType.Int);
                    sqlParam_NumOfRecords.Value = vrpNumOfRecords;

                    sqlComm.Parameters.Add(sqlParam_Device_Id);
                    sqlComm.Parameters.Add(sqlParam_NumOfRecords);

                    using (SqlDataReader reader = sqlComm.ExecuteReader())
                    {
                        while (reader.Read())
                        {
                            ClE_UM umLine = new ClE_UM();

                            // Each column is checked for DBNull separately, so a null value leaves
                            // that property of the ClE_UM at whatever value it was created with.
                            if (reader["jm_id"] != System.DBNull.Value)
                            {
                                umLine.Id = Convert.ToInt32(reader["jm_id"]);
                            }
                            if (reader["jm_IdTowar"] != System.DBNull.Value)
                            {
                                umLine.ProductId = Convert.ToInt32(reader["jm_IdTowar"]);
                            }
                            if (reader["jm_IdJednMiary"] != System.DBNull.Value)
                            {
                                umLine.UM = Convert.ToString(reader["jm_IdJednMiary"]);
                            }
                            if (reader["jm_Przelicznik"] != System.DBNull.Value)
                            {
                                umLine.Conversion = Convert.ToDecimal(reader["jm_Przelicznik"]);
                            }
                            umList.Add(umLine);
                        }
                    }
                    // Encoding happens after the reader is disposed, so the connection is no
                    // longer held by an open reader.
                    return ConvertUMToJSON(umList);
                }
            }
            catch (Exception)
            {
                throw;
            }
        }

        internal static string ConvertUMToJSON(List<ClE_UM> vrpUMList)
        {
            try
            {
                ArrayList jarray = new ArrayList();
                foreach (var item in vrpUMList)
                {
                    Hashtable htUMLine = new Hashtable();
                    // Only product, unit and conversion are emitted per row; the Id read from
                    // jm_id is not included in the JSON.
                    htUMLine.Add("um_pr_id", item.ProductId);
                    htUMLine.Add("um_um", item.UM);
                    htUMLine.Add("um_conversion", item.Conversion);
                    jarray.Add(htUMLine);
                }
                return JSON.JSON.JsonEncode(jarray);
            }
            catch (Exception)
            {
                throw;
            }
        }
    }
}
