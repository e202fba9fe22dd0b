/*
 * Reads promotion-to-customer link rows through two stored procedures and maps pck_Id,
 * pck_IdPromocja and pck_IdKontrahent into ClE_PromotionCustomer objects. One procedure returns
 * the full list, and the other returns changed rows for a packet number and timestamp.
 * ConvertToJSON encodes either list. The readers share the row mapping but no state, and each
 * binds its command to the caller's open connection and disposes the command afterwards.
 * ConvertToJSON chooses the key set for each record from the two foreign ids, so a row whose
 * promotion and customer columns were both null ends up as syncType 0.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using System.Data.SqlClient;
using System.Data;
using eltaVio.Entity;

namespace eltaVio.Buisness
{
    /// <summary>
    /// Reads promotion-to-customer links in full or as changed packets and encodes them as ttc_
    /// records for the devices.
    /// </summary>
    class ClM_PromotionCustomer : MobileBase.Buisness.ClM_Object
    {
        /// <summary>
        /// Full list of links. Rows with null columns keep zero ids, and ConvertToJSON then treats
        /// them as syncType 0.
        /// </summary>
        internal static List<ClE_PromotionCustomer> ListPromotionCustomer(SqlConnection vrpConnection, int vrpNumberOfRecords, string vrpDeviceId)
        {
            // The command uses the caller's connection and never opens or closes it, so
            // vrpConnection must already be open when ExecuteReader runs.
            SqlCommand clSqlCommand = new SqlCommand("sp_mob_PromotionCustomersList");
            clSqlCommand.CommandType = CommandType.StoredProcedure;
            clSqlCommand.Connection = vrpConnection;

            using (clSqlCommand)
            {
                List<ClE_PromotionCustomer> rlClBOM = new List<ClE_PromotionCustomer>();
                ClE_PromotionCustomer rlClBOMi = null;

                SqlParameter clSqlParam_recordsNumber = new SqlParameter("@numberofrecords", SqlDbType.Int);
                clSqlParam_recordsNumber.Direction = ParameterDirection.Input;
                clSqlParam_recordsNumber.Value = vrpNumberOfRecords;

                // No size is given for this VarChar parameter, so ADO.NET infers it from the
                // device id string.
                SqlParameter clSqlParam_deviceid = new SqlParameter("@device_id", SqlDbType.VarChar);
                clSqlParam_deviceid.Direction = ParameterDirection.Input;
                clSqlParam_deviceid.Value = vrpDeviceId;

                // Parameters are matched by name in the stored procedure, so adding the device id
                // first does not matter.
                clSqlCommand.Parameters.Add(clSqlParam_deviceid);
                clSqlCommand.Parameters.Add(clSqlParam_recordsNumber);

                try
                {
                    using (SqlDataReader rlSqlDataReader = clSqlCommand.ExecuteReader())
                    {
                        // A new entity is built for each row, so no ids leak from the previous
                        // row. Rows keep the procedure's order and duplicates are kept.
                        while (rlSqlDataReader.Read())
                        {
                            rlClBOMi = new ClE_PromotionCustomer();

                            // Each column is checked separately, so a row may end up with only
                            // some ids set. syncType 0 depends only on PromotionId and CustomerId,
                            // not on Id.
                            if (rlSqlDataReader["pck_Id"] != DBNull.Value)
                            {
                                // Convert.ToInt32 throws OverflowException for values outside the
                                // int range, and that exception propagates through the rethrowing
                                // catch.
                                rlClBOMi.Id = Convert.ToInt32(rlSqlDataReader["pck_Id"]);
                            }
                            if (rlSqlDataReader["pck_IdPromocja"] != DBNull.Value)
                            {
                                rlClBOMi.PromotionId =  Convert.ToInt32(rlSqlDataReader["pck_IdPromocja"]);
                            }
                            if (rlSqlDataReader["pck_IdKontrahent"] != DBNull.Value)
                            {
                                rlClBOMi.CustomerId = Convert.ToInt32(rlSqlDataReader["pck_IdKontrahent"]);
                            }
                           

                            rlClBOM.Add(rlClBOMi);
                        }

                        rlSqlDataReader.Close();
                    }

                    // No rows gives an empty list, not null.
                    return rlClBOM;
                }
                catch
                {
                    throw;
                }
            }
        }

        /// <summary>
        /// Here the device id comes before the record count, which differs from
        /// ListProductCategoryChanges, so callers that pass arguments by position must follow this
        /// order.
        /// </summary>
        internal static List<ClE_PromotionCustomer> ListPromotionCustomerChanges(SqlConnection vrpConnection, string vrpDeviceId, int vrpNumberOfRecords, int vrpPacketNumber, long vrpTimestamp)
        {
            SqlCommand clSqlCommand = new SqlCommand("sp_mob_PromotionCustomersChangesList");
            clSqlCommand.CommandType = CommandType.StoredProcedure;
            clSqlCommand.Connection = vrpConnection;

            using (clSqlCommand)
            {
                List<ClE_PromotionCustomer> rlClBOM = new List<ClE_PromotionCustomer>();
                ClE_PromotionCustomer rlClBOMi = null;

                SqlParameter clSqlParam_recordsNumber = new SqlParameter("@numberofrecords", SqlDbType.Int);
                clSqlParam_recordsNumber.Direction = ParameterDirection.Input;
                clSqlParam_recordsNumber.Value = vrpNumberOfRecords;

                SqlParameter clSqlParam_deviceid = new SqlParameter("@device_id", SqlDbType.VarChar);
                clSqlParam_deviceid.Direction = ParameterDirection.Input;
                clSqlParam_deviceid.Value = vrpDeviceId;

                // No Direction is set on this parameter or the next, and SqlParameter defaults to
                // Input, so both behave like the explicitly set parameters above.
                SqlParameter clSqlParam_packetnumber = new SqlParameter("@packetnumber", SqlDbType.Int);
                clSqlParam_packetnumber.Value = vrpPacketNumber;

                // BigInt carries the full 64-bit timestamp without truncation.
                SqlParameter clSqlParam_timestamp = new SqlParameter("@timestamp", SqlDbType.BigInt);
                clSqlParam_timestamp.Value = vrpTimestamp;

                clSqlCommand.Parameters.Add(clSqlParam_deviceid);
                clSqlCommand.Parameters.Add(clSqlParam_recordsNumber);
                clSqlCommand.Parameters.Add(clSqlParam_packetnumber);
                clSqlCommand.Parameters.Add(clSqlParam_timestamp);

                try
                {
                    using (SqlDataReader rlSqlDataReader = clSqlCommand.ExecuteReader())
                    {
                        while (rlSqlDataReader.Read())
                        {
                            rlClBOMi = new ClE_PromotionCustomer();

                            // The null handling matches the full list. For example, pck_Id 9 with
                            // both foreign columns null yields Id 9, PromotionId 0 and CustomerId
                            // 0, which ConvertToJSON emits as id 9 with syncType 0.
                            if (rlSqlDataReader["pck_Id"] != DBNull.Value)
                            {
                                rlClBOMi.Id = Convert.ToInt32(rlSqlDataReader["pck_Id"]);
                            }
                            if (rlSqlDataReader["pck_IdPromocja"] != DBNull.Value)
                            {
                                rlClBOMi.PromotionId = Convert.ToInt32(rlSqlDataReader["pck_IdPromocja"]);
                            }
                            if (rlSqlDataReader["pck_IdKontrahent"] != DBNull.Value)
                            {
                                rlClBOMi.CustomerId = Convert.ToInt32(rlSqlDataReader["pck_IdKontrahent"]);
                            }

                            rlClBOM.Add(rlClBOMi);
                        }

                        rlSqlDataReader.Close();
                    }

                    // An empty list means the procedure found no changed links for this packet.
                    return rlClBOM;
                }
                catch
                {
                    throw;
                }
            }
        }

        /// <summary>
        /// Link JSON. ttc_tt_id and ttc_cu_id are always emitted, and the record id goes under "id"
        /// for syncType 0 and under "ttc_id" for syncType 1.
        /// </summary>
        internal static string ConvertToJSON(List<ClE_PromotionCustomer> vrpObjectsList)
        {
            try
            {
                // Each link becomes one Hashtable in this ArrayList, and the list is encoded in a
                // single call at the end.
                var rlJSONObjectsList = new ArrayList();
                foreach (ClE_PromotionCustomer rlJSONObject in vrpObjectsList)
                {
                    var rlHref = new Hashtable();

                    // Both PromotionId and CustomerId must be 0 for syncType 0. For example,
                    // PromotionId 0 with CustomerId 12 stays syncType 1.
                    if ((rlJSONObject.PromotionId == 0) && (rlJSONObject.CustomerId == 0))
                    {
                        rlHref.Add("id", rlJSONObject.Id);
                        rlHref.Add("syncType", 0);
                    }
                    else
                    {
                        // For example, Id 4, PromotionId 3 and CustomerId 12 give ttc_id 4,
                        // syncType 1, ttc_tt_id 3 and ttc_cu_id 12.
                        rlHref.Add("ttc_id", rlJSONObject.Id);
                        rlHref.Add("syncType", 1);
                    }
                    // These two keys are added once per record in both branches, so Hashtable.Add
                    // never meets a duplicate key. For syncType 0 they are both 0.
                    rlHref.Add("ttc_tt_id", rlJSONObject.PromotionId);
                    rlHref.Add("ttc_cu_id", rlJSONObject.CustomerId);


                    rlJSONObjectsList.Add(rlHref);
                }

                // An empty input list is encoded as an empty ArrayList, while a null input list
                // throws NullReferenceException in the foreach.
                return JSON.JSON.JsonEncode(rlJSONObjectsList);
            }
            catch
            {
                throw;
            }            
        }
    }
}
