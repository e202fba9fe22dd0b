/*
 * Wraps the mobile sync stored procedures. Each public static method builds one SqlCommand on a
 * connection the caller has already opened, binds the device id and up to three object names, runs
 * the procedure and disposes the command. GetCount and the two change-count readers return counts.
 * ConvertCountToJSON and ConvertChangesCountToJSON turn those counts into the packet plan for the
 * device. The OK methods report each packet, and the END methods close the transfer. The class
 * holds no state between calls, so count, packet and end calls are linked only by the caller
 * passing the same device id, names and, for changes, timestamp each time.
 */
using System;
using System.Data;
using System.Collections;
using System.Data.SqlClient;
using JSON;
using MobileBase.Entity;

namespace MobileBase.Buisness
{
    /// <summary>
    /// Static helpers that call the mobile sync stored procedures on a caller-supplied connection.
    /// The caller owns that connection and must open it before any call. Each helper disposes only
    /// its own command.
    /// </summary>
    public abstract class ClM_Object
    {
        /// <summary>
        /// Records in the database that a packet of vrpNumberOfRecords rows reached the device, for
        /// the object named by up to three names.
        /// </summary>
        public static void ProcedureOK(SqlConnection vrpConnection, int vrpNumberOfRecords, string vrpDeviceId, string vrpObjectName0, string vrpObjectName1 = null, string vrpObjectName2 = null)
        {
            // The command gets vrpConnection but never opens or closes it, so a closed connection
            // makes the execute call throw InvalidOperationException.
            using (SqlCommand lcm_Command = new SqlCommand("sp_mob_ProcedureOK"))
            {
                lcm_Command.CommandType = CommandType.StoredProcedure;
                // No Transaction is assigned to the command, so if the caller has begun a
                // SqlTransaction on this connection, SqlClient rejects the execute call.
                lcm_Command.Connection = vrpConnection;

                // The record count is sent as given. Nothing here compares it with the packet size
                // or with an earlier count.
                SqlParameter lcp_NumberOfRecords_1 = new SqlParameter("@numberofrecords", SqlDbType.Int);
                lcp_NumberOfRecords_1.Direction = ParameterDirection.Input;
                lcp_NumberOfRecords_1.Value = vrpNumberOfRecords;

                // No size is given, so SqlClient sizes the parameter from the device id string
                // itself. A null vrpDeviceId leaves Value null, which SqlClient sends as DEFAULT
                // rather than as SQL NULL.
                SqlParameter lcp_DeviceId_2 = new SqlParameter("@device_id", SqlDbType.VarChar);
                lcp_DeviceId_2.Direction = ParameterDirection.Input;
                lcp_DeviceId_2.Value = vrpDeviceId;

                // The three name slots are capped at 50 characters, so a longer name is cut to
                // that size before it reaches the procedure.
                SqlParameter lcp_ObjectName_0 = new SqlParameter("@objectname0", SqlDbType.VarChar, 50);
                lcp_ObjectName_0.Direction = ParameterDirection.Input;

                SqlParameter lcp_ObjectName_1 = new SqlParameter("@objectname1", SqlDbType.VarChar, 50);
                lcp_ObjectName_1.Direction = ParameterDirection.Input;

                SqlParameter lcp_ObjectName_2 = new SqlParameter("@objectname2", SqlDbType.VarChar, 50);
                lcp_ObjectName_2.Direction = ParameterDirection.Input;

                // Values are assigned after Add. This works because the collection holds these
                // same parameter objects, and whatever Value they carry at execution is what gets
                // sent.
                lcm_Command.Parameters.Add(lcp_NumberOfRecords_1);
                lcm_Command.Parameters.Add(lcp_DeviceId_2);
                lcm_Command.Parameters.Add(lcp_ObjectName_0);
                lcm_Command.Parameters.Add(lcp_ObjectName_1);
                lcm_Command.Parameters.Add(lcp_ObjectName_2);

                // A null or empty name is sent as SQL NULL, so the procedure can tell an unused
                // name slot from a real name.
                if (string.IsNullOrEmpty(vrpObjectName0))
                {
                    lcp_ObjectName_0.Value = DBNull.Value;
                }
                else
                {
                    lcp_ObjectName_0.Value = vrpObjectName0;
                }

                if (string.IsNullOrEmpty(vrpObjectName1))
                {
                    lcp_ObjectName_1.Value = DBNull.Value;
                }
                else
                {
                    lcp_ObjectName_1.Value = vrpObjectName1;
                }

                if (string.IsNullOrEmpty(vrpObjectName2))
                {
                    lcp_ObjectName_2.Value = DBNull.Value;
                }
                else
                {
                    lcp_ObjectName_2.Value = vrpObjectName2;
                }

                // Errors from the procedure reach the caller unchanged. The using block still
                // disposes the command.
                try
                {
                    lcm_Command.ExecuteNonQuery();
                }
                catch
                {
                    throw;
                }
            }
        }

        /// <summary>
        /// Records that the whole transfer for this device and object set has ended. It takes the
        /// same name slots as ProcedureOK, so both calls must pass the same names.
        /// </summary>
        public static void ProcedureEND(SqlConnection vrpConnection, string vrpDeviceId, string vrpObjectName0, string vrpObjectName1 = null, string vrpObjectName2 = null)
        {
            // Unlike ProcedureOK, no record count is sent. The procedure gets only the device id
            // and the three names.
            using (SqlCommand lcm_Command = new SqlCommand("sp_mob_ProcedureEND"))
            {
                lcm_Command.CommandType = CommandType.StoredProcedure;
                lcm_Command.Connection = vrpConnection;

                SqlParameter lcp_DeviceId_1 = new SqlParameter("@device_id", SqlDbType.VarChar);
                lcp_DeviceId_1.Direction = ParameterDirection.Input;
                lcp_DeviceId_1.Value = vrpDeviceId;

                SqlParameter lcp_ObjectName_0 = new SqlParameter("@objectname0", SqlDbType.VarChar, 50);
                lcp_ObjectName_0.Direction = ParameterDirection.Input;

                SqlParameter lcp_ObjectName_1 = new SqlParameter("@objectname1", SqlDbType.VarChar, 50);
                lcp_ObjectName_1.Direction = ParameterDirection.Input;

                SqlParameter lcp_ObjectName_2 = new SqlParameter("@objectname2", SqlDbType.VarChar, 50);
                lcp_ObjectName_2.Direction = ParameterDirection.Input;

                lcm_Command.Parameters.Add(lcp_DeviceId_1);
                lcm_Command.Parameters.Add(lcp_ObjectName_0);
                lcm_Command.Parameters.Add(lcp_ObjectName_1);
                lcm_Command.Parameters.Add(lcp_ObjectName_2);

                // Names follow the same NULL rule as ProcedureOK. For example, passing "" for
                // vrpObjectName1 and leaving it at its default null reach the procedure the same
                // way.
                if (string.IsNullOrEmpty(vrpObjectName0))
                {
                    lcp_ObjectName_0.Value = DBNull.Value;
                }
                else
                {
                    lcp_ObjectName_0.Value = vrpObjectName0;
                }

                if (string.IsNullOrEmpty(vrpObjectName1))
                {
                    lcp_ObjectName_1.Value = DBNull.Value;
                }
                else
                {
                    lcp_ObjectName_1.Value = vrpObjectName1;
                }
                if (string.IsNullOrEmpty(vrpObjectName2))
                {
                    lcp_ObjectName_2.Value = DBNull.Value;
                }
                else
                {
                    lcp_ObjectName_2.Value = vrpObjectName2;
                }

                try
                {
                    // Any SQL error, including a timeout after the default 30 seconds, propagates
                    // to the caller, and the using block still disposes the command.
                    lcm_Command.ExecuteNonQuery();
                }
                catch
                {
                    throw;
                }
            }
        }

        /// <summary>
        /// Returns JSON with the number of packets needed and the raw record count. vrpPacketSize
        /// must be positive.
        /// </summary>
        public static string ConvertCountToJSON(int vrpCustomerCategoriesCount, int vrpPacketSize)
        {
            // Both operands are cast to double before dividing. Integer division would drop the
            // remainder, so 101 / 100 would give 1 instead of the 2 that Ceiling yields; 100 at
            // 100 per packet gives exactly 1. A zero packet size does not throw here: 250 / 0.0 is
            // positive infinity and 0 / 0.0 is NaN, and that value is passed to the encoder. The
            // catch rethrows with the original stack trace.
            try
            {
                // The packet count rounds up, so 250 records at 100 per packet give 3, and 0
                // records give 0. Math.Ceiling returns a double, so packetCount is encoded from a
                // double.
                return JSON.JSON.JsonEncode(new Hashtable { { "packetCount", Math.Ceiling((double)vrpCustomerCategoriesCount / (double)vrpPacketSize) },
                                                            { "count", vrpCustomerCategoriesCount}});
            }
            catch
            {
                throw;
            }
        }

        /// <summary>
        /// Runs the named count procedure and returns its first column of the first row as an int.
        /// A null or missing result is converted to 0.
        /// </summary>
        public static int GetCount(SqlConnection vrpConnection, string vrpDeviceId, string vrpProcedureName, int vrpExistingCount)
        {
            // vrpProcedureName is used directly as the stored procedure name. It must name a
            // procedure that accepts @device_id and @resume and returns the count in its first
            // column.
            using (SqlCommand lcm_Command = new SqlCommand(vrpProcedureName))
            {
                lcm_Command.CommandType = CommandType.StoredProcedure;
                // The timeout is 360 seconds, because counting can take far longer than the
                // 30-second default.
                lcm_Command.CommandTimeout = 360;
                lcm_Command.Connection = vrpConnection;

                // The device id is sized from its value, as in ProcedureOK, and a null id is sent
                // as DEFAULT.
                SqlParameter lcp_DevId_1 = new SqlParameter("@device_id", SqlDbType.VarChar);
                lcp_DevId_1.Direction = ParameterDirection.Input;
                lcp_DevId_1.Value = vrpDeviceId;

                // @resume is a bit, so the ints 1 and 0 assigned below reach the server as true
                // and false.
                SqlParameter lcp_Resume_2 = new SqlParameter("@resume", SqlDbType.Bit);
                lcp_Resume_2.Direction = ParameterDirection.Input;

                lcm_Command.Parameters.Add(lcp_DevId_1);
                lcm_Command.Parameters.Add(lcp_Resume_2);

                // A positive existing count asks the procedure to resume an interrupted transfer,
                // and zero asks for a fresh one. A negative count sets neither, so @resume is left
                // without a value.
                if (vrpExistingCount > 0)
                {
                    // Worked cases: an existing count of 120 sends 1, and 0 sends 0. A count of -1
                    // leaves Value null, which SqlClient sends as DEFAULT, so the procedure's own
                    // default for @resume applies, and the call fails if it has none.
                    lcp_Resume_2.Value = 1;
                }
                if (vrpExistingCount == 0)
                {
                    lcp_Resume_2.Value = 0;
                }

                try
                {
                    // ExecuteScalar returns the first column of the first row and ignores
                    // everything else. With no rows it returns null, which Convert.ToInt32 turns
                    // into 0, while a SQL NULL arrives as DBNull and is caught by the test. A
                    // result of 42 returns 42. A bigint above int.MaxValue throws
                    // OverflowException, and a non-numeric string throws FormatException.
                    object lco_Result = lcm_Command.ExecuteScalar();
                    return lco_Result == DBNull.Value ? 0 : Convert.ToInt32(lco_Result);
                }
                catch
                {
                    throw;
                }
            }
        }

        /// <summary>
        /// Reads the count of changed records and their timestamp for the device and object names.
        /// </summary>
        public static ClE_ChangesCount GetChangesCount(SqlConnection vrpConnection, string vrpObjectName0, string vrpObjectName1, string vrpObjectName2, string vrpDeviceId)
        {
            // The names and device are bound as in the recording methods, but the result comes
            // back as rows through a reader instead of as a scalar.
            using (SqlCommand lcm_Command = new SqlCommand("sp_mob_ChangesCount"))
            {
                // The result object is created before the query runs. Any column that never
                // arrives non-null keeps the value this object starts with.
                ClE_ChangesCount lcE_ChangesCount = new ClE_ChangesCount();
                lcm_Command.CommandType = CommandType.StoredProcedure;
                lcm_Command.Connection = vrpConnection;

                SqlParameter lcp_ObjectName_0 = new SqlParameter("@objectname0", SqlDbType.VarChar, 50);
                lcp_ObjectName_0.Direction = ParameterDirection.Input;

                SqlParameter lcp_ObjectName_1 = new SqlParameter("@objectname1", SqlDbType.VarChar, 50);
                lcp_ObjectName_1.Direction = ParameterDirection.Input;

                SqlParameter lcp_ObjectName_2 = new SqlParameter("@objectname2", SqlDbType.VarChar, 50);
                lcp_ObjectName_2.Direction = ParameterDirection.Input;

                // This procedure takes the device as @dev_id, not @device_id as in the recording
                // procedures.
                SqlParameter lcp_DevId_3 = new SqlParameter("@dev_id", SqlDbType.VarChar, 50);
                // Unlike the @device_id parameters elsewhere, this one is capped at 50 characters.
                lcp_DevId_3.Direction = ParameterDirection.Input;
                lcp_DevId_3.Value = vrpDeviceId;

                lcm_Command.Parameters.Add(lcp_ObjectName_0);
                lcm_Command.Parameters.Add(lcp_ObjectName_1);
                lcm_Command.Parameters.Add(lcp_ObjectName_2);
                lcm_Command.Parameters.Add(lcp_DevId_3);

                if (string.IsNullOrEmpty(vrpObjectName0))
                {
                    lcp_ObjectName_0.Value = DBNull.Value;
                }
                else
                {
                    lcp_ObjectName_0.Value = vrpObjectName0;
                }
                if (string.IsNullOrEmpty(vrpObjectName1))
                {
                    lcp_ObjectName_1.Value = DBNull.Value;
                }
                else
                {
                    lcp_ObjectName_1.Value = vrpObjectName1;
                }
                if (string.IsNullOrEmpty(vrpObjectName2))
                {
                    lcp_ObjectName_2.Value = DBNull.Value;
                }
                else
                {
                    lcp_ObjectName_2.Value = vrpObjectName2;
                }

                try
                {
                    // SqlClient allows only one open reader per connection unless MARS is enabled.
                    // Closing the reader before returning, with the using block covering the
                    // exception path, keeps vrpConnection free for the caller's next command.
                    using (SqlDataReader lcr_Reader = lcm_Command.ExecuteReader())
                    {
                        // If several rows come back, the last non-null value of each column wins.
                        // A null column keeps the earlier value, or 0.
                        while (lcr_Reader.Read())
                        {
                            // Columns are looked up by name, so the procedure must return columns
                            // named count and timestamp. A missing column throws
                            // IndexOutOfRangeException on the first row read.
                            if (lcr_Reader["count"] != DBNull.Value)
                            {
                                // Convert.ToInt32 accepts any numeric column type but throws
                                // OverflowException if a bigint count exceeds int.MaxValue.
                                lcE_ChangesCount.Count = Convert.ToInt32(lcr_Reader["count"]);
                            }
                            if (lcr_Reader["timestamp"] != DBNull.Value)
                            {
                                // The timestamp is read as a 64-bit value, matching the BigInt
                                // @timestamp that the changes OK and END methods send back.
                                lcE_ChangesCount.Timestamp = Convert.ToInt64(lcr_Reader["timestamp"]);
                            }
                        }
                        lcr_Reader.Close();
                    }
                    // With no rows, the result is Count 0 and Timestamp 0, so the device has
                    // nothing to fetch.
                    return lcE_ChangesCount;
                }
                catch
                {
                    throw;
                }
            }
        }

        /// <summary>
        /// Same contract as GetChangesCount, but it calls sp_mob_ChangesCountNew. The row is read
        /// and defaulted the same way.
        /// </summary>
        public static ClE_ChangesCount GetChangesCountNew(SqlConnection vrpConnection, string vrpObjectName0, string vrpObjectName1, string vrpObjectName2, string vrpDeviceId)
        {
            // This is a separate copy of GetChangesCount with only the procedure name changed. A
            // change to binding or row reading in one method does not reach the other.
            using (SqlCommand lcm_Command = new SqlCommand("sp_mob_ChangesCountNew"))
            {
                ClE_ChangesCount lcE_ChangesCount = new ClE_ChangesCount();
                lcm_Command.CommandType = CommandType.StoredProcedure;
                lcm_Command.Connection = vrpConnection;

                SqlParameter lcp_ObjectName_0 = new SqlParameter("@objectname0", SqlDbType.VarChar, 50);
                lcp_ObjectName_0.Direction = ParameterDirection.Input;

                SqlParameter lcp_ObjectName_1 = new SqlParameter("@objectname1", SqlDbType.VarChar, 50);
                lcp_ObjectName_1.Direction = ParameterDirection.Input;

                SqlParameter lcp_ObjectName_2 = new SqlParameter("@objectname2", SqlDbType.VarChar, 50);
                lcp_ObjectName_2.Direction = ParameterDirection.Input;

                // The device goes as @dev_id with the 50-character cap, as in GetChangesCount.
                SqlParameter lcp_DevId_3 = new SqlParameter("@dev_id", SqlDbType.VarChar, 50);
                lcp_DevId_3.Direction = ParameterDirection.Input;
                lcp_DevId_3.Value = vrpDeviceId;

                lcm_Command.Parameters.Add(lcp_ObjectName_0);
                lcm_Command.Parameters.Add(lcp_ObjectName_1);
                lcm_Command.Parameters.Add(lcp_ObjectName_2);
                lcm_Command.Parameters.Add(lcp_DevId_3);

                if (string.IsNullOrEmpty(vrpObjectName0))
                {
                    lcp_ObjectName_0.Value = DBNull.Value;
                }
                else
                {
                    lcp_ObjectName_0.Value = vrpObjectName0;
                }
                if (string.IsNullOrEmpty(vrpObjectName1))
                {
                    lcp_ObjectName_1.Value = DBNull.Value;
                }
                else
                {
                    lcp_ObjectName_1.Value = vrpObjectName1;
                }
                if (string.IsNullOrEmpty(vrpObjectName2))
                {
                    lcp_ObjectName_2.Value = DBNull.Value;
                }
                else
                {
                    lcp_ObjectName_2.Value = vrpObjectName2;
                }

                try
                {
                    // The last non-null count and timestamp win, and the reader is closed before
                    // the connection is reused, exactly as in GetChangesCount.
                    using (SqlDataReader lcr_Reader = lcm_Command.ExecuteReader())
                    {
                        while (lcr_Reader.Read())
                        {
                            if (lcr_Reader["count"] != DBNull.Value)
                            {
                                lcE_ChangesCount.Count = Convert.ToInt32(lcr_Reader["count"]);
                            }
                            if (lcr_Reader["timestamp"] != DBNull.Value)
                            {
                                lcE_ChangesCount.Timestamp = Convert.ToInt64(lcr_Reader["timestamp"]);
                            }
                        }
                        lcr_Reader.Close();
                    }
                    return lcE_ChangesCount;
                }
                catch
                {
                    throw;
                }
            }
        }

        /// <summary>
        /// Records that packet vrpPacketNumber of a changes transfer arrived. vrpTimestamp should
        /// be the Timestamp returned by GetChangesCount, so the procedure can match this packet to
        /// that count.
        /// </summary>
        public static void ProcedureModifiedOK(SqlConnection vrpConnection, int vrpNumberOfRecords, string vrpDeviceId, string vrpObjectName0, string vrpObjectName1, string vrpObjectName2, int vrpPacketNumber, long vrpTimestamp)
        {
            // Compared with ProcedureOK, this adds the packet number and the timestamp and calls
            // the changes procedure. The name slots keep the same NULL rule.
            using (SqlCommand lcm_Command = new SqlCommand("sp_mob_ChangesOK"))
            {
                lcm_Command.CommandType = CommandType.StoredProcedure;
                lcm_Command.Connection = vrpConnection;

                SqlParameter lcp_NumberOfRecords_1 = new SqlParameter("@numberofrecords", SqlDbType.Int);
                lcp_NumberOfRecords_1.Direction = ParameterDirection.Input;
                lcp_NumberOfRecords_1.Value = vrpNumberOfRecords;

                SqlParameter lcp_DeviceId_2 = new SqlParameter("@device_id", SqlDbType.VarChar);
                lcp_DeviceId_2.Direction = ParameterDirection.Input;
                lcp_DeviceId_2.Value = vrpDeviceId;

                SqlParameter lcp_ObjectName_0 = new SqlParameter("@objectname0", SqlDbType.VarChar, 50);
                lcp_ObjectName_0.Direction = ParameterDirection.Input;

                SqlParameter lcp_ObjectName_1 = new SqlParameter("@objectname1", SqlDbType.VarChar, 50);
                lcp_ObjectName_1.Direction = ParameterDirection.Input;

                SqlParameter lcp_ObjectName_2 = new SqlParameter("@objectname2", SqlDbType.VarChar, 50);
                lcp_ObjectName_2.Direction = ParameterDirection.Input;

                // The packet number is passed through as given. Nothing here compares it with the
                // packetCount the device received.
                SqlParameter lcp_PacketNumber_3 = new SqlParameter("@packetnumber", SqlDbType.Int);
                lcp_PacketNumber_3.Direction = ParameterDirection.Input;
                lcp_PacketNumber_3.Value = vrpPacketNumber;

                // BigInt covers the full range of a long, so the timestamp read by GetChangesCount
                // comes back to the server with no loss.
                SqlParameter lcp_Timestamp_4 = new SqlParameter("@timestamp", SqlDbType.BigInt);
                lcp_Timestamp_4.Direction = ParameterDirection.Input;
                lcp_Timestamp_4.Value = vrpTimestamp;

                // Stored procedure parameters bind by name, so the order they are added in has no
                // effect.
                lcm_Command.Parameters.Add(lcp_Timestamp_4);
                lcm_Command.Parameters.Add(lcp_PacketNumber_3);
                lcm_Command.Parameters.Add(lcp_DeviceId_2);
                lcm_Command.Parameters.Add(lcp_ObjectName_0);
                lcm_Command.Parameters.Add(lcp_ObjectName_1);
                lcm_Command.Parameters.Add(lcp_ObjectName_2);
                lcm_Command.Parameters.Add(lcp_NumberOfRecords_1);

                if (string.IsNullOrEmpty(vrpObjectName0))
                {
                    lcp_ObjectName_0.Value = DBNull.Value;
                }
                else
                {
                    lcp_ObjectName_0.Value = vrpObjectName0;
                }

                if (string.IsNullOrEmpty(vrpObjectName1))
                {
                    lcp_ObjectName_1.Value = DBNull.Value;
                }
                else
                {
                    lcp_ObjectName_1.Value = vrpObjectName1;
                }

                if (string.IsNullOrEmpty(vrpObjectName2))
                {
                    lcp_ObjectName_2.Value = DBNull.Value;
                }
                else
                {
                    lcp_ObjectName_2.Value = vrpObjectName2;
                }

                try
                {
                    lcm_Command.ExecuteNonQuery();
                }
                catch
                {
                    throw;
                }
            }
        }

        /// <summary>
        /// Same as ProcedureModifiedOK, but it sends no packet number and pairs with the New count
        /// and end procedures.
        /// </summary>
        public static void ProcedureModifiedOKNew(SqlConnection vrpConnection, int vrpNumberOfRecords, string vrpDeviceId, string vrpObjectName0, string vrpObjectName1, string vrpObjectName2, long vrpTimestamp)
        {
            // The parameter set is ProcedureModifiedOK's without @packetnumber. A packet here is
            // described only by its record count, device, names and timestamp.
            using (SqlCommand lcm_Command = new SqlCommand("sp_mob_ChangesOKNew"))
            {
                lcm_Command.CommandType = CommandType.StoredProcedure;
                lcm_Command.Connection = vrpConnection;

                SqlParameter lcp_NumberOfRecords_1 = new SqlParameter("@numberofrecords", SqlDbType.Int);
                lcp_NumberOfRecords_1.Direction = ParameterDirection.Input;
                lcp_NumberOfRecords_1.Value = vrpNumberOfRecords;

                SqlParameter lcp_DeviceId_2 = new SqlParameter("@device_id", SqlDbType.VarChar);
                lcp_DeviceId_2.Direction = ParameterDirection.Input;
                lcp_DeviceId_2.Value = vrpDeviceId;

                SqlParameter lcp_ObjectName_0 = new SqlParameter("@objectname0", SqlDbType.VarChar, 50);
                lcp_ObjectName_0.Direction = ParameterDirection.Input;

                SqlParameter lcp_ObjectName_1 = new SqlParameter("@objectname1", SqlDbType.VarChar, 50);
                lcp_ObjectName_1.Direction = ParameterDirection.Input;

                SqlParameter lcp_ObjectName_2 = new SqlParameter("@objectname2", SqlDbType.VarChar, 50);
                lcp_ObjectName_2.Direction = ParameterDirection.Input;

                // In this method the timestamp is the last argument, after the names, while the
                // END methods take it before the names.
                SqlParameter lcp_Timestamp_3 = new SqlParameter("@timestamp", SqlDbType.BigInt);
                lcp_Timestamp_3.Direction = ParameterDirection.Input;
                lcp_Timestamp_3.Value = vrpTimestamp;

                lcm_Command.Parameters.Add(lcp_Timestamp_3);
                lcm_Command.Parameters.Add(lcp_DeviceId_2);
                lcm_Command.Parameters.Add(lcp_ObjectName_0);
                lcm_Command.Parameters.Add(lcp_ObjectName_1);
                lcm_Command.Parameters.Add(lcp_ObjectName_2);
                lcm_Command.Parameters.Add(lcp_NumberOfRecords_1);

                if (string.IsNullOrEmpty(vrpObjectName0))
                {
                    lcp_ObjectName_0.Value = DBNull.Value;
                }
                else
                {
                    lcp_ObjectName_0.Value = vrpObjectName0;
                }

                if (string.IsNullOrEmpty(vrpObjectName1))
                {
                    lcp_ObjectName_1.Value = DBNull.Value;
                }
                else
                {
                    lcp_ObjectName_1.Value = vrpObjectName1;
                }

                if (string.IsNullOrEmpty(vrpObjectName2))
                {
                    lcp_ObjectName_2.Value = DBNull.Value;
                }
                else
                {
                    lcp_ObjectName_2.Value = vrpObjectName2;
                }

                try
                {
                    lcm_Command.ExecuteNonQuery();
                }
                catch
                {
                    throw;
                }
            }
        }

        /// <summary>
        /// Ends a changes transfer. Pass the timestamp taken from the matching count call.
        /// </summary>
        public static void ProcedureModifiedEND(SqlConnection vrpConnection, string vrpDeviceId, long vrpTimestamp, string vrpObjectName0, string vrpObjectName1, string vrpObjectName2)
        {
            // The argument order differs from ProcedureEND: the timestamp comes between the device
            // id and the names. All three names are required arguments, though null or empty still
            // becomes SQL NULL.
            using (SqlCommand lcm_Command = new SqlCommand("sp_mob_ChangesEND"))
            {
                lcm_Command.CommandType = CommandType.StoredProcedure;
                lcm_Command.Connection = vrpConnection;

                SqlParameter lcp_DeviceId_1 = new SqlParameter("@device_id", SqlDbType.VarChar);
                lcp_DeviceId_1.Direction = ParameterDirection.Input;
                lcp_DeviceId_1.Value = vrpDeviceId;

                SqlParameter lcp_ObjectName_0 = new SqlParameter("@objectname0", SqlDbType.VarChar, 50);
                lcp_ObjectName_0.Direction = ParameterDirection.Input;

                SqlParameter lcp_ObjectName_1 = new SqlParameter("@objectname1", SqlDbType.VarChar, 50);
                lcp_ObjectName_1.Direction = ParameterDirection.Input;

                SqlParameter lcp_ObjectName_2 = new SqlParameter("@objectname2", SqlDbType.VarChar, 50);
                lcp_ObjectName_2.Direction = ParameterDirection.Input;

                // The timestamp is the only parameter that ProcedureEND does not also send. Pass
                // the value the device received from ConvertChangesCountToJSON.
                SqlParameter lcp_Timestamp_4 = new SqlParameter("@timestamp", SqlDbType.BigInt);
                lcp_Timestamp_4.Direction = ParameterDirection.Input;
                lcp_Timestamp_4.Value = vrpTimestamp;

                lcm_Command.Parameters.Add(lcp_DeviceId_1);
                lcm_Command.Parameters.Add(lcp_ObjectName_0);
                lcm_Command.Parameters.Add(lcp_ObjectName_1);
                lcm_Command.Parameters.Add(lcp_ObjectName_2);
                lcm_Command.Parameters.Add(lcp_Timestamp_4);

                if (string.IsNullOrEmpty(vrpObjectName0))
                {
                    lcp_ObjectName_0.Value = DBNull.Value;
                }
                else
                {
                    lcp_ObjectName_0.Value = vrpObjectName0;
                }

                if (string.IsNullOrEmpty(vrpObjectName1))
                {
                    lcp_ObjectName_1.Value = DBNull.Value;
                }
                else
                {
                    lcp_ObjectName_1.Value = vrpObjectName1;
                }

                if (string.IsNullOrEmpty(vrpObjectName2))
                {
                    lcp_ObjectName_2.Value = DBNull.Value;
                }
                else
                {
                    lcp_ObjectName_2.Value = vrpObjectName2;
                }

                try
                {
                    lcm_Command.ExecuteNonQuery();
                }
                catch
                {
                    throw;
                }
            }
        }

        /// <summary>
        /// Ends a transfer started through GetChangesCountNew, with the same parameters as
        /// ProcedureModifiedEND.
        /// </summary>
        public static void ProcedureModifiedENDNew(SqlConnection vrpConnection, string vrpDeviceId, long vrpTimestamp, string vrpObjectName0, string vrpObjectName1, string vrpObjectName2)
        {
            // This binds the same five parameters as ProcedureModifiedEND, and only the procedure
            // name differs. Pair it with the New count and OK calls, as its summary states.
            using (SqlCommand lcm_Command = new SqlCommand("sp_mob_ChangesENDNew"))
            {
                lcm_Command.CommandType = CommandType.StoredProcedure;
                lcm_Command.Connection = vrpConnection;

                SqlParameter lcp_DeviceId_1 = new SqlParameter("@device_id", SqlDbType.VarChar);
                lcp_DeviceId_1.Direction = ParameterDirection.Input;
                lcp_DeviceId_1.Value = vrpDeviceId;

                SqlParameter lcp_ObjectName_0 = new SqlParameter("@objectname0", SqlDbType.VarChar, 50);
                lcp_ObjectName_0.Direction = ParameterDirection.Input;

                SqlParameter lcp_ObjectName_1 = new SqlParameter("@objectname1", SqlDbType.VarChar, 50);
                lcp_ObjectName_1.Direction = ParameterDirection.Input;

                SqlParameter lcp_ObjectName_2 = new SqlParameter("@objectname2", SqlDbType.VarChar, 50);
                lcp_ObjectName_2.Direction = ParameterDirection.Input;

                SqlParameter lcp_Timestamp_4 = new SqlParameter("@timestamp", SqlDbType.BigInt);
                lcp_Timestamp_4.Direction = ParameterDirection.Input;
                lcp_Timestamp_4.Value = vrpTimestamp;

                lcm_Command.Parameters.Add(lcp_DeviceId_1);
                lcm_Command.Parameters.Add(lcp_ObjectName_0);
                lcm_Command.Parameters.Add(lcp_ObjectName_1);
                lcm_Command.Parameters.Add(lcp_ObjectName_2);
                lcm_Command.Parameters.Add(lcp_Timestamp_4);

                if (string.IsNullOrEmpty(vrpObjectName0))
                {
                    lcp_ObjectName_0.Value = DBNull.Value;
                }
                else
                {
                    lcp_ObjectName_0.Value = vrpObjectName0;
                }

                if (string.IsNullOrEmpty(vrpObjectName1))
                {
                    lcp_ObjectName_1.Value = DBNull.Value;
                }
                else
                {
                    lcp_ObjectName_1.Value = vrpObjectName1;
                }

                if (string.IsNullOrEmpty(vrpObjectName2))
                {
                    lcp_ObjectName_2.Value = DBNull.Value;
                }
                else
                {
                    lcp_ObjectName_2.Value = vrpObjectName2;
                }

                try
                {
                    lcm_Command.ExecuteNonQuery();
                }
                catch
                {
                    throw;
                }
            }
        }
        /// <summary>
        /// Like ConvertCountToJSON, but it also returns the timestamp, which the device must send
        /// back with each packet and end call. 1001 changes at 500 per packet give packetCount 3.
        /// vrpChanges must not be null, and vrpPacketSize must be positive.
        /// </summary>
        public static string ConvertChangesCountToJSON(ClE_ChangesCount vrpChanges, int vrpPacketSize)
        {
            // vrpChanges.Count goes through the same double division and rounding as
            // ConvertCountToJSON, so 0 changes give packetCount 0, and 500 at 500 per packet give
            // exactly 1. A null vrpChanges throws NullReferenceException at its first member
            // access, and the catch rethrows it unchanged.
            try
            {
                return JSON.JSON.JsonEncode(new Hashtable { { "packetCount", Math.Ceiling((double)vrpChanges.Count / (double)vrpPacketSize) },
                                                            { "count", vrpChanges.Count}, 
                                                            {"timestamp", vrpChanges.Timestamp}});
            }
            catch
            {
                throw;
            }
        }
    }
}
