/*
 * Reads document lines for a device and shapes them for JSON. GetCount runs whatever stored
 * procedure name it is given, with a document id and type, and returns the scalar as an int.
 * ListDocumentPosition reads the lines from sp_mob_DocumentPositionList and maps the ob_, dok_ and
 * tw_ columns onto ClE_DocumentPosition. ConvertToJSON turns that list into an ArrayList of
 * dl_-keyed Hashtables and leaves encoding to the caller. This GetCount overloads the inherited
 * one by adding the document id and type.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Data;
using System.Collections;
using eltaVio.Entity;
using MobileBase.Buisness;

namespace eltaVio.Buisness
{
    class ClM_DocumentPosition : ClM_Object
    {
        internal static int GetCount(SqlConnection vrpConnection,
                                     string vrpDeviceId,
                                     string vrpProcedure,
                                     int vrpDocumentId,
                                     int vrpDocumentType)
        {
            SqlCommand vlpSQLCommand = new SqlCommand(vrpProcedure);
            vlpSQLCommand.CommandType = CommandType.StoredProcedure;
            vlpSQLCommand.Connection = vrpConnection;

            using (SqlCommand vlpCommand = vlpSQLCommand)
            {
                SqlParameter vlpSQLDocumentId = new SqlParameter("@doc_Id", SqlDbType.Int);
                vlpSQLDocumentId.Direction = ParameterDirection.Input;
                vlpSQLDocumentId.Value = vrpDocumentId;

                SqlParameter vlpSQLDeviceId = new SqlParameter("@device_id", SqlDbType.VarChar);
                vlpSQLDeviceId.Direction = ParameterDirection.Input;
                vlpSQLDeviceId.Value = vrpDeviceId;

                SqlParameter vlpSQLIsFromTmpTable = new SqlParameter("@resume", SqlDbType.VarChar);
                vlpSQLIsFromTmpTable.Direction = ParameterDirection.Input;
                vlpSQLIsFromTmpTable.Value = 0;

                SqlParameter vlpSQLDocumentType = new SqlParameter("@doc_type", SqlDbType.Int);
                vlpSQLDocumentType.Direction = ParameterDirection.Input;
                vlpSQLDocumentType.Value = vrpDocumentType;

                vlpCommand.Parameters.Add(vlpSQLDeviceId);
                vlpCommand.Parameters.Add(vlpSQLDocumentId);
                vlpCommand.Parameters.Add(vlpSQLIsFromTmpTable);
                vlpCommand.Parameters.Add(vlpSQLDocumentType);

                try
                {
                    // ExecuteScalar returns null when there are no rows, and Convert.ToInt32 turns
                    // that into 0; a DBNull scalar throws InvalidCastException instead.
                    return Convert.ToInt32(vlpCommand.ExecuteScalar());
                }
                catch
                {
                    throw;
                }
            }
        }

        internal static List<ClE_DocumentPosition> ListDocumentPosition(SqlConnection vrpConnection,
                                                                        string vrpDeviceId,
                                                                        int vrpNumber,
                                                                        int vrpDocumentType)
        {
            SqlCommand vlpSQLCommand = new SqlCommand("sp_mob_DocumentPositionList");
            vlpSQLCommand.CommandType = CommandType.StoredProcedure;
            vlpSQLCommand.Connection = vrpConnection;

            using (SqlCommand vlpCommand = vlpSQLCommand)
            {
                List<ClE_DocumentPosition> vlpObjectsList = new List<ClE_DocumentPosition>();
                ClE_DocumentPosition vlpObject = null;

                //zostawienie parametrow i ich wartosci - wersja baz ASA
                SqlParameter vlpSQLDeviceId = new SqlParameter("@device_id", SqlDbType.VarChar);
                vlpSQLDeviceId.Direction = ParameterDirection.Input;
                vlpSQLDeviceId.Value = vrpDeviceId;

                SqlParameter vlpSQLNumberOfRecords = new SqlParameter("@numberofrecords", SqlDbType.Int);
                vlpSQLNumberOfRecords.Direction = ParameterDirection.Input;
                vlpSQLNumberOfRecords.Value = vrpNumber;

                SqlParameter vlpSQLDocumentType = new SqlParameter("@doc_type", SqlDbType.Int);
                vlpSQLDocumentType.Direction = ParameterDirection.Input;
                vlpSQLDocumentType.Value = vrpDocumentType;

                vlpCommand.Parameters.Add(vlpSQLDeviceId);
                vlpCommand.Parameters.Add(vlpSQLNumberOfRecords);
                vlpCommand.Parameters.Add(vlpSQLDocumentType);

                try
                {
                    using (SqlDataReader vlpDataReader = vlpCommand.ExecuteReader())
                    {
                        while (vlpDataReader.Read())
                        {
                            // Each row builds a new entity. DBNull columns are skipped, so a NULL
                            // price keeps whatever value the entity starts with rather than an
                            // explicit zero.
                            vlpObject = new ClE_DocumentPosition();

                            if (vlpDataReader["ob_Id"] != DBNull.Value)
                            {
                                vlpObject.Id = Convert.ToInt32(vlpDataReader["ob_Id"]);
                            }

                            if (vlpDataReader["ob_Status"] != DBNull.Value)
                            {
                                // ob_Status is converted to Int16, so a value outside
                                // -32768..32767 throws OverflowException and the whole list call
                                // fails.
                                vlpObject.Status = Convert.ToInt16(vlpDataReader["ob_Status"]);
                            }

                            if (vlpDataReader["ob_DokHanId"] != DBNull.Value)
                            {
                                vlpObject.DocumentId = Convert.ToInt32(vlpDataReader["ob_DokHanId"]);
                            }

                            if (vlpDataReader["ob_TowId"] != DBNull.Value)
                            {
                                vlpObject.ProductId = Convert.ToInt32(vlpDataReader["ob_TowId"]);
                            }

                            if (vlpDataReader["ob_Ilosc"] != DBNull.Value)
                            {
                                vlpObject.Quantity = Convert.ToDecimal(vlpDataReader["ob_Ilosc"]);
                            }

                            if (vlpDataReader["ob_Jm"] != DBNull.Value)
                            {
                                vlpObject.UnitOfMeasurement = Convert.ToString(vlpDataReader["ob_Jm"]);
                            }

                            if (vlpDataReader["ob_CenaNetto"] != DBNull.Value)
                            {
                                vlpObject.PriceNet = Convert.ToDecimal(vlpDataReader["ob_CenaNetto"]);
                            }

                            if (vlpDataReader["ob_CenaBrutto"] != DBNull.Value)
                            {
                                vlpObject.PriceGros = Convert.ToDecimal(vlpDataReader["ob_CenaBrutto"]);
                            }

                            if (vlpDataReader["ob_VatId"] != DBNull.Value)
                            {
                                vlpObject.VatId = Convert.ToInt32(vlpDataReader["ob_VatId"]);
                            }

                            // The currency and product name come from dok_ and tw_ columns rather
                            // than ob_ ones, so the procedure's result must carry them on every
                            // line row. The currency is stored in the property spelled Currnecy.
                            if (vlpDataReader["dok_Waluta"] != DBNull.Value)
                            {
                                vlpObject.Currnecy = Convert.ToString(vlpDataReader["dok_Waluta"]);
                            }

                            if (vlpDataReader["ob_Rabat"] != DBNull.Value)
                            {
                                vlpObject.Discount = Convert.ToDecimal(vlpDataReader["ob_Rabat"]);
                            }

                            if (vlpDataReader["tw_Nazwa"] != DBNull.Value)
                            {
                                vlpObject.Name = Convert.ToString(vlpDataReader["tw_Nazwa"]);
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
        /// Returns an ArrayList of Hashtables rather than a string, so the caller has to encode it
        /// or place it inside a larger object. Status goes out as dl_type and Discount as dl_tdval.
        /// Every key is written for each line, even when the entity property was never set.
        /// </summary>
        internal static ArrayList ConvertToJSON(List<ClE_DocumentPosition> vrpObjectList)
        {
            try
            {
                ArrayList vlpObjectList = new ArrayList();

                foreach (ClE_DocumentPosition vlpObject in vrpObjectList)
                {
                    Hashtable vlpHashtable = new Hashtable();

                    vlpHashtable.Add("dl_id", vlpObject.Id);
                    vlpHashtable.Add("dl_type", vlpObject.Status);
                    vlpHashtable.Add("dl_do_id", vlpObject.DocumentId);
                    vlpHashtable.Add("dl_pr_id", vlpObject.ProductId);
                    vlpHashtable.Add("dl_quan", vlpObject.Quantity);
                    vlpHashtable.Add("dl_um", vlpObject.UnitOfMeasurement);
                    vlpHashtable.Add("dl_pricenet", vlpObject.PriceNet);
                    vlpHashtable.Add("dl_pricegros", vlpObject.PriceGros);
                    vlpHashtable.Add("dl_xva_id", vlpObject.VatId);
                    vlpHashtable.Add("dl_pricecursymbol", vlpObject.Currnecy);
                    vlpHashtable.Add("dl_tdval", vlpObject.Discount);
                    vlpHashtable.Add("dl_name", vlpObject.Name);

                    vlpObjectList.Add(vlpHashtable);
                }

                // An empty input gives an empty ArrayList.
                return vlpObjectList;
            }
            catch
            {
                throw;
            }
        }
    }
}
