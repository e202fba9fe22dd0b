/*
 * Reads calendar entries for a mobile device through two stored procedures and encodes them as
 * JSON: a full list capped by a record count, and a paged list of changes since a timestamp. Both
 * readers bind their parameters and pass the command to ReadCalendars, which executes it inside
 * the caller's using block, so the command is disposed only after the list is built. The change
 * flag given to ReadCalendars should match the one later given to ConvertToJSON, because only
 * change lists fill SyncType. The caller supplies the connection, and it must already be open,
 * since nothing here opens or closes it.
 */
using System.Collections;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Data;
using System;
using MobileBase.Buisness;
using MobileBase.Utilities;

namespace eltaVio.Buisness
{
    /// <summary>
    /// Holds only static members and no fields, so calls share no state; each call works with its
    /// own command and reader on the caller's connection.
    /// </summary>
    class ClM_Calendar:ClM_Object
    {
        /// <summary>
        /// Reads calendar entries for the device, capped by the record count. Columns that are NULL
        /// keep the entity defaults, except Status.
        /// </summary>
        internal static List<Entity.ClE_Calendar> sp_mob_CalendarList(SqlConnection vrpConnection, string vrpDeviceId, int vrpNumOfRecords)
        {
            // The catch only rethrows with throw;, which keeps the original stack trace, so
            // SqlException or conversion errors reach the caller unchanged.
            try
            {
                SqlCommand vrlCommand = new SqlCommand("sp_mob_CalendarList");
                vrlCommand.CommandType = CommandType.StoredProcedure;
                vrlCommand.Connection = vrpConnection;
                using (vrlCommand)
                {
                    // @device_id is declared VarChar without a size, so SqlClient takes the size
                    // from the string value it is given.
                    SqlParameter vrlDeviceId = new SqlParameter("@device_id", SqlDbType.VarChar);
                    vrlDeviceId.Direction = ParameterDirection.Input;
                    vrlDeviceId.Value = vrpDeviceId;
                    SqlParameter vrlNumberOfRecords = new SqlParameter("@numberofrecords", SqlDbType.Int);
                    vrlNumberOfRecords.Direction = ParameterDirection.Input;
                    vrlNumberOfRecords.Value = vrpNumOfRecords;
                    vrlCommand.Parameters.Add(vrlDeviceId);
                    vrlCommand.Parameters.Add(vrlNumberOfRecords);
                    // Passing false means ReadCalendars never reads db_operationtype, so SyncType
                    // on every returned entity stays at its default and this procedure's result
                    // set need not contain that column.
                    return ReadCalendars(vrlCommand, false);
                }
            }
            catch
            {

                throw;
            }
        }
        /// <summary>
        /// Reads calendar entries changed since vrpTimestamp, one packet at a time. It maps columns
        /// like sp_mob_CalendarList and takes SyncType from db_operationtype (0 deletion, 1 upsert).
        /// </summary>
        internal static List<Entity.ClE_Calendar> sp_mob_CalendarChangesList(SqlConnection vrpConnection, string vrpDeviceId, int vrpNumOfRecords, int vrpPacketNumber, long vrpTimestamp)
        {
            try
            {
                SqlCommand vrlCommand = new SqlCommand("sp_mob_CalendarChangesList");
                vrlCommand.CommandType = CommandType.StoredProcedure;
                vrlCommand.Connection = vrpConnection;
                using (vrlCommand)
                {
                    SqlParameter vrlDeviceId = new SqlParameter("@device_id", SqlDbType.VarChar);
                    vrlDeviceId.Direction = ParameterDirection.Input;
                    vrlDeviceId.Value = vrpDeviceId;
                    SqlParameter vrlNumberOfRecords = new SqlParameter("@numberofrecords", SqlDbType.Int);
                    vrlNumberOfRecords.Direction = ParameterDirection.Input;
                    vrlNumberOfRecords.Value = vrpNumOfRecords;
                    // Packet number and timestamp pick the slice of changes that the procedure
                    // returns; the timestamp is a long sent as BigInt, so its full 64-bit value
                    // reaches the server.
                    SqlParameter vrlPacketNumber = new SqlParameter("@packetnumber", SqlDbType.Int);
                    vrlPacketNumber.Direction = ParameterDirection.Input;
                    vrlPacketNumber.Value = vrpPacketNumber;
                    SqlParameter vrlTimestamp = new SqlParameter("@timestamp", SqlDbType.BigInt);
                    vrlTimestamp.Direction = ParameterDirection.Input;
                    vrlTimestamp.Value = vrpTimestamp;
                    vrlCommand.Parameters.Add(vrlDeviceId);
                    vrlCommand.Parameters.Add(vrlNumberOfRecords);
                    vrlCommand.Parameters.Add(vrlPacketNumber);
                    vrlCommand.Parameters.Add(vrlTimestamp);
                    // Passing true makes ReadCalendars read db_operationtype by name, so this
                    // procedure's result set must include that column as well as every zd_ column.
                    return ReadCalendars(vrlCommand, true);
                }
            }
            catch
            {

                throw;
            }
        }
        /// <summary>
        /// Maps the rows of a calendar list procedure to entities. Columns that are NULL keep the
        /// entity defaults, except Status; a change list (vrpChanges) also takes SyncType from
        /// db_operationtype (0 deletion, 1 upsert).
        /// </summary>
        private static List<Entity.ClE_Calendar> ReadCalendars(SqlCommand vrlCommand, bool vrpChanges)
        {
            // An empty result set returns an empty list, not null, so ConvertToJSON can always
            // iterate it.
            List<Entity.ClE_Calendar> vrlCalendarList = new List<Entity.ClE_Calendar>();
            // One new entity is created per row, so list items never share an instance.
            Entity.ClE_Calendar vrlCalendar = null ;
            // Columns are read by name, so a list procedure that does not return one of the zd_
            // columns throws IndexOutOfRangeException on the first row, and no partial list is
            // returned.
            using (SqlDataReader vrlReader = vrlCommand.ExecuteReader())
            {
                while (vrlReader.Read())
                {
                    vrlCalendar = new Entity.ClE_Calendar();
                    // Each column is compared with DBNull before conversion, because
                    // Convert.ToInt32 and similar calls throw InvalidCastException when given
                    // DBNull.Value.
                    if (vrlReader["zd_Id"] != System.DBNull.Value)
                    {
                        vrlCalendar.Id = Convert.ToInt32(vrlReader["zd_Id"]);
                    }
                    if (vrlReader["zd_Poczatek"] != System.DBNull.Value)
                    {
                        vrlCalendar.Begin = Convert.ToDateTime(vrlReader["zd_Poczatek"]);
                    }
                    if (vrlReader["zd_Koniec"] != System.DBNull.Value)
                    {
                        vrlCalendar.End = Convert.ToDateTime(vrlReader["zd_Koniec"]);
                    }
                    if (vrlReader["zd_Uwagi"] != System.DBNull.Value)
                    {
                        vrlCalendar.Comment = Convert.ToString(vrlReader["zd_Uwagi"]);
                    }
                    if (vrlReader["zd_Lokalizacja"] != System.DBNull.Value)
                    {
                        vrlCalendar.Localisation = Convert.ToString(vrlReader["zd_Lokalizacja"]);
                    }
                    if (vrlReader["zd_Status"] != System.DBNull.Value)
                    {
                        vrlCalendar.Status = Convert.ToInt32(vrlReader["zd_Status"]);
                    }
                    else
                    {
                        // A NULL status is stored as -1, which sets it apart from a real
                        // status 0 on the device.
                        vrlCalendar.Status = -1;
                    }
                    if (vrlReader["zd_Temat"] != System.DBNull.Value)
                    {
                        vrlCalendar.Topic = Convert.ToString(vrlReader["zd_Temat"]);
                    }
                    if (vrlReader["zd_Interwal"] != System.DBNull.Value)
                    {
                        vrlCalendar.Interval = Convert.ToInt32(vrlReader["zd_Interwal"]);
                    }
                    if (vrlReader["zd_CoIle"] != System.DBNull.Value)
                    {
                        vrlCalendar.HowOften = Convert.ToInt32(vrlReader["zd_CoIle"]);
                    }
                    if (vrlReader["zd_Robocze"] != System.DBNull.Value)
                    {
                        // Convert.ToBoolean accepts a bit column, which arrives as bool, or a
                        // number, where any nonzero value becomes true.
                        vrlCalendar.Workdays = Convert.ToBoolean(vrlReader["zd_Robocze"]);
                    }
                    if (vrlReader["zd_DniTygodnia"] != System.DBNull.Value)
                    {
                        vrlCalendar.Weekdays = Convert.ToInt32(vrlReader["zd_DniTygodnia"]);
                    }
                    if (vrlReader["zd_DzienMiesiaca"] != System.DBNull.Value)
                    {
                        vrlCalendar.MontDay = Convert.ToInt32(vrlReader["zd_DzienMiesiaca"]);
                    }
                    if (vrlReader["zd_DefinicjaZlozona"] != System.DBNull.Value)
                    {
                        vrlCalendar.CombinedDefinition = Convert.ToBoolean(vrlReader["zd_DefinicjaZlozona"]);
                    }
                    if (vrlReader["zd_DzienPorzadek"] != System.DBNull.Value)
                    {
                        vrlCalendar.DayOrder = Convert.ToInt32(vrlReader["zd_DzienPorzadek"]);
                    }
                    if (vrlReader["zd_DzienRodzaj"] != System.DBNull.Value)
                    {
                        vrlCalendar.DayType = Convert.ToInt32(vrlReader["zd_DzienRodzaj"]);
                    }
                    if (vrlReader["zd_Miesiac"] != System.DBNull.Value)
                    {
                        vrlCalendar.Month = Convert.ToInt32(vrlReader["zd_Miesiac"]);
                    }
                    if (vrlReader["zd_RodzajPowtorzen"] != System.DBNull.Value)
                    {
                        vrlCalendar.RepetitionType = Convert.ToInt32(vrlReader["zd_RodzajPowtorzen"]);
                    }
                    if (vrlReader["zd_IlePowtorzen"] != System.DBNull.Value)
                    {
                        vrlCalendar.HowManyRepetitions = Convert.ToInt32(vrlReader["zd_IlePowtorzen"]);
                    }
                    if (vrlReader["zd_KoniecPowtorzen"] != System.DBNull.Value)
                    {
                        vrlCalendar.EndRepetition = Convert.ToDateTime(vrlReader["zd_KoniecPowtorzen"]);
                    }
                    // The && short-circuits, so a full list never touches db_operationtype.
                    // Example: a change row with db_operationtype 0 gets SyncType 0, and
                    // ConvertToJSON later writes its key under "id".
                    if (vrpChanges && vrlReader["db_operationtype"] != System.DBNull.Value)
                    {
                        vrlCalendar.SyncType = Convert.ToInt16(vrlReader["db_operationtype"]);
                    }
                    vrlCalendarList.Add(vrlCalendar);
                }
                vrlReader.Close();
            }
            return vrlCalendarList;
        }
        /// <summary>
        /// Each calendar entry becomes one JSON object with a fixed key set. Dates go through
        /// ConvertDateTimeToLong, so unset dates (NULL columns) are converted from the entity's
        /// default value rather than omitted.
        /// A change list (vrpChanges) also carries syncType, and a deletion (SyncType 0) has its id
        /// under "id" instead of "ts_id".
        /// </summary>
        internal static string ConvertToJSON(List<Entity.ClE_Calendar> vrpObjectList, bool vrpChanges = false)
        {
            try
            {
                ArrayList vrlTableList = new ArrayList();
                // Each object receives a fixed set of distinct keys, so no Add here meets a
                // duplicate; adding any of these keys a second time would throw ArgumentException
                // and abort the encoding.
                foreach (Entity.ClE_Calendar vrlObject in vrpObjectList)
                {
                    Hashtable vrlSingleTable = new Hashtable();
                    // The vrpChanges test is needed because a full-list read never sets SyncType.
                    // Example: with vrpChanges true and SyncType 0, Id 42 is written as "id": 42;
                    // with vrpChanges false the key is "ts_id" whatever SyncType holds.
                    vrlSingleTable.Add(vrpChanges && vrlObject.SyncType == 0 ? "id" : "ts_id", vrlObject.Id);
                    // Only change lists carry syncType, so objects from a full list have one key
                    // fewer than objects from a change list.
                    if (vrpChanges)
                    {
                        vrlSingleTable.Add("syncType", vrlObject.SyncType);
                    }
                    vrlSingleTable.Add("ts_start", Cl_Converter.ConvertDateTimeToLong(vrlObject.Begin));
                    vrlSingleTable.Add("ts_end", Cl_Converter.ConvertDateTimeToLong(vrlObject.End));
                    vrlSingleTable.Add("ts_desc", vrlObject.Comment);
                    vrlSingleTable.Add("ts_localization", vrlObject.Localisation);
                    // Status is written as read, so the -1 that ReadCalendars stores for a NULL
                    // status reaches the device unchanged.
                    vrlSingleTable.Add("ts_status", vrlObject.Status);
                    vrlSingleTable.Add("ts_title", vrlObject.Topic);
                    vrlSingleTable.Add("ts_int", vrlObject.Interval);
                    vrlSingleTable.Add("ts_asfaras", vrlObject.HowOften);
                    // Workdays and CombinedDefinition are added as bool values, not as 0 or 1, so
                    // they reach the encoder as booleans.
                    vrlSingleTable.Add("ts_worked", vrlObject.Workdays);
                    vrlSingleTable.Add("ts_weekdays", vrlObject.Weekdays);
                    vrlSingleTable.Add("ts_monthday", vrlObject.MontDay);
                    vrlSingleTable.Add("ts_compldef", vrlObject.CombinedDefinition);
                    vrlSingleTable.Add("ts_dayorder", vrlObject.DayOrder);
                    vrlSingleTable.Add("ts_daytype", vrlObject.DayType);
                    vrlSingleTable.Add("ts_month", vrlObject.Month);
                    vrlSingleTable.Add("ts_recctype", vrlObject.RepetitionType);
                    vrlSingleTable.Add("ts_recccount", vrlObject.HowManyRepetitions);
                    // EndRepetition goes through the same date conversion as start and end, so an
                    // entry with no repetition end still carries a number built from the entity's
                    // default date.
                    vrlSingleTable.Add("ts_reccend",Cl_Converter.ConvertDateTimeToLong( vrlObject.EndRepetition));
                    vrlTableList.Add(vrlSingleTable);
                }
                // Objects appear in the JSON array in list order, but Hashtable does not guarantee
                // that its keys come out in the order they were added.
                return JSON.JSON.JsonEncode(vrlTableList);
            }
            catch
            {
                throw;
            }
        }
    }
}
