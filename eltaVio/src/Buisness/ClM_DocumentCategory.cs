/*
 * Reads document categories for a device from sp_mob_DocumentCategoryListGet and returns them as
 * ClE_DocumentCategory entities, one per row. Unlike the other readers, it returns the entities
 * with no JSON step. ObjectType1 also serves as the name of the id column read from each row.
 */
using System;
using System.Collections.Generic;
using MobileBase.Buisness;
using System.Data.SqlClient;
using System.Data;
using eltaVio.Entity;


namespace eltaVio.Buisness
{
    class ClM_DocumentCategory : ClM_Object
    {
        /// <summary>
        /// Column name used for the category id; changing it changes which column
        /// ListDocumentCategory reads.
        /// </summary>
        public const String ObjectType1 = "Id";
        public const String ObjectType2 = "wd_mob_DocumentCategories";
        public const String ObjectType3 = null;

        public static IEnumerable<ClE_DocumentCategory> ListDocumentCategory(SqlConnection vrpConnection,
                                                                             int vrpNumberOfRecords,
                                                                             string vrpDeviceId)
        {
            SqlCommand vlpSQLCommand = new SqlCommand("sp_mob_DocumentCategoryListGet");
            vlpSQLCommand.CommandType = CommandType.StoredProcedure;
            vlpSQLCommand.Connection = vrpConnection;

            using (SqlCommand vlpCommand = vlpSQLCommand)
            {
                List<ClE_DocumentCategory> vlpObjectsList = new List<ClE_DocumentCategory>();
                ClE_DocumentCategory vlpObject = null;

                //zostawienie parametrow i ich wartosci - wersja baz ASA
                SqlParameter vlpSQLNumberOfRecords = new SqlParameter("@numberofrecords", SqlDbType.Int);
                vlpSQLNumberOfRecords.Direction = ParameterDirection.Input;
                vlpSQLNumberOfRecords.Value = vrpNumberOfRecords;
                SqlParameter vlpSQLDeviceId = new SqlParameter("@device_id", SqlDbType.VarChar);
                vlpSQLDeviceId.Direction = ParameterDirection.Input;
                vlpSQLDeviceId.Value = vrpDeviceId;
                vlpCommand.Parameters.Add(vlpSQLDeviceId);
                vlpCommand.Parameters.Add(vlpSQLNumberOfRecords);

                try
                {
                    using (SqlDataReader vlpDataReader = vlpCommand.ExecuteReader())
                    {
                        while (vlpDataReader.Read())
                        {
                            vlpObject = new ClE_DocumentCategory();

                            // NULL columns are skipped. A Value that cannot convert makes
                            // Convert.ToDecimal throw, and the catch below rethrows that error
                            // unchanged.
                            if (vlpDataReader[ObjectType1] != DBNull.Value)
                            {
                                vlpObject.Id = Convert.ToInt32(vlpDataReader[ObjectType1]);
                            }

                            if (vlpDataReader["Name"] != DBNull.Value)
                            {
                                vlpObject.Name = Convert.ToString(vlpDataReader["Name"]);
                            }

                            if (vlpDataReader["Value"] != DBNull.Value)
                            {
                                vlpObject.Value = Convert.ToDecimal(vlpDataReader["Value"]);
                            }

                            if (vlpDataReader["Description"] != DBNull.Value)
                            {
                                vlpObject.Description = Convert.ToString(vlpDataReader["Description"]);
                            }

                            vlpObjectsList.Add(vlpObject);
                        }

                        vlpDataReader.Close();
                    }

                    // An empty result set returns an empty list, not null.
                    return vlpObjectsList;
                }
                catch
                {
                    throw;
                }
            }
        }
    }
}
