/*
 * Lists all messages and deletes a message by id, each through a stored procedure on its own
 * connection, which is closed in a finally block; errors are rethrown to the caller.
 */
using telsaVan.Entity;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;

namespace telsaVan.Business
{
    class ClM_Messages : Utilities.Cl_Common
    {
        /// <summary>
        /// Builds one ClE_Message per row of sp_mob_ConfMessagesList, in reader order, and gives an
        /// empty list when there are no rows. Only seven columns are mapped, so Count and Time stay
        /// at their defaults here, unlike in ClM_Message.GetMessage.
        /// </summary>
        internal static List<ClE_Message> GetMessages()
        {
            List<ClE_Message> vlpMessages = new List<ClE_Message>();

            using (SqlConnection vlpSql = new SqlConnection(GetConnectionString()))
            {
                try
                {
                    vlpSql.Open();

                    SqlCommand vlpCmd = new SqlCommand("sp_mob_ConfMessagesList");
                    vlpCmd.CommandType = CommandType.StoredProcedure;
                    vlpCmd.Connection = vlpSql;

                    using (SqlCommand vlpCommand = vlpCmd)
                    {
                        using (SqlDataReader vlpDr = vlpCommand.ExecuteReader())
                        {
                            while (vlpDr.Read())
                            {
                                ClE_Message vlpMessage = new ClE_Message();

                                // A bit column converts to 0 or 1. Any value outside the Int16
                                // range makes Convert.ToInt16 throw, which aborts the whole list.
                                if (vlpDr["ms_read"] != DBNull.Value)
                                {
                                    vlpMessage.Read = Convert.ToInt16(vlpDr["ms_read"]);
                                }

                                if (vlpDr["ms_text"] != DBNull.Value)
                                {
                                    vlpMessage.MessageText = Convert.ToString(vlpDr["ms_text"]);
                                }

                                if (vlpDr["ms_us_id"] != DBNull.Value)
                                {
                                    vlpMessage.UserId = Convert.ToInt32(vlpDr["ms_us_id"]);
                                }

                                if (vlpDr["ms_date"] != DBNull.Value)
                                {
                                    vlpMessage.SendDate = Convert.ToDateTime(vlpDr["ms_date"]);
                                }

                                if (vlpDr["ms_dateread"] != DBNull.Value)
                                {
                                    vlpMessage.ReadDate = Convert.ToDateTime(vlpDr["ms_dateread"]);
                                }

                                if (vlpDr["ms_id"] != DBNull.Value)
                                {
                                    vlpMessage.MessageId = Convert.ToInt32(vlpDr["ms_id"]);
                                }

                                // us_name must be present in the result set even when NULL, since
                                // the string indexer throws for a missing column.
                                if (vlpDr["us_name"] != DBNull.Value)
                                {
                                    vlpMessage.UserName = Convert.ToString(vlpDr["us_name"]);
                                }

                                // Each row gets a fresh object, so a NULL column never carries
                                // over a value from the previous row.
                                vlpMessages.Add(vlpMessage);
                            }
                        }

                        return vlpMessages;
                    }
                }
                catch
                {
                    throw;
                }
                finally
                {
                    vlpSql.Close();
                    vlpSql.Dispose();
                }
            }
        }

        /// <summary>
        /// Passes the id to sp_mob_ConfMessagesDelete. The row count from ExecuteNonQuery is
        /// discarded, so an id that matches nothing completes without error as far as this method
        /// can tell.
        /// </summary>
        internal static void DeleteMessage(int vrpMessageId)
        {
            using (SqlConnection vlpSql = new SqlConnection(GetConnectionString()))
            {
                try
                {
                    vlpSql.Open();

                    SqlCommand vlpCmd = new SqlCommand("sp_mob_ConfMessagesDelete");
                    vlpCmd.CommandType = CommandType.StoredProcedure;
                    vlpCmd.Connection = vlpSql;

                    using (SqlCommand vlpCommand = vlpCmd)
                    {
                        // No direction is set, so the parameter is Input by default.
                        SqlParameter vlpMsgId = new SqlParameter("@ms_id", SqlDbType.Int)
                        {
                            Value = vrpMessageId
                        };

                        vlpCommand.Parameters.Add(vlpMsgId);
                        
                        vlpCommand.ExecuteNonQuery();
                    }
                    // The finally block below closes the connection after this return.
                    return;
                }
                catch
                {
                    throw;
                }
                finally
                {
                    vlpSql.Close();
                    vlpSql.Dispose();
                }
            }
        }
    }
}
