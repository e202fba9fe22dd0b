/*
 * Serves three sale-chance dictionaries to a mobile device: scenarios, scenario states and failure
 * entries. Each dictionary has a count method, a list method, and OK and END methods. The count
 * method gets a number from the base class for a packet-count procedure, calls the dictionary's
 * END method when that number is zero, and turns the total into JSON. The list method runs a list
 * procedure with the device id and a record limit, maps each row to an entity, and encodes the
 * entities as JSON. Every method works on the caller's connection, which must already be open.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Data.SqlClient;
using System.Data;
using System.Xml.XPath;
using System.Web;
using System.Collections;
using System.Net.Mail;

using MobileBase;
using MobileBase.Buisness;
using MobileBase.Entity;
using JSON;
using calbeNo.Entity;

namespace calbeNo.Buisness
{
    /// <summary>
    /// Holds only static methods and keeps no state between calls. It relies on the inherited
    /// ClM_Object helpers GetCount, ConvertCountToJSON, ProcedureOK and ProcedureEND.
    /// </summary>
    public class ClM_Dictionaries : ClM_Object
    {
        #region chance

        /// <summary>
        /// Adds the packets already counted to the base-class count before converting it. For
        /// example, with iCount 30, vrpExistingCount 2 and vrpPacketSize 50, ConvertCountToJSON
        /// receives 130 and 50. When iCount is 0, ScenarioListEND runs first, and JSON is still
        /// returned for 2 * 50 = 100.
        /// </summary>
        public static string SaleChanceScenarioCountGet(SqlConnection vrpConnection, string vrpDeviceId, int vrpPacketSize, int vrpExistingCount)
        {
            // The catch below rethrows with a bare throw, so any exception from GetCount, the END
            // call or the conversion reaches the caller with its original stack trace.
            try
            {
                int iCount = ClM_Object.GetCount(vrpConnection, vrpDeviceId, "sp_mob_SaleChanceScenarioPacketCount", vrpExistingCount);

                if (iCount == 0)
                {
                    ScenarioListEND(vrpConnection, vrpDeviceId);
                }

                return ClM_Object.ConvertCountToJSON(iCount + vrpExistingCount * vrpPacketSize, vrpPacketSize);
            }
            catch
            {
                throw;
            }

        }

        /// <summary>
        /// Has the same shape as the scenario count, but uses the scenario-state packet-count
        /// procedure and calls ScenarioStateListEND when the count is zero.
        /// </summary>
        public static string SaleChanceScenarioStateCountGet(SqlConnection vrpConnection, string vrpDeviceId, int vrpPacketSize, int vrpExistingCount)
        {
            try
            {
                int iCount = ClM_Object.GetCount(vrpConnection, vrpDeviceId, "sp_mob_SaleChanceScenarioStatePacketCount", vrpExistingCount);

                if (iCount == 0)
                {
                    ScenarioStateListEND(vrpConnection, vrpDeviceId);
                }

                return ClM_Object.ConvertCountToJSON(iCount + vrpExistingCount * vrpPacketSize, vrpPacketSize);
            }
            catch
            {
                throw;
            }

        }

        /// <summary>
        /// Has the same shape as the scenario count, but uses the failure packet-count procedure
        /// and calls FailiureListEND when the count is zero.
        /// </summary>
        public static string SaleChanceFailiureCountGet(SqlConnection vrpConnection, string vrpDeviceId, int vrpPacketSize, int vrpExistingCount)
        {
            try
            {
                int iCount = ClM_Object.GetCount(vrpConnection, vrpDeviceId, "sp_mob_SaleChanceFailiurePacketCount", vrpExistingCount);

                if (iCount == 0)
                {
                    FailiureListEND(vrpConnection, vrpDeviceId);
                }

                return ClM_Object.ConvertCountToJSON(iCount + vrpExistingCount * vrpPacketSize, vrpPacketSize);
            }
            catch
            {
                throw;
            }

        }

        /// <summary>
        /// Reads up to the number of rows the procedure returns for this device and limit into
        /// ClE_Scenario objects. The reader and command are disposed before the list is encoded. If
        /// the reader returns no rows, an empty list goes to ConvertToJSON.
        /// </summary>
        public static string SaleChanceScenarioList(SqlConnection vrpConnection, string vrpDeviceId, int vrpNumOfRecords)
        {
            List<ClE_Scenario> rL_records = new List<ClE_Scenario>();

            // The command gets no transaction, so it runs outside any transaction the caller may
            // have open on this connection.
            using (SqlCommand cmd = new SqlCommand("sp_mob_SaleChanceScenarioList"))
            {
                cmd.CommandType = CommandType.StoredProcedure;
                cmd.Connection = vrpConnection;

                SqlParameter p = new SqlParameter("@device_id", SqlDbType.VarChar);
                p.Value = vrpDeviceId;

                SqlParameter p2 = new SqlParameter("@numberofrecords", SqlDbType.Int);
                p2.Value = vrpNumOfRecords;

                cmd.Parameters.Add(p);
                cmd.Parameters.Add(p2);

                // ExecuteReader throws if vrpConnection is not open, or if another reader is still
                // open on the same connection.
                using (SqlDataReader lrDataReader = cmd.ExecuteReader())
                {
                    while (lrDataReader.Read())
                    {
                        ClE_Scenario lrObj = new ClE_Scenario();

                        // Each column is checked against DBNull before conversion. A null trc_Id
                        // leaves Id at its default of 0, and a null trc_Nazwa leaves Name unset.
                        if (lrDataReader["trc_Id"] != DBNull.Value)
                        {
                            lrObj.Id = Convert.ToInt32(lrDataReader["trc_Id"]);
                        }
                        if (lrDataReader["trc_Nazwa"] != DBNull.Value)
                        {
                            lrObj.Name = Convert.ToString(lrDataReader["trc_Nazwa"]);
                        }

                        // Every row read here gets SyncType 1, so ConvertToJSON writes its id
                        // under the trc_id key rather than id.
                        lrObj.SyncType = 1;

                        rL_records.Add(lrObj);
                    }
                }
            }

            return ConvertToJSON(rL_records);
        }

        /// <summary>
        /// Maps the scenario-state procedure's rows into ClE_ScenarioState objects, covering name,
        /// parent scenario id, order, percentage and two flag columns. Any column that is DBNull
        /// keeps the entity's default value.
        /// </summary>
        public static string SaleChanceScenarioStateList(SqlConnection vrpConnection, string vrpDeviceId, int vrpNumOfRecords)
        {
            List<ClE_ScenarioState> rL_records = new List<ClE_ScenarioState>();

            using (SqlCommand cmd = new SqlCommand("sp_mob_SaleChanceScenarioStateList"))
            {
                cmd.CommandType = CommandType.StoredProcedure;
                cmd.Connection = vrpConnection;

                SqlParameter p = new SqlParameter("@device_id", SqlDbType.VarChar);
                p.Value = vrpDeviceId;

                SqlParameter p2 = new SqlParameter("@numberofrecords", SqlDbType.Int);
                p2.Value = vrpNumOfRecords;

                cmd.Parameters.Add(p);
                cmd.Parameters.Add(p2);

                using (SqlDataReader lrDataReader = cmd.ExecuteReader())
                {
                    while (lrDataReader.Read())
                    {
                        ClE_ScenarioState lrObj = new ClE_ScenarioState();

                        if (lrDataReader["trd_Id"] != DBNull.Value)
                        {
                            lrObj.Id = Convert.ToInt32(lrDataReader["trd_Id"]);
                        }
                        if (lrDataReader["trd_Nazwa"] != DBNull.Value)
                        {
                            lrObj.Name = Convert.ToString(lrDataReader["trd_Nazwa"]);
                        }
                        if (lrDataReader["trd_Scenariusz"] != DBNull.Value)
                        {
                            lrObj.ScenarioId = Convert.ToInt32(lrDataReader["trd_Scenariusz"]);
                        }
                        if (lrDataReader["trd_Kolejnosc"] != DBNull.Value)
                        {
                            lrObj.Order = Convert.ToInt32(lrDataReader["trd_Kolejnosc"]);
                        }
                        if (lrDataReader["trd_ProcentSukcesu"] != DBNull.Value)
                        {
                            lrObj.Percentage = Convert.ToInt32(lrDataReader["trd_ProcentSukcesu"]);
                        }
                        // The two flag columns are converted with Convert.ToInt16. A stored value
                        // outside the Int16 range throws OverflowException and aborts the whole
                        // list.
                        if (lrDataReader["trd_Zamowienie"] != DBNull.Value)
                        {
                            lrObj.CreateOrderDocument = Convert.ToInt16(lrDataReader["trd_Zamowienie"]);
                        }
                        if (lrDataReader["trd_Koncowy"] != DBNull.Value)
                        {
                            lrObj.End = Convert.ToInt16(lrDataReader["trd_Koncowy"]);
                        }

                        // Setting SyncType to 1 makes ConvertToJSON write the trd_id key for these
                        // rows.
                        lrObj.SyncType = 1;

                        rL_records.Add(lrObj);
                    }
                }
            }

            return ConvertToJSON(rL_records);
        }

        /// <summary>
        /// Maps the failure procedure's rows into ClE_Failiure objects with id and name. Null
        /// columns are handled the same way as in the scenario list.
        /// </summary>
        public static string SaleChanceFailiureList(SqlConnection vrpConnection, string vrpDeviceId, int vrpNumOfRecords)
        {
            List<ClE_Failiure> rL_records = new List<ClE_Failiure>();

            using (SqlCommand cmd = new SqlCommand("sp_mob_SaleChanceFailiureList"))
            {
                cmd.CommandType = CommandType.StoredProcedure;
                cmd.Connection = vrpConnection;

                SqlParameter p = new SqlParameter("@device_id", SqlDbType.VarChar);
                p.Value = vrpDeviceId;

                SqlParameter p2 = new SqlParameter("@numberofrecords", SqlDbType.Int);
                p2.Value = vrpNumOfRecords;

                cmd.Parameters.Add(p);
                cmd.Parameters.Add(p2);

                using (SqlDataReader lrDataReader = cmd.ExecuteReader())
                {
                    while (lrDataReader.Read())
                    {
                        ClE_Failiure lrObj = new ClE_Failiure();

                        if (lrDataReader["trn_Id"] != DBNull.Value)
                        {
                            lrObj.Id = Convert.ToInt32(lrDataReader["trn_Id"]);
                        }
                        if (lrDataReader["trn_Nazwa"] != DBNull.Value)
                        {
                            lrObj.Name = Convert.ToString(lrDataReader["trn_Nazwa"]);
                        }

                        // SyncType 1 selects the trn_id key in the failure ConvertToJSON.
                        lrObj.SyncType = 1;

                        rL_records.Add(lrObj);
                    }
                }
            }

            return ConvertToJSON(rL_records);
        }

        #endregion

        #region OK END

        /// <summary>
        /// Passes the packet size, device id and key column trc_Id to the base-class ProcedureOK.
        /// The two trailing nulls are the same in every OK and END call in this class.
        /// </summary>
        public static void ScenarioListOK(SqlConnection vrpConnection, int vrpPacketSize, string vrpDeviceId)
        {
            ClM_Object.ProcedureOK(vrpConnection, vrpPacketSize, vrpDeviceId, "trc_Id", null, null);
        }

        /// <summary>
        /// Called by SaleChanceScenarioCountGet when its count is zero. It hands the trc_Id key
        /// column to ProcedureEND.
        /// </summary>
        public static void ScenarioListEND(SqlConnection vrpConnection, string vrpDeviceId)
        {
            ClM_Object.ProcedureEND(vrpConnection, vrpDeviceId, "trc_Id", null, null);
        }

        /// <summary>
        /// Passes the trd_Id key column to ProcedureOK for scenario states.
        /// </summary>
        public static void ScenarioStateListOK(SqlConnection vrpConnection, int vrpPacketSize, string vrpDeviceId)
        {
            ClM_Object.ProcedureOK(vrpConnection, vrpPacketSize, vrpDeviceId, "trd_Id", null, null);
        }

        /// <summary>
        /// Called by SaleChanceScenarioStateCountGet when its count is zero.
        /// </summary>
        public static void ScenarioStateListEND(SqlConnection vrpConnection, string vrpDeviceId)
        {
            ClM_Object.ProcedureEND(vrpConnection, vrpDeviceId, "trd_Id", null, null);
        }

        /// <summary>
        /// Passes the trn_Id key column to ProcedureOK for failure entries.
        /// </summary>
        public static void FailiureListOK(SqlConnection vrpConnection, int vrpPacketSize, string vrpDeviceId)
        {
            ClM_Object.ProcedureOK(vrpConnection, vrpPacketSize, vrpDeviceId, "trn_Id", null, null);
        }

        /// <summary>
        /// Called by SaleChanceFailiureCountGet when its count is zero.
        /// </summary>
        public static void FailiureListEND(SqlConnection vrpConnection, string vrpDeviceId)
        {
            ClM_Object.ProcedureEND(vrpConnection, vrpDeviceId, "trn_Id", null, null);
        }

        #endregion

        #region convert to JSON

        /// <summary>
        /// Turns each scenario into a Hashtable row and encodes the whole ArrayList with
        /// JSON.JsonEncode. SyncType 0 writes the id under "id", and any other value writes it
        /// under "trc_id". For example, Id 7, Name "A" and SyncType 1 give the keys trc_id 7,
        /// syncType 1 and trc_nazwa "A".
        /// </summary>
        private static string ConvertToJSON(List<ClE_Scenario> vrpScenarios)
        {
            var scenarios = new ArrayList();

            foreach (var r in vrpScenarios)
            {
                var row = new System.Collections.Hashtable();
                if (r.SyncType == 0)
                {
                    row.Add("id", r.Id);
                    row.Add("syncType", 0);
                }
                else
                {
                    row.Add("trc_id", r.Id);
                    // The syncType value is written as a literal 1, so a SyncType other than 0 or
                    // 1 is still reported as 1.
                    row.Add("syncType", 1);
                }
                // The name key is written whichever branch ran, so every row has exactly three
                // keys.
                row.Add("trc_nazwa", r.Name);
                scenarios.Add(row);
            }

            return JSON.JSON.JsonEncode(scenarios);
        }

        /// <summary>
        /// Uses the same id-key choice as the scenario conversion, with trd_id for SyncType other
        /// than 0. Every row also carries all six remaining state fields, including defaults left
        /// by null columns.
        /// </summary>
        private static string ConvertToJSON(List<ClE_ScenarioState> vrpScenarioStates)
        {
            var scenarioStates = new ArrayList();

            foreach (var r in vrpScenarioStates)
            {
                var row = new System.Collections.Hashtable();
                if (r.SyncType == 0)
                {
                    row.Add("id", r.Id);
                    row.Add("syncType", 0);
                }
                else
                {
                    row.Add("trd_id", r.Id);
                    row.Add("syncType", 1);
                }
                row.Add("trd_nazwa", r.Name);
                row.Add("trd_scenariusz", r.ScenarioId);
                row.Add("trd_kolejnosc", r.Order);
                row.Add("trd_procentSukcesu", r.Percentage);
                row.Add("trd_zamowienie", r.CreateOrderDocument);
                row.Add("trd_koncowy", r.End);
                scenarioStates.Add(row);
            }

            return JSON.JSON.JsonEncode(scenarioStates);
        }

        /// <summary>
        /// Builds rows with id or trn_id, then syncType and trn_nazwa, following the same SyncType
        /// rule, and encodes them as one JSON array.
        /// </summary>
        private static string ConvertToJSON(List<ClE_Failiure> vrpFailiures)
        {
            var failiures = new ArrayList();

            foreach (var r in vrpFailiures)
            {
                var row = new System.Collections.Hashtable();
                if (r.SyncType == 0)
                {
                    row.Add("id", r.Id);
                    row.Add("syncType", 0);
                }
                else
                {
                    row.Add("trn_id", r.Id);
                    row.Add("syncType", 1);
                }
                row.Add("trn_nazwa", r.Name);
                failiures.Add(row);
            }

            return JSON.JSON.JsonEncode(failiures);
        }

        #endregion
    }
}
