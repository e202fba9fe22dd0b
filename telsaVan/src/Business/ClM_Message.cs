/*
 * Reads and sends messages to users through stored procedures. ListUsers builds a recipient list
 * that starts with two fixed entries, ObjectId -99 and -98, followed by the users from
 * sp_mob_ConfUsersList. GetMessage loads one message into a ClE_Message. SendMessage takes a list
 * of the same ClE_DictionaryObject type, treats IsUsed as the selection flag and runs the send
 * procedure once for each selected recipient except -99. Each method opens and closes its own
 * connection and rethrows any failure.
 */
using telsaVan.Entity;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;

namespace telsaVan.Business
{
    class ClM_Message : Utilities.Cl_Common
    {
        /// <summary>
        /// The two fixed entries are created only after ExecuteReader succeeds, so a failing
        /// procedure throws before any entry exists. A procedure that returns no users still yields
        /// a list with the two fixed entries.
        /// </summary>
        internal static List<ClE_DictionaryObject> ListUsers()
        {
            List<ClE_DictionaryObject> vlpUsers = new List<ClE_DictionaryObject>();

            using (SqlConnection vlpSql = new SqlConnection(GetConnectionString()))
            {
                try
                {
                    vlpSql.Open();

                    SqlCommand vlpCmd = new SqlCommand("sp_mob_ConfUsersList");
                    vlpCmd.CommandType = CommandType.StoredProcedure;
                    vlpCmd.Connection = vlpSql;

                    using (SqlCommand vlpCommand = vlpCmd)
                    {
                        using (SqlDataReader vlpDr = vlpCommand.ExecuteReader())
                        {
                            // SendMessage skips ObjectId -99 even when it is selected, while -98
                            // is passed on as @us_id like a real user id.
                            ClE_DictionaryObject vlpNone = new ClE_DictionaryObject();
                            vlpNone.ObjectId = -99;
                            vlpNone.PrimaryName = "<żaden>";
                            vlpNone.IsUsed = false;
                            vlpNone.Curr = vlpUsers;
                            vlpUsers.Add(vlpNone);

                            ClE_DictionaryObject vlpAll = new ClE_DictionaryObject();
                            vlpAll.ObjectId = -98;
                            vlpAll.PrimaryName = "<wszystkie>";
                            vlpAll.IsUsed = false;
                            vlpAll.Curr = vlpUsers;
                            vlpUsers.Add(vlpAll);

                            while (vlpDr.Read())
                            {
                                ClE_DictionaryObject vlpUser = new ClE_DictionaryObject();

                                // The result set must expose us_id and us_name, or the indexer
                                // throws; a NULL value only leaves the property at its default.
                                if (vlpDr["us_id"] != DBNull.Value)
                                {
                                    vlpUser.ObjectId = Convert.ToInt32(vlpDr["us_id"]);
                                }

                                if (vlpDr["us_name"] != DBNull.Value)
                                {
                                    vlpUser.PrimaryName = Convert.ToString(vlpDr["us_name"]);
                                }

                                vlpUsers.Add(vlpUser);
                            }
                        }

                        // Returning here disposes the reader and the command first, then the
                        // finally block closes the connection.
                        return vlpUsers;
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
        /// Always returns a ClE_Message, never null. If the procedure returns no rows, the object
        /// keeps all its defaults. If it returns several rows, each overwrites the fields, so the
        /// last row wins; a NULL column in a later row leaves the earlier value in place.
        /// </summary>
        internal static ClE_Message GetMessage(int vrpMessagId)
        {
            ClE_Message vlpMessage = new ClE_Message();
            
            using (SqlConnection vlpSql = new SqlConnection(GetConnectionString()))
            {
                try
                {
                    vlpSql.Open();

                    SqlCommand vlpCmd = new SqlCommand("sp_mob_ConfMessageGet");
                    vlpCmd.CommandType = CommandType.StoredProcedure;
                    vlpCmd.Connection = vlpSql;

                    using (SqlCommand vlpCommand = vlpCmd)
                    {
                        // A nonexistent id is not an error here; it produces the all-default
                        // object described above.
                        SqlParameter vlpMsgId = new SqlParameter("@message_id", SqlDbType.Int)
                        {
                            Direction = ParameterDirection.Input,
                            Value = vrpMessagId
                        };

                        vlpCommand.Parameters.Add(vlpMsgId);
                        
                        using (SqlDataReader vlpDr = vlpCommand.ExecuteReader())
                        {
                            while (vlpDr.Read())
                            {
                                if (vlpDr["ms_read"] != DBNull.Value)
                                {
                                    // Convert.ToInt16 accepts a bit column as well, turning true
                                    // into 1 and false into 0.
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
                                    // SendDate and ReadDate are DateTime values, not strings;
                                    // ms_hour below is kept as text.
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

                                if (vlpDr["us_name"] != DBNull.Value)
                                {
                                    vlpMessage.UserName = Convert.ToString(vlpDr["us_name"]);
                                }

                                if (vlpDr["ms_counter"] != DBNull.Value)
                                {
                                    vlpMessage.Count = Convert.ToInt32(vlpDr["ms_counter"]);
                                }

                                if (vlpDr["ms_hour"] != DBNull.Value)
                                {
                                    vlpMessage.Time = Convert.ToString(vlpDr["ms_hour"]);
                                }
                            }
                        }

                        return vlpMessage;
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

        internal static void SendMessage(string vrpMessage, List<ClE_DictionaryObject> vrpRecipients, string vrpHour, int vrpCounter)
        {
            using (SqlConnection vlpSql = new SqlConnection(GetConnectionString()))
            {
                try
                {
                    vlpSql.Open();

                    SqlCommand vlpCmd = new SqlCommand("sp_mob_ConfMessageSend");
                    vlpCmd.CommandType = CommandType.StoredProcedure;
                    vlpCmd.Connection = vlpSql;

                    using (SqlCommand vlpCommand = vlpCmd)
                    {
                        SqlParameter vlpParMsg = new SqlParameter("@message", SqlDbType.Text)
                        {
                            Direction = ParameterDirection.Input,
                            Value = vrpMessage
                        };

                        // @us_id is created without a value and set inside the loop. The same
                        // command and parameter objects serve every recipient, and only this value
                        // changes between calls.
                        SqlParameter vlpParUser = new SqlParameter("@us_id", SqlDbType.Int)
                        {
                            Direction = ParameterDirection.Input
                        };

                        // @hour and @counter have no explicit direction, which defaults to Input;
                        // the message, hour and counter are the same for every recipient.
                        SqlParameter vlpParHour = new SqlParameter("@hour", SqlDbType.VarChar)
                        {
                            Value = vrpHour
                        };

                        SqlParameter vlpParCounter = new SqlParameter("@counter", SqlDbType.Int)
                        {
                            Value = vrpCounter
                        };

                        vlpCommand.Parameters.Add(vlpParMsg);
                        vlpCommand.Parameters.Add(vlpParUser);
                        vlpCommand.Parameters.Add(vlpParHour);
                        vlpCommand.Parameters.Add(vlpParCounter);

                        foreach (var vlpItem in vrpRecipients)
                        {
                            if (vlpItem.IsUsed)
                            {
                                // Only -99 is filtered; every other selected id, fixed or real,
                                // reaches the procedure.
                                if(vlpItem.ObjectId != -99)
                                {
                                    vlpParUser.Value = vlpItem.ObjectId;
                                    // Each call is a separate execution, so the procedure runs
                                    // once per recipient rather than once for the whole list.
                                    vlpCommand.ExecuteNonQuery();
                                }
                            }
                        }
                    }
                    // The finally block still closes the connection after this return.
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
