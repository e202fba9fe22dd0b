/*
 * Reads settlement documents through SQL Server stored procedures into ClE_DocumentSettlement
 * objects, turns them into Hashtables or JSON for a device, and writes settlement payments that a
 * device sends back. ListDocumentSettlement and ListDocumentSettlementChanges build lists that
 * ConvertToJSON encodes. DocumentGet loads one document and passes it through ConvertToHashtable.
 * DocumentSettlementAdd makes one stored procedure call per incoming Hashtable, reusing the same
 * parameter objects, and returns the handled msd_id values as JSON. Every method uses the
 * connection it is given and never opens or closes it, so the caller must pass an already open
 * connection.
 */
using System;
using System.Data;
using System.Collections;
using System.Collections.Generic;

using System.Data.SqlClient;
using eltaVio.Entity;

namespace eltaVio.Buisness
{
    /**
     * @class ClM_DocumentSettlement
     * @brief Class responsible for maintaining Document Settlements in database
     */
    class ClM_DocumentSettlement : MobileBase.Buisness.ClM_Object
    {
        /// <summary>
        /// Runs sp_mob_DocumentsSettlementList with the record limit and device id and builds one
        /// entity per returned row. A NULL column leaves that property at whatever default the
        /// entity has. No rows gives an empty list, and any SQL or conversion error is rethrown to
        /// the caller. The column-to-property mapping is repeated in ListDocumentSettlementChanges
        /// and DocumentGet, so a column change must be made in all three.
        /// </summary>
        internal static List<ClE_DocumentSettlement> ListDocumentSettlement(
            SqlConnection vrpConnection,
            int vrpNumberOfRecords,
            string vrpDeviceId
        )
        {
            // The command is created before the using block, and that block disposes it once the
            // method returns or throws.
            SqlCommand vlSqlCommand = new SqlCommand("sp_mob_DocumentsSettlementList");
            vlSqlCommand.CommandType = CommandType.StoredProcedure;
            vlSqlCommand.Connection = vrpConnection;

            using (vlSqlCommand)
            {
                List<ClE_DocumentSettlement> vlDocumentsList = new List<ClE_DocumentSettlement>();
                ClE_DocumentSettlement vlDocument = null;

                SqlParameter vlNumberOfRecordsParam = new SqlParameter("@numberofrecords", SqlDbType.Int);
                vlNumberOfRecordsParam.Direction = ParameterDirection.Input;
                vlNumberOfRecordsParam.Value = vrpNumberOfRecords;

                SqlParameter vlDeviceId = new SqlParameter("@device_id", SqlDbType.VarChar);
                vlDeviceId.Direction = ParameterDirection.Input;
                vlDeviceId.Value = vrpDeviceId;


                // With CommandType.StoredProcedure, SqlClient matches parameters by name, so the
                // order of these Add calls does not matter.
                vlSqlCommand.Parameters.Add(vlDeviceId);
                vlSqlCommand.Parameters.Add(vlNumberOfRecordsParam);

                try
                {
                    using (SqlDataReader readerDocument = vlSqlCommand.ExecuteReader())
                    {
                        while (readerDocument.Read())
                        {
                            // A fresh entity for each row keeps list entries from sharing state;
                            // reusing one instance would make every entry reference the last row.
                            vlDocument = new ClE_DocumentSettlement();

                            // Each column is checked against DBNull first because Convert.ToInt32
                            // and the other Convert calls throw InvalidCastException on
                            // DBNull.Value.
                            if (readerDocument["dok_Id"] != DBNull.Value)
                            {
                                vlDocument.Id = Convert.ToInt32(readerDocument["dok_Id"]);
                            }
                            if (readerDocument["dok_Typ"] != DBNull.Value)
                            {
                                vlDocument.Type = Convert.ToInt32(readerDocument["dok_Typ"]);
                            }
                            if (readerDocument["dok_MagId"] != DBNull.Value)
                            {
                                vlDocument.WarehouseId = Convert.ToInt32(readerDocument["dok_MagId"]);
                            }
                            if (readerDocument["dok_NrPelny"] != DBNull.Value)
                            {
                                vlDocument.DokNumber = Convert.ToString(readerDocument["dok_NrPelny"]);
                            }
                            if (readerDocument["dok_DataWyst"] != DBNull.Value)
                            {
                                vlDocument.IssueDate = Convert.ToDateTime(readerDocument["dok_DataWyst"]);
                            }
                            if (readerDocument["dok_DataMag"] != DBNull.Value)
                            {
                                vlDocument.SellDate= Convert.ToDateTime(readerDocument["dok_DataMag"]);
                            }
                            if (readerDocument["dok_TerminRealizacji"] != DBNull.Value)
                            {
                                vlDocument.RealisationDate = Convert.ToDateTime(readerDocument["dok_TerminRealizacji"]);
                            }
                            if (readerDocument["dok_PlatnikId"] != DBNull.Value)
                            {
                                vlDocument.PayerId = Convert.ToInt32(readerDocument["dok_PlatnikId"]);
                            }
                            if (readerDocument["dok_OdbiorcaId"] != DBNull.Value)
                            {
                                vlDocument.RecieverId = Convert.ToInt32(readerDocument["dok_OdbiorcaId"]);
                            }
                            if (readerDocument["dok_PlatTermin"] != DBNull.Value)
                            {
                                vlDocument.PaymentDate = Convert.ToDateTime(readerDocument["dok_PlatTermin"]);
                            }
                            if (readerDocument["dok_Waluta"] != DBNull.Value)
                            {
                                vlDocument.Currency = Convert.ToString(readerDocument["dok_Waluta"]);
                            }
                            if (readerDocument["dok_WartNetto"] != DBNull.Value)
                            {
                                vlDocument.NettValue = Convert.ToDecimal(readerDocument["dok_WartNetto"]);
                            }
                            if (readerDocument["dok_WartBrutto"] != DBNull.Value)
                            {
                                vlDocument.GrossValue = Convert.ToDecimal(readerDocument["dok_WartBrutto"]);
                            }
                            if (readerDocument["dok_KwDoZaplaty"] != DBNull.Value)
                            {
                                vlDocument.LeftToPay = Convert.ToDecimal(readerDocument["dok_KwDoZaplaty"]);
                            }
                            if (readerDocument["dok_Tytul"] != DBNull.Value)
                            {
                                vlDocument.Title = Convert.ToString(readerDocument["dok_Tytul"]);
                            }
                            if (readerDocument["dok_Status"] != DBNull.Value)
                            {
                                // Status is converted to Int16, so a database value outside the
                                // short range throws OverflowException and aborts the whole list.
                                vlDocument.Status = Convert.ToInt16(readerDocument["dok_Status"]);
                            }
                            if (readerDocument["dok_DoDokId"] != DBNull.Value)
                            {
                                // ConnectedDocId is emitted as do_do_id by ConvertToJSON but is
                                // not included by ConvertToHashtable.
                                vlDocument.ConnectedDocId = Convert.ToInt32(readerDocument["dok_DoDokId"]);
                            }
                            if (readerDocument["nzf_IdKategorii"] != DBNull.Value)
                            {
                                vlDocument.DocumentCategory = Convert.ToInt32(readerDocument["nzf_IdKategorii"]);
                            }

                            vlDocumentsList.Add(vlDocument);
                        }

                        // The explicit Close happens before the using block disposes the reader;
                        // the list is complete at this point.
                        readerDocument.Close();
                    }

                    return vlDocumentsList;
                }
                catch
                {
                    // A bare throw rethrows with the original stack trace, and the enclosing using
                    // still disposes the command.
                    throw;
                }
            }
        }

        internal static List<ClE_DocumentSettlement> ListDocumentSettlementChanges(
            SqlConnection vrpConnection,
            int vrpNumberOfRecords,
            int vrpPacketNumber,
            long vrpTimestamp,
            string vrpDeviceId
        )
        {
            SqlCommand vlSqlCommand = new SqlCommand("sp_mob_DocumentsSettlementChangesList");
            vlSqlCommand.CommandType = CommandType.StoredProcedure;
            vlSqlCommand.Connection = vrpConnection;

            using (vlSqlCommand)
            {
                List<ClE_DocumentSettlement> vlDocumentsList = new List<ClE_DocumentSettlement>();
                ClE_DocumentSettlement vlDocument = null;

                SqlParameter vlNumberOfRecordsParam = new SqlParameter("@numberofrecords", SqlDbType.Int);
                vlNumberOfRecordsParam.Direction = ParameterDirection.Input;
                vlNumberOfRecordsParam.Value = vrpNumberOfRecords;

                SqlParameter vlDeviceId = new SqlParameter("@device_id", SqlDbType.VarChar);
                vlDeviceId.Direction = ParameterDirection.Input;
                vlDeviceId.Value = vrpDeviceId;

                SqlParameter vlPacketNumberParam = new SqlParameter("@packetnumber", SqlDbType.Int);
                vlPacketNumberParam.Direction = ParameterDirection.Input;
                vlPacketNumberParam.Value = vrpPacketNumber;

                SqlParameter vlTimestampParam = new SqlParameter("@timestamp", SqlDbType.BigInt);
                vlTimestampParam.Direction = ParameterDirection.Input;
                vlTimestampParam.Value = vrpTimestamp;

                // This Add order differs from ListDocumentSettlement, which is harmless because
                // stored procedure parameters are bound by name.
                vlSqlCommand.Parameters.Add(vlTimestampParam);
                vlSqlCommand.Parameters.Add(vlNumberOfRecordsParam);
                vlSqlCommand.Parameters.Add(vlDeviceId);
                vlSqlCommand.Parameters.Add(vlPacketNumberParam);

                try
                {
                    using (SqlDataReader readerDocument = vlSqlCommand.ExecuteReader())
                    {
                        while (readerDocument.Read())
                        {
                            vlDocument = new ClE_DocumentSettlement();

                            if (readerDocument["dok_Id"] != DBNull.Value)
                            {
                                vlDocument.Id = Convert.ToInt32(readerDocument["dok_Id"]);
                            }
                            if (readerDocument["dok_Typ"] != DBNull.Value)
                            {
                                vlDocument.Type = Convert.ToInt32(readerDocument["dok_Typ"]);
                            }
                            if (readerDocument["dok_MagId"] != DBNull.Value)
                            {
                                vlDocument.WarehouseId = Convert.ToInt32(readerDocument["dok_MagId"]);
                            }
                            if (readerDocument["dok_NrPelny"] != DBNull.Value)
                            {
                                vlDocument.DokNumber = Convert.ToString(readerDocument["dok_NrPelny"]);
                            }
                            if (readerDocument["dok_DataWyst"] != DBNull.Value)
                            {
                                vlDocument.IssueDate = Convert.ToDateTime(readerDocument["dok_DataWyst"]);
                            }
                            if (readerDocument["dok_DataMag"] != DBNull.Value)
                            {
                                vlDocument.SellDate = Convert.ToDateTime(readerDocument["dok_DataMag"]);
                            }
                            if (readerDocument["dok_TerminRealizacji"] != DBNull.Value)
                            {
                                vlDocument.RealisationDate = Convert.ToDateTime(readerDocument["dok_TerminRealizacji"]);
                            }
                            if (readerDocument["dok_PlatnikId"] != DBNull.Value)
                            {
                                vlDocument.PayerId = Convert.ToInt32(readerDocument["dok_PlatnikId"]);
                            }
                            if (readerDocument["dok_OdbiorcaId"] != DBNull.Value)
                            {
                                vlDocument.RecieverId = Convert.ToInt32(readerDocument["dok_OdbiorcaId"]);
                            }
                            if (readerDocument["dok_PlatTermin"] != DBNull.Value)
                            {
                                vlDocument.PaymentDate = Convert.ToDateTime(readerDocument["dok_PlatTermin"]);
                            }
                            if (readerDocument["dok_Waluta"] != DBNull.Value)
                            {
                                vlDocument.Currency = Convert.ToString(readerDocument["dok_Waluta"]);
                            }
                            if (readerDocument["dok_WartNetto"] != DBNull.Value)
                            {
                                vlDocument.NettValue = Convert.ToDecimal(readerDocument["dok_WartNetto"]);
                            }
                            if (readerDocument["dok_WartBrutto"] != DBNull.Value)
                            {
                                vlDocument.GrossValue = Convert.ToDecimal(readerDocument["dok_WartBrutto"]);
                            }
                            if (readerDocument["dok_KwDoZaplaty"] != DBNull.Value)
                            {
                                vlDocument.LeftToPay = Convert.ToDecimal(readerDocument["dok_KwDoZaplaty"]);
                            }
                            if (readerDocument["dok_Tytul"] != DBNull.Value)
                            {
                                vlDocument.Title = Convert.ToString(readerDocument["dok_Tytul"]);
                            }
                            if (readerDocument["dok_Status"] != DBNull.Value)
                            {
                                vlDocument.Status = Convert.ToInt16(readerDocument["dok_Status"]);
                            }
                            if (readerDocument["dok_DoDokId"] != DBNull.Value)
                            {
                                vlDocument.ConnectedDocId = Convert.ToInt32(readerDocument["dok_DoDokId"]);
                            }
                            if (readerDocument["nzf_IdKategorii"] != DBNull.Value)
                            {
                                vlDocument.DocumentCategory = Convert.ToInt32(readerDocument["nzf_IdKategorii"]);
                            }

                            vlDocumentsList.Add(vlDocument);
                        }

                        // The reader is closed here, and the list is returned only after every row
                        // has been read.
                        readerDocument.Close();
                    }

                    return vlDocumentsList;
                }
                catch
                {
                    throw;
                }
            }
        }

        internal static Hashtable DocumentGet(SqlConnection vrpConnection, int vrpDocId)
        {
            SqlCommand vlSqlCommand = new SqlCommand("sp_mob_DocumentsSettlementGet");
            vlSqlCommand.Connection = vrpConnection;
            vlSqlCommand.CommandType = CommandType.StoredProcedure;

            using (vlSqlCommand)
            {
                SqlParameter vlDocIdParam = new SqlParameter("@nzf_Id", SqlDbType.Int);
                vlDocIdParam.Direction = ParameterDirection.Input;
                vlDocIdParam.Value = vrpDocId;

                vlSqlCommand.Parameters.Add(vlDocIdParam);

                try
                {
                    // Created outside the loop on purpose, so a call that returns no rows still
                    // yields a Hashtable and not a null.
                    ClE_DocumentSettlement vlDocument = new ClE_DocumentSettlement();

                    using (SqlDataReader readerDoc = vlSqlCommand.ExecuteReader())
                    {
                        while (readerDoc.Read())
                        {
                            if (readerDoc["dok_Id"] != DBNull.Value)
                            {
                                vlDocument.Id = Convert.ToInt32(readerDoc["dok_Id"]);
                            }
                            if (readerDoc["dok_Typ"] != DBNull.Value)
                            {
                                vlDocument.Type = Convert.ToInt32(readerDoc["dok_Typ"]);
                            }
                            if (readerDoc["dok_MagId"] != DBNull.Value)
                            {
                                vlDocument.WarehouseId = Convert.ToInt32(readerDoc["dok_MagId"]);
                            }
                            if (readerDoc["dok_NrPelny"] != DBNull.Value)
                            {
                                vlDocument.DokNumber = Convert.ToString(readerDoc["dok_NrPelny"]);
                            }
                            if (readerDoc["dok_DataWyst"] != DBNull.Value)
                            {
                                vlDocument.IssueDate = Convert.ToDateTime(readerDoc["dok_DataWyst"]);
                            }
                            if (readerDoc["dok_DataMag"] != DBNull.Value)
                            {
                                vlDocument.SellDate = Convert.ToDateTime(readerDoc["dok_DataMag"]);
                            }
                            if (readerDoc["dok_TerminRealizacji"] != DBNull.Value)
                            {
                                vlDocument.RealisationDate = Convert.ToDateTime(readerDoc["dok_TerminRealizacji"]);
                            }
                            if (readerDoc["dok_PlatnikId"] != DBNull.Value)
                            {
                                vlDocument.PayerId = Convert.ToInt32(readerDoc["dok_PlatnikId"]);
                            }
                            if (readerDoc["dok_OdbiorcaId"] != DBNull.Value)
                            {
                                vlDocument.RecieverId = Convert.ToInt32(readerDoc["dok_OdbiorcaId"]);
                            }
                            if (readerDoc["dok_PlatTermin"] != DBNull.Value)
                            {
                                vlDocument.PaymentDate = Convert.ToDateTime(readerDoc["dok_PlatTermin"]);
                            }
                            if (readerDoc["dok_Waluta"] != DBNull.Value)
                            {
                                vlDocument.Currency = Convert.ToString(readerDoc["dok_Waluta"]);
                            }
                            if (readerDoc["dok_WartNetto"] != DBNull.Value)
                            {
                                vlDocument.NettValue = Convert.ToDecimal(readerDoc["dok_WartNetto"]);
                            }
                            if (readerDoc["dok_WartBrutto"] != DBNull.Value)
                            {
                                vlDocument.GrossValue = Convert.ToDecimal(readerDoc["dok_WartBrutto"]);
                            }
                            if (readerDoc["dok_KwDoZaplaty"] != DBNull.Value)
                            {
                                vlDocument.LeftToPay = Convert.ToDecimal(readerDoc["dok_KwDoZaplaty"]);
                            }
                            if (readerDoc["dok_Tytul"] != DBNull.Value)
                            {
                                vlDocument.Title = Convert.ToString(readerDoc["dok_Tytul"]);
                            }
                            if (readerDoc["dok_Status"] != DBNull.Value)
                            {
                                vlDocument.Status = Convert.ToInt16(readerDoc["dok_Status"]);
                            }
                            if (readerDoc["dok_DoDokId"] != DBNull.Value)
                            {
                                vlDocument.ConnectedDocId = Convert.ToInt32(readerDoc["dok_DoDokId"]);
                            }
                            if (readerDoc["nzf_IdKategorii"] != DBNull.Value)
                            {
                                vlDocument.DocumentCategory = Convert.ToInt32(readerDoc["nzf_IdKategorii"]);
                            }
                        }

                        readerDoc.Close();
                    }

                    // Conversion runs only after the reader is closed. ConvertToHashtable omits
                    // ConnectedDocId even though it is read above.
                    return ConvertToHashtable(vlDocument);
                }
                catch
                {
                    throw;
                }
            }
        }

        /// <summary>
        /// Maps one entity to device-side keys and converts the four DateTime properties with
        /// Cl_Converter.ConvertDateTimeToLong. Unlike ConvertToJSON it adds no syncType and no
        /// do_do_id, and it always uses do_id for the id. A null vrpDocument throws
        /// NullReferenceException when the first property is read.
        /// </summary>
        internal static Hashtable ConvertToHashtable(ClE_DocumentSettlement vrpDocument)
        {
            try
            {
                // The collection initializer calls Add for each pair, so a repeated key here would
                // throw ArgumentException at run time.
                Hashtable htObject = new Hashtable()
                {
                    { "do_id", vrpDocument.Id },
                    { "do_type", vrpDocument.Type },
                    { "do_xwa_id", vrpDocument.WarehouseId },
                    { "do_nrful", vrpDocument.DokNumber },
                    { "do_dateiss", MobileBase.Utilities.Cl_Converter.ConvertDateTimeToLong( vrpDocument.IssueDate )},
                    { "do_datesal", MobileBase.Utilities.Cl_Converter.ConvertDateTimeToLong( vrpDocument.SellDate )},
                    { "do_datereal", MobileBase.Utilities.Cl_Converter.ConvertDateTimeToLong( vrpDocument.RealisationDate )},
                    { "do_cu_idpay", vrpDocument.PayerId },
                    { "do_cu_idrec", vrpDocument.RecieverId },
                    { "do_datepay", MobileBase.Utilities.Cl_Converter.ConvertDateTimeToLong( vrpDocument.PaymentDate )},
                    { "do_pricecursymbol", vrpDocument.Currency },
                    { "do_valnet", vrpDocument.NettValue },
                    { "do_valgros", vrpDocument.GrossValue },
                    { "do_valrest", vrpDocument.LeftToPay},
                    { "do_title", vrpDocument.Title },
                    { "do_status", vrpDocument.Status },
                    { "do_dca_id", vrpDocument.DocumentCategory },
                 };

                return htObject;
            }
            catch
            {
                throw;
            }
        }

        /// <summary>
        /// Encodes a list of entities as a JSON array of Hashtables, one per entity, in list order.
        /// Each entity is first classed as empty or not, and that choice sets which id key and
        /// which syncType value it gets. The other keys are the same in both cases and also include
        /// do_do_id, which ConvertToHashtable leaves out.
        /// </summary>
        internal static string ConvertToJSON(List<ClE_DocumentSettlement> vrpObjectsList)
        {
            try
            {
                ArrayList vlDocumentsList = new ArrayList();

                bool bEmptyDoc;

                foreach (ClE_DocumentSettlement vlDocument in vrpObjectsList)
                {
                    // All three conditions must hold for a document to count as empty. For
                    // example, GrossValue 0, WarehouseId 0 and Currency "EUR" is not empty, so it
                    // gets do_id and syncType 1. GrossValue 0, WarehouseId 0 and Currency "0" gets
                    // id and syncType 0.
                    if (vlDocument.GrossValue == 0 && vlDocument.Currency == "0" && vlDocument.WarehouseId == 0 )
                    {
                        bEmptyDoc = true;
                    }
                    else
                    {
                        bEmptyDoc = false;
                    }

                    Hashtable htObject = new Hashtable();

                    // The two ifs test complementary conditions, so exactly one runs and each
                    // Hashtable holds exactly one of "do_id" or "id". This matches the flags
                    // converter, which also uses "id" when syncType is 0.
                    if (!bEmptyDoc)
                    {
                        htObject.Add("do_id", vlDocument.Id);
                        htObject.Add("syncType", 1);
                    }

                    if (bEmptyDoc)
                    {
                        htObject.Add("id", vlDocument.Id);
                        htObject.Add("syncType", 0);
                    }

                    // These keys are added for every document, so the device receives the same
                    // field set whichever id key was chosen.
                    htObject.Add("do_type", vlDocument.Type);
                    htObject.Add("do_xwa_id", vlDocument.WarehouseId);
                    htObject.Add("do_nrful", vlDocument.DokNumber);
                    htObject.Add("do_dateiss", MobileBase.Utilities.Cl_Converter.ConvertDateTimeToLong(vlDocument.IssueDate));
                    htObject.Add("do_datesal", MobileBase.Utilities.Cl_Converter.ConvertDateTimeToLong(vlDocument.SellDate));
                    htObject.Add("do_datereal", MobileBase.Utilities.Cl_Converter.ConvertDateTimeToLong(vlDocument.RealisationDate));
                    htObject.Add("do_cu_idpay", vlDocument.PayerId);
                    htObject.Add("do_cu_idrec", vlDocument.RecieverId);
                    htObject.Add("do_datepay", MobileBase.Utilities.Cl_Converter.ConvertDateTimeToLong(vlDocument.PaymentDate));
                    htObject.Add("do_pricecursymbol", vlDocument.Currency);
                    htObject.Add("do_valnet", vlDocument.NettValue);
                    htObject.Add("do_valgros", vlDocument.GrossValue);
                    htObject.Add("do_valrest", vlDocument.LeftToPay);
                    htObject.Add("do_title", vlDocument.Title);
                    htObject.Add("do_status", vlDocument.Status);
                    htObject.Add("do_do_id", vlDocument.ConnectedDocId);
                    htObject.Add("do_dca_id", vlDocument.DocumentCategory);         

                    vlDocumentsList.Add(htObject);
                }

                // The whole ArrayList is serialized in one call, so the result is a single JSON
                // array.
                return JSON.JSON.JsonEncode(vlDocumentsList);
            }
            catch
            {
                throw;
            }
        }

        /// <summary>
        /// Stores each payment Hashtable in vrpData through sp_mob_SettlementDocumentAdd and
        /// returns a JSON array of {"msd_id": ...} entries in input order. Every element must be a
        /// Hashtable, or the foreach cast throws InvalidCastException. A missing numeric key reads
        /// as null, which Convert turns into 0. There is no transaction here, so calls already
        /// executed before a failing element are not undone by this method, and the exception
        /// propagates with no JSON returned.
        /// </summary>
        internal static string DocumentSettlementAdd(SqlConnection vrpConnection, ArrayList vrpData, string vrpDeviceId)
        {
            try
            {
                ArrayList vlReturnList = new ArrayList();

                SqlCommand vlSqlCommand = new SqlCommand("sp_mob_SettlementDocumentAdd");
                vlSqlCommand.CommandType = CommandType.StoredProcedure;
                vlSqlCommand.Connection = vrpConnection;

                using (vlSqlCommand)
                {
                    // The device id is set once, outside the loop, because it is the same for
                    // every element; the other parameters get new values per element.
                    SqlParameter vlDeviceIdParam = new SqlParameter("@device_id", SqlDbType.VarChar);
                    vlDeviceIdParam.Value = vrpDeviceId;

                    // SqlDbType.Money takes the decimal produced from msd_valpay.
                    SqlParameter vlValueParam = new SqlParameter("@value", SqlDbType.Money);
                    SqlParameter vlNzfIdParam = new SqlParameter("@nzf_id", SqlDbType.Int);
                    SqlParameter vlMsdIdParam = new SqlParameter("@msd_id", SqlDbType.Int);
                    SqlParameter vlIsIdParam = new SqlParameter("@is_id", SqlDbType.Int);

                    SqlParameter vlNumberParam = new SqlParameter("@number", SqlDbType.VarChar);
                    SqlParameter vlObTypeParam = new SqlParameter("@obType", SqlDbType.Int);

                    vlSqlCommand.Parameters.Add(vlDeviceIdParam);
                    vlSqlCommand.Parameters.Add(vlValueParam);
                    vlSqlCommand.Parameters.Add(vlNzfIdParam);
                    vlSqlCommand.Parameters.Add(vlMsdIdParam);
                    vlSqlCommand.Parameters.Add(vlIsIdParam);
                    vlSqlCommand.Parameters.Add(vlNumberParam);
                    vlSqlCommand.Parameters.Add(vlObTypeParam);

                    // The same SqlParameter objects are reused for every element, and their Value
                    // is overwritten before each ExecuteNonQuery.
                    foreach (Hashtable hshData in vrpData)
                    {
                        vlValueParam.Value = Convert.ToDecimal(hshData["msd_valpay"]);
                        vlNzfIdParam.Value = Convert.ToInt32(hshData["msd_obid"]);
                        vlMsdIdParam.Value = Convert.ToInt32(hshData["msd_id"]);
                        vlIsIdParam.Value = Convert.ToInt32(hshData["msd_is_id"]);

                        vlNumberParam.Value = Convert.ToString(hshData["msd_obnumber"]);
                        vlObTypeParam.Value = Convert.ToInt32(hshData["msd_obtype"]);

                        // One round trip per element. The affected-row count is ignored, so an
                        // element the procedure does not change is still reported as handled.
                        vlSqlCommand.ExecuteNonQuery();

                        Hashtable htValue = new Hashtable();
                        // The raw msd_id object from the input is echoed back, not the converted
                        // int. For example, input elements with msd_id 7 and 9 produce
                        // [{"msd_id":7},{"msd_id":9}].
                        htValue.Add("msd_id", hshData["msd_id"]);

                        vlReturnList.Add(htValue);
                    }
                }

                return JSON.JSON.JsonEncode(vlReturnList);
            }
            catch
            {
                throw;
            }
        }
    }
}
