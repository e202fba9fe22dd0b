/*
 * Reads rows that link promotions to products from two stored procedures and turns them into JSON
 * for a device. ListPromotionProduct and ListPromotionProductChanges each bind parameters on a
 * SqlCommand that uses the caller's open connection. Each maps every reader row into a
 * ClE_PromotionProduct with three integer fields and returns the list, and the changes variant
 * also passes a packet number and timestamp. ConvertToJSON then emits one hashtable per row,
 * picking a syncType from whether Promotionid and ProductId are both zero. Nothing is stored
 * between calls.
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
    class ClM_PromotionProduct : ClM_Object
    {
        #region Methods

        /// <summary>
        /// Runs sp_mob_PromotionProductsList and returns one ClE_PromotionProduct per row in reader
        /// order, or an empty list when there are none. The connection must already be open and
        /// stays open afterwards; only the command and reader are disposed here.
        /// </summary>
        internal static List<ClE_PromotionProduct> ListPromotionProduct(SqlConnection vrpConnection, int vrpNumberOfRecords, string vrpDeviceId)
        {
            SqlCommand command = new SqlCommand("sp_mob_PromotionProductsList");
            command.CommandType = CommandType.StoredProcedure;
            command.Connection = vrpConnection;
            using (command)
            {
                List<ClE_PromotionProduct> mListObjects = new List<ClE_PromotionProduct>();
                ClE_PromotionProduct mObject = null;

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
                command.Parameters.Add(DeviceId);
                command.Parameters.Add(pNumberOfRecords);
                
                try
                {
                    using (SqlDataReader mReader = command.ExecuteReader())
                    {
                        while (mReader.Read())
                        {
                            // A NULL column leaves the matching property at the entity's default.
                            // If that default is 0, a row with NULL pct_IdPromocja and
                            // pct_IdTowaru reaches ConvertToJSON looking like one with both set to
                            // 0.
                            mObject = new ClE_PromotionProduct();

                            if (mReader["pct_Id"] != DBNull.Value)
                            {
                                mObject.Id = Convert.ToInt32(mReader["pct_Id"]);
                            }
                            if (mReader["pct_IdPromocja"] != DBNull.Value)
                            {
                                mObject.Promotionid = Convert.ToInt32(mReader["pct_IdPromocja"]);
                            }

                            if (mReader["pct_IdTowaru"] != DBNull.Value)
                            {
                                mObject.ProductId = Convert.ToInt32(mReader["pct_IdTowaru"]);
                            }

                            mListObjects.Add(mObject);
                        }
                        mReader.Close();
                    }

                    return mListObjects;
                }

                catch
                {
                    // Rethrows unchanged, so a procedure or conversion failure reaches the caller
                    // and no partial list is returned.
                    throw;
                }
            }
        }

        internal static List<ClE_PromotionProduct> ListPromotionProductChanges(SqlConnection vrpConnection, string vrpDeviceId, int vrpNumberOfRecords, int vrpPacketNumber, long vrpTimestamp)
        {
            SqlCommand command = new SqlCommand("sp_mob_PromotionProductsChangesList");
            command.CommandType = CommandType.StoredProcedure;
            command.Connection = vrpConnection;
            using (command)
            {
                List<ClE_PromotionProduct> mListObjects = new List<ClE_PromotionProduct>();
                ClE_PromotionProduct mObject = null;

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

                SqlParameter PacketNumber = new SqlParameter("@packetnumber", SqlDbType.Int)
                {
                    Value = vrpPacketNumber
                };

                SqlParameter Timestamp = new SqlParameter("@timestamp", SqlDbType.BigInt)
                {
                    Value = vrpTimestamp
                };
                // Parameters are matched by name, so this Add order need not follow the
                // procedure's own parameter order.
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
                            mObject = new ClE_PromotionProduct();

                            if (mReader["pct_Id"] != DBNull.Value)
                            {
                                mObject.Id = Convert.ToInt32(mReader["pct_Id"]);
                            }
                            if (mReader["pct_IdPromocja"] != DBNull.Value)
                            {
                                mObject.Promotionid = Convert.ToInt32(mReader["pct_IdPromocja"]);
                            }

                            if (mReader["pct_IdTowaru"] != DBNull.Value)
                            {
                                mObject.ProductId = Convert.ToInt32(mReader["pct_IdTowaru"]);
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
        /// Produces JSON text with one object per row, in list order. A null list throws at the
        /// foreach.
        /// </summary>
        internal static string ConvertToJSON(List<ClE_PromotionProduct> vrpObjectsList)
        {
            try
            {
                System.Collections.ArrayList jsonObjectsList = new System.Collections.ArrayList();
                foreach (ClE_PromotionProduct obj in vrpObjectsList)
                {
                    System.Collections.Hashtable jsonObject = new System.Collections.Hashtable();
                    // Only the two link ids decide the marker. If both are 0, the object gets
                    // syncType 0 with Id under "id"; anything else gets syncType 1 with Id under
                    // "ttp_id". For example, Promotionid 0 and ProductId 0 yield syncType 0, while
                    // Promotionid 4 with ProductId 0 yields syncType 1. Unlike ClM_Promotion, no
                    // name check is involved.
                    if(obj.Promotionid == 0 && obj.ProductId == 0)
                    {
                        jsonObject.Add("id", obj.Id);//"pct_Id"
                        jsonObject.Add("syncType", 0);
                    }
                    else
                    {
                        jsonObject.Add("ttp_id", obj.Id);//"pct_Id"
                        jsonObject.Add("syncType", 1);
                    }
                    // Both ids are written in either branch, so a syncType 0 object still carries
                    // ttp_tt_id and ttp_pr_id, both 0.
                    jsonObject.Add("ttp_tt_id", obj.Promotionid);
                    jsonObject.Add("ttp_pr_id", obj.ProductId);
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
