/*
 * Takes a batch of documents sent from a mobile device and returns a JSON array that says what
 * happened to each one. DocumentAdd walks the "data" list and handles each document in one of four
 * ways: it answers fiscal-status updates directly, reports documents already found by a history
 * stored procedure, skips some types, and dispatches the rest by the integer io_dotyp. Most
 * dispatched types go as JSON to another process over the local named pipe
 * "dalnoTiaDocumentsPipe", while types 16 and 51 are saved on the caller's SqlConnection through
 * OrderAdd and OfferAdd. OfferAdd writes the offer header, its positions and a history row inside
 * one transaction. The class fields vrcConnection and vrcError are shared with the pipe path:
 * vrcConnection is assigned before every StartDocumentsThread call and vrcError is checked after
 * every pipe reply. A reply carrying io_incomplete stops the batch, and on any exception the
 * results gathered so far travel with the rethrown exception.
 */
using System;
using System.Collections;
using System.Data;
using System.Data.Common;
using System.Data.SqlClient;
using System.IO.Pipes;
using System.Xml.Schema;
using System.Xml.Serialization;
using eltaVio.Utilities;
using eltaVio.Entity;
using MobileBase.Utilities;
using JSON;

namespace eltaVio.Buisness
{
    partial class ClM_Document
    {

        /// <summary>
        /// vrpData must hold "data" (an ArrayList of Hashtable documents) and "deviceID" (a
        /// string). The user, password, system and connection-string arguments are only passed on
        /// to StartDocumentsThread. The returned JSON array holds at most one entry per processed
        /// document: the echoed document, a history-based summary, a pipe reply or an
        /// OrderAdd/OfferAdd result. Skipped and unmatched types add nothing, so the array can be
        /// shorter than the input list.
        /// </summary>
        internal static string DocumentAdd(SqlConnection vrpConnection, Hashtable vrpData, string vrpSferaUser, string vrpSferaPass, string vrpSystem, string vrpConnectionString) {
            ArrayList vrlDocuments = new ArrayList();
            // The cast replaces the empty list created above. A missing "data" key leaves this
            // null, and the foreach then throws inside the try, so the outer catch still runs.
            vrlDocuments = (ArrayList)vrpData["data"];
            // Accumulates the per-document results. It is returned on success and attached to the
            // exception on failure, so it must stay valid after every step.
            ArrayList vrlSynchronized = new ArrayList();
            // Cleared only when a pipe reply contains io_incomplete. It is read at the top of the
            // next iteration to stop the whole batch.
            Boolean vrlContinue = true;
            try
            {
                bool vrlUpdated = false;
                Cl_Diagnostics.LogEvent("Poczatek dodawania", vrcDiagnostics);
                // Categories are loaded once per batch and handed to OrderAdd and OfferAdd for
                // every type 16 or 51 document.
                ClE_DocCategories vrlDocumentsCategories = Cl_DocumentUtilities.GetDocumentCategories(vrpConnection);
                foreach (Hashtable vrlDocument in vrlDocuments)
                {
                    // Must be reset for each document, because only the history lookup below sets
                    // it, and a stale true would skip the switch for the next document.
                    vrlUpdated = false;
                    Cl_Diagnostics.LogEvent("Kolejny dokument", vrcDiagnostics);
                    // Because the check sits at the start of the next iteration, the document
                    // whose reply set the flag is still in the results. For example, with five
                    // documents and io_incomplete on the second, documents three to five are never
                    // touched and are absent from the output.
                    if (!vrlContinue) {
                        break;
                    }
                    else if (Convert.ToInt32(vrlDocument["io_idsys"]) > 0 && Convert.ToInt32(vrlDocument["io_dotyp"]) == 21)
                    {
                        // Reached when io_idsys is above zero and io_dotyp is 21. Convert.ToInt32
                        // turns a missing key into 0, so a missing io_idsys never qualifies. Only
                        // the fiscal status is updated, and the incoming table itself is echoed
                        // back without a history lookup. A type 21 document with io_idsys 0 falls
                        // through to case 21 and goes over the pipe.
                        ClM_Document.FiscalStatusUpdate(vrpConnection, vrlDocument);
                        vrlSynchronized.Add(vrlDocument);
                        continue;
                    }

                    // Offers (type 51) skip this lookup and always reach OfferAdd. Every other
                    // type is checked first, so a document the device resends can be answered from
                    // the history instead of being saved again.
                    if (Convert.ToInt32(vrlDocument["io_dotyp"]) != 51)
                    {
                        //Sprawdzenie czy dokument nie został już wprowadzony na podstawie id mobilnego (gdy dokument nie jest ofertą)
                        SqlCommand vrlSqlCommandA = new SqlCommand("sp_mob_CheckDocumentHistory");
                        vrlSqlCommandA.CommandType = CommandType.StoredProcedure;
                        // No transaction is attached. The lookup runs directly on the caller's
                        // connection between the per-document steps.
                        vrlSqlCommandA.Connection = vrpConnection;

                        using (SqlCommand vrlCommand = vrlSqlCommandA)
                        {
                            Cl_Diagnostics.LogEvent("Sprawdzanie historii dokumentów", vrcDiagnostics);
                            // The device id comes from the batch level, not from the document.
                            // Together with the mobile id, type and timestamp it forms the lookup
                            // key.
                            SqlParameter vrlParam3 = new SqlParameter("@deviceID", SqlDbType.VarChar) { Value = vrpData["deviceID"] };
                            SqlParameter vrlParam1 = new SqlParameter("@io_id", SqlDbType.Int) { Value = vrlDocument["io_id"] };
                            SqlParameter vrlParam2 = new SqlParameter("@doc_type", SqlDbType.TinyInt) { Value = vrlDocument["io_dotyp"] };
                            SqlParameter vrlParam4 = new SqlParameter("@mobtimestamp", SqlDbType.BigInt) { Value = vrlDocument["io_timestamp"] };
                            vrlCommand.Parameters.Add(vrlParam3);
                            vrlCommand.Parameters.Add(vrlParam1);
                            vrlCommand.Parameters.Add(vrlParam2);
                            vrlCommand.Parameters.Add(vrlParam4);

                            // The reader is disposed before any further command runs on this
                            // connection. This matters because OfferAdd and FiscalStatusUpdate
                            // reuse the same connection.
                            using (SqlDataReader vrlReader = vrlCommand.ExecuteReader())
                            {
                                if (vrlReader.HasRows)
                                {
                                    // Only the first returned row is used. Any further rows are
                                    // ignored.
                                    vrlReader.Read();
                                    Hashtable vrlTmp = new Hashtable();
                                    vrlTmp.Add("io_id", vrlDocument["io_id"]);
                                    // A null dok_NrPelny is reported as action "removed" in place
                                    // of a number. For example, a row with a null number,
                                    // dh_doc_id 123 and status 2 yields {io_id, action: removed,
                                    // io_idsys: 123, io_status: 2}.
                                    if (vrlReader["dok_NrPelny"] != System.DBNull.Value)
                                    {
                                        vrlTmp.Add("io_nrful", vrlReader["dok_NrPelny"]);
                                    }
                                    else {
                                        vrlTmp.Add("action", "removed");
                                    }
                                    // io_idsys and io_status are added only when the row has them,
                                    // so the device must treat both keys as optional.
                                    if (vrlReader["dh_doc_id"] != System.DBNull.Value)
                                    {
                                        vrlTmp.Add("io_idsys", vrlReader["dh_doc_id"]);
                                    }
                                    if (vrlReader["dok_Status"] != System.DBNull.Value)
                                    {
                                        vrlTmp.Add("io_status", vrlReader["dok_Status"]);
                                    }
                                    vrlSynchronized.Add(vrlTmp);
                                    // Marks the document as answered, so the switch below is
                                    // skipped and it is not saved a second time.
                                    vrlUpdated = true;
                                }
                            }
                            Cl_Diagnostics.LogEvent("Sprawdzono", vrcDiagnostics);
                        }
                    }

                    if (!vrlUpdated)
                    {
                        // Any io_dotyp without a case here, including 0 from a missing key, leaves
                        // the switch without adding a result.
                        switch(Convert.ToInt32(vrlDocument["io_dotyp"]))
                        {
                            // In these skipped types, continue moves the foreach to the next
                            // document and records nothing for this one.
                            case 14: //ZDW
                                                    continue;
                            case 15: //ZDK
                                                    continue;
                            case 2:  //FS
                                Cl_Diagnostics.LogEvent("Dodawanie FS", vrcDiagnostics);
                                // The shared field is assigned just before StartDocumentsThread is
                                // called, so it holds this call's connection at that point.
                                vrcConnection = vrpConnection;
                                // When this returns false, no pipe is opened and the document gets
                                // no entry in the results.
                                if (StartDocumentsThread(vrpSystem, vrpConnectionString, vrpSferaUser, vrpSferaPass))
                                {
                                    // "." connects to a pipe on the local machine. The name must
                                    // match the one the server side listens on.
                                    using (NamedPipeClientStream client = new NamedPipeClientStream(".", "dalnoTiaDocumentsPipe", PipeDirection.InOut)) //dalnoTiaDocumentsPipe
                                    {
                                        try
                                        {
                                            // Hashtable.Add throws ArgumentException if the
                                            // document already has a deviceID key. It also changes
                                            // the caller's own table inside vrpData["data"]. The
                                            // key is added before encoding so that the pipe server
                                            // receives it.
                                            vrlDocument.Add("deviceID", (string)vrpData["deviceID"]);
                                            var jsonNodes = JSON.JSON.JsonEncode(vrlDocument);
                                            // The FS case waits up to 10000 ms for the server. A
                                            // TimeoutException propagates to the outer catch and
                                            // ends the batch.
                                            client.Connect(10000);
                                            // If the pipe is connected but not writable, nothing
                                            // is sent and the document gets no entry.
                                            if (client.IsConnected && client.CanWrite)
                                            {
                                                var sr = new dalnoTiaServer.Utilities.StringStreamHelper(client);
                                                // The exchange is one request string followed by one
                                                // response string over the same duplex pipe.
                                                sr.WriteString(jsonNodes);
                                                var response = sr.ReadString();
                                                client.Close();
                                                client.Dispose();
                                                // vrcError is class state read only after the pipe
                                                // is closed. A non-null value is thrown and ends the
                                                // whole batch through the outer catch.
                                                if (vrcError != null) {
                                                    throw vrcError;
                                                }
                                                // The replies "error" and "unknownCommand" add
                                                // nothing for this document. Any other reply must
                                                // decode to a JSON object, otherwise the Hashtable
                                                // cast or ContainsKey throws.
                                                if (response != "error" && response != "unknownCommand")
                                                {
                                                    Hashtable vrlResult = (Hashtable) JSON.JSON.JsonDecode(response);
                                                    // The reply is recorded in both branches.
                                                    // io_incomplete additionally clears vrlContinue, so
                                                    // no further documents are processed.
                                                    if (vrlResult.ContainsKey("io_incomplete"))
                                                    {
                                                        vrlSynchronized.Add(vrlResult);
                                                        vrlContinue = false;
                                                    }
                                                    else
                                                    {
                                                        vrlSynchronized.Add(vrlResult);
                                                    }
                                                }

                                            }

                                        }
                                        catch
                                        {
                                            throw;
                                        }

                                    }
                                }
                                break;
                            case 17: //PZZ
                                                    continue;
                            case 18: //ZWM
                                                    continue;
                            case 19: //BO
                                                    continue;
                            case 20: //DAR
                                                    continue;
                            case 9:  //WT 
                                // Same pipe exchange as FS, but with a 1000 ms connect timeout.
                                // The log text "Dodawanie MM" is shared with case 10.
                                Cl_Diagnostics.LogEvent("Dodawanie MM", vrcDiagnostics);
                                vrcConnection = vrpConnection;
                                if (StartDocumentsThread(vrpSystem, vrpConnectionString, vrpSferaUser, vrpSferaPass))
                                {
                                    using (NamedPipeClientStream client = new NamedPipeClientStream(".", "dalnoTiaDocumentsPipe", PipeDirection.InOut)) //dalnoTiaDocumentsPipe
                                    {
                                        try
                                        {
                                            vrlDocument.Add("deviceID", (string)vrpData["deviceID"]);
                                            var jsonNodes = JSON.JSON.JsonEncode(vrlDocument);
                                            // These cases allow the pipe server only 1000 ms to
                                            // accept, against 10000 ms for FS.
                                            client.Connect(1000);
                                            if (client.IsConnected && client.CanWrite)
                                            {
                                                var sr = new dalnoTiaServer.Utilities.StringStreamHelper(client);
                                                sr.WriteString(jsonNodes);
                                                var response = sr.ReadString();
                                                client.Close();
                                                client.Dispose();
                                                if (vrcError != null) {
                                                    throw vrcError;
                                                }
                                                if (response != "error" && response != "unknownCommand")
                                                {
                                                    Hashtable vrlResult = (Hashtable) JSON.JSON.JsonDecode(response);
                                                    if (vrlResult.ContainsKey("io_incomplete"))
                                                    {
                                                        vrlSynchronized.Add(vrlResult);
                                                        vrlContinue = false;
                                                    }
                                                    else
                                                    {
                                                        vrlSynchronized.Add(vrlResult);
                                                    }
                                                }

                                            }

                                        }
                                        catch
                                        {
                                            throw;
                                        }

                                    }
                                }
                                break;
                            case 10: //WM 
                                // Same pipe exchange as case 9, with the same log text and
                                // timeout.
                                Cl_Diagnostics.LogEvent("Dodawanie MM", vrcDiagnostics);
                                vrcConnection = vrpConnection;
                                if (StartDocumentsThread(vrpSystem, vrpConnectionString, vrpSferaUser, vrpSferaPass))
                                {
                                    using (NamedPipeClientStream client = new NamedPipeClientStream(".", "dalnoTiaDocumentsPipe", PipeDirection.InOut)) //dalnoTiaDocumentsPipe
                                    {
                                        try
                                        {
                                            vrlDocument.Add("deviceID", (string)vrpData["deviceID"]);
                                            var jsonNodes = JSON.JSON.JsonEncode(vrlDocument);
                                            client.Connect(1000);
                                            if (client.IsConnected && client.CanWrite)
                                            {
                                                var sr = new dalnoTiaServer.Utilities.StringStreamHelper(client);
                                                sr.WriteString(jsonNodes);
                                                var response = sr.ReadString();
                                                client.Close();
                                                client.Dispose();
                                                if (vrcError != null) {
                                                    throw vrcError;
                                                }
                                                if (response != "error" && response != "unknownCommand")
                                                {
                                                    Hashtable vrlResult = (Hashtable) JSON.JSON.JsonDecode(response);
                                                    if (vrlResult.ContainsKey("io_incomplete"))
                                                    {
                                                        vrlSynchronized.Add(vrlResult);
                                                        vrlContinue = false;
                                                    }
                                                    else
                                                    {
                                                        vrlSynchronized.Add(vrlResult);
                                                    }
                                                }

                                            }

                                        }
                                        catch 
                                        {
                                            throw;
                                        }

                                    }
                                }
                                break;
                            case 11: //WZ
                                // Same pipe exchange with a 1000 ms timeout. A failure to connect
                                // throws and ends the batch.
                                Cl_Diagnostics.LogEvent("Dodawanie WZ", vrcDiagnostics);
                                vrcConnection = vrpConnection;
                                if (StartDocumentsThread(vrpSystem, vrpConnectionString, vrpSferaUser, vrpSferaPass))
                                {
                                    using (NamedPipeClientStream client = new NamedPipeClientStream(".", "dalnoTiaDocumentsPipe", PipeDirection.InOut)) //dalnoTiaDocumentsPipe
                                    {
                                        try
                                        {
                                            vrlDocument.Add("deviceID", (string)vrpData["deviceID"]);
                                            var jsonNodes = JSON.JSON.JsonEncode(vrlDocument);
                                            client.Connect(1000);
                                            if (client.IsConnected && client.CanWrite)
                                            {
                                                var sr = new dalnoTiaServer.Utilities.StringStreamHelper(client);
                                                sr.WriteString(jsonNodes);
                                                var response = sr.ReadString();
                                                client.Close();
                                                client.Dispose();
                                                if (vrcError != null) {
                                                    throw vrcError;
                                                }
                                                if (response != "error" && response != "unknownCommand")
                                                {
                                                    Hashtable vrlResult = (Hashtable) JSON.JSON.JsonDecode(response);
                                                    if (vrlResult.ContainsKey("io_incomplete"))
                                                    {
                                                        vrlSynchronized.Add(vrlResult);
                                                        vrlContinue = false;
                                                    }
                                                    else
                                                    {
                                                        vrlSynchronized.Add(vrlResult);
                                                    }
                                                }

                                            }

                                        }
                                        catch
                                        {
                                            throw;
                                        }

                                    }
                                }
                                break;
                            case 12: //PW
                                // Same pipe exchange as the other forwarded types. Replies are
                                // added exactly as decoded.
                                Cl_Diagnostics.LogEvent("Dodawanie PW", vrcDiagnostics);
                                vrcConnection = vrpConnection;
                                if (StartDocumentsThread(vrpSystem, vrpConnectionString, vrpSferaUser, vrpSferaPass))
                                {
                                    using (NamedPipeClientStream client = new NamedPipeClientStream(".", "dalnoTiaDocumentsPipe", PipeDirection.InOut)) //dalnoTiaDocumentsPipe
                                    {
                                        try
                                        {
                                            vrlDocument.Add("deviceID", (string)vrpData["deviceID"]);
                                            var jsonNodes = JSON.JSON.JsonEncode(vrlDocument);
                                            client.Connect(1000);
                                            if (client.IsConnected && client.CanWrite)
                                            {
                                                var sr = new dalnoTiaServer.Utilities.StringStreamHelper(client);
                                                sr.WriteString(jsonNodes);
                                                var response = sr.ReadString();
                                                client.Close();
                                                client.Dispose();
                                                if (vrcError != null) {
                                                    throw vrcError;
                                                }
                                                if (response != "error" && response != "unknownCommand")
                                                {
                                                    Hashtable vrlResult = (Hashtable) JSON.JSON.JsonDecode(response);
                                                    if (vrlResult.ContainsKey("io_incomplete"))
                                                    {
                                                        vrlSynchronized.Add(vrlResult);
                                                        vrlContinue = false;
                                                    }
                                                    else
                                                    {
                                                        vrlSynchronized.Add(vrlResult);
                                                    }
                                                }

                                            }

                                        }
                                        catch
                                        {
                                            throw;
                                        }

                                    }
                                }
                                break;
                            case 13: //RW
                                // Same pipe exchange. An io_incomplete reply here stops the batch
                                // just as in the other cases.
                                Cl_Diagnostics.LogEvent("Dodawanie RW", vrcDiagnostics);
                                vrcConnection = vrpConnection;
                                if (StartDocumentsThread(vrpSystem, vrpConnectionString, vrpSferaUser, vrpSferaPass))
                                {
                                    using (NamedPipeClientStream client = new NamedPipeClientStream(".", "dalnoTiaDocumentsPipe", PipeDirection.InOut)) //dalnoTiaDocumentsPipe
                                    {
                                        try
                                        {
                                            vrlDocument.Add("deviceID", (string)vrpData["deviceID"]);
                                            var jsonNodes = JSON.JSON.JsonEncode(vrlDocument);
                                            client.Connect(1000);
                                            if (client.IsConnected && client.CanWrite)
                                            {
                                                var sr = new dalnoTiaServer.Utilities.StringStreamHelper(client);
                                                sr.WriteString(jsonNodes);
                                                var response = sr.ReadString();
                                                client.Close();
                                                client.Dispose();
                                                if (vrcError != null) {
                                                    throw vrcError;
                                                }
                                                if (response != "error" && response != "unknownCommand")
                                                {
                                                    Hashtable vrlResult = (Hashtable) JSON.JSON.JsonDecode(response);
                                                    if (vrlResult.ContainsKey("io_incomplete"))
                                                    {
                                                        vrlSynchronized.Add(vrlResult);
                                                        vrlContinue = false;
                                                    }
                                                    else
                                                    {
                                                        vrlSynchronized.Add(vrlResult);
                                                    }
                                                }

                                            }

                                        }
                                        catch 
                                        {
                                            throw;
                                        }

                                    }
                                }
                                break;
                            case 21: //PA
                                // Only type 21 documents with io_idsys of 0 or less get here,
                                // because those with a positive id were handled by
                                // FiscalStatusUpdate before the history lookup.
                                Cl_Diagnostics.LogEvent("Dodawanie PA", vrcDiagnostics);
                                vrcConnection = vrpConnection;
                                if (StartDocumentsThread(vrpSystem, vrpConnectionString, vrpSferaUser, vrpSferaPass))
                                {
                                    using (NamedPipeClientStream client = new NamedPipeClientStream(".", "dalnoTiaDocumentsPipe", PipeDirection.InOut)) //dalnoTiaDocumentsPipe
                                    {
                                        try
                                        {
                                            vrlDocument.Add("deviceID", (string)vrpData["deviceID"]);
                                            var jsonNodes = JSON.JSON.JsonEncode(vrlDocument);
                                            client.Connect(1000);
                                            if (client.IsConnected && client.CanWrite)
                                            {
                                                var sr = new dalnoTiaServer.Utilities.StringStreamHelper(client);
                                                sr.WriteString(jsonNodes);
                                                var response = sr.ReadString();
                                                client.Close();
                                                client.Dispose();
                                                if (vrcError != null) {
                                                    throw vrcError;
                                                }
                                                if (response != "error" && response != "unknownCommand")
                                                {
                                                    Hashtable vrlResult = (Hashtable) JSON.JSON.JsonDecode(response);
                                                    if (vrlResult.ContainsKey("io_incomplete"))
                                                    {
                                                        vrlSynchronized.Add(vrlResult);
                                                        vrlContinue = false;
                                                    }
                                                    else
                                                    {
                                                        vrlSynchronized.Add(vrlResult);
                                                    }
                                                }

                                            }

                                        }
                                        catch
                                        {
                                            throw;
                                        }

                                    }
                                }
                                break;
                            case 16: //ZZ
                                Cl_Diagnostics.LogEvent("Dodawanie ZK", vrcDiagnostics);
                                // The device id is added the same way as in the pipe cases, and
                                // whatever OrderAdd returns is appended unchanged.
                                vrlDocument.Add("deviceID", (string)vrpData["deviceID"]);
                                vrlSynchronized.Add(ClM_Document.OrderAdd(vrpConnection, vrlDocument, vrlDocumentsCategories));
                                break;
                            case 51: //OF
                                // No history lookup ran for this type. OfferAdd commits or rolls
                                // back its own transaction, and its exceptions end the batch.
                                vrlDocument.Add("deviceID", (string)vrpData["deviceID"]);
                                vrlSynchronized.Add(ClM_Document.OfferAdd(vrpConnection, vrlDocument, vrlDocumentsCategories));
                                break;
                        }
                    }
                }

                // Reached after every document was handled or the loop broke on io_incomplete.
                Cl_Diagnostics.LogEvent("return", vrcDiagnostics);
                return JSON.JSON.JsonEncode(vrlSynchronized);
            }
            catch (Exception vrlException) {
                // Any failure in the batch lands here, whether from a stored procedure, the pipe,
                // vrcError, a cast or a duplicate deviceID.
                string json = string.Empty;
                try
                {
                    // Encoding is guarded separately, so that a failure here cannot replace the
                    // original exception.
                    json = JSON.JSON.JsonEncode(vrlSynchronized);
                }
                catch {
                    Cl_Diagnostics.LogEvent("catch2", vrcDiagnostics);
                }
                // The partial results ride on the exception under "synchronized". The caller can
                // then tell which documents were already saved before the failure.
                vrlException.Data.Add("synchronized", json);
                throw vrlException;
            }
        }
        
        /// <summary>
        /// The connection must be open and must have no pending transaction, because SqlClient does
        /// not allow a second BeginTransaction on it. On success the method returns io_id, the
        /// saved io_idsys, the prefixed io_nrful and an io_error key. On failure nothing is
        /// returned and the exception is rethrown after rollback.
        /// </summary>
        internal static Hashtable OfferAdd(SqlConnection vrpConnection, Hashtable vrpData, ClE_DocCategories vrpCategoriesDic)
        {
            // A single transaction covers the header, the positions and the history row, so an
            // offer is either stored completely or not at all.
            using (SqlTransaction trans = vrpConnection.BeginTransaction("dalnoTiaOfferAdd"))
            {
                SqlCommand vrlSqlCommandA = new SqlCommand("sp_mob_OfferDocumentSave");
                vrlSqlCommandA.CommandType = CommandType.StoredProcedure;
                vrlSqlCommandA.Connection = vrpConnection;
                // SqlClient requires every command on a connection with a pending local
                // transaction to be enlisted in that transaction, otherwise execution throws
                // InvalidOperationException.
                vrlSqlCommandA.Transaction = trans;

                using (SqlCommand vrlCommand = vrlSqlCommandA)
                {
                    // Every value is converted from the device's table. Convert.ToInt32 and
                    // Convert.ToDecimal turn a missing key into 0, and Convert.ToString turns one
                    // into an empty string.
                    SqlParameter vrlParam1 = new SqlParameter("@deviceID", SqlDbType.VarChar) { Value = Convert.ToString(vrpData["deviceID"]) };
                    // InputOutput: the device's io_idsys goes in, and after execution the
                    // parameter holds the id the procedure returns. That id then links the
                    // positions and the history row.
                    SqlParameter vrlParam2 = new SqlParameter("@io_idSys", SqlDbType.Int) { Direction = ParameterDirection.InputOutput, Value = Convert.ToString(vrpData["io_idsys"]) };
                    SqlParameter vrlParam3 = new SqlParameter("@io_cu_id", SqlDbType.Int) { Value = Convert.ToInt32(vrpData["io_cu_id"]) };
                    SqlParameter vrlParam4 = new SqlParameter("@io_cu_idrec", SqlDbType.Int) { Value = Convert.ToInt32(vrpData["io_cu_idrec"]) };
                    // @io_date is SqlDbType.Date, so only the date part of the converted value is
                    // stored. The two DateTime parameters keep the time.
                    SqlParameter vrlParam5 = new SqlParameter("@io_date", SqlDbType.Date) { Value = Cl_Converter.ConvertLongToDateTime(Convert.ToInt64(vrpData["io_date"])) };
                    SqlParameter vrlParam6 = new SqlParameter("@io_datereal", SqlDbType.DateTime) { Value = Cl_Converter.ConvertLongToDateTime(Convert.ToInt64(vrpData["io_datereal"])) };
                    SqlParameter vrlParam7 = new SqlParameter("@io_datepay", SqlDbType.DateTime) { Value = Cl_Converter.ConvertLongToDateTime(Convert.ToInt64(vrpData["io_datepay"])) };
                    SqlParameter vrlParam8 = new SqlParameter("@io_title", SqlDbType.VarChar) { Value = Convert.ToString(vrpData["io_title"]) };
                    SqlParameter vrlParam9 = new SqlParameter("@io_note", SqlDbType.VarChar) { Value = Convert.ToString(vrpData["io_note"]) };
                    SqlParameter vrlParam10 = new SqlParameter("@io_cursymbol", SqlDbType.VarChar) { Value = Convert.ToString(vrpData["io_cursymbol"]) };
                    // The net, gross and rest amounts are sent as Money. The device's values are
                    // converted with Convert.ToDecimal.
                    SqlParameter vrlParam11 = new SqlParameter("@io_valnet", SqlDbType.Money) { Value = Convert.ToDecimal(vrpData["io_valnet"]) };
                    SqlParameter vrlParam12 = new SqlParameter("@io_valgros", SqlDbType.Money) { Value = Convert.ToDecimal(vrpData["io_valgros"]) };
                    SqlParameter vrlParam13 = new SqlParameter("@io_valrest", SqlDbType.Money) { Value = Convert.ToDecimal(vrpData["io_valrest"]) };
                    SqlParameter vrlParam14 = new SqlParameter("@io_tl_id", SqlDbType.Int) { Value = Convert.ToInt32(vrpData["io_tl_id"]) };
                    SqlParameter vrlParam15 = new SqlParameter("@io_xwa_id", SqlDbType.Int) { Value = Convert.ToInt32(vrpData["io_xwa_id"]) };
                    SqlParameter vrlParam16 = new SqlParameter("@io_dec1", SqlDbType.Money) { Value = Convert.ToDecimal(vrpData["io_dec1"]) };
                    SqlParameter vrlParam18 = new SqlParameter("@io_dec3", SqlDbType.Money) { Value = Convert.ToDecimal(vrpData["io_dec3"]) };
                    SqlParameter vrlParam19 = new SqlParameter("@io_dec4", SqlDbType.Money) { Value = Convert.ToDecimal(vrpData["io_dec4"]) };
                    SqlParameter vrlParam20 = new SqlParameter("@io_dec5", SqlDbType.Money) { Value = Convert.ToDecimal(vrpData["io_dec5"]) };
                    // An output varchar needs an explicit size. The returned number is limited to
                    // 100 characters.
                    SqlParameter vrlParam21 = new SqlParameter("@io_nrful", SqlDbType.VarChar, 100) { Direction = ParameterDirection.InputOutput, Value = Convert.ToString(vrpData["io_nrful"]) };
                    SqlParameter vrlParam22 = new SqlParameter("@io_nrorig", SqlDbType.VarChar) { Value = Convert.ToString(vrpData["io_nrorig"]) };
                    SqlParameter vrlParam23 = new SqlParameter("@io_xca_id", SqlDbType.Int) { Value = Convert.ToInt32(vrpData["io_xca_id"]) };
                    // Sent as Bit, so 0 becomes false and any other value becomes true.
                    SqlParameter vrlParam24 = new SqlParameter("@io_registerstatus", SqlDbType.Bit) { Value = Convert.ToInt16(vrpData["io_registerstatus"]) };
                    SqlParameter vrlParam25 = new SqlParameter("@io_status", SqlDbType.Int) { Value = Convert.ToInt32(vrpData["io_status"]) };
                    SqlParameter vrlParam26 = new SqlParameter("@io_statusex", SqlDbType.Int) { Value = Convert.ToInt32(vrpData["io_statusex"]) };
                    SqlParameter vrlParam27 = new SqlParameter("@io_calcnetto", SqlDbType.Int) { Value = Convert.ToInt32(vrpData["io_calcnetto"]) };
                    vrlCommand.Parameters.Add(vrlParam1);
                    vrlCommand.Parameters.Add(vrlParam2);
                    vrlCommand.Parameters.Add(vrlParam3);
                    vrlCommand.Parameters.Add(vrlParam4);
                    vrlCommand.Parameters.Add(vrlParam5);
                    vrlCommand.Parameters.Add(vrlParam6);
                    vrlCommand.Parameters.Add(vrlParam7);
                    vrlCommand.Parameters.Add(vrlParam8);
                    vrlCommand.Parameters.Add(vrlParam9);
                    vrlCommand.Parameters.Add(vrlParam10);
                    vrlCommand.Parameters.Add(vrlParam11);
                    vrlCommand.Parameters.Add(vrlParam12);
                    vrlCommand.Parameters.Add(vrlParam13);
                    vrlCommand.Parameters.Add(vrlParam14);
                    vrlCommand.Parameters.Add(vrlParam15);
                    vrlCommand.Parameters.Add(vrlParam16);
                    vrlCommand.Parameters.Add(vrlParam18);
                    vrlCommand.Parameters.Add(vrlParam19);
                    vrlCommand.Parameters.Add(vrlParam20);
                    vrlCommand.Parameters.Add(vrlParam21);
                    vrlCommand.Parameters.Add(vrlParam22);
                    vrlCommand.Parameters.Add(vrlParam23);
                    vrlCommand.Parameters.Add(vrlParam24);
                    vrlCommand.Parameters.Add(vrlParam25);
                    vrlCommand.Parameters.Add(vrlParam26);
                    vrlCommand.Parameters.Add(vrlParam27);
                    try
                    {
                        Hashtable vrlResult = new Hashtable();
                        // Saves the header. From this point vrlParam2 and vrlParam21 hold the
                        // procedure's output values, not the device's input.
                        vrlCommand.ExecuteNonQuery();
                        vrlResult.Add("io_id", vrpData["io_id"]);
                        // The system id comes from the output parameter, so it is the saved
                        // document's id even when the device sent none.
                        vrlResult.Add("io_idsys", Convert.ToInt32(vrlParam2.Value));
                        // The returned number is prefixed, so an output of "15" is reported as "TS
                        // 15".
                        vrlResult.Add("io_nrful", "TS " + Convert.ToString(vrlParam21.Value));
                        vrlResult.Add("io_error", "");
                        SqlCommand vrlSqlCommandB = new SqlCommand("sp_mob_DocumentPositionsAdd");
                        vrlSqlCommandB.CommandType = CommandType.StoredProcedure;
                        vrlSqlCommandB.Connection = vrpConnection;
                        vrlSqlCommandB.Transaction = trans;
                        using (SqlCommand PosCommand = vrlSqlCommandB)
                        {
                            SqlParameter vrlPosParam1 = new SqlParameter("@de_deviceID", SqlDbType.VarChar) { Direction = ParameterDirection.Input, Value = Convert.ToString(vrpData["deviceID"]) };
                            // Links the positions to the header that was just saved by using the
                            // output id, not the id the device sent.
                            SqlParameter vrlPosParam2 = new SqlParameter("@dok_id", SqlDbType.Int) { Direction = ParameterDirection.Input, Value = Convert.ToInt32(vrlParam2.Value) };
                            SqlParameter vrlPosParam3 = new SqlParameter("@iol_io_id", SqlDbType.Int) { Direction = ParameterDirection.Input, Value = Convert.ToInt32(vrpData["io_id"]) };
                            SqlParameter vrlPosParam4 = new SqlParameter("@mag_id", SqlDbType.Int) { Direction = ParameterDirection.Input, Value = Convert.ToInt32(vrpData["io_xwa_id"]) };
                            // Positions are added with reservation fixed at 0.
                            SqlParameter vrlPosParam5 = new SqlParameter("@reservation", SqlDbType.Int) { Direction = ParameterDirection.Input, Value = 0 };
                            PosCommand.Parameters.Add(vrlPosParam1);
                            PosCommand.Parameters.Add(vrlPosParam5);
                            // Parameters are added in a different order than they are declared.
                            // SqlClient binds stored-procedure parameters by name, so the order
                            // does not matter.
                            PosCommand.Parameters.Add(vrlPosParam2);
                            PosCommand.Parameters.Add(vrlPosParam3);
                            PosCommand.Parameters.Add(vrlPosParam4);
                            PosCommand.ExecuteNonQuery();
                        }
                        // Records the offer in the document history, using the same kinds of
                        // fields the history lookup in DocumentAdd takes: device id, mobile id,
                        // type and timestamp.
                        SqlCommand HisCommand = new SqlCommand("sp_mob_DocumentHistoryAdd");
                        HisCommand.CommandType = CommandType.StoredProcedure;
                        HisCommand.Connection = vrpConnection;
                        HisCommand.Transaction = trans;
                        using (SqlCommand vrlHisCommand = HisCommand)
                        {
                            SqlParameter vrlHisParam1 = new SqlParameter("@device_id", SqlDbType.VarChar) { Direction = ParameterDirection.Input, Value = Convert.ToString(vrpData["deviceID"]) };
                            SqlParameter vrlHisParam2 = new SqlParameter("@dok_id", SqlDbType.Int) { Direction = ParameterDirection.Input, Value = Convert.ToInt32(vrlParam2.Value) };
                            SqlParameter vrlHisParam3 = new SqlParameter("@io_id", SqlDbType.Int) { Direction = ParameterDirection.Input, Value = Convert.ToInt32(vrpData["io_id"]) };
                            // The type is fixed at 51 here rather than taken from io_dotyp.
                            SqlParameter vrlHisParam4 = new SqlParameter("@doc_type", SqlDbType.Int) { Value = 51 };
                            // The device's timestamp is passed as the raw object from the table,
                            // without conversion.
                            SqlParameter vrlHisParam5 = new SqlParameter("@mobtimestamp", SqlDbType.BigInt) { Value = vrpData["io_timestamp"] };
                            vrlHisCommand.Parameters.Add(vrlHisParam1);
                            vrlHisCommand.Parameters.Add(vrlHisParam2);
                            vrlHisCommand.Parameters.Add(vrlHisParam3);
                            vrlHisCommand.Parameters.Add(vrlHisParam4);
                            vrlHisCommand.Parameters.Add(vrlHisParam5);
                            vrlHisCommand.ExecuteNonQuery();
                        }
                        // Commit happens only after all three procedures succeeded. The result is
                        // returned only after the commit.
                        trans.Commit();
                        return vrlResult;
                    }
                    catch
                    {
                        // Any failure in the header, positions or history step undoes all three.
                        // The original exception is then rethrown to DocumentAdd, which attaches
                        // the batch's partial results.
                        trans.Rollback();
                        throw;
                    }
                }
            }
        }

    }
}
