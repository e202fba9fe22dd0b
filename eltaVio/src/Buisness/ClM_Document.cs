/*
 * Takes batches sent by a mobile device, given as a Hashtable with "deviceID" and a "data" list of
 * row Hashtables, writes them through stored procedures on a caller-owned SqlConnection, and
 * returns a JSON list telling the device which rows were handled. SettlementAdd works through cash
 * documents: it skips rows already recorded in document history, inserts the rest through
 * SettlementSqlAdd, or hands a row over a named pipe to a documents thread when the device allows
 * auto settlements and the database flags that row. SettlementSqlAdd inserts one document, checks
 * its numbering and records history inside one transaction. DocumentPositionBuffer stores document
 * lines in a per-device buffer, reusing one command for every line. The static fields carry the
 * logging flag, the connection and an error between SettlementAdd and the documents thread it
 * starts.
 */
using System;
using System.Collections;
using System.Data.SqlClient;
using System.Diagnostics.CodeAnalysis;
using System.IO.Pipes;
using System.Threading;
using MobileBase.Utilities;
using eltaVio.Utilities;
using eltaVio.Entity;
using System.Data;
using dalnoTiaServer.Utilities;

namespace eltaVio.Buisness
{
    [SuppressMessage("ReSharper", "InconsistentNaming")]
    [SuppressMessage("ReSharper", "UseObjectOrCollectionInitializer")]
    internal partial class ClM_Document
    {
        /// <summary>
        /// Passed as the on/off argument to every Cl_Diagnostics.LogEvent call in this class.
        /// </summary>
        internal static bool vrcDiagnostics;
        /// <summary>
        /// Set by SettlementAdd to the caller's connection just before StartDocumentsThread is
        /// called for a piped settlement.
        /// </summary>
        internal static SqlConnection vrcConnection;
        internal static Hashtable vrcReturnTable;
        /// <summary>
        /// Checked by SettlementAdd after each pipe reply; when it holds an exception, that
        /// exception is rethrown to the caller instead of the reply being used.
        /// </summary>
        internal static Exception vrcError;
        internal static Thread vrcDocumentsThread;

        #region dokumenty kasowe
        /// <summary>
        /// Returns a JSON array with one entry per processed row: a recovery entry (ms_id and, when
        /// known, ms_nrful) for rows already in history, the Hashtable from SettlementSqlAdd for
        /// inserted rows, or the decoded pipe reply for rows sent to the documents thread.
        /// vrpSystem, vrpConnectionString, vrpSferaUser and vrpSferaPass are only used to start
        /// that thread.
        /// </summary>
        internal static string SettlementAdd(SqlConnection vrpConnection, Hashtable vrpData,
            String vrpSystem, String vrpSferaUser, String vrpSferaPass, String vrpConnectionString)
        {
            try
            {
                Boolean vltAutoSettlements = false;
                Boolean vltSettlementStatus = false;
                Boolean vltAdd = true;

                ArrayList vltMainArray = new ArrayList();
                // Loaded once before the loop so each SettlementSqlAdd call can pick its category
                // id without another query.
                var categoriesDictionary = Cl_DocumentUtilities.GetDocumentCategories(vrpConnection);
                // sprawdzenie czy autodokumenty kasowe są dopuszczone
                SqlCommand vltCommand = new SqlCommand("sp_mob_CheckAutoSettlement");
                vltCommand.CommandType = CommandType.StoredProcedure;
                vltCommand.Connection = vrpConnection;
                using (vltCommand)
                {
                    SqlParameter vltDevice = new SqlParameter("@deviceID", SqlDbType.VarChar);
                    vltDevice.Value = Convert.ToString(vrpData["deviceID"]);

                    vltCommand.Parameters.Add(vltDevice);

                    try
                    {
                        // Convert.ToBoolean turns a null or DBNull scalar into false, so a device
                        // with no setting takes the plain SQL insert path for every row.
                        vltAutoSettlements = Convert.ToBoolean(vltCommand.ExecuteScalar());
                    }
                    catch
                    {
                        throw;
                    }
                }
                
                // Every element of "data" must be a Hashtable; any other element type makes the
                // foreach cast throw.
                foreach (Hashtable vltHashRow in (ArrayList)vrpData["data"])
                {
                    // Both flags are reset for each row, because a row that was routed to the pipe
                    // or found in history must not change how the next row is handled.
                    vltSettlementStatus = false;
                    vltAdd = true;
                    // Looks up whether this device has already sent this row, so a resent batch
                    // returns the stored result instead of creating a second document.
                    vltCommand = new SqlCommand("sp_mob_CheckDocumentHistory");
                    vltCommand.CommandType = CommandType.StoredProcedure;
                    vltCommand.Connection = vrpConnection;
                    using (vltCommand)
                    {
                        #region sprawdzanie istnieniaو w bazie SFERY rachunku
                        Cl_Diagnostics.LogEvent("Sprawdzanie historii dokumentów", vrcDiagnostics);

                        SqlParameter vltDevice = new SqlParameter("@deviceID", SqlDbType.VarChar);
                        vltDevice.Value = Convert.ToString(vrpData["deviceID"]);
                        SqlParameter vltMsId = new SqlParameter("@io_id", SqlDbType.Int);
                        vltMsId.Value = Convert.ToInt32(vltHashRow["ms_id"]);
                        SqlParameter vltType = new SqlParameter("@doc_type", SqlDbType.TinyInt);
                        // The same code 99 is written by SettlementSqlAdd into document history,
                        // so rows inserted earlier are found by this lookup.
                        vltType.Value = 99; //typ: 99 => rozliczenie
                        SqlParameter vltMsTimestamp = new SqlParameter("@mobtimestamp", SqlDbType.BigInt);
                        vltMsTimestamp.Value = vltHashRow["ms_timestamp"];

                        vltCommand.Parameters.Add(vltDevice);
                        vltCommand.Parameters.Add(vltMsId);
                        vltCommand.Parameters.Add(vltType);
                        vltCommand.Parameters.Add(vltMsTimestamp);

                        using (SqlDataReader vltReader = vltCommand.ExecuteReader())
                        {
                            if (vltReader.HasRows)
                            {
                                // Only the first returned row is read; ms_nrful is added only when
                                // nzf_NumerPelny is not NULL, so the device may get an entry
                                // holding just ms_id.
                                vltReader.Read();
                                Hashtable vltRecoveryHash = new Hashtable();
                                vltRecoveryHash.Add("ms_id", vltHashRow["ms_id"]);

                                if (vltReader["nzf_NumerPelny"] != DBNull.Value)
                                {
                                    vltRecoveryHash.Add("ms_nrful", vltReader["nzf_NumerPelny"]);
                                }
                                vltMainArray.Add(vltRecoveryHash);
                                vltSettlementStatus = true;
                            }
                        }
                        Cl_Diagnostics.LogEvent("Sprawdzono", vrcDiagnostics);
                        #endregion
                    }

                    // Rows found in history get no further processing and are never inserted
                    // again.
                    if (!vltSettlementStatus)
                    {
                        if (!vltAutoSettlements) //jeśli nie ma autorozliczeń
                        {
                            vltMainArray.Add(SettlementSqlAdd(vltHashRow, vrpConnection,
                                Convert.ToString(vrpData["deviceID"]), categoriesDictionary));
                        }
                        else //jak autorozliczenia(jeśli sfera dołączona)
                        {
                            vltCommand = new SqlCommand("sp_mob_CheckSettlType");
                            vltCommand.CommandType = CommandType.StoredProcedure;
                            vltCommand.Connection = vrpConnection;
                            using (vltCommand)
                            {
                                SqlParameter vltDeviceParameter = new SqlParameter("@deviceID", SqlDbType.VarChar);
                                vltDeviceParameter.Value = Convert.ToString(vrpData["deviceID"]);
                                SqlParameter vltParamMsId = new SqlParameter("@ms_id", SqlDbType.Int);
                                vltParamMsId.Value = Convert.ToInt32(vltHashRow["ms_id"]);

                                vltCommand.Parameters.Add(vltDeviceParameter);
                                vltCommand.Parameters.Add(vltParamMsId);

                                // A null scalar converts to 0, so a row the procedure says nothing
                                // about is inserted through SQL like an unflagged row.
                                if (Convert.ToInt32(vltCommand.ExecuteScalar()) > 0)
                                {
                                    vltAdd = false;
                                }
                            }
                            if (vltAdd)
                            {
                                vltMainArray.Add(SettlementSqlAdd(vltHashRow, vrpConnection,
                                    Convert.ToString(vrpData["deviceID"]), categoriesDictionary)); // jak Sfera to dodaj
                            }
                            else
                            {
                                // Hashtable.Add throws when the row already carries a "deviceID"
                                // key, so rows routed here must not contain that key.
                                vltHashRow.Add("deviceID", vrpData["deviceID"]);
                                vrcConnection = vrpConnection;
                                // The pipe is used only when StartDocumentsThread returns true;
                                // otherwise nothing is added to the result for this row.
                                if (StartDocumentsThread(vrpSystem, vrpConnectionString, vrpSferaUser, vrpSferaPass))
                                {
                                    using (NamedPipeClientStream vltClient = new NamedPipeClientStream(".", "dalnoTiaDocumentsPipe", PipeDirection.InOut))
                                    {

                                        string vltMessageData = JSON.JSON.JsonEncode(vltHashRow);
                                        // Connect waits up to 1000 ms for the server end and
                                        // throws a TimeoutException if it is not there, which ends
                                        // the whole batch.
                                        vltClient.Connect(1000);
                                        if (vltClient.IsConnected && vltClient.CanWrite)
                                        {
                                            StringStreamHelper vltStreamHelper = new StringStreamHelper(vltClient);
                                            // The row goes out as one JSON string and the call
                                            // blocks until one reply string is read back, so rows
                                            // are handed over one at a time.
                                            vltStreamHelper.WriteString(vltMessageData);
                                            String vltReturnData = vltStreamHelper.ReadString();
                                            vltClient.Close();
                                            vltClient.Dispose();
                                            if (vrcError != null)
                                            {
                                                throw vrcError;
                                            }
                                            // The replies "error" and "unknownCommand" add nothing
                                            // to the result, so the device gets no acknowledgement
                                            // for that row; any other reply must decode to a JSON
                                            // object or the cast throws.
                                            if (vltReturnData != "error" && vltReturnData != "unknownCommand")
                                            {
                                                Hashtable vltHasshtable =
                                                    (Hashtable)JSON.JSON.JsonDecode(vltReturnData);
                                                vltMainArray.Add(vltHasshtable);
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
                // Row failures are not caught per row, so an exception ends the batch and results
                // gathered for earlier rows are not returned, while their committed inserts stay
                // in the database.
                return JSON.JSON.JsonEncode(vltMainArray);
            }
            catch
            {
                throw;
            }
        }

        /// <summary>
        /// Inserts one cash document from a device row and returns ms_id, ms_nrful and ms_sysid on
        /// success, or an empty Hashtable when the insert procedure reports no affected rows. The
        /// caller's connection must be open with no other transaction active, since
        /// BeginTransaction is called on it here.
        /// </summary>
        internal static Hashtable SettlementSqlAdd(Hashtable vrpData, SqlConnection vrpConnection,
            string vrpDeviceId, ClE_DocCategories vrpCategoriesDic)
        {
            // The insert and its history row share this transaction, so either both are stored or
            // neither is.
            using (SqlTransaction vltTransaction = vrpConnection.BeginTransaction("dalnoTiaSettlementAdd"))
            {
                try
                {
                    SqlCommand vltCommand = new SqlCommand("sp_mob_SettlementAdd");
                    vltCommand.CommandType = CommandType.StoredProcedure;
                    vltCommand.Connection = vrpConnection;
                    vltCommand.Transaction = vltTransaction;
                    using (vltCommand)
                    {
                        Cl_Diagnostics.LogEvent("Dodawanie dokumentu kasowego", vrcDiagnostics);
                        SqlParameter vltDeviceIdParam = new SqlParameter("@device_id", SqlDbType.VarChar);
                        vltDeviceIdParam.Value = vrpDeviceId;

                        SqlParameter vltSettlType = new SqlParameter("@settlType", SqlDbType.Int);
                        vltSettlType.Value = Convert.ToInt32(vrpData["ms_type"]);

                        SqlParameter vltSattlCuID = new SqlParameter("@cu_id", SqlDbType.Int);
                        vltSattlCuID.Value = Convert.ToInt32(vrpData["ms_cu_id"]);

                        SqlParameter vltStattlDat = new SqlParameter("@date", SqlDbType.DateTime);
                        // ms_date arrives as a number and must be convertible to Int64;
                        // Cl_Converter turns it into the DateTime the procedure expects.
                        vltStattlDat.Value = Cl_Converter.ConvertLongToDateTime(Convert.ToInt64(vrpData["ms_date"]));

                        SqlParameter vltStattlNote = new SqlParameter("@note", SqlDbType.VarChar);
                        vltStattlNote.Value = Convert.ToString(vrpData["ms_title"]);

                        SqlParameter vltStattlValue = new SqlParameter("@value", SqlDbType.Money);
                        vltStattlValue.Value = Convert.ToDecimal(vrpData["ms_val"]);

                        SqlParameter vltStattlCurrency = new SqlParameter("@currency", SqlDbType.VarChar);
                        vltStattlCurrency.Value = Convert.ToString(vrpData["ms_cursymbol"]);

                        SqlParameter vltStattlMsId = new SqlParameter("@ms_id", SqlDbType.Int);
                        vltStattlMsId.Value = Convert.ToInt32(vrpData["ms_id"]);

                        // Output parameters need a size for variable-length strings; the
                        // procedure's generated full number is read back through this 30-character
                        // slot.
                        SqlParameter vltStattlNrful = new SqlParameter("@nrfull", SqlDbType.VarChar, 30);
                        vltStattlNrful.Direction = ParameterDirection.Output;
                        vltStattlNrful.Value = "";

                        SqlParameter vltStattlSysId = new SqlParameter("@sysid", SqlDbType.Int);
                        vltStattlSysId.Direction = ParameterDirection.Output;
                        vltStattlSysId.Value = 0;

                        // Its value is set after the parameter list is built, from the ms_type
                        // rule below.
                        SqlParameter vltStattlKatId = new SqlParameter("@kat_id", SqlDbType.Int);

                        SqlParameter vltStattlCsId = new SqlParameter("@cs_id", SqlDbType.Int);
                        vltStattlCsId.Value = Convert.ToInt32(vrpData["ms_cs_id"]);

                        SqlParameter vltStattlNumber = new SqlParameter("@number", SqlDbType.Int);
                        vltStattlNumber.Value = 0;
                        vltStattlNumber.Direction = ParameterDirection.Output;

                        vltCommand.Parameters.Add(vltDeviceIdParam);
                        vltCommand.Parameters.Add(vltSettlType);
                        vltCommand.Parameters.Add(vltSattlCuID);
                        vltCommand.Parameters.Add(vltStattlDat);
                        vltCommand.Parameters.Add(vltStattlNote);
                        vltCommand.Parameters.Add(vltStattlValue);
                        vltCommand.Parameters.Add(vltStattlCurrency);
                        vltCommand.Parameters.Add(vltStattlMsId);
                        vltCommand.Parameters.Add(vltStattlNrful);
                        vltCommand.Parameters.Add(vltStattlSysId);
                        vltCommand.Parameters.Add(vltStattlKatId);
                        vltCommand.Parameters.Add(vltStattlCsId);
                        vltCommand.Parameters.Add(vltStattlNumber);

                        // ms_type 0 selects the KP category id and any other value selects KW; for
                        // example ms_type 1 or 2 both give KW.
                        if (Convert.ToInt16(vltSettlType.Value) == 0)
                        {
                            vltStattlKatId.Value = vrpCategoriesDic.KP;
                        }
                        else
                        {
                            vltStattlKatId.Value = vrpCategoriesDic.KW;
                        }
                        #region dodaj dokument kasowy

                        Hashtable vltRetHash = new Hashtable();
                        // ExecuteNonQuery returns -1 when the procedure reports no row count; that
                        // and 0 both skip the block, so nothing is committed, disposing the
                        // transaction rolls it back, and an empty Hashtable is returned.
                        if (vltCommand.ExecuteNonQuery() > 0)
                        {
                            // The number the device put in ms_nrful is compared with the @number
                            // output before anything is committed, so a numbering mismatch never
                            // leaves a stored document behind.
                            if (DocumentNumberCheck(Convert.ToString(vrpData["ms_nrful"]), Convert.ToInt32(vltStattlNumber.Value)))
                            {
                                vltRetHash.Add("ms_id", vrpData["ms_id"]);
                                vltRetHash.Add("ms_nrful", vltStattlNrful.Value);
                                vltRetHash.Add("ms_sysid", vltStattlSysId.Value);

                                SqlCommand vltHisCommand = new SqlCommand("sp_mob_DocumentHistoryAdd");
                                vltHisCommand.CommandType = CommandType.StoredProcedure;
                                vltHisCommand.Connection = vrpConnection;
                                vltHisCommand.Transaction = vltTransaction;
                                using (vltHisCommand)
                                {
                                    SqlParameter vltHisDevice = new SqlParameter("@device_id", SqlDbType.VarChar);
                                    vltHisDevice.Direction = ParameterDirection.Input;
                                    vltHisDevice.Value = vrpDeviceId;

                                    SqlParameter vltHisDocId = new SqlParameter("@dok_id", SqlDbType.Int);
                                    vltHisDocId.Direction = ParameterDirection.Input;
                                    // Links the history row to the new document by the @sysid
                                    // value the insert procedure just produced.
                                    vltHisDocId.Value = vltStattlSysId.Value;

                                    SqlParameter vltHisIoId = new SqlParameter("@io_id", SqlDbType.Int);
                                    vltHisIoId.Direction = ParameterDirection.Input;
                                    vltHisIoId.Value = vrpData["ms_id"];

                                    SqlParameter vltHisType = new SqlParameter("@doc_type", SqlDbType.Int);
                                    // Code 99 is the value SettlementAdd searches for, so this row
                                    // makes later resends of the same ms_id and timestamp return
                                    // this result.
                                    vltHisType.Value = 99; //typ: 99 => rozliczenie

                                    SqlParameter vltHisMsTimestamp = new SqlParameter("@mobtimestamp", SqlDbType.BigInt);
                                    vltHisMsTimestamp.Value = vrpData["ms_timestamp"];

                                    vltHisCommand.Parameters.Add(vltHisDevice);
                                    vltHisCommand.Parameters.Add(vltHisDocId);
                                    vltHisCommand.Parameters.Add(vltHisIoId);
                                    vltHisCommand.Parameters.Add(vltHisType);
                                    vltHisCommand.Parameters.Add(vltHisMsTimestamp);

                                    vltHisCommand.ExecuteNonQuery();
                                }
                            }
                            else
                            {
                                // Throwing here sends control to the catch block, which rolls back
                                // the already inserted document before the exception reaches the
                                // caller.
                                throw new Exception("Nie można dodać dokumentu z powodu zaburzenia numeracji.\r\n" +
                                                    "Numer dokumentu dalnoTia: " + Convert.ToString(vrpData["ms_nrful"]) +
                                                    "\r\nNumer dokumentu w systemie: " + Convert.ToString(vltStattlNrful.Value) +
                                                    "\r\nProszę zgłosić się do firmy w celu poprawy w systemie sprzedaży.");
                            }
                            Cl_Diagnostics.LogEvent("Dodano dokument(y)", vrcDiagnostics);
                            // Commit only happens after both the insert and the history row
                            // succeed.
                            vltTransaction.Commit(); //zaakceptuj transakcję
                        }
                        return vltRetHash;
                        #endregion
                    }
                }
                catch
                {
                    // Every failure in the block, including the numbering exception, undoes the
                    // whole transaction before being rethrown.
                    vltTransaction.Rollback();
                    throw;
                }
            }
        }
        #endregion
        #region wstawianie pozycji na dokument
        /// <summary>
        /// Stores the device's document lines in a server-side buffer and returns a JSON array of
        /// {"iol_id"} entries for the lines that count as stored. Lines missing from the result
        /// were not accepted and can be sent again.
        /// </summary>
        internal static string DocumentPositionBuffer(SqlConnection vrpConnection, Hashtable vrpData)
        {
            SqlCommand vltCommand = new SqlCommand("sp_mob_DocumentPositionBuffer");
            vltCommand.CommandType = CommandType.StoredProcedure;
            vltCommand.Connection = vrpConnection;
            // One command and one set of parameters are built once and refilled for each line, so
            // every parameter must be given a new value in the loop or the previous line's value
            // would be sent.
            using (vltCommand)
            {
                ArrayList vltRecieved = new ArrayList();
                ArrayList vltRetArray = new ArrayList();
                vltRecieved = (ArrayList)vrpData["data"];

                SqlParameter vltDeviceId = new SqlParameter("@de_deviceID", SqlDbType.VarChar);
                vltDeviceId.Direction = ParameterDirection.Input;
                vltDeviceId.Value = Convert.ToString(vrpData["deviceID"]);

                SqlParameter vltIolIoId = new SqlParameter("@iol_io_id", SqlDbType.Int);
                vltIolIoId.Direction = ParameterDirection.Input;

                SqlParameter vltPrId = new SqlParameter("@pr_id", SqlDbType.Int);
                vltPrId.Direction = ParameterDirection.Input;

                SqlParameter vltQuant = new SqlParameter("@quantity", SqlDbType.Money);
                vltQuant.Direction = ParameterDirection.Input;

                SqlParameter vltUm = new SqlParameter("@measunit", SqlDbType.VarChar);
                vltUm.Direction = ParameterDirection.Input;

                SqlParameter vltNetVal = new SqlParameter("@nettval", SqlDbType.Money);
                vltNetVal.Direction = ParameterDirection.Input;

                SqlParameter vltGrsVal = new SqlParameter("@grossval", SqlDbType.Money);
                vltGrsVal.Direction = ParameterDirection.Input;

                SqlParameter vltDiscount = new SqlParameter("@discount", SqlDbType.Money);
                vltDiscount.Direction = ParameterDirection.Input;

                SqlParameter vltVatId = new SqlParameter("@vatid", SqlDbType.Int);
                vltVatId.Direction = ParameterDirection.Input;

                SqlParameter vltNetDis = new SqlParameter("@netdisval", SqlDbType.Money);
                vltNetDis.Direction = ParameterDirection.Input;

                SqlParameter vltGrsDis = new SqlParameter("@grossdisval", SqlDbType.Money);
                vltGrsDis.Direction = ParameterDirection.Input;

                SqlParameter vltIolId = new SqlParameter("@iol_id", SqlDbType.Int);
                vltIolId.Direction = ParameterDirection.Input;

                // Description, note and sync type have no Direction set, which for SqlParameter
                // means Input.
                SqlParameter vltPrdesc = new SqlParameter("@desc", SqlDbType.VarChar);

                SqlParameter vltNote = new SqlParameter("@note", SqlDbType.VarChar);

                SqlParameter vltSyncType = new SqlParameter("@syncType", SqlDbType.SmallInt);

                vltCommand.Parameters.Add(vltDeviceId);
                vltCommand.Parameters.Add(vltVatId);
                vltCommand.Parameters.Add(vltIolIoId);
                vltCommand.Parameters.Add(vltPrId);
                vltCommand.Parameters.Add(vltQuant);
                vltCommand.Parameters.Add(vltUm);
                vltCommand.Parameters.Add(vltNetVal);
                vltCommand.Parameters.Add(vltGrsVal);
                vltCommand.Parameters.Add(vltDiscount);
                vltCommand.Parameters.Add(vltNetDis);
                vltCommand.Parameters.Add(vltGrsDis);
                vltCommand.Parameters.Add(vltIolId);
                vltCommand.Parameters.Add(vltPrdesc);
                vltCommand.Parameters.Add(vltNote);
                vltCommand.Parameters.Add(vltSyncType);

                try
                {
                    Cl_Diagnostics.LogEvent("Buforowanie pozycji", vrcDiagnostics);
                    // The list must hold at least one Hashtable, since the first entry is read
                    // without a check. The buffer is cleared only when that first entry has
                    // iol_io_id 1 and iol_id below 5; for example iol_io_id 1 with iol_id 3 clears
                    // it, while iol_io_id 1 with iol_id 7 or iol_io_id 2 with iol_id 1 keeps
                    // existing lines.
                    if (Convert.ToInt32(((Hashtable)vltRecieved[0])["iol_io_id"]) == 1 &&
                        Convert.ToInt32(((Hashtable)vltRecieved[0])["iol_id"]) < 5) //czyści pozycje na inicjalizacji
                    {
                        SqlCommand vltClearCommand = new SqlCommand("sp_mob_ClearPositionBuffer");
                        vltClearCommand.Connection = vrpConnection;
                        vltClearCommand.CommandType = CommandType.StoredProcedure;
                        using (vltClearCommand)
                        {
                            // This parameter name has no leading "@", unlike the other parameters
                            // in this file; SqlClient still matches it to the procedure's
                            // parameter.
                            SqlParameter vltPdita = new SqlParameter("deviceID", SqlDbType.VarChar);
                            vltPdita.Direction = ParameterDirection.Input;
                            vltPdita.Value = Convert.ToString(vrpData["deviceID"]);

                            vltClearCommand.Parameters.Add(vltPdita);
                            vltClearCommand.ExecuteNonQuery();
                        }
                    }

                    foreach (Hashtable vltSingleEntry in vltRecieved)
                    {
                        Hashtable vltHashTable = new Hashtable();
                        // Each value is converted on its own line, so a missing key or non-numeric
                        // value in any line throws and the whole batch ends without a result.
                        vltIolIoId.Value = Convert.ToInt32(vltSingleEntry["iol_io_id"]);
                        vltPrId.Value = Convert.ToInt32(vltSingleEntry["iol_pr_id"]);
                        vltQuant.Value = Convert.ToDecimal(vltSingleEntry["iol_quan"]);
                        vltUm.Value = Convert.ToString(vltSingleEntry["iol_um"]);
                        vltNetVal.Value = Convert.ToDecimal(vltSingleEntry["iol_pricenet"]);
                        vltGrsVal.Value = Convert.ToDecimal(vltSingleEntry["iol_pricegros"]);
                        vltDiscount.Value = Convert.ToDecimal(vltSingleEntry["iol_discount"]);
                        vltVatId.Value = Convert.ToInt32(vltSingleEntry["iol_xva_id"]);
                        vltNetDis.Value = Convert.ToDecimal(vltSingleEntry["iol_pricenetdis"]);
                        vltGrsDis.Value = Convert.ToDecimal(vltSingleEntry["iol_pricegrosdis"]);
                        vltIolId.Value = Convert.ToInt32(vltSingleEntry["iol_id"]);
                        vltPrdesc.Value = Convert.ToString(vltSingleEntry["iol_prdesc"]);
                        vltNote.Value = Convert.ToString(vltSingleEntry["iol_note"]);
                        vltSyncType.Value = Convert.ToInt16(vltSingleEntry["iol_sync"]);

                        // ExecuteNonQuery gives -1 when the procedure reports no row count, so
                        // such a line goes to the buffer check below just like a line that
                        // affected 0 rows.
                        if (vltCommand.ExecuteNonQuery() > 0)
                        {
                            vltHashTable.Add("iol_id", vltSingleEntry["iol_id"]);
                            vltRetArray.Add(vltHashTable);
                        }
                        else //jeśli jest błąd
                        {
                            // A line not inserted may still be in the buffer from an earlier send;
                            // this check by device, iol_io_id and product id decides whether it
                            // can still be acknowledged.
                            SqlCommand vltCheckCommand = new SqlCommand("sp_mob_CheckBufferredDocPosition");
                            vltCheckCommand.Connection = vrpConnection;
                            vltCheckCommand.CommandType = CommandType.StoredProcedure;
                            using (vltCheckCommand)
                            {
                                SqlParameter vltCheckDeviceId = new SqlParameter("@de_deviceID", SqlDbType.VarChar);
                                vltCheckDeviceId.Direction = ParameterDirection.Input;
                                vltCheckDeviceId.Value = Convert.ToString(vrpData["deviceID"]);

                                SqlParameter vltCheckIolId = new SqlParameter("@iol_io_id", SqlDbType.Int);
                                vltCheckIolId.Direction = ParameterDirection.Input;
                                vltCheckIolId.Value = Convert.ToInt32(vltSingleEntry["iol_io_id"]);

                                SqlParameter vltCheckPrId = new SqlParameter("@pr_id", SqlDbType.Int);
                                vltCheckPrId.Direction = ParameterDirection.Input;
                                vltCheckPrId.Value = Convert.ToInt32(vltSingleEntry["iol_pr_id"]);

                                vltCheckCommand.Parameters.Add(vltCheckDeviceId);
                                vltCheckCommand.Parameters.Add(vltCheckIolId);
                                vltCheckCommand.Parameters.Add(vltCheckPrId);
                                using (SqlDataReader vltReader = vltCheckCommand.ExecuteReader()) //sprawdź czy pozycja jest już w buforze
                                {
                                    // Any returned row is enough to acknowledge the line; the row
                                    // contents are not read.
                                    if (vltReader.HasRows) //jeśli jest
                                    {
                                        vltHashTable.Add("iol_id", vltSingleEntry["iol_id"]);
                                        vltRetArray.Add(vltHashTable);
                                    }
                                    else //jak nie ma
                                    {
                                        // A line neither inserted nor found is acknowledged only
                                        // when its iol_sync is -1; any other sync value leaves it
                                        // out of the result.
                                        if (Convert.ToInt16(vltSingleEntry["iol_sync"]) == -1) // jak pozycja istnieje na koncie mobilnym
                                        {
                                            vltHashTable.Add("iol_id", vltSingleEntry["iol_id"]);
                                            vltRetArray.Add(vltHashTable);
                                        }
                                    }
                                }
                            }
                        }
                    }
                    Cl_Diagnostics.LogEvent("Zakończono buforowanie pozycji", vrcDiagnostics);
                    // The result lists acknowledged lines in the order they were received; an
                    // empty array means none were accepted.
                    return JSON.JSON.JsonEncode(vltRetArray);
                }
                catch
                {
                    throw;
                }
            }

        }
        #endregion
    }
}
