/*
 * Serves debt-collection records to mobile devices in packets and stores the records a device
 * sends back. The counting and marker methods delegate to routines inherited from ClM_Object,
 * passing the zdr_Id key column and two null arguments. The two list methods read stored-procedure
 * rows into Hashtables keyed by mvd_ names and return them as a JSON array.
 * DebtCollectionPacketSend works the other way, calling an insert procedure for each incoming line
 * and returning the server id assigned to each line.
 */
using System;
using MobileBase.Buisness;
using System.Collections;
using System.Data.SqlClient;
using System.Data;
using eltaVio;
using JSON;

namespace calbeNo.Buisness
{
    public class ClM_DebtCollection : ClM_Object
    {
        public static String GetDebtCollectionCount(SqlConnection vrpConnection, String vrpDeviceId, Int32 vrpPacketSize, Int32 vrpExistingCount)
        {
            try
            {
                // The count comes from the inherited GetCount with the packet-count procedure name
                // and the number of packets already delivered.
                int lcCount = GetCount(vrpConnection, vrpDeviceId, "sp_mob_DebtCollectionPacketCount", vrpExistingCount);
                // A zero count also calls ListEND before the JSON is built, so this count call
                // doubles as the end marker.
                if (lcCount == 0) 
                {
                    ListEND(vrpConnection, vrpDeviceId);
                }
                // The total adds the packets already delivered: lcCount 25, vrpExistingCount 2 and
                // vrpPacketSize 10 give 25 + 2 × 10 = 45.
                return ConvertCountToJSON(lcCount + vrpExistingCount * vrpPacketSize, vrpPacketSize);
            }
            catch{
                throw;
            }
        }
            
        /// <summary>
        /// ListOK, ListEND, ChangesOK and ChangesEND each pass the key column name and two null
        /// arguments to the matching inherited routine; the Changes pair also forwards the packet
        /// number and timestamp.
        /// </summary>
        public static void ListOK(SqlConnection vrpConnection, Int32 vrpPacketSize, String vrpDeviceId)
        {
            ProcedureOK(vrpConnection, vrpPacketSize, vrpDeviceId, "zdr_Id", null, null);
        }
        public static void ListEND(SqlConnection vrpConnection, String vrpDeviceId)
        {
            ProcedureEND(vrpConnection, vrpDeviceId, "zdr_Id", null, null);
        }
        public static void ChangesOK(SqlConnection vrpConnection, Int32 vrpPacketSize, String vrpDeviceId, Int32 vrpPacketNumber, Int64 vrpTimestamp)
        {
            ProcedureModifiedOK(vrpConnection, vrpPacketSize, vrpDeviceId, "zdr_id", null, null, vrpPacketNumber, vrpTimestamp);
        }
        public static void ChangesEND(SqlConnection vrpConnection, String vrpDeviceId, Int64 vrpTimestamp)
        {
            ProcedureModifiedEND(vrpConnection, vrpDeviceId, vrpTimestamp, "zdr_Id", null, null);
        }
        public static String ChangesCount(SqlConnection vrpConnection, String vrpDeviceId, Int32 vrpPacketSize)
        {            
            // The inherited change count is converted to JSON together with the packet size, which
            // the inherited converter uses.
            return ConvertChangesCountToJSON(GetChangesCount(vrpConnection, "zdr_Id", null, null, vrpDeviceId), vrpPacketSize);
        }
        public static String DebtCollectionList(SqlConnection vrpConnection, String vrpDeviceId, Int32 vrpNumOfRecords)
        {            
            // Requests at most vrpNumOfRecords rows for the device from the list procedure.
            using (SqlCommand sc = new SqlCommand("sp_mob_DebtCollectionList"))
            {
                sc.CommandType = CommandType.StoredProcedure;
                sc.Connection = vrpConnection;
                SqlParameter sp = new SqlParameter("@device_id", SqlDbType.VarChar) { Value = vrpDeviceId };
                SqlParameter sp1 = new SqlParameter("@numberofrecords", SqlDbType.Int) { Value = vrpNumOfRecords };
                sc.Parameters.Add(sp);
                sc.Parameters.Add(sp1);
                try
                {
                    ArrayList lcList = new ArrayList();
                    using (SqlDataReader sr = sc.ExecuteReader())
                    {
                        while (sr.Read())
                        {
                            Hashtable lcLine = new Hashtable();
                            // Every row in the full list carries syncType 1, while rows from the
                            // changes list carry no syncType key.
                            lcLine.Add("syncType", 1);
                            // Each id key is added only when its column is not NULL, so a NULL
                            // column leaves the key absent rather than present with a null value.
                            if (sr["zdr_id"] != DBNull.Value)
                                lcLine.Add("mvd_id", Convert.ToInt32(sr["zdr_id"]));
                            if (sr["zdr_IdRozrachunku"] != DBNull.Value)
                                lcLine.Add("mvd_do_sysid", Convert.ToInt32(sr["zdr_IdRozrachunku"]));
                            if (sr["zdr_IdZadania"] != DBNull.Value)
                                lcLine.Add("mvd_mv_sysid", Convert.ToInt32(sr["zdr_IdZadania"]));
                            // When dc_id0 is NULL, the settlement document is fetched through
                            // vrpConnection while this reader is still open; if that call runs a
                            // command on the same connection, the connection must allow multiple
                            // active result sets.
                            if (sr["dc_id0"] == DBNull.Value)
                                lcLine.Add("mvd_document", Cl_eltaVio.DocumentSettlementGet(vrpConnection, Convert.ToInt32(sr["zdr_IdRozrachunku"])));
                            lcList.Add(lcLine);
                        }
                        // The JSON is encoded inside the reader's using block, before the reader
                        // is disposed.
                        return JSON.JSON.JsonEncode(lcList);
                    }
                }
                catch
                {
                    throw;
                }
            }
        }
        public static String DebtCollectionChangesList(SqlConnection vrpConnection, Int32 vrpNumberOfRecords, Int32 vrpPacketNumber, Int64 vrpTimestamp, String vrpDeviceId)
        {
            // Uses the same row-to-Hashtable mapping as DebtCollectionList, but filters the rows
            // by packet number and timestamp.
            using (SqlCommand sc = new SqlCommand("sp_mob_DebtCollectionChangesList"))
            {
                sc.CommandType = CommandType.StoredProcedure;
                sc.Connection = vrpConnection;
                ArrayList lcList = new ArrayList();
                SqlParameter sp = new SqlParameter("@device_id", SqlDbType.VarChar) { Value = vrpDeviceId };
                SqlParameter sp1 = new SqlParameter("@numberofrecords", SqlDbType.Int) { Value = vrpNumberOfRecords };
                SqlParameter sp2 = new SqlParameter("@packetnumber", SqlDbType.Int) { Value = vrpPacketNumber };
                SqlParameter sp3 = new SqlParameter("@timestamp", SqlDbType.BigInt) { Value = vrpTimestamp };
                sc.Parameters.Add(sp);
                sc.Parameters.Add(sp1);
                sc.Parameters.Add(sp2);
                sc.Parameters.Add(sp3);
                try
                {
                    using (SqlDataReader sr = sc.ExecuteReader())
                    {
                        while (sr.Read())
                        {
                            Hashtable lcLine = new Hashtable();
                            if (sr["zdr_id"] != DBNull.Value)
                                lcLine.Add("mvd_id", Convert.ToInt32(sr["zdr_id"]));
                            if (sr["zdr_IdRozrachunku"] != DBNull.Value)
                                lcLine.Add("mvd_do_sysid", Convert.ToInt32(sr["zdr_IdRozrachunku"]));
                            if (sr["zdr_IdZadania"] != DBNull.Value)
                                lcLine.Add("mvd_mv_sysid", Convert.ToInt32(sr["zdr_IdZadania"]));
                            if (sr["dc_id0"] == DBNull.Value)
                                lcLine.Add("mvd_document", Cl_eltaVio.DocumentSettlementGet(vrpConnection, Convert.ToInt32(sr["zdr_IdRozrachunku"])));
                            lcList.Add(lcLine);
                        }
                        // The reader is closed before the JSON is built; the surrounding using
                        // would also close it.
                        sr.Close();
                    }
                    return JSON.JSON.JsonEncode(lcList);
                }
                catch
                {
                    throw;
                }
            }
        }
        public static String DebtCollectionPacketSend(SqlConnection vrpConnection, ArrayList vrpData, String vrpDeviceId)        
        {
            try
            {
                ArrayList lcData = new ArrayList();
                // One command and one set of parameters are reused for every line; only their
                // values change on each pass.
                using (SqlCommand sc = new SqlCommand("sp_mob_DebtCollectionAdd"))
                {
                    sc.Connection = vrpConnection;
                    sc.CommandType = CommandType.StoredProcedure;
                    SqlParameter visitIdPar = new SqlParameter("@visitId", SqlDbType.Int);
                    SqlParameter settlementIdPar = new SqlParameter("@nzf_id", SqlDbType.Int);
                    // @zdr_id is InputOutput: it sends the line's mvd_sysid, and after execution
                    // holds the value the procedure set, which is returned as mvd_sysid.
                    SqlParameter debtCollectionSysIdPar = new SqlParameter("@zdr_id", SqlDbType.Int) { Direction = ParameterDirection.InputOutput };
                    sc.Parameters.Add(visitIdPar);
                    sc.Parameters.Add(settlementIdPar);
                    sc.Parameters.Add(debtCollectionSysIdPar);
                    // Each element must be a Hashtable, or the foreach cast throws; a line without
                    // mvd_sysid sends 0, because Convert.ToInt32 of null is 0.
                    foreach (Hashtable lcLine in vrpData)
                    {
                        visitIdPar.Value = Convert.ToInt32(lcLine["mvd_mv_sysid"]);
                        settlementIdPar.Value = Convert.ToInt32(lcLine["mvd_do_sysid"]);
                        debtCollectionSysIdPar.Value = Convert.ToInt32(lcLine["mvd_sysid"]);
                        // No transaction wraps the loop, so if a later line fails, earlier lines
                        // stay written and the caller gets the exception instead of their results.
                        sc.ExecuteNonQuery();
                        Hashtable lcHash = new Hashtable();
                        lcHash.Add("mvd_sysid", debtCollectionSysIdPar.Value);
                        // Each result line is marked with mvd_sync 1 and repeats the device's
                        // mvd_id beside the returned server id.
                        lcHash.Add("mvd_sync", 1);
                        lcHash.Add("mvd_id", lcLine["mvd_id"]);
                        lcData.Add(lcHash);
                    }
                }
                return JSON.JSON.JsonEncode(lcData);
                
            }
            catch
            {
                throw;
            }
        }
    }
}
