/*
 * Reads product-attribute rows from four stored procedures into ClE_ProductAttribute lists, and
 * turns such lists into JSON arrays. Each reader method builds a stored-procedure command on the
 * caller's connection and binds @device_id and @numberofrecords. The two change lists also bind
 * @packetnumber and @timestamp. Each result row is then mapped into a new entity, and a property
 * is left untouched when its column is NULL. The link lists fill the fields
 * ConvertAttributesToJSON reads, and the name lists fill those ConvertDictionaryToJSON reads. Both
 * converters tag each entry with a syncType of 0 or 1, chosen from the entity's own values.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using System.Data.SqlClient;
using System.Data;
using eltaVio.Entity;
using MobileBase.Utilities;


namespace eltaVio.Buisness
{
    /// <summary>
    /// Holds only static helpers and no instance state, so the only order a caller must keep is to
    /// open the connection before calling a reader method.
    /// </summary>
    class ClM_ProductAttributes : MobileBase.Buisness.ClM_Object
    {
        internal static List<ClE_ProductAttribute> ProductAttributesList(SqlConnection vrpConnection, string vrpDeviceId, int vrpNumberOfRecords)
        {
            SqlCommand clSqlCommand = new SqlCommand("sp_mob_ProductAttributesList");
            clSqlCommand.CommandType = CommandType.StoredProcedure;
            clSqlCommand.Connection = vrpConnection;

            // The using disposes the command even when ExecuteReader or a conversion throws. The
            // connection itself is not disposed and stays owned by the caller.
            using (clSqlCommand)
            {
                List<ClE_ProductAttribute> rlClBOM = new List<ClE_ProductAttribute>();
                ClE_ProductAttribute rlClBOMi;

                SqlParameter clSqlParam_numberofrecords = new SqlParameter("@numberofrecords", SqlDbType.Int);
                clSqlParam_numberofrecords.Direction = ParameterDirection.Input;
                clSqlParam_numberofrecords.Value = vrpNumberOfRecords;

                SqlParameter clSqlParam_deviceid = new SqlParameter("@device_id", SqlDbType.VarChar);
                clSqlParam_deviceid.Direction = ParameterDirection.Input;
                clSqlParam_deviceid.Value = vrpDeviceId;

                // With CommandType.StoredProcedure, SqlClient binds parameters by name, so the
                // order of these Add calls need not match the procedure's declaration.
                clSqlCommand.Parameters.Add(clSqlParam_deviceid);
                clSqlCommand.Parameters.Add(clSqlParam_numberofrecords);

                try
                {
                    using (SqlDataReader rlSqlDataReader = clSqlCommand.ExecuteReader())
                    {
                        while (rlSqlDataReader.Read())
                        {
                            rlClBOMi = new ClE_ProductAttribute();

                            // Columns are read by name, so a result set that lacks one of them
                            // throws IndexOutOfRangeException. A NULL column is skipped, which
                            // leaves that property at the entity's initial value. Convert.ToInt32
                            // throws OverflowException if a stored number does not fit in Int32.
                            if (rlSqlDataReader["cht_Id"] != DBNull.Value)
                            {
                                rlClBOMi.Id = Convert.ToInt32(rlSqlDataReader["cht_Id"]);
                            }                                                     

                            if (rlSqlDataReader["cht_IdCecha"] != DBNull.Value)
                            {
                                rlClBOMi.AttributeId = Convert.ToInt32(rlSqlDataReader["cht_IdCecha"]);
                            }

                            if (rlSqlDataReader["cht_IdTowar"] != DBNull.Value)
                            {
                                rlClBOMi.ProductId = Convert.ToInt32(rlSqlDataReader["cht_IdTowar"]);
                            }
                            
                            rlClBOM.Add(rlClBOMi);
                        }

                        rlSqlDataReader.Close();
                    }

                    // Reached only after the reader is disposed. If any row fails to convert, the
                    // exception leaves the method and the rows already read are discarded.
                    return rlClBOM;
                }
                catch (Exception ex)
                {
                    throw ex;
                }
            }
        }

        internal static List<ClE_ProductAttribute> ListProductAttributesChanges(SqlConnection vrpConnection, string vrpDeviceId, int vrpNumberOfRecords, int vrpPacketNumber, long vrpTimestamp)
        {
            SqlCommand clSqlCommand = new SqlCommand("sp_mob_ProductAttributesChangesList");
            clSqlCommand.CommandType = CommandType.StoredProcedure;
            clSqlCommand.Connection = vrpConnection;

            using (clSqlCommand)
            {
                List<ClE_ProductAttribute> rlClBOM = new List<ClE_ProductAttribute>();
                ClE_ProductAttribute rlClBOMi;


                SqlParameter clSqlParam_numberofrecords = new SqlParameter("@numberofrecords", SqlDbType.Int);
                clSqlParam_numberofrecords.Direction = ParameterDirection.Input;
                clSqlParam_numberofrecords.Value = vrpNumberOfRecords;

                SqlParameter clSqlParam_deviceid = new SqlParameter("@device_id", SqlDbType.VarChar);
                clSqlParam_deviceid.Direction = ParameterDirection.Input;
                clSqlParam_deviceid.Value = vrpDeviceId;

                // No Direction is set here, but Input is the SqlParameter default, so these two
                // behave like the explicitly marked inputs.
                SqlParameter clSqlParam_packetnumber = new SqlParameter("@packetnumber", SqlDbType.Int);
                clSqlParam_packetnumber.Value = vrpPacketNumber;

                SqlParameter clSqlParam_timestamp = new SqlParameter("@timestamp", SqlDbType.BigInt);
                clSqlParam_timestamp.Value = vrpTimestamp;
                
                clSqlCommand.Parameters.Add(clSqlParam_deviceid);
                clSqlCommand.Parameters.Add(clSqlParam_numberofrecords);
                clSqlCommand.Parameters.Add(clSqlParam_packetnumber);
                clSqlCommand.Parameters.Add(clSqlParam_timestamp);

                try
                {
                    using (SqlDataReader rlSqlDataReader = clSqlCommand.ExecuteReader())
                    {
                        while (rlSqlDataReader.Read())
                        {
                            rlClBOMi = new ClE_ProductAttribute();

                            if (rlSqlDataReader["cht_Id"] != DBNull.Value)
                            {
                                rlClBOMi.Id = Convert.ToInt32(rlSqlDataReader["cht_Id"]);
                            }                            

                            if (rlSqlDataReader["cht_IdCecha"] != DBNull.Value)
                            {
                                rlClBOMi.AttributeId = Convert.ToInt32(rlSqlDataReader["cht_IdCecha"]);
                            }

                            if (rlSqlDataReader["cht_IdTowar"] != DBNull.Value)
                            {
                                rlClBOMi.ProductId = Convert.ToInt32(rlSqlDataReader["cht_IdTowar"]);
                            }
                            
                            rlClBOM.Add(rlClBOMi);
                        }

                        rlSqlDataReader.Close();
                    }

                    return rlClBOM;
                }
                catch (Exception ex)
                {
                    throw ex;
                }
            }
        }

        /// <summary>
        /// Reads columns ctw_id and ctw_Nazwa into AttributeId and AttributeName. Id and ProductId
        /// are never set here, so entities from this list carry what ConvertDictionaryToJSON reads,
        /// not what ConvertAttributesToJSON reads.
        /// </summary>
        internal static List<ClE_ProductAttribute> AttributesDictionaryList(SqlConnection vrpConnection, string vrpDeviceId, int vrpNumberOfRecords)
        {
            SqlCommand clSqlCommand = new SqlCommand("sp_mob_ProductAttributesDictionaryList");
            clSqlCommand.CommandType = CommandType.StoredProcedure;
            clSqlCommand.Connection = vrpConnection;

            using (clSqlCommand)
            {
                List<ClE_ProductAttribute> rlClBOM = new List<ClE_ProductAttribute>();
                ClE_ProductAttribute rlClBOMi;

                SqlParameter clSqlParam_numberofrecords = new SqlParameter("@numberofrecords", SqlDbType.Int);
                clSqlParam_numberofrecords.Direction = ParameterDirection.Input;
                clSqlParam_numberofrecords.Value = vrpNumberOfRecords;

                SqlParameter clSqlParam_deviceid = new SqlParameter("@device_id", SqlDbType.VarChar);
                clSqlParam_deviceid.Direction = ParameterDirection.Input;
                clSqlParam_deviceid.Value = vrpDeviceId;

                clSqlCommand.Parameters.Add(clSqlParam_deviceid);
                clSqlCommand.Parameters.Add(clSqlParam_numberofrecords);

                try
                {
                    using (SqlDataReader rlSqlDataReader = clSqlCommand.ExecuteReader())
                    {
                        while (rlSqlDataReader.Read())
                        {
                            rlClBOMi = new ClE_ProductAttribute();

                            // These column names differ from the cht_ ones used by the link
                            // readers. Pointing this method at a procedure that returns the other
                            // column set fails with IndexOutOfRangeException.
                            if (rlSqlDataReader["ctw_id"] != DBNull.Value)
                            {
                                rlClBOMi.AttributeId = Convert.ToInt32(rlSqlDataReader["ctw_id"]);
                            }

                            if (rlSqlDataReader["ctw_Nazwa"] != DBNull.Value)
                            {
                                rlClBOMi.AttributeName = Convert.ToString(rlSqlDataReader["ctw_Nazwa"]);
                            }
                            
                            rlClBOM.Add(rlClBOMi);
                        }

                        rlSqlDataReader.Close();
                    }

                    return rlClBOM;
                }
                catch
                {
                    throw;
                }
            }
        }

        internal static List<ClE_ProductAttribute> ListProductAttrDicChanges(SqlConnection vrpConnection, int vrpPacketSize, int vrpPacketNumber, long vrpTimestamp, string vrpDeviceId)
        {
            SqlCommand clSqlCommand = new SqlCommand("sp_mob_ProductAttributesDicChangesList");
            clSqlCommand.Connection = vrpConnection;
            clSqlCommand.CommandType = CommandType.StoredProcedure;

            using (clSqlCommand)
            {
                List<ClE_ProductAttribute> rlClDFElements = new List<ClE_ProductAttribute>();

                SqlParameter clSqlParam_numberofrecords = new SqlParameter("@numberofrecords", SqlDbType.Int);
                clSqlParam_numberofrecords.Direction = ParameterDirection.Input;
                clSqlParam_numberofrecords.Value = vrpPacketSize;

                SqlParameter clSqlParam_deviceid = new SqlParameter("@device_id", SqlDbType.VarChar);
                clSqlParam_deviceid.Direction = ParameterDirection.Input;
                clSqlParam_deviceid.Value = vrpDeviceId;
               
                SqlParameter clSqlParam_packetnumber = new SqlParameter("@packetnumber", SqlDbType.Int);
                clSqlParam_packetnumber.Value = vrpPacketNumber;

                SqlParameter clSqlParam_timestamp = new SqlParameter("@timestamp", SqlDbType.BigInt);
                clSqlParam_timestamp.Value = vrpTimestamp;

                clSqlCommand.Parameters.Add(clSqlParam_deviceid);
                clSqlCommand.Parameters.Add(clSqlParam_numberofrecords);               
                clSqlCommand.Parameters.Add(clSqlParam_packetnumber);
                clSqlCommand.Parameters.Add(clSqlParam_timestamp);

                try
                {
                    using (SqlDataReader rlSqlDataReader = clSqlCommand.ExecuteReader())
                    {
                        while (rlSqlDataReader.Read())
                        {
                            ClE_ProductAttribute rlClDFElementi = new ClE_ProductAttribute();

                            if (rlSqlDataReader["ctw_id"] != DBNull.Value)
                            {
                                rlClDFElementi.AttributeId = Convert.ToInt32(rlSqlDataReader["ctw_id"]);
                            }

                            if (rlSqlDataReader["ctw_Nazwa"] != DBNull.Value)
                            {
                                rlClDFElementi.AttributeName = Convert.ToString(rlSqlDataReader["ctw_Nazwa"]);
                            }
                            
                            rlClDFElements.Add(rlClDFElementi);                            
                        }

                        rlSqlDataReader.Close();
                    }

                    return rlClDFElements;
                }
                catch
                {
                    throw;
                }
            }
        }

        /// <summary>
        /// Builds one Hashtable per attribute, collects them in an ArrayList and encodes the whole
        /// list in a single JsonEncode call. The output keeps the input order, and each input
        /// entity gives exactly one object.
        /// </summary>
        internal static string ConvertDictionaryToJSON(List<ClE_ProductAttribute> vrpAttributesD)
        {
            var rlObjectsList = new ArrayList();

            foreach (ClE_ProductAttribute rlAttribute in vrpAttributesD)
            {                
                var rlHref = new Hashtable();

                // xpa_name is always written, even when AttributeName was NULL in the database and
                // so never set.
                rlHref.Add("xpa_name", rlAttribute.AttributeName);

                // A name of exactly "0" gives syncType 0 with the attribute id under "id". Any
                // other name, including null, gives syncType 1 with the id under "xpa_id". For
                // example, AttributeId 7 named "0" yields xpa_name "0", syncType 0 and id 7. The
                // same id named "Size" yields syncType 1 and xpa_id 7.
                if (rlAttribute.AttributeName == "0")
                {
                    rlHref.Add("syncType", 0);
                    rlHref.Add("id", rlAttribute.AttributeId);
                }
                else
                {
                    rlHref.Add("syncType", 1);
                    rlHref.Add("xpa_id", rlAttribute.AttributeId);
                }
                                
                rlObjectsList.Add(rlHref);
            }

            return JSON.JSON.JsonEncode(rlObjectsList);
        }

        /// <summary>
        /// Every entry gets ppa_pr_id and ppa_xpr_id, and those two values then decide the syncType
        /// and which key carries Id.
        /// </summary>
        internal static string ConvertAttributesToJSON(List<ClE_ProductAttribute> vrpAttributes)
        {
            var rlObjectsList = new ArrayList();

            foreach (ClE_ProductAttribute rlAttribute in vrpAttributes)
            {                
                var rlHref = new Hashtable();

                rlHref.Add("ppa_pr_id", rlAttribute.ProductId);
                rlHref.Add("ppa_xpr_id", rlAttribute.AttributeId);

                // Only when both ProductId and AttributeId are 0 does the entry get syncType 0
                // with Id under "id". If either is nonzero, it gets syncType 1 with Id under
                // "ppa_id". For example, Id 12, ProductId 0 and AttributeId 5 give syncType 1 and
                // ppa_id 12, while Id 12 with both ids zero gives syncType 0 and id 12.
                if ((rlAttribute.ProductId == 0) && (rlAttribute.AttributeId == 0))
                {
                    rlHref.Add("syncType", 0);
                    rlHref.Add("id", rlAttribute.Id);
                }
                else
                {
                    rlHref.Add("syncType", 1);
                    rlHref.Add("ppa_id", rlAttribute.Id);
                }

                rlObjectsList.Add(rlHref);
            }

            return JSON.JSON.JsonEncode(rlObjectsList);
        }
    }
}
