/*
 * Sends the document table to a mobile device in packets and saves the confirmations and order
 * extensions the device sends back, all through stored procedures on an open connection the caller
 * supplies. DocumentCountGet reports the expected total and, once the count procedure yields zero,
 * writes the end marker through DocumentListEND. DocumentList reads one packet and ConvertToJSON
 * turns it into a JSON array. The two save methods each run a loop over incoming Hashtables inside
 * one transaction, so a failure rolls back every row of that call. They return JSON listing only
 * the rows the database reported as affected.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Collections;
using MobileBase.Buisness;
using draroLio.Entity;

namespace draroLio.Buisness
{
    /// <summary>
    /// All members are static. The class derives from ClM_Object and uses its GetCount,
    /// ConvertCountToJSON, ProcedureOK and ProcedureEND helpers.
    /// </summary>
    public class ClM_Document:ClM_Object
    {
        /// <summary>
        /// Procedura wywolywana w celu sprawdzenia ilosci rekordow ktore maja zostac pobrane w ramach synchronizacji
        /// </summary>
        /// <param name="vrpConnection"></param>
        /// <param name="vrpPacketSize"></param>
        /// <param name="vrpDeviceId"></param>
        /// <param name="vrpExistingCount"></param>
        /// <returns></returns>
        public static string DocumentCountGet(SqlConnection vrpConnection, int vrpPacketSize, string vrpDeviceId, int vrpExistingCount)
        {
            // items comes from GetCount run against the sp_mob_CakeDocumentCount procedure for
            // this device, with the device's existing count passed through. The rest of the method
            // treats zero as nothing left to send.
            int items = GetCount(vrpConnection, vrpDeviceId, "sp_mob_CakeDocumentCount", vrpExistingCount);
            // Wywolujemy procedure potwierdzajaca ze na urzadzeniu dotarlismy juz do konca.
            if (items == 0)
            {
                // The end marker is written before the existing count is adjusted below, so it
                // depends only on items being zero, not on how many packets the device already
                // holds.
                DocumentListEND(vrpConnection, vrpDeviceId);
            }
            // Guard keeps the multiplier from going negative: with zero existing packets nothing
            // is added for earlier ones.
            if (vrpExistingCount > 0)
            {
                vrpExistingCount = vrpExistingCount - 1;
            }

            // Total is items plus one packet size for each existing packet but the last. Example:
            // items 30, existing 3, packet size 100 gives 30 + 2 * 100 = 230. Existing 0 gives
            // just 30.
            return ConvertCountToJSON(items + vrpExistingCount * vrpPacketSize, vrpPacketSize);
        }

        /// <summary>
        /// Procedura wywolywana w celu pobrania wlasciwych rekordow do synchronizowanej tabeli 
        /// </summary>
        /// <param name="vrpConnection"></param>
        /// <param name="vrpPacketSize"></param>
        /// <param name="vrpDeviceId"></param>
        /// <returns></returns>
        public static string DocumentList(SqlConnection vrpConnection, int vrpPacketSize, string vrpDeviceId)
        {
            // Reads one packet of documents for the device. The procedure decides which rows
            // belong to the packet; this code only maps what it returns.
            using (SqlCommand dbCommand = new SqlCommand("sp_mob_CakeDocumentList"))
            {
                dbCommand.CommandType = CommandType.StoredProcedure;
                // The connection must already be open, or ExecuteReader below fails.
                dbCommand.Connection = vrpConnection;

                // Request.QueryString max 100 - sposob zabezpienczenia ze duzy plik bedzie sie synchornizowal kilkoma zapytaniami
                SqlParameter inNumberofRecords = new SqlParameter("@packetSize", SqlDbType.Int);
                inNumberofRecords.Value = vrpPacketSize;
                SqlParameter inDevId = new SqlParameter("@device_id", SqlDbType.VarChar);
                inDevId.Value = vrpDeviceId;

                // SqlClient binds stored-procedure parameters by name, so the order of these Add
                // calls does not matter.
                dbCommand.Parameters.Add(inDevId);
                dbCommand.Parameters.Add(inNumberofRecords);

                // Disposing the reader closes it even if mapping a row throws; the explicit Close
                // below runs only on success.
                using (SqlDataReader dr = dbCommand.ExecuteReader())
                {
                    List<ClE_Document> docList = new List<ClE_Document>();

                    ClE_Document doc = null;
                    // Each row becomes a new entity. A column holding NULL leaves the matching
                    // property unset.
                    while (dr.Read())
                    {
                        doc = new ClE_Document();

                        // Materialicing record                        
                        if (dr["tdo_id"] != DBNull.Value) { doc.Id = doc.SysId = Convert.ToInt32(dr["tdo_id"]); }
                        // The tdo_id column handled just above fills both Id and SysId from one
                        // value. ConvertToJSON emits only Id.
                        if (dr["tdo_obid"] != DBNull.Value) { doc.ObId = Convert.ToInt32(dr["tdo_obid"]); }
                        if (dr["tdo_obType"] != DBNull.Value) { doc.ObType = Convert.ToInt32(dr["tdo_obType"]); }
                        if (dr["tdo_cu_IdRecipient"] != DBNull.Value) { doc.RecipientId = Convert.ToInt32(dr["tdo_cu_IdRecipient"]); }
                        if (dr["tdo_cu_IdPayer"] != DBNull.Value) { doc.PayerId = Convert.ToInt32(dr["tdo_cu_IdPayer"]); }
                        if (dr["tdo_cu_IdBuyer"] != DBNull.Value) { doc.BuyerId = Convert.ToInt32(dr["tdo_cu_IdBuyer"]); }
                        if (dr["tdo_cu_BuyerNumber"] != DBNull.Value) { doc.BuyerNumber = Convert.ToString(dr["tdo_cu_BuyerNumber"]); }
                        if (dr["tdo_BuyerData"] != DBNull.Value) { doc.BuyerData = Convert.ToString(dr["tdo_BuyerData"]); }
                        if (dr["tdo_xwa_Id"] != DBNull.Value) { doc.WarehouseId = Convert.ToInt32(dr["tdo_xwa_Id"]); }
                        if (dr["tdo_Status"] != DBNull.Value) { doc.Status = Convert.ToInt32(dr["tdo_Status"]); }
                        if (dr["tdo_dev_Id"] != DBNull.Value) { doc.DeviceId = Convert.ToInt32(dr["tdo_dev_Id"]); }
                        if (dr["tdo_DeviceName"] != DBNull.Value) { doc.DeviceName = Convert.ToString(dr["tdo_DeviceName"]); }
                        if (dr["tdo_Number"] != DBNull.Value) { doc.Number = Convert.ToInt32(dr["tdo_Number"]); }
                        if (dr["tdo_tdo_id"] != DBNull.Value) { doc.DocumentId = Convert.ToInt32(dr["tdo_tdo_id"]); }
                        // Both date columns are read as DateTime here and turned into long values
                        // only when the JSON is built.
                        if (dr["tdo_Date"] != DBNull.Value) { doc.Date = Convert.ToDateTime(dr["tdo_Date"]); }
                        // Active and Actual decide the syncType in ConvertToJSON.
                        if (dr["tdo_Active"] != DBNull.Value) { doc.Active = Convert.ToByte(dr["tdo_Active"]); }
                        if (dr["tdo_Actual"] != DBNull.Value) { doc.Actual = Convert.ToByte(dr["tdo_Actual"]); }
                        if (dr["tdo_Direction"] != DBNull.Value) { doc.Direction = Convert.ToByte(dr["tdo_Direction"]); }
                        if (dr["tdo_Description"] != DBNull.Value) { doc.Description = Convert.ToString(dr["tdo_Description"]); }
                        if (dr["tdo_Metadata"] != DBNull.Value) { doc.Metadata = Convert.ToString(dr["tdo_Metadata"]); }
                        if (dr["tdo_Timestamp"] != DBNull.Value) { doc.Timestamp = Convert.ToDateTime(dr["tdo_Timestamp"]); }

                        docList.Add(doc);
                    }
                    dr.Close();

                    // Conversion runs on the in-memory list after the reader has been closed.
                    return ConvertToJSON(docList);
                }
            }
        }

        /// <summary>
        /// Metoda przeksztalcajaca wynik pobrany z bazy na format JSON
        /// </summary>
        /// <param name="vrpDocumentList">Obkt z wartosciami dla pobieranego dokumentu</param>
        /// <returns></returns>
        private static string ConvertToJSON(List<ClE_Document> vrpDocumentList)
        {
            // An ArrayList of Hashtables, one per document, is handed to JSON.JSON.JsonEncode at
            // the end.
            ArrayList documentsList = new ArrayList();
            foreach (ClE_Document document in vrpDocumentList)
            {
                // Hashtable.Add throws on a repeated key. Each branch below adds its own id key,
                // so no key repeats within one document.
                Hashtable documentPacket = new Hashtable();
                // Konwersja obiektu do Hashtable na potrzeby konwersji do JSON.

                documentPacket.Add("tdo_obId", document.ObId);
                documentPacket.Add("tdo_obType", document.ObType);
                documentPacket.Add("tdo_cu_IdRecipient", document.RecipientId);
                documentPacket.Add("tdo_cu_IdPayer", document.PayerId);
                documentPacket.Add("tdo_cu_IdBuyer", document.BuyerId);
                documentPacket.Add("tdo_cu_BuyerNumber", document.BuyerNumber);
                documentPacket.Add("tdo_cu_BuyerData", document.BuyerData);
                documentPacket.Add("tdo_xwa_Id", document.WarehouseId);
                documentPacket.Add("tdo_Status", document.Status);
                documentPacket.Add("tdo_dev_Id", document.DeviceId);
                documentPacket.Add("tdo_DeviceName", document.DeviceName);
                documentPacket.Add("tdo_Number", document.Number);
                documentPacket.Add("tdo_tdo_Id", document.DocumentId);
                // Dates go out in the long form from Cl_Converter.ConvertDateTimeToLong. The save
                // methods use ConvertLongToDateTime for the reverse direction.
                documentPacket.Add("tdo_Date", MobileBase.Utilities.Cl_Converter.ConvertDateTimeToLong(document.Date));
                documentPacket.Add("tdo_Active", document.Active);
                documentPacket.Add("tdo_Actual", document.Actual);
                documentPacket.Add("tdo_Direction", document.Direction);
                documentPacket.Add("tdo_Description", document.Description);
                documentPacket.Add("tdo_Metadata", document.Metadata);
                documentPacket.Add("tdo_Timestamp", MobileBase.Utilities.Cl_Converter.ConvertDateTimeToLong(document.Timestamp));
                // A document with both Active and Actual equal to 0 is sent as syncType 0, with
                // its key under "id". Any other combination, for example Active 1 and Actual 0, is
                // sent as syncType 1 with the key under "tdo_Id". Unlike the CakeTaste variant,
                // syncType here comes from these two flags, not from a SyncType property.
                if (document.Active == 0 && document.Actual == 0)
                {
                    documentPacket.Add("id", document.Id);
                    documentPacket.Add("syncType", 0);
                }
                else
                {
                    documentPacket.Add("syncType", 1);
                    documentPacket.Add("tdo_Id", document.Id);
                }
                documentsList.Add(documentPacket);
            }

            // Konwersja listy z pobranymi danymi do JSON.        
            return JSON.JSON.JsonEncode(documentsList);
        }

        /// <summary>
        /// Procedura potwierdzajaca pobranie danych.
        /// </summary>
        /// <param name="vrpConnection"></param>
        /// <param name="vrpNumberOfRecords"></param>
        /// <param name="vrpDeviceId"></param>
        public static void DocumentListOK(SqlConnection vrpConnection, int vrpNumberOfRecords, string vrpDeviceId)
        {
            // Reports the record count for this device to the shared ProcedureOK helper, naming
            // tdo_id as the key column. The two null arguments are passed as they stand.
            ClM_Object.ProcedureOK(vrpConnection, vrpNumberOfRecords, vrpDeviceId, "tdo_id", null, null);
        }

        /// <summary>
        /// Procedura wywolywana w momencie kiedy na urzadzenie zostaly pobrane wszystkie rekordy.
        /// </summary>
        /// <param name="vrpConnection"></param>
        /// <param name="vrpDeviceId"></param>
        public static void DocumentListEND(SqlConnection vrpConnection, string vrpDeviceId)
        {
            // Passes tdo_id as the key column to ProcedureEND. DocumentCountGet calls this when
            // its count is zero.
            ClM_Object.ProcedureEND(vrpConnection, vrpDeviceId, "tdo_id", null, null);
        }

        /// <summary>
        /// Potwierdza pobranie i zaakceptowanie podanych danych
        /// </summary>
        /// <param name="vrpConnection"></param>
        /// <param name="vrpDeviceId"></param>
        /// <param name="vrpData"></param>
        /// <returns></returns>
        public static string DocumentConfirmationSave(SqlConnection vrpConnection, string vrpDeviceId, ArrayList vrpData)
        {
            // Collects one Hashtable for each confirmation the procedure reported as affecting
            // rows. Entities with no affected rows are left out of the reply.
            ArrayList result = new ArrayList();
            // BeginTransaction needs an open connection with no transaction already running on it.
            // Every command below must then be given this transaction, or SqlClient refuses to
            // execute it.
            using (SqlTransaction transaction = vrpConnection.BeginTransaction("dalnoTiaDoctConfirmationSave"))
            {
                try
                {
                    // One command and one set of parameter objects are reused for the whole batch;
                    // only the values change per entity.
                    using (SqlCommand dbCommand = new SqlCommand("sp_mob_DocumentConfirmationSave"))
                    {
                        dbCommand.CommandType = CommandType.StoredProcedure;
                        dbCommand.Connection = vrpConnection;
                        dbCommand.Transaction = transaction;

                        SqlParameter paramDocId = new SqlParameter("@tdo_id", SqlDbType.Int);
                        SqlParameter paramTauId = new SqlParameter("@tau_id", SqlDbType.Int);
                        SqlParameter paramSignature = new SqlParameter("@signature", SqlDbType.VarBinary);
                        SqlParameter paramDate = new SqlParameter("@date", SqlDbType.DateTime);

                        dbCommand.Parameters.Add(paramDocId);
                        dbCommand.Parameters.Add(paramTauId);
                        dbCommand.Parameters.Add(paramSignature);
                        dbCommand.Parameters.Add(paramDate);

                        // Each element must be a Hashtable. Any other type throws
                        // InvalidCastException, which the catch turns into a rollback of every
                        // confirmation already saved in this call.
                        foreach (Hashtable entity in vrpData)
                        {
                            // A missing key yields null, which Convert.ToInt32 turns into 0, so an
                            // absent id is sent as 0 rather than rejected.
                            paramDocId.Value = Convert.ToInt32(entity["tdc_tdo_id"]);
                            paramTauId.Value = Convert.ToInt32(entity["tdc_tau_id"]);

                            // The device sends dates as longs. ConvertLongToDateTime is the
                            // counterpart of the converter used when documents are sent out.
                            paramDate.Value = MobileBase.Utilities.Cl_Converter.ConvertLongToDateTime(Convert.ToInt64(entity["tdc_Date"]));
                            // The signature arrives as Base64 text. Malformed text throws
                            // FormatException and rolls back the whole batch.
                            paramSignature.Value = Convert.FromBase64String(Convert.ToString(entity["tdc_SignatureImage"]));

                            // ExecuteNonQuery returns the affected row count, or -1 when the
                            // procedure reports none (for example under SET NOCOUNT ON). In that
                            // case the row is saved but not listed in the reply.
                            if (dbCommand.ExecuteNonQuery() > 0)
                            {
                                Hashtable item = new Hashtable();
                                item.Add("tdc_id", entity["tdc_id"]);
                                // tdc_id is echoed back as received, together with tdc_Sync = 1,
                                // so the reply can be matched to the entries that were sent.
                                item.Add("tdc_Sync", 1);
                                result.Add(item);
                            }
                        }
                    }
                    // Commit is reached only after every entity has succeeded; a throw anywhere
                    // skips it.
                    transaction.Commit();
                }
                catch
                {
                    // Rollback undoes all rows of this call, and the bare throw rethrows the
                    // original exception with its stack trace.
                    transaction.Rollback();
                    throw;
                }
            }
            // Encoded after the transaction has ended. An empty input list gives an empty JSON
            // list.
            return JSON.JSON.JsonEncode(result);
        }

        /// <summary>
        /// Potwierdza pobranie i zaakceptowanie podanych danych - rozszerzenia dokumentu
        /// </summary>
        /// <param name="vrpConnection"></param>
        /// <param name="vrpDeviceId"></param>
        /// <param name="vrpData"></param>
        /// <returns></returns>
        public static string DocumentExtensionSave(SqlConnection vrpConnection, string vrpDeviceId, ArrayList vrpData)
        {
            // Result items carry tde_Id and tde_obid, plus io_nrful when the transfer procedure
            // ran.
            ArrayList result = new ArrayList();
            using (SqlTransaction transaction = vrpConnection.BeginTransaction("dalnoTiaDocumentExtensionSave"))
            {
                try
                {
                    using (SqlCommand dbCommand = new SqlCommand("sp_mob_CakeDocumentAdditionalInfoSave"))
                    {
                        dbCommand.CommandType = CommandType.StoredProcedure;
                        dbCommand.Connection = vrpConnection;
                        dbCommand.Transaction = transaction;

                        SqlParameter paramObId = new SqlParameter("@obId", SqlDbType.Int);
                        SqlParameter paramObType = new SqlParameter("@obType", SqlDbType.Int);
                        SqlParameter paramFirstName = new SqlParameter("@firstName", SqlDbType.NVarChar);
                        SqlParameter paramLastName = new SqlParameter("@lastName", SqlDbType.NVarChar);
                        SqlParameter paramEmail = new SqlParameter("@email", SqlDbType.NVarChar);
                        SqlParameter paramPhone = new SqlParameter("@phone", SqlDbType.NVarChar);
                        SqlParameter paramCaption = new SqlParameter("@caption", SqlDbType.NVarChar);
                        SqlParameter paramDeliveryTime = new SqlParameter("@deliveryTime", SqlDbType.Int);
                        SqlParameter paramPrepaid = new SqlParameter("@prepaid", SqlDbType.Money);
                        SqlParameter paramTimestamp = new SqlParameter("@timestamp", SqlDbType.DateTime);
                        SqlParameter paramDeviceID = new SqlParameter("@deviceID", SqlDbType.VarChar);
                        // The device id is the same for every entity, so it is set once before the
                        // loop.
                        paramDeviceID.Value = vrpDeviceId;
                        SqlParameter paramSerialNumber = new SqlParameter("@serialNumber", SqlDbType.VarChar);
                        SqlParameter paramDeliveryShopId = new SqlParameter("@deliveryShopId", SqlDbType.Int);
                        
                        // These are added in a different order from their creation (timestamp
                        // before device id and prepaid). Binding is by name, so the order has no
                        // effect.
                        dbCommand.Parameters.Add(paramObId);
                        dbCommand.Parameters.Add(paramObType);
                        dbCommand.Parameters.Add(paramFirstName);
                        dbCommand.Parameters.Add(paramLastName);
                        dbCommand.Parameters.Add(paramEmail);
                        dbCommand.Parameters.Add(paramPhone);
                        dbCommand.Parameters.Add(paramCaption);
                        dbCommand.Parameters.Add(paramDeliveryTime);
                        dbCommand.Parameters.Add(paramTimestamp);
                        dbCommand.Parameters.Add(paramDeviceID);
                        dbCommand.Parameters.Add(paramPrepaid);
                        dbCommand.Parameters.Add(paramSerialNumber);
                        dbCommand.Parameters.Add(paramDeliveryShopId);
                        

                        foreach (Hashtable entity in vrpData)
                        {
                            // Every other parameter is overwritten for each entity. A missing key
                            // becomes 0 or an empty string through Convert.
                            paramObId.Value = Convert.ToInt32(entity["tde_obid"]);
                            paramObType.Value = Convert.ToInt32(entity["tde_obtype"]);
                            paramFirstName.Value = Convert.ToString(entity["tde_FirstNameRecipient"]);
                            paramLastName.Value = Convert.ToString(entity["tde_LastNameRecipient"]);
                            paramEmail.Value = Convert.ToString(entity["tde_EmailRecipient"]);
                            paramPhone.Value = Convert.ToString(entity["tde_PhoneRecipient"]);
                            paramCaption.Value = Convert.ToString(entity["tde_CaptionCake"]);
                            paramDeliveryTime.Value = Convert.ToInt32(entity["tde_ProposalDeliveryTime"]);
                            paramTimestamp.Value = MobileBase.Utilities.Cl_Converter.ConvertLongToDateTime(Convert.ToInt64(entity["tde_Timestamp"]));
                            paramPrepaid.Value = Convert.ToDecimal(entity["tde_Prepaid"]);
                            paramSerialNumber.Value = Convert.ToString(entity["tde_SerialNumber"]);
                            paramDeliveryShopId.Value = Convert.ToInt32(entity["tde_sh_IdDelivery"]);
                            

                            // Only a row the procedure reports as affected is transferred and
                            // reported back. A result of 0 or -1 skips both steps.
                            if (dbCommand.ExecuteNonQuery() > 0)
                            {
                                Hashtable item = new Hashtable();

                                //Przenoszenie zamówienia do zamówień głównych
                                SqlCommand dbCommand2 = new SqlCommand("SELECT Count(*) FROM dbo.sysobjects WHERE id = OBJECT_ID(N'[dbo].[zzs_cor_TransferCakeOrderByDocumentId]') AND OBJECTPROPERTY(id,N'IsProcedure') = 1");
                                // The sysobjects query counts procedures with that exact name, so
                                // the transfer step runs only where that procedure exists. The
                                // check repeats for every saved entity.
                                dbCommand2.CommandType = CommandType.Text;
                                dbCommand2.Connection = vrpConnection;
                                dbCommand2.Transaction = transaction;
                                // Wrapping the same object in a using alias disposes it after the
                                // check.
                                using (SqlCommand dbCommand3 = dbCommand2)
                                {
                                    if (Convert.ToInt32(dbCommand3.ExecuteScalar()) > 0)
                                    {
                                        // Runs inside the same transaction, so a failure here also
                                        // rolls back the extension row just saved and every
                                        // earlier one.
                                        SqlCommand dbCommand4 = new SqlCommand("zzs_cor_TransferCakeOrderByDocumentId");
                                        dbCommand4.CommandType = CommandType.StoredProcedure;
                                        dbCommand4.Connection = vrpConnection;
                                        dbCommand4.Transaction = transaction;
                                        using (SqlCommand dbCommand5 = dbCommand4)
                                        {
                                            SqlParameter paramDokId = new SqlParameter("@DokId", SqlDbType.Int);
                                            // The document id passed is the obId of the entity
                                            // just saved.
                                            paramDokId.Value = paramObId.Value;
                                            SqlParameter paramOrderNumber = new SqlParameter("@OrderNumber", SqlDbType.VarChar, 30);
                                            paramOrderNumber.Value = "";
                                            // The output parameter is capped at 30 characters. Its
                                            // initial empty value is replaced by whatever the
                                            // procedure sets.
                                            paramOrderNumber.Direction = ParameterDirection.Output;
                                            dbCommand5.Parameters.Add(paramDokId);
                                            dbCommand5.Parameters.Add(paramOrderNumber);
                                            dbCommand5.ExecuteNonQuery();
                                            // If the procedure leaves the output NULL, Value is
                                            // DBNull, whose ToString yields an empty string, so
                                            // io_nrful is then empty.
                                            item.Add("io_nrful", paramOrderNumber.Value.ToString());
                                        }
                                    }
                                }

                                // These keys are added for every affected entity, whether or not
                                // the transfer ran.
                                item.Add("tde_Id", entity["tde_Id"]);
                                item.Add("tde_obid", entity["tde_obid"]);
                                result.Add(item);
                            }
                        }
                    }
                    // As in DocumentConfirmationSave, either all entities of the call commit
                    // together or none do.
                    transaction.Commit();
                }
                catch
                {
                    transaction.Rollback();
                    throw;
                }
            }
            return JSON.JSON.JsonEncode(result);
        }
    }
}
