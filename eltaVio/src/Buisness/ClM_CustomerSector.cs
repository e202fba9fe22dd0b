/*
 * Loads business sectors from stored procedures as id/name pairs, turns them into JSON for a
 * device, and saves sectors that a device sends back. ListSectors reads a limited page of sectors
 * for one device id. ListSectorChanges reads one packet of changes after a timestamp. Both map
 * rows in the same way, and their output goes to ConvertToJSON. SectorAdd runs the save procedure
 * once for each incoming item and returns the identifiers the database assigned. All methods are
 * static and share no state, and the caller supplies an already opened SqlConnection.
 */
using System;
using System.Collections.Generic;
using System.Web;
using System.Xml.Serialization;
using System.Xml.Schema;
using System.Collections;


using MobileBase.Buisness;
using eltaVio.Buisness;
using JSON;
using System.Data.SqlClient;
using System.Data;


namespace eltaVio.Buisness
{
    /// <summary>
    /// Holds only static helpers, so callers never create an instance.
    /// </summary>
    internal class ClM_CustomerSector : ClM_Object
    {
        /// <summary>
        /// Runs sp_mob_CustomerSectorsList with the device id and record limit and turns each row
        /// into a pair of bra_id and bra_Nazwa. A result with no rows gives an empty list, not
        /// null.
        /// </summary>
        internal static List<KeyValuePair<int, String>> ListSectors(SqlConnection vrpConnection, String vrpDeviceId, Int32 vrpNumberOfRecords)
        {
            SqlCommand vrlCommand = new SqlCommand("sp_mob_CustomerSectorsList");
            vrlCommand.CommandType = CommandType.StoredProcedure;
            vrlCommand.Connection = vrpConnection;

            // The using block disposes the command when it exits, whether it returns or throws.
            using (vrlCommand)
            {
                List<KeyValuePair<Int32, String>> vrlSectors = new List<KeyValuePair<int, string>>();

                SqlParameter vrlNumberofRecordsParam = new SqlParameter("@numberofrecords", SqlDbType.Int);
                vrlNumberofRecordsParam.Direction = ParameterDirection.Input;
                vrlNumberofRecordsParam.Value = vrpNumberOfRecords;

                SqlParameter vrlDeviceIdParam = new SqlParameter("@device_id", SqlDbType.VarChar);
                vrlDeviceIdParam.Direction = ParameterDirection.Input;
                vrlDeviceIdParam.Value = vrpDeviceId;

                // Stored procedure parameters are matched by name, so the order they are added in
                // does not matter.
                vrlCommand.Parameters.Add(vrlDeviceIdParam);
                vrlCommand.Parameters.Add(vrlNumberofRecordsParam);

                try
                {
                    using (SqlDataReader vrlReader = vrlCommand.ExecuteReader())
                    {
                        while (vrlReader.Read())
                        {
                            Int32 vrlId = 0;
                            String vrlName = String.Empty;

                            // A NULL bra_id stays 0 and a NULL bra_Nazwa stays an empty string, so
                            // no row is skipped. Such rows later fall into the syncType 0 branch
                            // of ConvertToJSON.
                            if (vrlReader["bra_id"] != DBNull.Value)
                            {
                                vrlId = Convert.ToInt32(vrlReader["bra_id"]);
                            }

                            if (vrlReader["bra_Nazwa"] != DBNull.Value)
                            {
                                vrlName = Convert.ToString(vrlReader["bra_Nazwa"]);
                            }

                            KeyValuePair<Int32, String> vrlSector = new KeyValuePair<int, string>(vrlId, vrlName);

                            vrlSectors.Add(vrlSector);
                        }

                        vrlReader.Close();
                    }

                    return vrlSectors;
                }
                catch (Exception  vrpException)
                {
                    // The bare throw passes the original exception on, with its stack trace, to
                    // the caller.
                    throw;
                }
            }

        }

        /// <summary>
        /// Builds one hashtable per pair and encodes the list. For example, (5, "Retail") gives
        /// syncType 1, xse_id 5, xse_name "Retail". (7, "") or (7, "0") gives syncType 0, id 7,
        /// xse_name with the same value, so the key that carries the id depends on the name.
        /// </summary>
        internal static String ConvertToJSON(List<KeyValuePair<Int32, String>> vrpData)
        {
            try
            {
                ArrayList vrlDataList = new ArrayList();

                foreach (KeyValuePair<Int32, String> vrlData in vrpData)
                {
                    Hashtable vrlHashtable = new Hashtable();
                    if (String.IsNullOrEmpty(vrlData.Value) || vrlData.Value == "0")
                    {
                        vrlHashtable.Add("syncType", 0);
                        vrlHashtable.Add("id", vrlData.Key);
                    }
                    else
                    {
                        vrlHashtable.Add("syncType", 1);
                        vrlHashtable.Add("xse_id", vrlData.Key);
                    }
                    vrlHashtable.Add("xse_name", vrlData.Value);

                    vrlDataList.Add(vrlHashtable);
                }


                return JSON.JSON.JsonEncode(vrlDataList);
            }
            catch (Exception vrpException)
            {
                throw;
            }
        }

        /// <summary>
        /// Each element of vrpData must be a Hashtable, or the foreach cast throws
        /// InvalidCastException. The reply is a JSON array with one entry per item, in input order.
        /// </summary>
        internal static String SectorAdd(SqlConnection vrpConnection, ArrayList vrpData)
        {
            try
            {
                ArrayList vrlReturnData = new ArrayList();

                SqlCommand vrlCommand = new SqlCommand("sp_mob_CustomerSectorSave");
                vrlCommand.Connection = vrpConnection;
                vrlCommand.CommandType = CommandType.StoredProcedure;

                using (vrlCommand)
                {
                    // No direction is set, so @name is an input parameter by default.
                    SqlParameter vrlNameParam = new SqlParameter("@name", SqlDbType.VarChar);

                    SqlParameter vrlIdParam = new SqlParameter("@id", SqlDbType.Int);
                    vrlIdParam.Direction = ParameterDirection.Output;

                    vrlCommand.Parameters.Add(vrlNameParam);
                    vrlCommand.Parameters.Add(vrlIdParam);

                    // One command and its two parameter objects are reused for every item, and
                    // only their values are overwritten before each execution.
                    foreach (Hashtable vrlData in vrpData)
                    {
                        // A missing key gives null from the Hashtable. Convert.ToString then gives
                        // an empty string and Convert.ToInt32 gives 0.
                        vrlNameParam.Value = Convert.ToString(vrlData["xse_name"]);
                        vrlIdParam.Value = Convert.ToInt32(vrlData["xse_id"]);

                        // Each item runs on its own and this method opens no transaction. If the
                        // third item fails, the first two saves have already run and no JSON is
                        // returned.
                        vrlCommand.ExecuteNonQuery();

                        Hashtable vrlReturn = new Hashtable();
                        vrlReturn.Add("xse_id", vrlData["xse_id"]);
                        // Read after execution, the output parameter holds the id the procedure
                        // set, so xse_id (as sent) and xse_sysid (from the database) are paired.
                        // xse_sync is echoed back unchanged.
                        vrlReturn.Add("xse_sysid", vrlIdParam.Value);
                        vrlReturn.Add("xse_sync", vrlData["xse_sync"]);
                        vrlReturnData.Add(vrlReturn);
                    }
                }

                return JSON.JSON.JsonEncode(vrlReturnData);
            }
            catch (Exception vrpException)
            {
                throw;
            }
        }

        /// <summary>
        /// Uses the same row mapping as ListSectors but asks sp_mob_SectorsChangesList for one
        /// packet of size vrpPacketSize, selected by vrpPacketNumber and vrpTimestamp.
        /// </summary>
        internal static List<KeyValuePair<int, String>> ListSectorChanges(SqlConnection vrpConnection, int vrpPacketSize, int vrpPacketNumber, long vrpTimestamp, string vrpDeviceId)
        {
            SqlCommand vrlCommand = new SqlCommand("sp_mob_SectorsChangesList");
            vrlCommand.CommandType = CommandType.StoredProcedure;
            vrlCommand.Connection = vrpConnection;
            // Gives the change query 70 seconds instead of SqlCommand's 30 second default.
            vrlCommand.CommandTimeout = 70;

            using (vrlCommand)
            {
                List<KeyValuePair<Int32, String>> vrlSectors = new List<KeyValuePair<int, string>>();

                SqlParameter vrlNumberofRecordsParam = new SqlParameter("@numberofrecords", SqlDbType.Int);
                vrlNumberofRecordsParam.Direction = ParameterDirection.Input;
                vrlNumberofRecordsParam.Value = vrpPacketSize;

                SqlParameter vrlDeviceIdParam = new SqlParameter("@device_id", SqlDbType.VarChar);
                vrlDeviceIdParam.Direction = ParameterDirection.Input;
                vrlDeviceIdParam.Value = vrpDeviceId;

                SqlParameter vrlPacketNumberParam = new SqlParameter("@packetnumber", SqlDbType.Int);
                vrlPacketNumberParam.Direction = ParameterDirection.Input;
                vrlPacketNumberParam.Value = vrpPacketNumber;

                SqlParameter vrlTimestampParam = new SqlParameter("@timestamp", SqlDbType.BigInt);
                vrlTimestampParam.Direction = ParameterDirection.Input;
                vrlTimestampParam.Value = vrpTimestamp;

                vrlCommand.Parameters.Add(vrlDeviceIdParam);
                vrlCommand.Parameters.Add(vrlNumberofRecordsParam);
                vrlCommand.Parameters.Add(vrlPacketNumberParam);
                vrlCommand.Parameters.Add(vrlTimestampParam);

                try
                {
                    using (SqlDataReader vrlReader = vrlCommand.ExecuteReader())
                    {
                        while (vrlReader.Read())
                        {
                            Int32 vrlId = 0;
                            String vrlName = String.Empty;

                            if (vrlReader["bra_id"] != DBNull.Value)
                            {
                                vrlId = Convert.ToInt32(vrlReader["bra_id"]);
                            }

                            if (vrlReader["bra_Nazwa"] != DBNull.Value)
                            {
                                vrlName = Convert.ToString(vrlReader["bra_Nazwa"]);
                            }

                            KeyValuePair<Int32, String> vrlSector = new KeyValuePair<int, string>(vrlId, vrlName);

                            vrlSectors.Add(vrlSector);
                        }

                        vrlReader.Close();
                    }

                    return vrlSectors;
                }
                catch (Exception vrpException)
                {
                    throw;
                }
            }
        }
    }
}
