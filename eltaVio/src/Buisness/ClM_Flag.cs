/*
 * Reads flag definitions and flag values through SQL Server stored procedures into ClE_Flag and
 * ClE_FlagValue lists, then encodes them as JSON for a device. The full-list methods set every
 * item's SyncType to 1. The changes method copies SyncType from the db_operationtype column. The
 * two ConvertToJSON overloads turn these lists into arrays of key/value objects, and the flag
 * overload switches its id key on SyncType. The caller supplies an open connection, and SQL or
 * conversion errors propagate unchanged.
 */
using System;
using System.Data;
using System.Collections;
using System.Collections.Generic;

using System.Data.SqlClient;

using MobileBase.Buisness;
using MobileBase.Utilities;

using eltaVio.Entity;

namespace eltaVio.Buisness
{
    /**
     * @class ClM_Flag
     * @brief Class responsible for maintaining Flaga in database
     */
    class ClM_Flag : ClM_Object
    {
        /// <summary>
        /// Function for getting all flags except these which were set as a deleted.
        /// </summary>
        /// <param name="vrpConnection">Connection to the database</param>
        /// <param name="vrpNumberOfRecords">Max number of records for sending</param>
        /// <param name="vrpDeviceId">Device ID</param>
        /// <returns></returns>
        internal static List<ClE_Flag> FlagsList(
            SqlConnection vrpConnection,
            int vrpNumberOfRecords,
            string vrpDeviceId
        )
        {
            // The list is created before the command runs, so a procedure that returns no rows
            // yields an empty list, not null.
            List<ClE_Flag> vlFlagsList = new List<ClE_Flag>();

            SqlCommand vlSqlCommand = new SqlCommand("sp_mob_FlagsList");
            vlSqlCommand.CommandType = CommandType.StoredProcedure;
            vlSqlCommand.Connection = vrpConnection;

            using (vlSqlCommand)
            {
                ClE_Flag vlFlag = null;

                SqlParameter vlNumberOfRecordsParam = new SqlParameter("@numberofrecords", SqlDbType.Int);
                // Direction is not set, so SqlParameter uses its default,
                // ParameterDirection.Input, the same as the explicit settings in
                // FlagValuesChangesList.
                vlNumberOfRecordsParam.Value = vrpNumberOfRecords;

                SqlParameter vlDeviceId = new SqlParameter("@device_id", SqlDbType.VarChar);
                vlDeviceId.Value = vrpDeviceId;


                // The parameters are bound by name for a stored procedure, so adding the device id
                // first is not required.
                vlSqlCommand.Parameters.Add(vlDeviceId);
                vlSqlCommand.Parameters.Add(vlNumberOfRecordsParam);

                // Both the reader and the command are disposed by their using blocks even if a row
                // conversion throws.
                using (SqlDataReader readerFlag = vlSqlCommand.ExecuteReader())
                {
                    while (readerFlag.Read())
                    {
                        vlFlag = new ClE_Flag();

                        // Each column is checked against DBNull before conversion, because
                        // Convert.ToInt32 throws InvalidCastException on DBNull.Value; a NULL
                        // column keeps the entity default.
                        if (readerFlag["flg_Id"] != DBNull.Value)
                        {
                            vlFlag.Id = Convert.ToInt32(readerFlag["flg_Id"]);
                        }
                        if (readerFlag["flg_Numer"] != DBNull.Value)
                        {
                            vlFlag.Number = Convert.ToInt32(readerFlag["flg_Numer"]);
                        }
                        if (readerFlag["flg_Text"] != DBNull.Value)
                        {
                            vlFlag.Text = Convert.ToString(readerFlag["flg_Text"]);
                        }
                        if (readerFlag["flg_IdGrupy"] != DBNull.Value)
                        {
                            // flg_IdGrupy is stored as ObjectType and leaves ConvertToJSON as
                            // flg_type.
                            vlFlag.ObjectType = Convert.ToInt32(readerFlag["flg_IdGrupy"]);
                        }

                        // Fixed at 1 for every row of this full list, so ConvertToJSON always
                        // writes flg_id for these flags; the "id" branch there is reached only by
                        // flags with SyncType 0 built elsewhere.
                        vlFlag.SyncType = 1;

                        vlFlagsList.Add(vlFlag);
                    }

                    readerFlag.Close();
                }

                return vlFlagsList;
            }
        }

        /// <summary>
        /// Function for getting all flag values
        /// </summary>
        /// <param name="vrpConnection">Connection to the database</param>
        /// <param name="vrpNumberOfRecords">Max number of records for sending</param>
        /// <param name="vrpDeviceId">Device ID</param>
        /// <returns></returns>
        internal static List<ClE_FlagValue> FlagValuesList(
            SqlConnection vrpConnection,
            int vrpNumberOfRecords,
            string vrpDeviceId
        )
        {
            // Same pattern as FlagsList, but for ClE_FlagValue rows from sp_mob_FlagValuesList.
            List<ClE_FlagValue> vlFlagValuesList = new List<ClE_FlagValue>();

            SqlCommand vlSqlCommand = new SqlCommand("sp_mob_FlagValuesList");
            vlSqlCommand.CommandType = CommandType.StoredProcedure;
            vlSqlCommand.Connection = vrpConnection;

            using (vlSqlCommand)
            {
                ClE_FlagValue vlFlagValue = null;

                SqlParameter vlNumberOfRecordsParam = new SqlParameter("@numberofrecords", SqlDbType.Int);
                vlNumberOfRecordsParam.Value = vrpNumberOfRecords;

                SqlParameter vlDeviceId = new SqlParameter("@device_id", SqlDbType.VarChar);
                vlDeviceId.Value = vrpDeviceId;

                vlSqlCommand.Parameters.Add(vlDeviceId);
                vlSqlCommand.Parameters.Add(vlNumberOfRecordsParam);

                using (SqlDataReader readerFlagValue = vlSqlCommand.ExecuteReader())
                {
                    while (readerFlagValue.Read())
                    {
                        vlFlagValue = new ClE_FlagValue();

                        // flw_IdGrupy becomes GroupId, which ConvertToJSON writes under
                        // flv_typeId.
                        if (readerFlagValue["flw_IdGrupy"] != DBNull.Value)
                        {
                            vlFlagValue.GroupId = Convert.ToInt32(readerFlagValue["flw_IdGrupy"]);
                        }
                        if (readerFlagValue["flw_IdObiektu"] != DBNull.Value)
                        {
                            vlFlagValue.ObjectId = Convert.ToInt32(readerFlagValue["flw_IdObiektu"]);
                        }
                        if (readerFlagValue["flw_IdFlagi"] != DBNull.Value)
                        {
                            vlFlagValue.FlagId = Convert.ToInt32(readerFlagValue["flw_IdFlagi"]);
                        }
                        if (readerFlagValue["flw_Komentarz"] != DBNull.Value)
                        {
                            vlFlagValue.Text = Convert.ToString(readerFlagValue["flw_Komentarz"]);
                        }

                        // Every value from this full list is marked 1, unlike
                        // FlagValuesChangesList, which reads the value per row.
                        vlFlagValue.SyncType = 1;

                        vlFlagValuesList.Add(vlFlagValue);
                    }

                    readerFlagValue.Close();
                }

                return vlFlagValuesList;
            }
        }

        /// <summary>
        /// Function for getting flag values changed since the given timestamp
        /// </summary>
        /// <param name="vrpConnection">Connection to the database</param>
        /// <param name="vrpNumberOfRecords">Max number of records for sending</param>
        /// <param name="vrpPacketNumber">Packet number of data which are sended</param>
        /// <param name="vrpTimestamp">Timestamp of last sending, to get all new or edited rows</param>
        /// <param name="vrpDeviceId">Device ID</param>
        /// <returns></returns>
        internal static List<ClE_FlagValue> FlagValuesChangesList(
            SqlConnection vrpConnection,
            int vrpNumberOfRecords,
            int vrpPacketNumber,
            long vrpTimestamp,
            string vrpDeviceId
        )
        {
            // Adds @packetnumber and a BigInt @timestamp to the call. Which rows are returned is
            // decided by sp_mob_FlagValuesChangesList.
            List<ClE_FlagValue> vlFlagValuesList = new List<ClE_FlagValue>();

            SqlCommand vlSqlCommand = new SqlCommand("sp_mob_FlagValuesChangesList");
            vlSqlCommand.CommandType = CommandType.StoredProcedure;
            vlSqlCommand.Connection = vrpConnection;

            using (vlSqlCommand)
            {
                ClE_FlagValue vlFlagValue = null;

                SqlParameter vlNumberOfRecordsParam = new SqlParameter("@numberofrecords", SqlDbType.Int);
                vlNumberOfRecordsParam.Direction = ParameterDirection.Input;
                vlNumberOfRecordsParam.Value = vrpNumberOfRecords;

                SqlParameter vlDeviceId = new SqlParameter("@device_id", SqlDbType.VarChar);
                vlDeviceId.Direction = ParameterDirection.Input;
                vlDeviceId.Value = vrpDeviceId;

                SqlParameter vlPacketNumberParam = new SqlParameter("@packetnumber", SqlDbType.Int);
                vlPacketNumberParam.Direction = ParameterDirection.Input;
                vlPacketNumberParam.Value = vrpPacketNumber;

                SqlParameter vlTimestampParam = new SqlParameter("@timestamp", SqlDbType.BigInt);
                vlTimestampParam.Direction = ParameterDirection.Input;
                vlTimestampParam.Value = vrpTimestamp;

                // This Add order differs from the other methods, which is harmless because the
                // parameters are matched by name.
                vlSqlCommand.Parameters.Add(vlNumberOfRecordsParam);
                vlSqlCommand.Parameters.Add(vlDeviceId);
                vlSqlCommand.Parameters.Add(vlPacketNumberParam);
                vlSqlCommand.Parameters.Add(vlTimestampParam);

                using (SqlDataReader readerFlagValue = vlSqlCommand.ExecuteReader())
                {
                    while (readerFlagValue.Read())
                    {
                        vlFlagValue = new ClE_FlagValue();

                        if (readerFlagValue["flw_IdGrupy"] != DBNull.Value)
                        {
                            vlFlagValue.GroupId = Convert.ToInt32(readerFlagValue["flw_IdGrupy"]);
                        }
                        if (readerFlagValue["flw_IdObiektu"] != DBNull.Value)
                        {
                            vlFlagValue.ObjectId = Convert.ToInt32(readerFlagValue["flw_IdObiektu"]);
                        }
                        if (readerFlagValue["flw_IdFlagi"] != DBNull.Value)
                        {
                            vlFlagValue.FlagId = Convert.ToInt32(readerFlagValue["flw_IdFlagi"]);
                        }
                        if (readerFlagValue["flw_Komentarz"] != DBNull.Value)
                        {
                            vlFlagValue.Text = Convert.ToString(readerFlagValue["flw_Komentarz"]);
                        }
                        // SyncType is taken per row from db_operationtype. If that column is NULL,
                        // SyncType keeps the entity default, and a value outside the short range
                        // throws OverflowException.
                        if (readerFlagValue["db_operationtype"] != DBNull.Value)
                        {
                            vlFlagValue.SyncType = Convert.ToInt16(readerFlagValue["db_operationtype"]);
                        }

                        vlFlagValuesList.Add(vlFlagValue);
                    }

                    readerFlagValue.Close();
                }

                return vlFlagValuesList;
            }
        }

        /// <summary>
        /// Function for converting flag values to JSON
        /// </summary>
        /// <param name="vrpObjectsList">List of flag values</param>
        /// <returns></returns>
        internal static String ConvertToJSON( List<ClE_FlagValue> vrpObjectsList )
        {
            // Collects one Hashtable per flag value, in list order, for a single JsonEncode call.
            ArrayList arako = new ArrayList();

            foreach ( ClE_FlagValue vlObject in vrpObjectsList )
            {
                Hashtable htObject = new Hashtable();

                htObject.Add( "flv_typeId", vlObject.GroupId );
                htObject.Add( "flv_object_id", vlObject.ObjectId );
                htObject.Add( "flv_flg_id", vlObject.FlagId );
                htObject.Add( "flv_comment", vlObject.Text );
                // SyncType is passed through unchanged, and unlike the flag overload there is no
                // id key to switch, so all five keys are always present.
                htObject.Add( "syncType", vlObject.SyncType );

                arako.Add( htObject );
            }

            return JSON.JSON.JsonEncode( arako );
        }

        /// <summary>
        /// Function for converting flags to JSON
        /// </summary>
        /// <param name="vrpObjectsList">List of flags</param>
        /// <returns></returns>
        internal static String ConvertToJSON( List<ClE_Flag> vrpObjectsList )
        {
            // Collects one Hashtable per flag, in list order, for a single JsonEncode call.
            ArrayList arako = new ArrayList();

            foreach ( ClE_Flag vlObject in vrpObjectsList )
            {
                Hashtable htObject = new Hashtable();

                // Only SyncType 0 uses the key "id"; any other value, for example 1 or 2, uses
                // "flg_id". This is the same convention as the settlement document JSON.
                if ( vlObject.SyncType == 0 )
                {
                    htObject.Add( "id", vlObject.Id );
                }
                else
                {
                    htObject.Add( "flg_id", vlObject.Id );
                }
                
                // The number, name, type and syncType keys are written for every flag whichever id
                // key was chosen.
                htObject.Add( "flg_number", vlObject.Number );
                htObject.Add( "flg_name", vlObject.Text );
                htObject.Add( "flg_type", vlObject.ObjectType );
                htObject.Add( "syncType", vlObject.SyncType );

                arako.Add( htObject );
            }

            return JSON.JSON.JsonEncode( arako );
        }
    }
}
