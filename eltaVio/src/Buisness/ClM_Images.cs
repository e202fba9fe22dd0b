using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using eltaVio.Entity;
using MobileBase.Entity;

namespace eltaVio.Buisness
{
    /// <summary>
    /// Reads product images (zd_Id, keyed "zdjecie" in the transfer tables), as a full list or as
    /// changes since a timestamp, and encodes them for the device. The photo size from the server
    /// configuration is forwarded to every image query.
    /// </summary>
    internal class ClM_Images : MobileBase.Buisness.ClM_Object
    {
        /// <summary>
        /// Returns one packet of the full image list as JSON.
        /// </summary>
        internal static string GetImages(SqlConnection vrpConnection, string vrpDeviceId, int vrpPhotoSize, int vrpPacketSize, int vrpPacketNumber)
        {
            using (SqlCommand loCommand = new SqlCommand("sp_mob_ImagesList"))
            {
                loCommand.CommandType = CommandType.StoredProcedure;
                loCommand.Connection = vrpConnection;

                loCommand.Parameters.Add(new SqlParameter("@device_id", SqlDbType.VarChar) { Value = vrpDeviceId });
                loCommand.Parameters.Add(new SqlParameter("@numberofrecords", SqlDbType.Int) { Value = vrpPacketSize });
                loCommand.Parameters.Add(new SqlParameter("@packetnumber", SqlDbType.Int) { Value = vrpPacketNumber });
                loCommand.Parameters.Add(new SqlParameter("@photosize", SqlDbType.Int) { Value = vrpPhotoSize });

                // Every row of the full list is an upsert.
                return ConvertToJSON(ListImages(loCommand, false));
            }
        }

        /// <summary>
        /// Counts the changed images for the device at the given photo size.
        /// </summary>
        internal static ClE_ChangesCount GetChangesCount(SqlConnection vrpConnection, string vrpObjectName0, string vrpObjectName1, string vrpObjectName2, string vrpDeviceId, int vrpPhotoSize)
        {
            return GetImagesChangesCount(vrpConnection, "sp_mob_ImagesChangesCount", vrpObjectName0, vrpObjectName1, vrpObjectName2, vrpDeviceId, vrpPhotoSize);
        }

        /// <summary>
        /// Same as GetChangesCount, for the "New" image transfer (ListBinaryChangesNew).
        /// </summary>
        internal static ClE_ChangesCount GetChangesCountNew(SqlConnection vrpConnection, string vrpObjectName0, string vrpObjectName1, string vrpObjectName2, string vrpDeviceId, int vrpPhotoSize)
        {
            return GetImagesChangesCount(vrpConnection, "sp_mob_ImagesChangesCountNew", vrpObjectName0, vrpObjectName1, vrpObjectName2, vrpDeviceId, vrpPhotoSize);
        }

        /// <summary>
        /// Returns the changed images of one packet as JSON.
        /// </summary>
        internal static string GetImagesChanges(SqlConnection vrpConnection, int vrpPacketNumber, long vrpTimestamp, string vrpDeviceId, int vrpPhotoSize)
        {
            using (SqlCommand loCommand = new SqlCommand("sp_mob_ImagesChangesList"))
            {
                loCommand.CommandType = CommandType.StoredProcedure;
                loCommand.Connection = vrpConnection;

                loCommand.Parameters.Add(new SqlParameter("@device_id", SqlDbType.VarChar) { Value = vrpDeviceId });
                loCommand.Parameters.Add(new SqlParameter("@packetnumber", SqlDbType.Int) { Value = vrpPacketNumber });
                loCommand.Parameters.Add(new SqlParameter("@timestamp", SqlDbType.BigInt) { Value = vrpTimestamp });
                loCommand.Parameters.Add(new SqlParameter("@photosize", SqlDbType.Int) { Value = vrpPhotoSize });

                return ConvertToJSON(ListImages(loCommand, true));
            }
        }

        /// <summary>
        /// Returns the changed images since the timestamp as JSON, without a packet number.
        /// </summary>
        internal static string GetImagesChangesNew(SqlConnection vrpConnection, long vrpTimestamp, string vrpDeviceId, int vrpPhotoSize)
        {
            using (SqlCommand loCommand = new SqlCommand("sp_mob_ImagesChangesListNew"))
            {
                loCommand.CommandType = CommandType.StoredProcedure;
                loCommand.Connection = vrpConnection;

                loCommand.Parameters.Add(new SqlParameter("@device_id", SqlDbType.VarChar) { Value = vrpDeviceId });
                loCommand.Parameters.Add(new SqlParameter("@timestamp", SqlDbType.BigInt) { Value = vrpTimestamp });
                loCommand.Parameters.Add(new SqlParameter("@photosize", SqlDbType.Int) { Value = vrpPhotoSize });

                return ConvertToJSON(ListImages(loCommand, true));
            }
        }

        /// <summary>
        /// Runs a count procedure with the object names, the device (@dev_id, as in
        /// ClM_Object.GetChangesCount) and the photo size, and reads its count and timestamp.
        /// </summary>
        private static ClE_ChangesCount GetImagesChangesCount(SqlConnection vrpConnection, string vrpProcedure, string vrpObjectName0, string vrpObjectName1, string vrpObjectName2, string vrpDeviceId, int vrpPhotoSize)
        {
            using (SqlCommand loCommand = new SqlCommand(vrpProcedure))
            {
                ClE_ChangesCount loChangesCount = new ClE_ChangesCount();
                loCommand.CommandType = CommandType.StoredProcedure;
                loCommand.Connection = vrpConnection;

                string[] loNames = { vrpObjectName0, vrpObjectName1, vrpObjectName2 };
                for (int i = 0; i < loNames.Length; i++)
                {
                    // An empty name is sent as NULL.
                    loCommand.Parameters.Add(new SqlParameter("@objectname" + i, SqlDbType.VarChar, 50)
                    {
                        Value = string.IsNullOrEmpty(loNames[i]) ? (object)DBNull.Value : loNames[i]
                    });
                }
                loCommand.Parameters.Add(new SqlParameter("@dev_id", SqlDbType.VarChar, 50) { Value = vrpDeviceId });
                loCommand.Parameters.Add(new SqlParameter("@photosize", SqlDbType.Int) { Value = vrpPhotoSize });

                using (SqlDataReader loDataReader = loCommand.ExecuteReader())
                {
                    while (loDataReader.Read())
                    {
                        if (loDataReader["count"] != DBNull.Value)
                        {
                            loChangesCount.Count = Convert.ToInt32(loDataReader["count"]);
                        }
                        if (loDataReader["timestamp"] != DBNull.Value)
                        {
                            loChangesCount.Timestamp = Convert.ToInt64(loDataReader["timestamp"]);
                        }
                    }
                }
                return loChangesCount;
            }
        }

        /// <summary>
        /// Reads zd_Id, zd_IdTowar, zd_Zdjecie and zd_Glowne from each row. A changes list also
        /// reads db_operationtype (0 deletion, 1 upsert); a full list marks every row an upsert.
        /// </summary>
        private static List<ClE_Image> ListImages(SqlCommand vrpCommand, bool vrpReadOperation)
        {
            List<ClE_Image> loObjectList = new List<ClE_Image>();

            using (SqlDataReader loDataReader = vrpCommand.ExecuteReader())
            {
                while (loDataReader.Read())
                {
                    ClE_Image loObject = new ClE_Image();
                    loObject.Operation = 1;

                    if (loDataReader["zd_Id"] != DBNull.Value)
                    {
                        loObject.Id = Convert.ToInt32(loDataReader["zd_Id"]);
                    }
                    if (loDataReader["zd_IdTowar"] != DBNull.Value)
                    {
                        loObject.ProductId = Convert.ToInt32(loDataReader["zd_IdTowar"]);
                    }
                    if (loDataReader["zd_Zdjecie"] != DBNull.Value)
                    {
                        loObject.Photo = (byte[])loDataReader["zd_Zdjecie"];
                    }
                    if (loDataReader["zd_Glowne"] != DBNull.Value)
                    {
                        loObject.MainPhoto = Convert.ToBoolean(loDataReader["zd_Glowne"]);
                    }
                    if (vrpReadOperation && loDataReader["db_operationtype"] != DBNull.Value)
                    {
                        loObject.Operation = Convert.ToByte(loDataReader["db_operationtype"]);
                    }
                    loObjectList.Add(loObject);
                }
            }
            return loObjectList;
        }

        /// <summary>
        /// A deletion (Operation 0) carries only the id under "id" with syncType 0; any other row
        /// goes out under "im_id" with syncType 1, its product, the photo as Base64 and the main
        /// photo flag (1/0).
        /// </summary>
        internal static string ConvertToJSON(List<ClE_Image> vrpObjectList)
        {
            ArrayList loArrayList = new ArrayList();

            foreach (ClE_Image loItem in vrpObjectList)
            {
                Hashtable loObjectTable = new Hashtable();
                if (loItem.Operation == 0)
                {
                    loObjectTable.Add("id", loItem.Id);
                    loObjectTable.Add("syncType", 0);
                }
                else
                {
                    loObjectTable.Add("im_id", loItem.Id);
                    loObjectTable.Add("syncType", 1);
                    loObjectTable.Add("im_pr_id", loItem.ProductId);
                    loObjectTable.Add("im_photo", loItem.Photo != null ? Convert.ToBase64String(loItem.Photo) : "");
                    loObjectTable.Add("im_main", loItem.MainPhoto ? 1 : 0);
                }
                loArrayList.Add(loObjectTable);
            }
            return JSON.JSON.JsonEncode(loArrayList);
        }
    }
}
