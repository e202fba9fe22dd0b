/*
 * Reads priority rows for a device from SQL Server stored procedures and encodes them as JSON.
 * ListPriority and ListPriorityModified map the columns xor_id, xor_obtyp, xor_obtyppow and
 * xor_priorytet into ClE_Priority objects in the same way, and the second also passes a timestamp
 * and a packet number. ConvertToJSON then turns such a list into an array of items, each tagged
 * with a syncType chosen by whether its three non-id values are all zero. The caller owns the
 * connection, which must already be open, because nothing here opens or closes it.
 */
namespace CustomPrices.Buisness
{
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.Data;
    using System.Data.SqlClient;
    using Entity;
    using JSON;

    /// <summary>
    /// Stateless: every member is static and works only on the connection and values passed in.
    /// </summary>
    class ClM_Priority : MobileBase.Buisness.ClM_Object
    {
        /// <summary>
        /// Runs zzs_mob_CustomPricesPriorityList with the device id and row count, and returns one
        /// entity per result row in the order the reader yields them. ExecuteReader throws
        /// InvalidOperationException if the connection is not open. An empty result gives an empty
        /// list, not null.
        /// </summary>
        internal static List<ClE_Priority> ListPriority(SqlConnection vrpConnection, string vrpDeviceId, int vrpNumberOfRows)
        {
            using (SqlCommand lclcCommand = new SqlCommand("zzs_mob_CustomPricesPriorityList"))
            {
                lclcCommand.CommandType = CommandType.StoredProcedure;
                lclcCommand.Connection = vrpConnection;

                List<ClE_Priority> lclwListPriority = new List<ClE_Priority>();
                ClE_Priority lclListItem = null;

                // @device_id is VarChar with no size set, so SqlClient sizes it from the string
                // passed in.
                SqlParameter lclpDeviceId = new SqlParameter("@device_id", SqlDbType.VarChar) { Direction = ParameterDirection.Input, Value = vrpDeviceId };
                SqlParameter lclpNumberOfRows = new SqlParameter("@numberofrecords", SqlDbType.Int) { Direction = ParameterDirection.Input, Value = vrpNumberOfRows };

                lclcCommand.Parameters.Add(lclpDeviceId);
                lclcCommand.Parameters.Add(lclpNumberOfRows);

                try
                {
                    // The reader is disposed before the method returns, so the connection is free
                    // for the next command once this call ends.
                    using (SqlDataReader lclsQryReader = lclcCommand.ExecuteReader())
                    {
                        while (lclsQryReader.Read())
                        {
                            lclListItem = new ClE_Priority();

                            // A column is copied only when it is not NULL. A NULL leaves the
                            // property at the value a new ClE_Priority starts with, and
                            // ConvertToJSON later compares that value against 0. A non-NULL value
                            // outside the Int32 range makes Convert.ToInt32 throw
                            // OverflowException, which ends the whole call.
                            if (lclsQryReader["xor_id"] != DBNull.Value)
                            {
                                lclListItem.Id = Convert.ToInt32(lclsQryReader["xor_id"]);
                            }

                            if (lclsQryReader["xor_obtyp"] != DBNull.Value)
                            {
                                lclListItem.ObjectType = Convert.ToInt32(lclsQryReader["xor_obtyp"]);
                            }

                            if (lclsQryReader["xor_obtyppow"] != DBNull.Value)
                            {
                                lclListItem.ObjectBindedType = Convert.ToInt32(lclsQryReader["xor_obtyppow"]);
                            }

                            if (lclsQryReader["xor_priorytet"] != DBNull.Value)
                            {
                                lclListItem.Priority = Convert.ToInt32(lclsQryReader["xor_priorytet"]);
                            }

                            lclwListPriority.Add(lclListItem);
                        }

                        lclsQryReader.Close();
                    }

                    return lclwListPriority;
                }
                catch (Exception lclException)
                {
                    // Any failure, including one partway through the rows, reaches the caller, so
                    // a partial list is never returned.
                    throw lclException;
                }
            }
        }

        public static List<ClE_Priority> ListPriorityModified(SqlConnection vrpConnection, Int64 vrpTimestamp, int vrpNumberOfRecords, string vrpDeviceId, int vrpPacketNumber)
        {
            using (SqlCommand lclcCommand = new SqlCommand("zzs_mob_CustomPricesPriorityModifiedList"))
            {
                lclcCommand.CommandType = CommandType.StoredProcedure;
                lclcCommand.Connection = vrpConnection;

                List<ClE_Priority> lclwListCustomerModified = new List<ClE_Priority>();
                ClE_Priority lcl = null;

                SqlParameter lclpTimestamp = new SqlParameter("@timestamp", SqlDbType.BigInt) { Direction = ParameterDirection.Input, Value = vrpTimestamp };
                SqlParameter lclpNumberOfRecords = new SqlParameter("@numberofrecords", SqlDbType.Int) { Direction = ParameterDirection.Input, Value = vrpNumberOfRecords };
                SqlParameter lclpDeviceId = new SqlParameter("@device_id", SqlDbType.VarChar) { Direction = ParameterDirection.Input, Value = vrpDeviceId };
                SqlParameter lclpPacketNumber = new SqlParameter("@packetnumber", SqlDbType.Int) { Direction = ParameterDirection.Input, Value = vrpPacketNumber };

                // Stored procedure parameters are matched by name, so the order they are added in
                // does not need to follow the procedure's declaration.
                lclcCommand.Parameters.Add(lclpTimestamp);
                lclcCommand.Parameters.Add(lclpNumberOfRecords);
                lclcCommand.Parameters.Add(lclpDeviceId);
                lclcCommand.Parameters.Add(lclpPacketNumber);

                try
                {
                    using (SqlDataReader lclsQryReader = lclcCommand.ExecuteReader())
                    {
                        while (lclsQryReader.Read())
                        {
                            lcl = new ClE_Priority();

                            // The column handling here matches ListPriority exactly, so lists from
                            // either method encode to JSON the same way.
                            if (lclsQryReader["xor_id"] != DBNull.Value)
                            {
                                lcl.Id = Convert.ToInt32(lclsQryReader["xor_id"]);
                            }

                            if (lclsQryReader["xor_obtyp"] != DBNull.Value)
                            {
                                lcl.ObjectType = Convert.ToInt32(lclsQryReader["xor_obtyp"]);
                            }

                            if (lclsQryReader["xor_obtyppow"] != DBNull.Value)
                            {
                                lcl.ObjectBindedType = Convert.ToInt32(lclsQryReader["xor_obtyppow"]);
                            }

                            if (lclsQryReader["xor_priorytet"] != DBNull.Value)
                            {
                                lcl.Priority = Convert.ToInt32(lclsQryReader["xor_priorytet"]);
                            }

                            lclwListCustomerModified.Add(lcl);
                        }

                        lclsQryReader.Close();
                    }

                    return lclwListCustomerModified;
                }
                catch (Exception lclException)
                {
                    throw lclException;
                }
            }
        }

        /// <summary>
        /// Builds one Hashtable per entity and encodes the resulting ArrayList with
        /// JSON.JsonEncode. An empty list encodes an empty ArrayList. A null list throws
        /// NullReferenceException at the foreach, and the catch rethrows it.
        /// </summary>
        internal static string ConvertToJSON(List<ClE_Priority> vrpObjectList)
        {
            try
            {
                ArrayList lclwPriorityList = new ArrayList();
                bool lclwIsNandeleted;

                foreach (ClE_Priority lclForEachProductPriority in vrpObjectList)
                {
                    // Only the three non-id values are tested; Id is not. Example: Id 7 with
                    // ObjectType, ObjectBindedType and Priority all 0 gets id=7 and syncType=0. Id
                    // 7 with ObjectType 2 gets cpr_id=7 and syncType=1.
                    if (lclForEachProductPriority.ObjectBindedType == 0 && lclForEachProductPriority.Priority == 0 && lclForEachProductPriority.ObjectType == 0)
                    {
                        lclwIsNandeleted = true;
                    }
                    else
                    {
                        lclwIsNandeleted = false;
                    }

                    Hashtable lclwPriorityItem = new Hashtable();

                    // Exactly one of this block and the next runs, so each item carries either
                    // cpr_id or id, never both, and a single syncType.
                    if (!lclwIsNandeleted)
                    {
                        lclwPriorityItem.Add("cpr_id", lclForEachProductPriority.Id);
                        lclwPriorityItem.Add("syncType", 1);
                    }

                    if (lclwIsNandeleted)
                    {
                        lclwPriorityItem.Add("id", lclForEachProductPriority.Id);
                        lclwPriorityItem.Add("syncType", 0);
                    }

                    // These keys are written in both cases, so a zero item still carries cpr_type,
                    // cpr_typeover and cpr_priority, each 0.
                    lclwPriorityItem.Add("cpr_type", lclForEachProductPriority.ObjectType);
                    lclwPriorityItem.Add("cpr_typeover", lclForEachProductPriority.ObjectBindedType);
                    lclwPriorityItem.Add("cpr_priority", lclForEachProductPriority.Priority);

                    lclwPriorityList.Add(lclwPriorityItem);
                }

                string lclrtJsonChange = JSON.JsonEncode(lclwPriorityList);
                return lclrtJsonChange;
            }
            catch (Exception lclException)
            {
                throw lclException;
            }
        }
    }
}
