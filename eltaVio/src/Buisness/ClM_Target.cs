/*
 * Fetches targets for one device from SQL Server stored procedures and turns them into JSON.
 * TargetCount asks a procedure for a single count. It passes a resume flag that depends on how
 * many records the caller already holds. TargetsList works in two passes on the caller's open
 * connection. It first collects target ids and closes that reader, then runs a value procedure
 * once per id. It hands the resulting entities to ConvertToJSON, which flattens each one into a
 * keyed Hashtable before encoding.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using eltaVio.Entity;
using System.Data;
using System.Data.SqlClient;
using MobileBase.Utilities;

namespace eltaVio.Buisness
{
    internal class ClM_Target : MobileBase.Buisness.ClM_Object
    {

        /// <summary>
        /// Returns the count the procedure reports for the device. The caller must pass a
        /// connection that is already open; this method neither opens nor closes it.
        /// </summary>
        internal static int TargetCount(SqlConnection vrpConnection, string vrpDeviceId, int vrpExistingCount)
        {
            using (SqlCommand command = new SqlCommand("sp_mob_TargetsCount"))
            {
                command.CommandType = CommandType.StoredProcedure;
                command.Connection = vrpConnection;

                SqlParameter parameter = new SqlParameter("@device_id", SqlDbType.VarChar);
                parameter.Direction = ParameterDirection.Input;
                parameter.Value = vrpDeviceId;
                command.Parameters.Add(parameter);

                SqlParameter resume = new SqlParameter("@resume", SqlDbType.Bit);
                resume.Direction = ParameterDirection.Input;
                // The resume bit is 1 when the caller already holds records (a count of 3 gives 1)
                // and 0 when it holds none. A negative count matches neither test, so the
                // parameter's Value is left unset.
                if (vrpExistingCount > 0) 
                { 
                    resume.Value = 1; 
                }
                if (vrpExistingCount == 0)
                {
                    resume.Value = 0;
                }
                command.Parameters.Add(resume);

                try
                {
                    // ExecuteScalar reads the first column of the first row. A NULL there becomes
                    // 0 through the DBNull test. No rows at all yields null, which Convert.ToInt32
                    // also turns into 0.
                    object result = command.ExecuteScalar();
                    return result == DBNull.Value ? 0 : Convert.ToInt32(result);
                }
                catch
                {
                    // The bare throw rethrows the original exception with its stack trace, so
                    // callers see exactly the error the command raised.
                    throw;
                }
            }
        }

        /// <summary>
        /// Builds the JSON list of targets for a device on an already open connection. The first
        /// reader is disposed before the second command runs, because a connection without Multiple
        /// Active Result Sets can have only one open reader.
        /// </summary>
        internal static string TargetsList(SqlConnection vrpConnection, int vrpPacketSize, string vrpDeviceId)
        {
            List<int> loTargets = new List<int>();

            using (SqlCommand command = new SqlCommand("sp_mob_TargetIdList"))
            {
                command.CommandType = CommandType.StoredProcedure;
                command.Connection = vrpConnection;

                SqlParameter deviceId = new SqlParameter("@deviceId", SqlDbType.VarChar);
                deviceId.Value = vrpDeviceId;
                SqlParameter packetSize = new SqlParameter("@packetSize", SqlDbType.Int);
                packetSize.Value = vrpPacketSize;
                command.Parameters.Add(deviceId);
                command.Parameters.Add(packetSize);

                using (SqlDataReader loDataReader = command.ExecuteReader())
                {
                    if (loDataReader.HasRows)
                    {
                        while (loDataReader.Read())
                        {
                            // Ids whose db_id0 is NULL are skipped, so they never reach the second
                            // pass.
                            if (loDataReader["db_id0"] != DBNull.Value) { loTargets.Add(Convert.ToInt32(loDataReader["db_id0"])); }
                        }
                    }
                }
            }

            using (SqlCommand command = new SqlCommand("sp_mob_TargetValueGet"))
            {
                command.CommandType = CommandType.StoredProcedure;
                command.Connection = vrpConnection;
                // Each execution may run up to 60 seconds instead of SqlClient's default of 30.
                command.CommandTimeout = 60;

                List<ClE_Target> loTargetsList = new List<ClE_Target>();
                SqlParameter deviceId = new SqlParameter("@deviceId", SqlDbType.VarChar);
                deviceId.Value = vrpDeviceId;
                // One command and one parameter set are reused for every id; only tarId.Value
                // changes between executions.
                SqlParameter tarId = new SqlParameter("@tarId", SqlDbType.Int);
                command.Parameters.Add(deviceId);
                command.Parameters.Add(tarId);
                foreach (int item in loTargets)
                {
                    tarId.Value = item;

                    ClE_Target loTarget = new ClE_Target();

                    using (SqlDataReader loDataReader = command.ExecuteReader())
                    {
                        // Only the first row is read. An id for which the procedure returns no
                        // rows is left out, so the output can be shorter than the id list.
                        if (loDataReader.HasRows)
                        {
                            loDataReader.Read();
                            loTarget.Id = item;
                            loTarget.DateFrom = Convert.ToDateTime(loDataReader["dateFrom"]);
                            loTarget.DateTo = Convert.ToDateTime(loDataReader["dateTo"]);
                            loTarget.Current = Convert.ToDecimal(loDataReader["current"]);
                            loTarget.Goal = Convert.ToDecimal(loDataReader["amount"]);
                            loTarget.Name = Convert.ToString(loDataReader["name"]);
                            loTarget.Desc = Convert.ToString(loDataReader["desc"]);
                            loTarget.UM = Convert.ToString(loDataReader["um"]);
                            loTargetsList.Add(loTarget);
                        }
                    }
                }
                return ConvertToJSON(loTargetsList);
            }
        }

        /// <summary>
        /// Maps each target to a Hashtable with mst_ keys and converts both dates to long through
        /// Cl_Converter. The list of tables is then encoded as one JSON array; an empty input hands
        /// an empty ArrayList to the encoder.
        /// </summary>
        internal static string ConvertToJSON(List<ClE_Target> vrpTargets)
        {
            ArrayList arrayList = new ArrayList();

            foreach (ClE_Target item in vrpTargets)
            {
                Hashtable table = new Hashtable();
                table.Add("mst_id", item.Id);
                table.Add("mst_datefrom", Cl_Converter.ConvertDateTimeToLong(item.DateFrom));
                table.Add("mst_dateto", Cl_Converter.ConvertDateTimeToLong(item.DateTo));
                table.Add("mst_current", item.Current);
                table.Add("mst_goal", item.Goal);
                table.Add("mst_um", item.UM);
                table.Add("mst_name", item.Name);
                table.Add("mst_desc", item.Desc);
                arrayList.Add(table);
            }
            return JSON.JSON.JsonEncode(arrayList);
        }
    }
}
