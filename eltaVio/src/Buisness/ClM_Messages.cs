/*
 * Reads a device's messages through a stored procedure, turns them into the JSON array sent back
 * to the client, and records acknowledgements of message ids. ListMessages produces ClE_Message
 * objects that ConvertToJSON flattens into maps keyed msg_id, msg_content, msg_timestamp, msg_time
 * and msg_counter. AcknowledgeMessages later takes maps carrying that same msg_id key. Every
 * method that talks to the database works on a connection the caller supplies and must already
 * have opened, and none of them closes it.
 */
using MobileBase.Buisness;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using eltaVio.Entity;
using JSON;

namespace eltaVio.Buisness
{
    /// <summary>
    /// Holds only static methods, so no instance state is kept between calls.
    /// </summary>
    class ClM_Messages : ClM_Object
    {
        /// <summary>
        /// Lista wiadomości do wyświetlanie w aplikacji
        /// </summary>
        /// <param name="vrpConnection">Połączenie do bazy</param>
        /// <param name="vrpDeviceId">Unikalny identyfikator urządzenia</param>
        /// <returns>Lista wiadomości</returns>
        internal static List<ClE_Message> ListMessages(SqlConnection vrpConnection, String vrpDeviceId)
        {
            // The command is created outside the using but disposed by it, while the connection
            // stays open for the caller.
            SqlCommand oSqlCommand = new SqlCommand("sp_mob_MessagesList");

            oSqlCommand.CommandType = CommandType.StoredProcedure;
            oSqlCommand.Connection = vrpConnection;

            using (SqlCommand cmd = oSqlCommand)
            {
                List<ClE_Message> oMessages = new List<ClE_Message>();
                ClE_Message oMessage = null;

                // The device id is the procedure's only input and is sent as VarChar with no
                // explicit size, so the provider takes the length from the string.
                SqlParameter cParamMessages = new SqlParameter("@device_id", SqlDbType.VarChar);
                cParamMessages.Direction = System.Data.ParameterDirection.Input;
                cParamMessages.Value = vrpDeviceId;
                cmd.Parameters.Add(cParamMessages);

                try
                {
                    using (var dr = cmd.ExecuteReader())
                    {
                        while (dr.Read())
                        {
                            // A fresh object is made for each row, and a column holding DBNull is
                            // skipped, so the matching property keeps whatever value the
                            // ClE_Message constructor gives it.
                            oMessage = new ClE_Message();

                            // Reading a column name the procedure does not return throws
                            // IndexOutOfRangeException, so all six columns must be present in the
                            // result set.
                            if (dr["device_id"] != System.DBNull.Value)
                            {
                                oMessage.DeviceId = Convert.ToString(dr["device_id"]);
                            }
                            if (dr["ms_id"] != System.DBNull.Value)
                            {
                                oMessage.MessageId = Convert.ToInt32(dr["ms_id"]);
                            }
                            if (dr["ms_text"] != System.DBNull.Value)
                            {
                                oMessage.Message = Convert.ToString(dr["ms_text"]);
                            }
                            if (dr["ms_timestamp"] != System.DBNull.Value)
                            {
                                // ms_timestamp is read as a 64-bit number, while ms_hour below is
                                // kept as text.
                                oMessage.Timestamp = Convert.ToInt64(dr["ms_timestamp"]);
                            }
                            if (dr["ms_counter"] != System.DBNull.Value)
                            {
                                oMessage.Count = Convert.ToInt32(dr["ms_counter"]);
                            }
                            if (dr["ms_hour"] != System.DBNull.Value)
                            {
                                oMessage.Time = Convert.ToString(dr["ms_hour"]);
                            }

                            oMessages.Add(oMessage);
                        }
                    }
                    // An empty result set yields an empty list, not null.
                    return oMessages;
                }
                catch
                {
                    throw;
                }
            }
        }
        /// <summary>
        /// Potwierdzenie odebrania wiadomości
        /// </summary>
        /// <param name="vrpConnection">Połączenie do bazy</param>
        /// <param name="vrpIds">Lista identyfikatorów wiadomości</param>
        internal static void AcknowledgeMessages(SqlConnection vrpConnection, ArrayList vrpIds)
        {
            // The command is reused for every id: one parameter object is created once and only
            // its Value changes on each pass.
            SqlCommand oCommand = new SqlCommand("sp_mob_MessagesACK");
            oCommand.Connection = vrpConnection;
            oCommand.CommandType = CommandType.StoredProcedure;

            using (SqlCommand cmd = oCommand)
            {
                SqlParameter oMsgId = new SqlParameter("@msg_id", SqlDbType.Int);
                oMsgId.Direction = ParameterDirection.Input;

                cmd.Parameters.Add(oMsgId);

                // Each element must be a Hashtable, because the foreach casts it, and any other
                // type throws InvalidCastException. A missing msg_id key gives null, which
                // Convert.ToInt32 turns into 0. Each id is a separate stored-procedure call with
                // no transaction here, so if one call throws, the acknowledgements already
                // executed stay done. An empty list makes no calls.
                foreach (Hashtable oHashMsgId in vrpIds)
                {
                    oMsgId.Value = Convert.ToInt32(oHashMsgId["msg_id"]);
                    cmd.ExecuteNonQuery();
                }
            }
        }
        /// <summary>
        /// Konwersja listy obiektów do formatu JSON
        /// </summary>
        /// <param name="vrpMessages">Lista wiadomości</param>
        /// <returns>Lista w formacie JSON</returns>
        internal static String ConvertToJSON(List<ClE_Message> vrpMessages)
        {
            try
            {
                // Each message becomes a Hashtable, so the encoder emits one object per message,
                // and DeviceId is left out. Hashtable does not keep insertion order, so the key
                // order inside each object cannot be relied on.
                ArrayList oList = new ArrayList();

                foreach (ClE_Message oMessage in vrpMessages)
                {
                    Hashtable hash = new Hashtable();
                    // msg_id is the same key AcknowledgeMessages reads back from incoming maps.
                    hash.Add("msg_id", oMessage.MessageId);
                    hash.Add("msg_content", oMessage.Message);
                    hash.Add("msg_timestamp", oMessage.Timestamp);
                    hash.Add("msg_time", oMessage.Time);
                    hash.Add("msg_counter", oMessage.Count);
                    oList.Add(hash);
                }

                return JSON.JSON.JsonEncode(oList);
            }
            catch
            {
                throw;
            }
        }
    }
}
