/*
 * Serves dictionary definitions and dictionary values to a mobile device in packets, as JSON. A
 * sync round for each kind starts with its count method, which asks the inherited GetCount how
 * many rows remain for the device. When none remain, the count method calls the END method for
 * that kind before it reports the total. The list method then reads one packet from a stored
 * procedure, maps each row onto an entity and encodes the list with a private ConvertToJSON
 * overload. The OK methods pass the number of records received back to the inherited ProcedureOK,
 * and every method runs on the caller's connection without opening or closing it.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using eltaVio.Entity;
using System.Collections;
using JSON;
using MobileBase.Buisness;
using System.Data;

namespace eltaVio.Buisness
{
    /// <summary>
    /// Static members only; GetCount, ConvertCountToJSON, ProcedureOK and ProcedureEND come from
    /// ClM_Object.
    /// </summary>
    public class ClM_Dictionary : ClM_Object
    {
        /// <summary>
        /// Returns the JSON count for dictionary definitions. vrpExistingCount goes to GetCount and
        /// is also multiplied by the packet size, so the reported total adds vrpExistingCount *
        /// vrpPacketSize to the rows GetCount returns. Example: 5 rows left, 2 packets already
        /// counted, packet size 100 gives 5 + 2 * 100 = 205, which is passed with 100 to
        /// ConvertCountToJSON.
        /// </summary>
        public static string DictionaryCountGet(SqlConnection vrpConnection, int vrpPacketSize, string vrpDeviceId, int vrpExistingCount)
        {
            int vlpDictionaryCount = GetCount(vrpConnection, vrpDeviceId, "sp_mob_DictionaryCount", vrpExistingCount);
            // A zero count calls DictionaryListEND with the xd_id key name before the JSON is
            // built, so the end step runs during the count call rather than after a list call.
            if (vlpDictionaryCount == 0)
            {
                DictionaryListEND(vrpConnection, vrpDeviceId);
            }
            return ConvertCountToJSON(vlpDictionaryCount + (vrpExistingCount * vrpPacketSize), vrpPacketSize);
        }

        /// <summary>
        /// Same flow as DictionaryCountGet, but for dictionary values: it uses its own count
        /// procedure and, on a zero count, calls DictionaryValuesListEND with the xv_id key name.
        /// </summary>
        public static string DictionaryValuesCountGet(SqlConnection vrpConnection, int vrpPacketSize, string vrpDeviceId, int vrpExistingCount)
        {
            int vlpDictionaryCount = GetCount(vrpConnection, vrpDeviceId, "sp_mob_DictionaryValuesCount", vrpExistingCount);
            if (vlpDictionaryCount == 0)
            {
                DictionaryValuesListEND(vrpConnection, vrpDeviceId);
            }
            return ConvertCountToJSON(vlpDictionaryCount + (vrpExistingCount * vrpPacketSize), vrpPacketSize);
        }

        public static string DictionaryList(SqlConnection vrpConnection,
                                        int vrpPacketSize,
                                        string vrpDeviceId)
        {
            SqlCommand vlpSQLCommand = new SqlCommand("sp_mob_DictionaryList");
            vlpSQLCommand.CommandType = CommandType.StoredProcedure;
            vlpSQLCommand.Connection = vrpConnection;

            // The using block disposes the command on every path, including when ExecuteReader or
            // a conversion throws.
            using (SqlCommand vlpCommand = vlpSQLCommand)
            {
                List<ClE_Dictionary> vlpObjectsList = new List<ClE_Dictionary>();
                ClE_Dictionary vlpObject = null;

                //create parameters
                SqlParameter vlpSqlParamDeviceId = new SqlParameter("@device_id", SqlDbType.VarChar)
                {
                    Value = vrpDeviceId,
                };
                SqlParameter vlpSqlPacketSize = new SqlParameter("@packetSize", SqlDbType.Int)
                {
                    Value = vrpPacketSize
                };
                vlpCommand.Parameters.Add(vlpSqlParamDeviceId);
                vlpCommand.Parameters.Add(vlpSqlPacketSize);

                using (SqlDataReader vlpDataReader = vlpCommand.ExecuteReader())
                {
                    while (vlpDataReader.Read())
                    {
                        vlpObject = new ClE_Dictionary();

                        // A column is assigned only when it is not DBNull, so a NULL leaves the
                        // property with whatever value the entity starts with. A non-NULL value
                        // outside the Int16 range in a Convert.ToInt16 column throws
                        // OverflowException and loses the whole packet.
                        if (vlpDataReader["xd_id"] != DBNull.Value)
                        {
                            vlpObject.Id = Convert.ToInt32(vlpDataReader["xd_id"]);
                        }

                        if (vlpDataReader["xd_symbol"] != DBNull.Value)
                        {
                            vlpObject.Symbol = Convert.ToString(vlpDataReader["xd_symbol"]);
                        }

                        if (vlpDataReader["xd_name"] != DBNull.Value)
                        {
                            vlpObject.Name = Convert.ToString(vlpDataReader["xd_name"]);
                        }

                        if (vlpDataReader["xd_desc"] != DBNull.Value)
                        {
                            vlpObject.Description = Convert.ToString(vlpDataReader["xd_desc"]);
                        }

                        if (vlpDataReader["xd_type"] != DBNull.Value)
                        {
                            vlpObject.Type = Convert.ToInt32(vlpDataReader["xd_type"]);
                        }

                        if (vlpDataReader["xd_translated"] != DBNull.Value)
                        {
                            vlpObject.Translated = Convert.ToInt16(vlpDataReader["xd_translated"]);
                        }

                        if (vlpDataReader["xd_simplerel"] != DBNull.Value)
                        {
                            vlpObject.SimpleRel = Convert.ToInt16(vlpDataReader["xd_simplerel"]);
                        }

                        if (vlpDataReader["xd_prid"] != DBNull.Value)
                        {
                            vlpObject.ProgramId = Convert.ToInt32(vlpDataReader["xd_prid"]);
                        }

                        if (vlpDataReader["xd_active"] != DBNull.Value)
                        {
                            vlpObject.Active = Convert.ToInt16(vlpDataReader["xd_active"]);
                        }

                        if (vlpDataReader["xd_timestamp"] != DBNull.Value)
                        {
                            vlpObject.Timestamp = Convert.ToDateTime(vlpDataReader["xd_timestamp"]);
                        }

                        // Every row read here is marked SyncType 1, which makes ConvertToJSON emit
                        // syncType 1 with the id under xd_id.
                        vlpObject.SyncType = 1;

                        vlpObjectsList.Add(vlpObject);
                    }

                    // The reader keeps the connection busy until it is closed; Close here and
                    // Dispose at the end of the using both release it.
                    vlpDataReader.Close();
                }

                // An empty result set passes an empty list to ConvertToJSON.
                return ConvertToJSON(vlpObjectsList);
            }
        }

        /// <summary>
        /// Reads one packet of dictionary values the same way DictionaryList reads definitions,
        /// from sp_mob_DictionaryValuesList with the same two parameters. xv_xd_id is stored as
        /// DictionaryId and links each value to its definition.
        /// </summary>
        public static string DictionaryValuesList(SqlConnection vrpConnection,
                                        int vrpPacketSize,
                                        string vrpDeviceId)
        {
            SqlCommand vlpSQLCommand = new SqlCommand("sp_mob_DictionaryValuesList");
            vlpSQLCommand.CommandType = CommandType.StoredProcedure;
            vlpSQLCommand.Connection = vrpConnection;

            using (SqlCommand vlpCommand = vlpSQLCommand)
            {
                List<ClE_DictionaryValue> vlpObjectsList = new List<ClE_DictionaryValue>();
                ClE_DictionaryValue vlpObject = null;

                //create parameters
                SqlParameter vlpSqlParamDeviceId = new SqlParameter("@device_id", SqlDbType.VarChar)
                {
                    Value = vrpDeviceId,
                };
                SqlParameter vlpSqlPacketSize = new SqlParameter("@packetSize", SqlDbType.Int)
                {
                    Value = vrpPacketSize
                };
                vlpCommand.Parameters.Add(vlpSqlParamDeviceId);
                vlpCommand.Parameters.Add(vlpSqlPacketSize);

                using (SqlDataReader vlpDataReader = vlpCommand.ExecuteReader())
                {
                    while (vlpDataReader.Read())
                    {
                        vlpObject = new ClE_DictionaryValue();

                        if (vlpDataReader["xv_id"] != DBNull.Value)
                        {
                            vlpObject.Id = Convert.ToInt32(vlpDataReader["xv_id"]);
                        }

                        if (vlpDataReader["xv_xd_id"] != DBNull.Value)
                        {
                            vlpObject.DictionaryId = Convert.ToInt32(vlpDataReader["xv_xd_id"]);
                        }

                        if (vlpDataReader["xv_symbol"] != DBNull.Value)
                        {
                            vlpObject.Symbol = Convert.ToString(vlpDataReader["xv_symbol"]);
                        }

                        if (vlpDataReader["xv_name"] != DBNull.Value)
                        {
                            vlpObject.Name = Convert.ToString(vlpDataReader["xv_name"]);
                        }

                        if (vlpDataReader["xv_desc"] != DBNull.Value)
                        {
                            // The entity property is spelled Decription; the xv_desc JSON key is
                            // written from it.
                            vlpObject.Decription = Convert.ToString(vlpDataReader["xv_desc"]);
                        }

                        if (vlpDataReader["xv_obid"] != DBNull.Value)
                        {
                            vlpObject.ObId = Convert.ToInt32(vlpDataReader["xv_obid"]);
                        }

                        if (vlpDataReader["xv_obtype"] != DBNull.Value)
                        {
                            vlpObject.ObType = Convert.ToInt16(vlpDataReader["xv_obtype"]);
                        }

                        if (vlpDataReader["xv_active"] != DBNull.Value)
                        {
                            vlpObject.Active = Convert.ToInt16(vlpDataReader["xv_active"]);
                        }

                        if (vlpDataReader["xv_txt1"] != DBNull.Value)
                        {
                            vlpObject.Txt1 = Convert.ToString(vlpDataReader["xv_txt1"]);
                        }

                        if (vlpDataReader["xv_txt2"] != DBNull.Value)
                        {
                            vlpObject.Txt2 = Convert.ToString(vlpDataReader["xv_txt2"]);
                        }

                        if (vlpDataReader["xv_txt3"] != DBNull.Value)
                        {
                            vlpObject.Txt3 = Convert.ToString(vlpDataReader["xv_txt3"]);
                        }

                        if (vlpDataReader["xv_int1"] != DBNull.Value)
                        {
                            vlpObject.Int1 = Convert.ToInt32(vlpDataReader["xv_int1"]);
                        }

                        if (vlpDataReader["xv_timestamp"] != DBNull.Value)
                        {
                            vlpObject.Timestamp = Convert.ToDateTime(vlpDataReader["xv_timestamp"]);
                        }

                        // As in DictionaryList, every value is marked SyncType 1, so its id goes
                        // out under xv_id.
                        vlpObject.SyncType = 1;
                        vlpObjectsList.Add(vlpObject);
                    }

                    vlpDataReader.Close();
                }

                return ConvertToJSON(vlpObjectsList);
            }
        }

        /// <summary>
        /// Builds one Hashtable per definition and JSON-encodes the ArrayList. The id key depends
        /// on SyncType: 0 gives syncType 0 with id, 1 gives syncType 1 with xd_id, and any other
        /// value writes neither key. The remaining fields are written for every entry, including
        /// properties that were never set.
        /// </summary>
        private static string ConvertToJSON(List<ClE_Dictionary> vrpDictionaryList)
        {
            ArrayList vlpArraylist = new ArrayList();

            foreach (ClE_Dictionary vlpDictionary in vrpDictionaryList)
            {
                Hashtable vlpHashtable = new Hashtable();

                if (vlpDictionary.SyncType == 0)
                {
                    vlpHashtable.Add("syncType", 0);
                    vlpHashtable.Add("id", vlpDictionary.Id);
                }

                if (vlpDictionary.SyncType == 1)
                {
                    vlpHashtable.Add("syncType", 1);
                    vlpHashtable.Add("xd_id", vlpDictionary.Id);
                }

                vlpHashtable.Add("xd_symbol", vlpDictionary.Symbol);
                vlpHashtable.Add("xd_name", vlpDictionary.Name);
                vlpHashtable.Add("xd_desc", vlpDictionary.Description);
                vlpHashtable.Add("xd_type", vlpDictionary.Type);
                vlpHashtable.Add("xd_translated", vlpDictionary.Translated);
                vlpHashtable.Add("xd_simplerel", vlpDictionary.SimpleRel);
                vlpHashtable.Add("xd_prid", vlpDictionary.ProgramId);
                vlpHashtable.Add("xd_active", vlpDictionary.Active);
                // The timestamp is sent as the long produced by
                // Cl_Converter.ConvertDateTimeToLong, not as a DateTime.
                vlpHashtable.Add("xd_timestamp", MobileBase.Utilities.Cl_Converter.ConvertDateTimeToLong(vlpDictionary.Timestamp));

                vlpArraylist.Add(vlpHashtable);
            }

            return JSON.JSON.JsonEncode(vlpArraylist);
        }

        /// <summary>
        /// Counterpart of the overload above for values, using xv_ keys, with the same SyncType
        /// rule for the id key. Each key is added once per Hashtable, because Hashtable.Add throws
        /// on a duplicate key.
        /// </summary>
        private static string ConvertToJSON(List<ClE_DictionaryValue> vrpDictionaryValuesList)
        {
            ArrayList vlpArraylist = new ArrayList();

            foreach (ClE_DictionaryValue vlpDictionaryValue in vrpDictionaryValuesList)
            {
                Hashtable vlpHashtable = new Hashtable();
                if (vlpDictionaryValue.SyncType == 0)
                {
                    vlpHashtable.Add("syncType", 0);
                    vlpHashtable.Add("id", vlpDictionaryValue.Id);
                }

                if (vlpDictionaryValue.SyncType == 1)
                {
                    vlpHashtable.Add("syncType", 1);
                    vlpHashtable.Add("xv_id", vlpDictionaryValue.Id);
                }

                vlpHashtable.Add("xv_xd_id", vlpDictionaryValue.DictionaryId);
                vlpHashtable.Add("xv_symbol", vlpDictionaryValue.Symbol);
                vlpHashtable.Add("xv_name", vlpDictionaryValue.Name);
                vlpHashtable.Add("xv_desc", vlpDictionaryValue.Decription);
                vlpHashtable.Add("xv_obid", vlpDictionaryValue.ObId);
                vlpHashtable.Add("xv_obtype", vlpDictionaryValue.ObType);
                vlpHashtable.Add("xv_active", vlpDictionaryValue.Active);
                vlpHashtable.Add("xv_txt1", vlpDictionaryValue.Txt1);
                vlpHashtable.Add("xv_txt2", vlpDictionaryValue.Txt2);
                vlpHashtable.Add("xv_txt3", vlpDictionaryValue.Txt3);
                vlpHashtable.Add("xv_int1", vlpDictionaryValue.Int1);
                vlpHashtable.Add("xd_timestamp", MobileBase.Utilities.Cl_Converter.ConvertDateTimeToLong(vlpDictionaryValue.Timestamp));

                vlpArraylist.Add(vlpHashtable);
            }

            return JSON.JSON.JsonEncode(vlpArraylist);
        }

        /// <summary>
        /// Passes the number of records and the xd_id key name, with two nulls, to the inherited
        /// ProcedureOK.
        /// </summary>
        public static void DictionaryListOK(SqlConnection vrpConnection, int vrpNumberOfRecords, string vrpDeviceId)
        {
            ProcedureOK(vrpConnection, vrpNumberOfRecords, vrpDeviceId, "xd_id", null, null);
        }

        /// <summary>
        /// Called by DictionaryCountGet when no rows remain; passes the xd_id key name, with two
        /// nulls, to ProcedureEND.
        /// </summary>
        public static void DictionaryListEND(SqlConnection vrpConnection, string vrpDeviceId)
        {
            ProcedureEND(vrpConnection, vrpDeviceId, "xd_id", null, null);
        }

        /// <summary>
        /// Same as DictionaryListOK, but with the xv_id key name for dictionary values.
        /// </summary>
        public static void DictionaryValuesListOK(SqlConnection vrpConnection, int vrpNumberOfRecords, string vrpDeviceId)
        {
            ProcedureOK(vrpConnection, vrpNumberOfRecords, vrpDeviceId, "xv_id", null, null);
        }

        /// <summary>
        /// Called by DictionaryValuesCountGet on a zero count; passes the xv_id key name to
        /// ProcedureEND.
        /// </summary>
        public static void DictionaryValuesListEND(SqlConnection vrpConnection, string vrpDeviceId)
        {
            ProcedureEND(vrpConnection, vrpDeviceId, "xv_id", null, null);
        }
    }
}
