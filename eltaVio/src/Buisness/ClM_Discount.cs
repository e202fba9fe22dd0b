/*
 * Reads discounts from stored procedures and turns them into JSON for the device. ListDiscount
 * fetches rows by device and record count, while ListDiscountChanges also sends a packet number
 * and a long timestamp. Both map the rt_ columns onto ClE_Discount in the same way. ConvertToJSON
 * then encodes either list and decides for each discount whether it is sent with syncType 0 or
 * syncType 1. Every try/catch here only rethrows.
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
    class ClM_Discount : ClM_Object
    {
        internal static List<ClE_Discount> ListDiscount(SqlConnection vrpConnection,
                                        int vrpNumberOfRecords,
                                        string vrpDeviceId)
        {
            SqlCommand vlpSQLCommand = new SqlCommand("sp_mob_DiscountsList");
            vlpSQLCommand.CommandType = CommandType.StoredProcedure;
            vlpSQLCommand.Connection = vrpConnection;

            using (SqlCommand vlpCommand = vlpSQLCommand)
            {
                List<ClE_Discount> vlpObjectsList = new List<ClE_Discount>();
                ClE_Discount vlpObject = null;

                //zostawienie parametrow i ich wartosci - wersja baz ASA
                SqlParameter vlpSQLNumberOfRecords = new SqlParameter("@numberofrecords", SqlDbType.Int);
                vlpSQLNumberOfRecords.Direction = ParameterDirection.Input;
                vlpSQLNumberOfRecords.Value = vrpNumberOfRecords;
                SqlParameter vlpSQLDeviceId = new SqlParameter("@device_id", SqlDbType.VarChar);
                vlpSQLDeviceId.Direction = ParameterDirection.Input;
                vlpSQLDeviceId.Value = vrpDeviceId;
                vlpCommand.Parameters.Add(vlpSQLDeviceId);
                vlpCommand.Parameters.Add(vlpSQLNumberOfRecords);

                // The catch only rethrows with throw;, which keeps the original stack trace, so
                // SQL and conversion errors reach the caller while the using still disposes the
                // command.
                try
                {
                    using (SqlDataReader vlpDataReader = vlpCommand.ExecuteReader())
                    {
                        while (vlpDataReader.Read())
                        {
                            vlpObject = new ClE_Discount();

                            // DBNull columns are skipped and leave the entity's initial value, so
                            // a NULL rt_Nazwa is never equal to "0" in ConvertToJSON.
                            if (vlpDataReader["rt_Id"] != DBNull.Value)
                            {
                                vlpObject.DiscountId = Convert.ToInt32(vlpDataReader["rt_Id"]);
                            }

                            if (vlpDataReader["rt_Nazwa"] != DBNull.Value)
                            {
                                vlpObject.DiscountName = Convert.ToString(vlpDataReader["rt_Nazwa"]);
                            }

                            if (vlpDataReader["rt_Procent"] != DBNull.Value)
                            {
                                // rt_Procent is read as a decimal; a value that cannot convert
                                // throws, and the whole list is lost through the rethrow below.
                                vlpObject.Percentage = Convert.ToDecimal(vlpDataReader["rt_Procent"]);
                            }

                            vlpObjectsList.Add(vlpObject);
                        }

                        vlpDataReader.Close();
                    }

                    return vlpObjectsList;
                }
                catch
                {
                    throw;
                }
            }
        }

        internal static List<ClE_Discount> ListDiscountChanges(SqlConnection vrpConnection,
                                               string vrpDeviceId,
                                               int vrpNumberOfRecords,
                                               int vrpPacketNumber,
                                               long vrpTimestamp)
        {
            SqlCommand vlpSQLCommand = new SqlCommand("sp_mob_DiscountsChangesList");
            vlpSQLCommand.CommandType = CommandType.StoredProcedure;
            vlpSQLCommand.Connection = vrpConnection;

            using (SqlCommand vlpCommand = vlpSQLCommand)
            {
                List<ClE_Discount> vlpObjectsList = new List<ClE_Discount>();
                ClE_Discount vlpObject = null;

                //zostawienie parametrow i ich wartosci - wersja baz ASA
                SqlParameter vlpSQLNumberOfRecords = new SqlParameter("@numberofrecords", SqlDbType.Int);
                vlpSQLNumberOfRecords.Direction = ParameterDirection.Input;
                vlpSQLNumberOfRecords.Value = vrpNumberOfRecords;
                SqlParameter vlpSQLDeviceId = new SqlParameter("@device_id", SqlDbType.VarChar);
                vlpSQLDeviceId.Direction = ParameterDirection.Input;
                vlpSQLDeviceId.Value = vrpDeviceId;
                SqlParameter vlpSQLPacketNumber = new SqlParameter("@packetnumber", SqlDbType.Int);
                vlpSQLPacketNumber.Direction = ParameterDirection.Input;
                vlpSQLPacketNumber.Value = vrpPacketNumber;
                SqlParameter vlpSQLTimeStamp = new SqlParameter("@timestamp", SqlDbType.BigInt);
                vlpSQLTimeStamp.Direction = ParameterDirection.Input;
                vlpSQLTimeStamp.Value = vrpTimestamp;

                vlpCommand.Parameters.Add(vlpSQLNumberOfRecords);
                vlpCommand.Parameters.Add(vlpSQLDeviceId);
                vlpCommand.Parameters.Add(vlpSQLPacketNumber);
                vlpCommand.Parameters.Add(vlpSQLTimeStamp);

                try
                {
                    using (SqlDataReader vlpDataReader = vlpCommand.ExecuteReader())
                    {
                        while (vlpDataReader.Read())
                        {
                            vlpObject = new ClE_Discount();

                            if (vlpDataReader["rt_Id"] != DBNull.Value)
                            {
                                vlpObject.DiscountId = Convert.ToInt32(vlpDataReader["rt_Id"]);
                            }

                            if (vlpDataReader["rt_Nazwa"] != DBNull.Value)
                            {
                                vlpObject.DiscountName = Convert.ToString(vlpDataReader["rt_Nazwa"]);
                            }

                            if (vlpDataReader["rt_Procent"] != DBNull.Value)
                            {
                                vlpObject.Percentage = Convert.ToDecimal(vlpDataReader["rt_Procent"]);
                            }

                            vlpObjectsList.Add(vlpObject);
                        }

                        vlpDataReader.Close();
                    }

                    return vlpObjectsList;
                }
                catch
                {
                    throw;
                }
            }
        }

        /// <summary>
        /// Encodes discounts as a JSON array of Hashtables. A discount whose name is exactly "0"
        /// and whose percentage is 0 gets syncType 0 with its id under id; every other discount
        /// gets syncType 1 with its id under td_id. Example: id 7, name "0", 0% gives id 7,
        /// syncType 0, td_name "0", td_val 0; id 8, name "Promo", 10 gives td_id 8 with syncType 1.
        /// </summary>
        internal static string ConvertToJSON(List<ClE_Discount> vrpObjectsList)
        {
            try
            {
                bool syncTypeDelete;
                ArrayList vlpObjectList = new ArrayList();

                foreach (ClE_Discount vlpObject in vrpObjectsList)
                {
                    Hashtable vlpHashtable = new Hashtable();


                    // The name check is ordinal string equality, and a stored 0.00m also equals 0,
                    // so a zero percentage in either form counts.
                    if (vlpObject.DiscountName == "0" && vlpObject.Percentage == 0)
                    {
                        syncTypeDelete = true;
                    }
                    else
                    {
                        syncTypeDelete = false;
                    }

                    if (syncTypeDelete)
                    {
                        vlpHashtable.Add("id", vlpObject.DiscountId);
                        vlpHashtable.Add("syncType", 0);
                    }

                    if (!syncTypeDelete)
                    {
                        vlpHashtable.Add("td_id", vlpObject.DiscountId);
                        vlpHashtable.Add("syncType", 1);
                    }



                    // Name and percentage are written for both sync types.
                    vlpHashtable.Add("td_name", vlpObject.DiscountName);
                    vlpHashtable.Add("td_val", vlpObject.Percentage);

                    vlpObjectList.Add(vlpHashtable);
                }

                return JSON.JSON.JsonEncode(vlpObjectList);
            }
            catch
            {
                throw;
            }
        }
    }
}
