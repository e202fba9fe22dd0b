/*
 * Reads promotion rows from two stored procedures and turns them into JSON for a device.
 * ListPromotion and ListPromotionChanges each build a SqlCommand on the caller's connection and
 * bind the device id and record count; the changes variant also binds a packet number and
 * timestamp. Each then maps every reader row, column by column, into a ClE_Promotion and returns
 * the list. ConvertToJSON takes such a list and emits one hashtable per promotion, choosing a
 * syncType from the field values. No state is kept between calls, and the caller owns the
 * connection and must open it.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Data;
using MobileBase.Buisness;
using eltaVio.Utilities;
using MobileBase.Utilities;
using eltaVio.Entity;

namespace eltaVio.Buisness
{
    /// <summary>
    /// Static-only helper that holds no fields; every method works only on its arguments.
    /// </summary>
    class ClM_Promotion : ClM_Object
    {
        #region Methods

        /// <summary>
        /// Runs sp_mob_PromotionsList and returns one ClE_Promotion per result row, in reader
        /// order. An empty result set gives an empty list, not null. vrpConnection must already be
        /// open, because this method neither opens nor closes it.
        /// </summary>
        internal static List<ClE_Promotion> ListPromotion(SqlConnection vrpConnection, int vrpNumberOfRecords, string vrpDeviceId)
        {
            SqlCommand command = new SqlCommand("sp_mob_PromotionsList");
            command.CommandType = CommandType.StoredProcedure;
            command.Connection = vrpConnection;
            // Disposes the command when the block exits, whether by return or by exception, while
            // the connection is left open for the caller.
            using (command)
            {
                List<ClE_Promotion> mListObjects = new List<ClE_Promotion>();
                ClE_Promotion mObject = null;

                SqlParameter pNumberOfRecords = new SqlParameter("@numberofrecords", SqlDbType.Int)
                {
                    Direction = ParameterDirection.Input,
                    Value = vrpNumberOfRecords
                };

                SqlParameter DeviceId = new SqlParameter("@device_id", SqlDbType.VarChar)
                {
                    Direction = ParameterDirection.Input,
                    Value = vrpDeviceId
                };
                // Stored procedure parameters bind by name, so the order of these Add calls does
                // not have to match the procedure's parameter order.
                command.Parameters.Add(DeviceId);
                command.Parameters.Add(pNumberOfRecords);
                
                try
                {
                    // ExecuteReader throws if the connection is not open. The reader is disposed
                    // at the end of the block even if a conversion below throws.
                    using (SqlDataReader mReader = command.ExecuteReader())
                    {
                        while (mReader.Read())
                        {
                            // Each row gets a fresh entity. A NULL column leaves its property at
                            // whatever ClE_Promotion sets by default, except the two dates, which
                            // get explicit fallbacks below.
                            mObject = new ClE_Promotion();

                            if (mReader["pc_Id"] != DBNull.Value)
                            {
                                mObject.Id = Convert.ToInt32(mReader["pc_Id"]);
                            }
                            if (mReader["pc_TwGrId"] != DBNull.Value)
                            {
                                mObject.PrGroupId = Convert.ToInt32(mReader["pc_TwGrId"]);
                            }

                            if (mReader["pc_KhGrId"] != DBNull.Value)
                            {
                                mObject.CuGroupId = Convert.ToInt32(mReader["pc_KhGrId"]);
                            }
                            if (mReader["pc_CenyPoziom"] != DBNull.Value)
                            {
                                mObject.PriveLevel = Convert.ToInt32(mReader["pc_CenyPoziom"]);
                            }
                            if (mReader["pc_Rabat"] != DBNull.Value)
                            {
                                mObject.Dicount = Convert.ToDecimal(mReader["pc_Rabat"]);
                            }

                            if (mReader["pc_Nazwa"] != DBNull.Value)
                            {
                                mObject.Name = Convert.ToString(mReader["pc_Nazwa"]);
                            }
                            if (mReader["pc_Od"] != DBNull.Value)
                            {
                                mObject.From = Convert.ToDateTime(mReader["pc_Od"]);
                            }
                            else
                            {
                                // A NULL start becomes a fixed far-past value, so From always
                                // holds a usable lower bound.
                                mObject.From = new DateTime(1970, 1, 1, 0, 0, 0);
                            }

                            if (mReader["pc_Do"] != DBNull.Value)
                            {
                                mObject.To = Convert.ToDateTime(mReader["pc_Do"]);
                            }
                            else
                            {
                                // A NULL end becomes a fixed far-future value, so a missing end
                                // never closes the range.
                                mObject.To = new DateTime(3000, 1, 1, 0, 0, 0);
                            }
                            if (mReader["pc_Nieaktywna"] != DBNull.Value)
                            {
                                mObject.Inactive = Convert.ToBoolean(mReader["pc_Nieaktywna"]);
                            }

                            if (mReader["pc_WyborTw"] != DBNull.Value)
                            {
                                mObject.PrChoice = Convert.ToBoolean(mReader["pc_WyborTw"]);
                            }

                            if (mReader["pc_WyborKh"] != DBNull.Value)
                            {
                                mObject.CuChoice = Convert.ToBoolean(mReader["pc_WyborKh"]);
                            }

                            // When the flag column is present and equals 0, both dates are
                            // overwritten with the same fallback bounds used for NULLs, discarding
                            // any pc_Od and pc_Do read above. A NULL or non-zero flag keeps the
                            // read dates. For example, a row with pc_Do set and a flag of 0 still
                            // ends up with the far-future To. This step must stay after the date
                            // mapping, or the read values would overwrite the reset.
                            if (mReader["pc_OgraniczonaCzasowo"] != DBNull.Value && Convert.ToInt16(mReader["pc_OgraniczonaCzasowo"]) == 0)
                            {
                                mObject.From = new DateTime(1970, 1, 1, 0, 0, 0);
                                mObject.To = new DateTime(3000, 1, 1, 0, 0, 0);
                            }
                            mListObjects.Add(mObject);
                        }
                        mReader.Close();
                    }

                    return mListObjects;
                }

                catch
                {
                    // Rethrows with the original stack, so a procedure failure or a column
                    // conversion error reaches the caller unchanged and no partial list is
                    // returned.
                    throw;
                }
            }
        }

        /// <summary>
        /// Same mapping as ListPromotion, but against sp_mob_PromotionsChangesList, which also
        /// receives vrpPacketNumber and vrpTimestamp. In this signature the device id comes before
        /// the record count, unlike in ListPromotion, so positional callers must not swap them.
        /// </summary>
        internal static List<ClE_Promotion> ListPromotionChanges(SqlConnection vrpConnection, string vrpDeviceId, int vrpNumberOfRecords, int vrpPacketNumber, long vrpTimestamp)
        {
            SqlCommand command = new SqlCommand("sp_mob_PromotionsChangesList");
            command.CommandType = CommandType.StoredProcedure;
            command.Connection = vrpConnection;
            using (command)
            {
                List<ClE_Promotion> mListObjects = new List<ClE_Promotion>();
                ClE_Promotion mObject = null;

                SqlParameter pNumberOfRecords = new SqlParameter("@numberofrecords", SqlDbType.Int)
                {
                    Direction = ParameterDirection.Input,
                    Value = vrpNumberOfRecords
                };

                SqlParameter DeviceId = new SqlParameter("@device_id", SqlDbType.VarChar)
                {
                    Direction = ParameterDirection.Input,
                    Value = vrpDeviceId
                };

                // Left at the default Input direction, which matches the explicit setting on the
                // two parameters above.
                SqlParameter PacketNumber = new SqlParameter("@packetnumber", SqlDbType.Int)
                {
                    Value = vrpPacketNumber
                };

                SqlParameter Timestamp = new SqlParameter("@timestamp", SqlDbType.BigInt)
                {
                    Value = vrpTimestamp
                };
                command.Parameters.Add(DeviceId);
                command.Parameters.Add(pNumberOfRecords);
                command.Parameters.Add(PacketNumber);
                command.Parameters.Add(Timestamp);
                try
                {
                    using (SqlDataReader mReader = command.ExecuteReader())
                    {
                        while (mReader.Read())
                        {
                            // The row mapping repeats ListPromotion line for line, including the
                            // date fallbacks and the flag reset, so both methods produce the same
                            // entity for the same row.
                            mObject = new ClE_Promotion();

                            if (mReader["pc_Id"] != DBNull.Value)
                            {
                                mObject.Id = Convert.ToInt32(mReader["pc_Id"]);
                            }
                            if (mReader["pc_TwGrId"] != DBNull.Value)
                            {
                                mObject.PrGroupId = Convert.ToInt32(mReader["pc_TwGrId"]);
                            }

                            if (mReader["pc_KhGrId"] != DBNull.Value)
                            {
                                mObject.CuGroupId = Convert.ToInt32(mReader["pc_KhGrId"]);
                            }
                            if (mReader["pc_CenyPoziom"] != DBNull.Value)
                            {
                                mObject.PriveLevel = Convert.ToInt32(mReader["pc_CenyPoziom"]);
                            }
                            if (mReader["pc_Rabat"] != DBNull.Value)
                            {
                                mObject.Dicount = Convert.ToDecimal(mReader["pc_Rabat"]);
                            }

                            if (mReader["pc_Nazwa"] != DBNull.Value)
                            {
                                mObject.Name = Convert.ToString(mReader["pc_Nazwa"]);
                            }
                            if (mReader["pc_Od"] != DBNull.Value)
                            {
                                mObject.From = Convert.ToDateTime(mReader["pc_Od"]);
                            }
                            else
                            {
                                mObject.From = new DateTime(1970, 1, 1, 0, 0, 0);
                            }

                            if (mReader["pc_Do"] != DBNull.Value)
                            {
                                mObject.To = Convert.ToDateTime(mReader["pc_Do"]);
                            }
                            else
                            {
                                mObject.To = new DateTime(3000, 1, 1, 0, 0, 0);
                            }
                            if (mReader["pc_Nieaktywna"] != DBNull.Value)
                            {
                                mObject.Inactive = Convert.ToBoolean(mReader["pc_Nieaktywna"]);
                            }

                            if (mReader["pc_WyborTw"] != DBNull.Value)
                            {
                                mObject.PrChoice = Convert.ToBoolean(mReader["pc_WyborTw"]);
                            }

                            if (mReader["pc_WyborKh"] != DBNull.Value)
                            {
                                mObject.CuChoice = Convert.ToBoolean(mReader["pc_WyborKh"]);
                            }

                            // Same override as in ListPromotion: a flag of 0 replaces both dates
                            // with the fallback bounds, whatever pc_Od and pc_Do held.
                            if (mReader["pc_OgraniczonaCzasowo"] != DBNull.Value && Convert.ToInt16(mReader["pc_OgraniczonaCzasowo"]) == 0)
                            {
                                mObject.From = new DateTime(1970, 1, 1, 0, 0, 0);
                                mObject.To = new DateTime(3000, 1, 1, 0, 0, 0);
                            }
                            mListObjects.Add(mObject);
                        }
                        mReader.Close();
                    }

                    return mListObjects;
                }

                catch
                {
                    throw;
                }
            }
        }

        /// <summary>
        /// Builds JSON text with one object per promotion, in list order. A null list throws at the
        /// foreach, and an empty list passes an empty ArrayList to the encoder.
        /// </summary>
        internal static string ConvertToJSON(List<ClE_Promotion> vrpObjectsList)
        {
            try
            {
                System.Collections.ArrayList jsonObjectsList = new System.Collections.ArrayList();
                foreach (ClE_Promotion obj in vrpObjectsList)
                {
                    System.Collections.Hashtable jsonObject = new System.Collections.Hashtable();
                    // Sets the syncType marker. A promotion whose Name is the string "0" and whose
                    // three numeric ids are all 0 gets syncType 0, with its Id under key "id". Any
                    // other promotion gets syncType 1, with its Id under "tt_id". For example,
                    // Name "0" with PrGroupId, PriveLevel and CuGroupId all 0 gives syncType 0,
                    // while the same values with CuGroupId 5 give syncType 1. A null Name never
                    // equals "0", so it always falls to syncType 1.
                    if (obj.Name == "0" && obj.PrGroupId == 0 && obj.PriveLevel == 0 && obj.CuGroupId == 0)
                    {
                        jsonObject.Add("syncType", 0);
                        jsonObject.Add("id", obj.Id);
                    }
                    else
                    {
                        jsonObject.Add("syncType", 1);
                        jsonObject.Add("tt_id", obj.Id);
                    }
                    // These keys are added in both branches, so every object carries them
                    // regardless of syncType.
                    jsonObject.Add("tt_obid", obj.PrGroupId);
                    jsonObject.Add("tt_obid2", obj.CuGroupId);
                    jsonObject.Add("tt_tl_id", obj.PriveLevel);
                    jsonObject.Add("tt_val", obj.Dicount);
                    jsonObject.Add("tt_txt1", obj.Name);
                    // Dates go through Cl_Converter.ConvertDateTimeToLong, so the JSON holds
                    // whatever long value that converter yields rather than date text, and the
                    // far-past and far-future fallbacks are converted the same way.
                    jsonObject.Add("tt_datefrom", Cl_Converter.ConvertDateTimeToLong(obj.From));
                    jsonObject.Add("tt_dateto", Cl_Converter.ConvertDateTimeToLong(obj.To));
                    jsonObject.Add("tt_bit1", obj.Inactive);
                    jsonObject.Add("tt_bit2", obj.PrChoice);
                    jsonObject.Add("tt_bit3", obj.CuChoice);
                    jsonObjectsList.Add(jsonObject);
                }
                return JSON.JSON.JsonEncode(jsonObjectsList);
            }

            catch
            {
                throw;
            }
        }

        #endregion
    }
}
