/*
 * Saves cake order forms sent from a mobile device to SQL Server through stored procedures, and
 * returns each result as a JSON string. OrderFormAdd creates a document header and its lines in
 * one transaction. It then reads the new document and its lines back and hands them to
 * ConvertToJSON, which builds an object with a "document" part and a "positions" part.
 * OrderFormUpdate and OrderFormLinesUpdate each take an ArrayList of Hashtables and run one save
 * call per entry inside a transaction. They return a JSON array that reports the saved entries.
 * Every method uses the SqlConnection passed in, which must already be open, and none of them
 * opens or closes it.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using draroLio;
using Cls = draroLio.Buisness;
using System.Data.SqlClient;
using draroLio.Entity;
using JSON;
using MobileBase.Utilities;

namespace draroLio.Buisness
{
    /// <summary>
    /// Holds no state. Every method is static and works only through the connection and values it
    /// is given, so calls on different connections do not affect each other.
    /// </summary>
    public class ClM_OrderForm
    {
        /// <summary>
        /// vrpDate is a long that Cl_Converter.ConvertLongToDateTime turns into the DateTime sent
        /// to both procedures. vrpDocumentType goes only to the line-creation procedure. The result
        /// is the JSON built by ConvertToJSON from the rows read back after the commit.
        /// </summary>
        public static string OrderFormAdd(SqlConnection vrpConnection, string vrpDeviceId, int vrpDocumentType, long vrpDate)
        {
            // Assigned only inside the try below. Because the catch always rethrows, the compiler
            // accepts that it is set before the second procedure uses it.
            int olNewDocumentId;
            // One transaction covers both the header save and the line creation, so a failure in
            // either procedure undoes both. BeginTransaction throws if the connection is not open.
            using (SqlTransaction olSqlTransaction = vrpConnection.BeginTransaction("inBakeryOrderAdd"))
            {
                using (SqlCommand olCommand = new SqlCommand("sp_mob_CakeOrderFormSave"))
                {
                    olCommand.CommandType = CommandType.StoredProcedure;
                    olCommand.Connection = vrpConnection;
                    olCommand.Transaction = olSqlTransaction;

                    SqlParameter olDeviceId = new SqlParameter("@deviceID", SqlDbType.VarChar) { Value = vrpDeviceId };
                    // This is InputOutput and starts at 0 so that the procedure can write the id
                    // of the document it creates. It is read back after ExecuteNonQuery. @edit is
                    // 0 here, while OrderFormUpdate sends 1 to the same procedure.
                    SqlParameter olDocumentId = new SqlParameter("@documentId", SqlDbType.Int) { Direction = ParameterDirection.InputOutput, Value = 0 };
                    SqlParameter olEdit = new SqlParameter("@edit", SqlDbType.Bit) { Value = 0 };
                    SqlParameter olDate = new SqlParameter("@date", SqlDbType.DateTime) { Value = Cl_Converter.ConvertLongToDateTime(vrpDate) }; 
                    olCommand.Parameters.Add(olDeviceId);
                    olCommand.Parameters.Add(olDocumentId);
                    olCommand.Parameters.Add(olEdit);
                    olCommand.Parameters.Add(olDate);

                    try
                    {
                        olCommand.ExecuteNonQuery();
                        // The output value is only filled in after execution. If the procedure
                        // leaves it as DBNull, Convert.ToInt32 throws, the catch rolls back, and
                        // nothing is saved.
                        olNewDocumentId = Convert.ToInt32(olDocumentId.Value);
                    }
                    catch
                    {
                        // The transaction is rolled back before rethrowing, so the caller gets the
                        // original exception and no partial header is left. The using block then
                        // disposes the transaction.
                        olSqlTransaction.Rollback();
                        throw;
                    }
                }

                // Runs only after the header save succeeded, because it needs olNewDocumentId. It
                // shares the same transaction, so a failure here also rolls back the header
                // created above.
                using (SqlCommand olCommand = new SqlCommand("zzs_cor_dalnoTiaDocumentLinesCreate"))
                {
                    olCommand.CommandType = CommandType.StoredProcedure;
                    olCommand.Connection = vrpConnection;
                    olCommand.Transaction = olSqlTransaction;

                    SqlParameter olDate = new SqlParameter("@date", SqlDbType.DateTime) { Value = Cl_Converter.ConvertLongToDateTime(vrpDate) }; 
                    SqlParameter olDeviceId = new SqlParameter("@deviceID", SqlDbType.VarChar) { Value = vrpDeviceId };
                    SqlParameter olDocumentType = new SqlParameter("@documentType", SqlDbType.Int) { Value = vrpDocumentType };
                    SqlParameter olDocumentId = new SqlParameter("@documentId", SqlDbType.Int) { Value = olNewDocumentId };
                    olCommand.Parameters.Add(olDate);
                    olCommand.Parameters.Add(olDeviceId);
                    olCommand.Parameters.Add(olDocumentType);
                    olCommand.Parameters.Add(olDocumentId);
                    try
                    {
                        olCommand.ExecuteNonQuery();
                    }
                    catch
                    {
                        olSqlTransaction.Rollback();
                        throw;
                    }
                }
                // Reached only when both procedures have succeeded. After this point the document
                // exists even if the reads below fail.
                olSqlTransaction.Commit();
            }


            ClE_Document olDocument = new ClE_Document();
            // Runs after Commit, so no Transaction is assigned. If it ran while the transaction
            // was still open, SqlCommand would refuse to run on that connection without the
            // transaction being set.
            using (SqlCommand olCommand = new SqlCommand("sp_mob_CakeOrderFormGet"))
            {
                olCommand.CommandType = CommandType.StoredProcedure;
                olCommand.Connection = vrpConnection;

                SqlParameter olDocumentId = new SqlParameter("@document_id", SqlDbType.Int) { Value = olNewDocumentId };
                olCommand.Parameters.Add(olDocumentId);

                using (SqlDataReader olReader = olCommand.ExecuteReader())
                {
                    // If the procedure returns several rows, later non-null values overwrite
                    // earlier ones. If it returns none, olDocument keeps whatever its constructor
                    // set and is still serialized.
                    while (olReader.Read())
                    {
                        // Each column is checked for DBNull first, because Convert on DBNull
                        // throws. A null column simply leaves the matching property untouched.
                        // tdo_id is stored in SysId.
                        if (olReader["tdo_id"] != DBNull.Value)
                        {
                            olDocument.SysId = Convert.ToInt32(olReader["tdo_id"]);
                        }

                        if (olReader["tdo_obid"] != DBNull.Value)
                        {
                            olDocument.ObId = Convert.ToInt32(olReader["tdo_obid"]);
                        }

                        if (olReader["tdo_obType"] != DBNull.Value)
                        {
                            olDocument.ObType = Convert.ToInt32(olReader["tdo_obType"]);
                        }

                        if (olReader["tdo_cu_IdRecipient"] != DBNull.Value)
                        {
                            olDocument.RecipientId = Convert.ToInt32(olReader["tdo_cu_IdRecipient"]);
                        }

                        if (olReader["tdo_cu_IdPayer"] != DBNull.Value)
                        {
                            olDocument.PayerId = Convert.ToInt32(olReader["tdo_cu_IdPayer"]);
                        }

                        if (olReader["tdo_cu_IdBuyer"] != DBNull.Value)
                        {
                            olDocument.BuyerId = Convert.ToInt32(olReader["tdo_cu_IdBuyer"]);
                        }

                        if (olReader["tdo_cu_BuyerNumber"] != DBNull.Value)
                        {
                            olDocument.BuyerNumber = Convert.ToString(olReader["tdo_cu_BuyerNumber"]);
                        }

                        if (olReader["tdo_BuyerData"] != DBNull.Value)
                        {
                            olDocument.BuyerData = Convert.ToString(olReader["tdo_BuyerData"]);
                        }

                        if (olReader["tdo_xva_Id"] != DBNull.Value)
                        {
                            olDocument.WarehouseId = Convert.ToInt32(olReader["tdo_xva_Id"]);
                        }

                        if (olReader["tdo_Status"] != DBNull.Value)
                        {
                            olDocument.Status = Convert.ToInt32(olReader["tdo_Status"]);
                        }

                        if (olReader["tdo_dev_Id"] != DBNull.Value)
                        {
                            olDocument.DeviceId = Convert.ToInt32(olReader["tdo_dev_Id"]);
                        }

                        if (olReader["tdo_DeviceName"] != DBNull.Value)
                        {
                            olDocument.DeviceName = Convert.ToString(olReader["tdo_DeviceName"]);
                        }

                        if (olReader["tdo_Number"] != DBNull.Value)
                        {
                            olDocument.Number = Convert.ToInt32(olReader["tdo_Number"]);
                        }

                        if (olReader["tdo_Date"] != DBNull.Value)
                        {
                            // Dates are kept as DateTime here. ConvertToJSON turns them back into
                            // longs with Cl_Converter.ConvertDateTimeToLong.
                            olDocument.Date = Convert.ToDateTime(olReader["tdo_Date"]);
                        }

                        if (olReader["tdo_Active"] != DBNull.Value)
                        {
                            olDocument.Active = Convert.ToByte(olReader["tdo_Active"]);
                        }

                        if (olReader["tdo_Actual"] != DBNull.Value)
                        {
                            olDocument.Actual = Convert.ToByte(olReader["tdo_Actual"]);
                        }

                        if (olReader["tdo_Direction"] != DBNull.Value)
                        {
                            olDocument.Direction = Convert.ToByte(olReader["tdo_Direction"]);
                        }

                        if (olReader["tdo_Description"] != DBNull.Value)
                        {
                            olDocument.Description = Convert.ToString(olReader["tdo_Description"]);
                        }

                        if (olReader["tdo_Timestamp"] != DBNull.Value)
                        {
                            olDocument.Timestamp = Convert.ToDateTime(olReader["tdo_Timestamp"]);
                        }

                        if (olReader["tdo_Metadata"] != DBNull.Value)
                        {
                            olDocument.Metadata = Convert.ToString(olReader["tdo_Metadata"]);
                        }
                    }
                }
            }


            // Collects one ClE_DocumentLine per returned row, in the order the procedure returns
            // them. An empty result gives an empty positions array in the JSON.
            List<ClE_DocumentLine> olLines = new List<ClE_DocumentLine>();
            using (SqlCommand olCommand = new SqlCommand("sp_mob_CakeOrderFormLinesList"))
            {
                olCommand.CommandType = CommandType.StoredProcedure;
                olCommand.Connection = vrpConnection;

                SqlParameter olDocumentId = new SqlParameter("@document_id", SqlDbType.Int) { Value = olNewDocumentId };
                olCommand.Parameters.Add(olDocumentId);

                using (SqlDataReader olReader = olCommand.ExecuteReader())
                {
                    while (olReader.Read())
                    {
                        // A new object is created for each row, so a null column leaves that
                        // property at its default rather than keeping a value from the previous
                        // line.
                        ClE_DocumentLine olLine = new ClE_DocumentLine();
                        if (olReader["tdl_id"] != DBNull.Value)
                        {
                            olLine.Id = Convert.ToInt32(olReader["tdl_id"]);
                        }

                        if (olReader["tdl_No"] != DBNull.Value)
                        {
                            olLine.No = Convert.ToInt32(olReader["tdl_No"]);
                        }

                        if (olReader["tdl_tdo_id"] != DBNull.Value)
                        {
                            olLine.DocumentId = Convert.ToInt32(olReader["tdl_tdo_id"]);
                        }

                        if (olReader["tdl_obid"] != DBNull.Value)
                        {
                            olLine.ObId = Convert.ToInt32(olReader["tdl_obid"]);
                        }

                        if (olReader["tdl_obtype"] != DBNull.Value)
                        {
                            olLine.ObType = Convert.ToInt32(olReader["tdl_obtype"]);
                        }

                        if (olReader["tdl_pr_Id"] != DBNull.Value)
                        {
                            olLine.ProductId = Convert.ToInt32(olReader["tdl_pr_Id"]);
                        }

                        if (olReader["tdl_Privilage"] != DBNull.Value)
                        {
                            olLine.Privilege = Convert.ToByte(olReader["tdl_Privilage"]);
                        }

                        if (olReader["tdl_Type"] != DBNull.Value)
                        {
                            olLine.Type = Convert.ToInt32(olReader["tdl_Type"]);
                        }

                        if (olReader["tdl_Dec1"] != DBNull.Value)
                        {
                            olLine.Dec1 = Convert.ToDecimal(olReader["tdl_Dec1"]);
                        }

                        if (olReader["tdl_UoM1"] != DBNull.Value)
                        {
                            olLine.UoM1 = Convert.ToString(olReader["tdl_UoM1"]);
                        }

                        if (olReader["tdl_Dec2"] != DBNull.Value)
                        {
                            olLine.Dec2 = Convert.ToDecimal(olReader["tdl_Dec2"]);
                        }

                        if (olReader["tdl_UoM2"] != DBNull.Value)
                        {
                            olLine.UoM2 = Convert.ToString(olReader["tdl_UoM2"]);
                        }

                        if (olReader["tdl_String1"] != DBNull.Value)
                        {
                            olLine.String1 = Convert.ToString(olReader["tdl_String1"]);
                        }

                        if (olReader["tdl_String2"] != DBNull.Value)
                        {
                            olLine.String2 = Convert.ToString(olReader["tdl_String2"]);
                        }

                        if (olReader["tdl_Date"] != DBNull.Value)
                        {
                            olLine.Date = Convert.ToDateTime(olReader["tdl_Date"]);
                        }

                        if (olReader["tdl_Description"] != DBNull.Value)
                        {
                            olLine.Description = Convert.ToString(olReader["tdl_Description"]);
                        }

                        olLines.Add(olLine);
                    }
                }
            }

            // The header and the lines travel together in a single JSON string.
            return ConvertToJSON(olDocument, olLines);
        }

        /// <summary>
        /// Each element of vrpData must be a Hashtable, because foreach casts every element and any
        /// other type throws inside the try. The result is a JSON array of entries holding tdo_Id,
        /// tdo_sync set to 1, and tdo_Timestamp, one for each document whose save reported affected
        /// rows.
        /// </summary>
        public static string OrderFormUpdate(SqlConnection vrpConnection, string vrpDeviceId, ArrayList vrpData)
        {
            ArrayList olUpdated = new ArrayList();

            // The whole batch shares one transaction. An exception on any entry rolls back the
            // entries already saved before it, and nothing is reported.
            using (SqlTransaction olSqlTransaction = vrpConnection.BeginTransaction("inBakeryOrderUpdate"))
            {
                using (SqlCommand olCommand = new SqlCommand("sp_mob_CakeOrderFormSave"))
                {
                    olCommand.CommandType = CommandType.StoredProcedure;
                    olCommand.Connection = vrpConnection;
                    olCommand.Transaction = olSqlTransaction;

                    SqlParameter olDeviceId = new SqlParameter("@deviceID", SqlDbType.VarChar) { Value = vrpDeviceId };
                    // One command and one set of parameters are reused for every entry. Each
                    // iteration overwrites the values, so any field added later must also be set
                    // inside the loop or it will carry over from the previous entry.
                    SqlParameter olDocumentId = new SqlParameter("@documentId", SqlDbType.Int);
                    SqlParameter olStatus = new SqlParameter("@status", SqlDbType.Int);
                    SqlParameter olBuyerData = new SqlParameter("@buyerData", SqlDbType.VarChar);
                    SqlParameter olEdit = new SqlParameter("@edit", SqlDbType.Bit) { Value = 1 };
                    olCommand.Parameters.Add(olDeviceId);
                    olCommand.Parameters.Add(olDocumentId);
                    olCommand.Parameters.Add(olStatus);
                    olCommand.Parameters.Add(olBuyerData);
                    olCommand.Parameters.Add(olEdit);

                    try
                    {
                        foreach (Hashtable olHash in vrpData)
                        {
                            // A missing key returns null from the Hashtable. Convert.ToInt32(null)
                            // gives 0 and Convert.ToString(null) gives an empty string, so absent
                            // fields are sent as 0 or "" instead of failing. Values that cannot be
                            // parsed throw and roll back the batch. Buyer data is read from the
                            // key tdo_cu_BuyerData.
                            olDocumentId.Value = Convert.ToInt32(olHash["tdo_Id"]);
                            olStatus.Value = Convert.ToInt32(olHash["tdo_Status"]);
                            olBuyerData.Value = Convert.ToString(olHash["tdo_cu_BuyerData"]);

                            // Only entries with a positive rows-affected count are reported. For
                            // example, an update that touches 1 row is listed and one that touches
                            // 0 is not. If the procedure suppresses row counts, ExecuteNonQuery
                            // returns -1 and no entry is listed.
                            if (olCommand.ExecuteNonQuery() > 0)
                            {
                                Hashtable olUpdatedDocumentHashTable = new Hashtable();
                                olUpdatedDocumentHashTable.Add("tdo_Id", olHash["tdo_Id"]);
                                // The client's own tdo_Id and tdo_Timestamp are echoed back
                                // unchanged, together with the fixed tdo_sync value of 1.
                                olUpdatedDocumentHashTable.Add("tdo_sync", 1);
                                olUpdatedDocumentHashTable.Add("tdo_Timestamp", olHash["tdo_Timestamp"]);

                                olUpdated.Add(olUpdatedDocumentHashTable);
                            }
                        }
                    }
                    catch
                    {
                        olSqlTransaction.Rollback();
                        throw;
                    }
                }

                // The commit happens once, after the loop. An empty vrpData commits no changes and
                // returns the encoding of an empty list.
                olSqlTransaction.Commit();
            }

            return JSON.JSON.JsonEncode(olUpdated);
        }

        public static string OrderFormLinesUpdate(SqlConnection vrpConnection, string vrpDeviceId, ArrayList vrpData)
        {
            ArrayList olUpdated = new ArrayList();

            // As in OrderFormUpdate, one transaction covers every line, so a single failing entry
            // undoes the whole batch.
            using (SqlTransaction olSqlTransaction = vrpConnection.BeginTransaction("inBakeryOrderLinesUpdate"))
            {
                using (SqlCommand olCommand = new SqlCommand("sp_mob_CakeOrderFormLinesSave"))
                {
                    olCommand.CommandType = CommandType.StoredProcedure;
                    olCommand.Connection = vrpConnection;
                    olCommand.Transaction = olSqlTransaction;
#region parametry

                    SqlParameter olDeviceId = new SqlParameter("@deviceID", SqlDbType.VarChar) { Value = vrpDeviceId };
                    SqlParameter olDocumentId = new SqlParameter("@documentId", SqlDbType.Int);
                    // This sends the client's tdl_Id and, being InputOutput, holds the procedure's
                    // value after execution. That value is reported as tdl_idSys.
                    SqlParameter olLineId = new SqlParameter("@line_id", SqlDbType.Int) { Direction = ParameterDirection.InputOutput };
                    SqlParameter olDec1 = new SqlParameter("@dec1", SqlDbType.Decimal);
                    SqlParameter olEdit = new SqlParameter("@edit", SqlDbType.Bit);
                    SqlParameter olNo = new SqlParameter("@no", SqlDbType.Int);
                    SqlParameter olTdlTdlId = new SqlParameter("@tdl_tdl_id", SqlDbType.Int);
                    SqlParameter olObId = new SqlParameter("@obid", SqlDbType.Int);
                    SqlParameter olObType = new SqlParameter("@obtype", SqlDbType.SmallInt);
                    SqlParameter olPrId = new SqlParameter("@pr_id", SqlDbType.Int);
                    SqlParameter olPrivilege = new SqlParameter("@privilege", SqlDbType.Int);
                    SqlParameter olType = new SqlParameter("@type", SqlDbType.SmallInt);
                    // Because a Size is given, a longer input string is cut to that length by
                    // SqlParameter before it is sent: 10 characters for units and 255 for the text
                    // fields.
                    SqlParameter olUom1 = new SqlParameter("@uom1", SqlDbType.NVarChar, 10);
                    SqlParameter olString1 = new SqlParameter("@string1", SqlDbType.NVarChar, 255);
                    SqlParameter olDate = new SqlParameter("@date", SqlDbType.DateTime);
                    SqlParameter olDescription = new SqlParameter("@description", SqlDbType.NVarChar, 255);
                    SqlParameter olString2 = new SqlParameter("@string2", SqlDbType.NVarChar, 255);
                    SqlParameter olDec2 = new SqlParameter("@dec2", SqlDbType.Decimal);
                    SqlParameter olUom2 = new SqlParameter("@uom2", SqlDbType.NVarChar, 10);
                    olCommand.Parameters.Add(olDeviceId);
                    olCommand.Parameters.Add(olDocumentId);
                    olCommand.Parameters.Add(olLineId);
                    olCommand.Parameters.Add(olDec1);
                    olCommand.Parameters.Add(olEdit);
                    olCommand.Parameters.Add(olNo);
                    olCommand.Parameters.Add(olTdlTdlId);
                    olCommand.Parameters.Add(olObId);
                    olCommand.Parameters.Add(olObType);
                    olCommand.Parameters.Add(olPrId);
                    olCommand.Parameters.Add(olPrivilege);
                    olCommand.Parameters.Add(olType);
                    olCommand.Parameters.Add(olUom1);
                    olCommand.Parameters.Add(olString1);
                    olCommand.Parameters.Add(olDate);
                    olCommand.Parameters.Add(olDescription);
                    olCommand.Parameters.Add(olString2);
                    olCommand.Parameters.Add(olDec2);
                    olCommand.Parameters.Add(olUom2);

#endregion


                    try
                    {
                        foreach (Hashtable olHash in vrpData)
                        {
                            // The sign of tdl_Id picks the mode. For example, -2 sends @edit 0,
                            // while 0 or 57 sends 1. A missing tdl_Id converts to 0 and therefore
                            // also sends 1.
                            if (Convert.ToInt32(olHash["tdl_Id"]) < 0)
                            {
                                olEdit.Value = 0;
                            }
                            else
                            {
                                olEdit.Value = 1;
                            }
#region value
                            // The keys read here are the client's names, and some differ from the
                            // column names written by ConvertToJSON, for example tdl_Desc against
                            // tdl_Description and tdl_Uom1 against tdl_UoM1. Missing keys become 0
                            // or an empty string, as in OrderFormUpdate.
                            olDocumentId.Value = Convert.ToInt32(olHash["tdl_tdo_Id"]);
                            olDec1.Value = Convert.ToDecimal(olHash["tdl_Dec1"]);
                            olLineId.Value = Convert.ToInt32(olHash["tdl_Id"]);
                            olNo.Value = Convert.ToInt32(olHash["tdl_No"]);
                            olTdlTdlId.Value = Convert.ToInt32(olHash["tdl_tdl_Id"]);
                            olObId.Value = Convert.ToInt32(olHash["tdl_obId"]);
                            olObType.Value = Convert.ToInt16(olHash["tdl_obType"]);
                            olPrId.Value = Convert.ToInt32(olHash["tdl_pr_Id"]);
                            olPrivilege.Value = Convert.ToInt32(olHash["tdl_Privilege"]);
                            olType.Value = Convert.ToInt16(olHash["tdl_Type"]);
                            olUom1.Value = Convert.ToString(olHash["tdl_Uom1"]);
                            olString1.Value = Convert.ToString(olHash["tdl_String1"]);
                            // The line date arrives as a long and goes through the same
                            // Cl_Converter conversion as vrpDate in OrderFormAdd. A missing key
                            // becomes 0 before the conversion.
                            olDate.Value = Cl_Converter.ConvertLongToDateTime(Convert.ToInt64(olHash["tdl_Date"]));
                            olDescription.Value = Convert.ToString(olHash["tdl_Desc"]);
                            olString2.Value = Convert.ToString(olHash["tdl_String2"]);
                            olDec2.Value = Convert.ToDecimal(olHash["tdl_Dec2"]);
                            olUom2.Value = Convert.ToString(olHash["tdl_Uom2"]);
                            // The rows-affected count is ignored, so unlike OrderFormUpdate every
                            // entry that does not throw is reported.
                            olCommand.ExecuteNonQuery();
#endregion
                            
#region updated_list
                            Hashtable olUpdatedLine = new Hashtable();
                            // For example, a client line with tdl_Id -2 that the procedure stores
                            // with @line_id set to 815 is reported with tdl_Id -2 and tdl_idSys
                            // 815. The client's tdl_timestamp is copied only when the entry has
                            // that exact key.
                            olUpdatedLine.Add("tdl_Id", olHash["tdl_Id"]);
                            if (olHash.ContainsKey("tdl_timestamp"))
                            {
                                olUpdatedLine.Add("tdl_timestamp", olHash["tdl_timestamp"]);
                            }
                            // Read after ExecuteNonQuery. If the procedure leaves @line_id as
                            // DBNull, the conversion throws and the whole batch is rolled back.
                            olUpdatedLine.Add("tdl_idSys", Convert.ToInt32(olLineId.Value));
                            olUpdated.Add(olUpdatedLine);
#endregion
                        }
                    }
                    catch
                    {
                        olSqlTransaction.Rollback();
                        throw;
                    }
                    // The commit is reached only after every entry has been saved. It sits inside
                    // the command's using block, which still leaves the transaction open until the
                    // commit runs.
                    olSqlTransaction.Commit();
                }
            }

            return JSON.JSON.JsonEncode(olUpdated);
        }

        /// <summary>
        /// Builds a Hashtable with a "document" entry and a "positions" entry, then encodes it with
        /// JSON.JSON.JsonEncode. The keys match the column names read in OrderFormAdd, except
        /// tdo_Id and tdo_xwa_id.
        /// </summary>
        private static String ConvertToJSON(ClE_Document vrlDocument, List<ClE_DocumentLine> vrlLines)
        {
            Hashtable olHash = new Hashtable();
            Hashtable olDocumentHash = new Hashtable();
            ArrayList olPositions = new ArrayList();

#region hash_doc


                    // The tdo_Id key takes the document's Id property. Every key in this table is
                    // distinct, so none of the Hashtable.Add calls can fail on a duplicate.
                    olDocumentHash.Add("tdo_Id", vrlDocument.Id);
                    olDocumentHash.Add("tdo_obid", vrlDocument.ObId);
                    olDocumentHash.Add("tdo_obType", vrlDocument.ObType);
                    olDocumentHash.Add("tdo_cu_IdRecipient", vrlDocument.RecipientId);
                    olDocumentHash.Add("tdo_cu_IdPayer", vrlDocument.PayerId);
                    olDocumentHash.Add("tdo_cu_IdBuyer", vrlDocument.BuyerId);
                    olDocumentHash.Add("tdo_cu_BuyerNumber", vrlDocument.BuyerNumber);
                    olDocumentHash.Add("tdo_BuyerData", vrlDocument.BuyerData);
                    olDocumentHash.Add("tdo_xwa_id", vrlDocument.WarehouseId);
                    olDocumentHash.Add("tdo_Status", vrlDocument.Status);
                    olDocumentHash.Add("tdo_dev_Id", vrlDocument.DeviceId);
                    olDocumentHash.Add("tdo_DeviceName", vrlDocument.DeviceName);
                    olDocumentHash.Add("tdo_Number", vrlDocument.Number);
                    // Both DateTime fields are turned back into longs, so the device receives
                    // dates in the same long form it sends.
                    olDocumentHash.Add("tdo_Date", Cl_Converter.ConvertDateTimeToLong(vrlDocument.Date));
                    olDocumentHash.Add("tdo_Active", vrlDocument.Active);
                    olDocumentHash.Add("tdo_Actual", vrlDocument.Actual);
                    olDocumentHash.Add("tdo_Direction", vrlDocument.Direction);
                    olDocumentHash.Add("tdo_Description", vrlDocument.Description);
                    olDocumentHash.Add("tdo_Timestamp", Cl_Converter.ConvertDateTimeToLong(vrlDocument.Timestamp));
                    olDocumentHash.Add("tdo_Metadata", vrlDocument.Metadata);

                        #endregion

            #region Pozycje
            // One Hashtable is built per line. The ArrayList keeps the list's order, so positions
            // appear in the order sp_mob_CakeOrderFormLinesList returned them.
            foreach (ClE_DocumentLine olLine in vrlLines)
                                {

                                    Hashtable olLineHash = new Hashtable();

                                    olLineHash.Add("tdl_id", olLine.Id);
                                    olLineHash.Add("tdl_No", olLine.No);
                                    olLineHash.Add("tdl_tdo_id", olLine.DocumentId);
                                    olLineHash.Add("tdl_obid", olLine.ObId);
                                    olLineHash.Add("tdl_obtype", olLine.ObType);
                                    olLineHash.Add("tdl_pr_Id", olLine.ProductId);
                                    olLineHash.Add("tdl_Privilage", olLine.Privilege);
                                    olLineHash.Add("tdl_Type", olLine.Type);
                                    olLineHash.Add("tdl_Dec1", olLine.Dec1);
                                    olLineHash.Add("tdl_UoM1", olLine.UoM1);
                                    olLineHash.Add("tdl_Dec2", olLine.Dec2);
                                    olLineHash.Add("tdl_UoM2", olLine.UoM2);
                                    olLineHash.Add("tdl_String1", olLine.String1);
                                    olLineHash.Add("tdl_String2", olLine.String2);
                                    // The line date is converted to a long, the same way as the
                                    // document dates.
                                    olLineHash.Add("tdl_Date", Cl_Converter.ConvertDateTimeToLong(olLine.Date));
                                    olLineHash.Add("tdl_Description", olLine.Description);
                                    olPositions.Add(olLineHash);
            }
            #endregion

            // The output holds a document object and a positions array. Hashtable keeps no
            // insertion order, so the encoded keys may not appear in the order they were added.
            olHash.Add("document", olDocumentHash);
            olHash.Add("positions", olPositions);

            return JSON.JSON.JsonEncode(olHash);
        }

    }
}
