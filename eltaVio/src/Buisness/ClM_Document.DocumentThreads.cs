/*
 * Starts one background STA worker thread that logs into a back end chosen by a system name. That
 * thread then serves document-creation requests over the named pipe "dalnoTiaDocumentsPipe", one
 * client at a time. StartDocumentsThread puts the credentials into the shared vrcReturnTable,
 * picks SferaThread or NavireoThread as the thread body, starts it and waits 15 seconds before
 * reading vrcError, which the worker sets when it fails. For each connection the worker reads one
 * string, decodes it as JSON, dispatches on io_dotyp or ms_id to an add method, writes back the
 * encoded result, "error" or "unknownCommand", and disconnects. DisposeThreads ends the worker by
 * sending "abort" through the same pipe, aborts the thread if it is still alive and clears
 * vrcDocumentsThread.
 */
using System;
using System.IO.Pipes;
using InsERT;
using elmeTia.Utilities.Sphere;
using System.Security.Cryptography.X509Certificates;
using eltaVio.Utilities;
using eltaVio.Entity;
using System.Threading;
using System.Collections;
using System.Runtime.InteropServices.ComTypes;
using System.Globalization;
using Newtonsoft.Json.Linq;
using dalnoTiaServer.Utilities;
using System.Data.SqlClient;

namespace eltaVio.Buisness
{
    partial class ClM_Document
    {
        /// <summary>
        /// Returns true when the worker is alive at the end of the call, or when it was just
        /// started and stored no error during the wait. A thread that is already running is left as
        /// it is. An unknown vrpSystem throws. For "Nexo" no thread object is made, so the result
        /// is false unless one already exists.
        /// </summary>
        internal static bool StartDocumentsThread(string vrpSystem, string vrpConnectionString, string vrpUser, string vrpPassword)
       {
            try
            {
                Cl_Diagnostics.LogEvent("start documents thread", vrcDiagnostics);
                bool vrlResult = false;

                // A new thread is built only while the field is null; DisposeThreads sets it back
                // to null so that a later call can build a fresh one.
                if (vrcDocumentsThread == null)
                {
                    Cl_Diagnostics.LogEvent("doc thread is null", vrcDiagnostics);
                    if (vrpSystem == "Subiekt")
                    {
                        if (vrcReturnTable == null)
                        {
                            vrcReturnTable = new Hashtable();
                        }

                        // Clearing first matters because Hashtable.Add throws on a key that is
                        // already present, so a second start would otherwise fail on "user".
                        vrcReturnTable.Clear();
                        vrcReturnTable.Add("user", vrpUser);
                        vrcReturnTable.Add("pass", vrpPassword);
                        vrcReturnTable.Add("connection", vrpConnectionString);

                        // SferaThread reads these three entries back when it begins, so the table
                        // has to be filled before Start runs.
                        vrcDocumentsThread = new Thread(SferaThread);
                        vrcDocumentsThread.IsBackground = true;


                        // SetApartmentState only works before a thread is started, which is why
                        // the apartment is set here and not after Start; the back-end object is
                        // created and used on this thread.
                        vrcDocumentsThread.SetApartmentState(ApartmentState.STA);
                    }
                    else if (vrpSystem == "Navireo")
                    {
                        if (vrcReturnTable == null)
                        {
                            vrcReturnTable = new Hashtable();
                        }

                        // Same reset as in the branch above, so stale credentials from an earlier
                        // start are never mixed in.
                        vrcReturnTable.Clear();
                        vrcReturnTable.Add("user", vrpUser);
                        vrcReturnTable.Add("pass", vrpPassword);
                        vrcReturnTable.Add("connection", vrpConnectionString);

                        vrcDocumentsThread = new Thread(NavireoThread);
                        vrcDocumentsThread.IsBackground = true;
                        vrcDocumentsThread.SetApartmentState(ApartmentState.STA);
                    }
                    else if (vrpSystem == "Nexo")
                    {
                    }
                    else
                    {
                        throw new Exception("Błąd startu Sfery");
                    }
                }


                // A thread object that has already run to its end can't be started again; Start
                // throws ThreadStateException then, and the rethrow below passes it to the caller.
                if (vrcDocumentsThread != null && vrcDocumentsThread.IsAlive == false)
                {
                    Cl_Diagnostics.LogEvent("doc thread not null i nie alive", vrcDiagnostics);
                    try
                    {
                        vrcDocumentsThread.CurrentCulture = new CultureInfo("pl-PL");
                        vrcDocumentsThread.CurrentUICulture = new CultureInfo("pl-PL");

                        // Cleared before Start so that an error left by a previous run is not
                        // taken as a failure of this one.
                        vrcError= null;

                        vrcDocumentsThread.Start();
                        // Only errors the worker stores within this fixed window are seen by the
                        // check below; a login still running after 15 seconds leaves vrcError null
                        // here.
                        Thread.Sleep(15000);
                        vrlResult = true;


                        if (vrcError != null)
                        {
                            vrlResult = false;
                            // The worker's own exception is rethrown on the caller's thread, so
                            // the caller gets the login failure instead of a false result.
                            throw vrcError;
                        }
                        
                        
                    }
                    catch 
                    {
                        throw;
                    }

                }

                // Also covers the case where the thread was already running on entry and nothing
                // was started above.
                if (vrcDocumentsThread != null && vrcDocumentsThread.IsAlive)
                {
                    vrlResult = true;
                }
                Cl_Diagnostics.LogEvent("return doc thread start", vrcDiagnostics);
                return vrlResult;
            }
            catch
            {
                throw;
            }



        }

        /// <summary>
        /// Stops the worker in two steps: first an "abort" message through the pipe, which makes
        /// the worker's loop throw and leave through its finally block, then Thread.Abort if the
        /// thread is still alive. Connect waits at most 1000 ms; a timeout or any other pipe
        /// failure is swallowed and only the abort step runs.
        /// </summary>
        internal static void DisposeThreads()
        {

            if (vrcDocumentsThread != null)
            {
                
                // "." is the local machine, and the pipe name has to match the server name used by
                // both thread bodies.
                using (NamedPipeClientStream pipeClientDoc = new NamedPipeClientStream(
                   ".", "dalnoTiaDocumentsPipe",PipeDirection.InOut))
                {
                    try
                    {
                        // The worker's server instance accepts one client at a time, so this
                        // succeeds only while the worker is waiting in WaitForConnection.
                        pipeClientDoc.Connect(1000);
                        if (pipeClientDoc.IsConnected && pipeClientDoc.CanWrite)
                        {
                            StringStreamHelper helper = new StringStreamHelper(pipeClientDoc);
                            helper.WriteString("abort");
                            pipeClientDoc.Close();
                            pipeClientDoc.Dispose();
                        }


                    }
                    catch (Exception)
                    {
                    }
                }
                // Right after the write the worker may still be running its cleanup, so IsAlive
                // can be true here even after a delivered "abort".
                if (vrcDocumentsThread.IsAlive)
                {
                    vrcDocumentsThread.Abort();
                }
                if (vrcDocumentsThread != null)
                {
                    vrcDocumentsThread = null;
                }
            }
        }

        /// <summary>
        /// Thread body for "Subiekt": logs in through Cl_Sphere with the credentials from
        /// vrcReturnTable, then loops serving one pipe client per pass. It leaves only through an
        /// exception outside the per-request handlers, the "abort" message among them. Errors other
        /// than "abort" are stored in vrcError for StartDocumentsThread, and the finally block
        /// disposes the session on every exit path.
        /// </summary>
        internal static void SferaThread()
        {
            // Created before the try so the finally block can still dispose it when login fails.
            Cl_Sphere vrlSfera = new Cl_Sphere();
            try
            {

                string vrlConnectionString = Convert.ToString(vrcReturnTable["connection"]);
                string vrlUser = Convert.ToString(vrcReturnTable["user"]);
                string vrlPass = Convert.ToString(vrcReturnTable["pass"]);

                // A failed login throws here, reaches the outer catch and becomes vrcError, which
                // is how StartDocumentsThread learns of it.
                vrlSfera.ConnectSubiekt(vrlConnectionString, vrlUser, vrlPass);




                // With a maximum of one server instance, only one client is served at a time;
                // other clients wait until this one is disconnected.
                NamedPipeServerStream vrlPipeServerDoc = new NamedPipeServerStream("dalnoTiaDocumentsPipe",
                    PipeDirection.InOut, 1);

                using (vrlPipeServerDoc)
                {
                    while(true)
                    {
                        Cl_Diagnostics.LogEvent("czekamy na poł.", vrcDiagnostics);
                        // Blocks until a client connects; each request ends with Disconnect, so
                        // the same server instance can wait again on the next pass.
                        vrlPipeServerDoc.WaitForConnection();
                        Cl_Diagnostics.LogEvent("(połączono) Jesteśmy w wątku Sfery", vrcDiagnostics);

                        StringStreamHelper helper = new StringStreamHelper(vrlPipeServerDoc);
                        string jsonString = helper.ReadString();
                        // The abort text is turned into an exception so control leaves the loop,
                        // the using block closes the pipe and the outer catch returns without
                        // setting vrcError.
                        if (jsonString == "abort")
                        {
                            throw new Exception("abort");
                        }

                        try
                        {
                            // Reading MagazynId only probes whether the back-end session still
                            // answers; the value itself is discarded.
                            int magId = vrlSfera.Subiekt.MagazynId;
                        }
                        catch(Exception ex)
                        {
                            // When the message carries this code, the session is rebuilt with the
                            // stored credentials and the thread sleeps 15 seconds, then goes on to
                            // serve the request it has already read.
                            if (ex.Message.Contains("0x800706BA"))
                            {
                                vrlSfera = null;
                                vrlSfera = new Cl_Sphere();
                                vrlSfera.ConnectSubiekt(vrlConnectionString, vrlUser, vrlPass);
                                Thread.Sleep(15000);
                                ex = null;
                            }
                            else
                            {
                                vrcError = ex;
                                // On any other failure an "error" reply is written, the pipe
                                // disconnected and the loop goes back to wait for the next client.
                                helper.WriteString("error");
                                if (vrlPipeServerDoc.IsConnected)
                                {
                                    vrlPipeServerDoc.Disconnect();
                                }
                                continue;
                            }
                        }

                        try
                        {
                            // Document categories are read again for every request, from
                            // vrcConnection and not from the connection string received at start.
                            ClE_DocCategories docCategories = Cl_DocumentUtilities.GetDocumentCategories(vrcConnection);
                            // Reset per request, so after a success vrcError no longer holds the
                            // previous failure.
                            vrcError = null;

                           

                            // Input that does not decode to a JSON object ends in the catch below,
                            // so the client gets "error" and the loop keeps running.
                            Hashtable vrlReceive = (Hashtable)JSON.JSON.JsonDecode(jsonString);

                            // Requests carrying io_dotyp choose the document kind from its number;
                            // otherwise a request with ms_id is a settlement. A request with
                            // neither key gets "unknownCommand".
                            if (vrlReceive.ContainsKey("io_dotyp"))
                            {
                                // For example io_dotyp 10 calls SferaWarehouseReceiptAdd, 21 calls
                                // SferaReceiptAdd, and any number other than 2, 9 to 13 or 21 gets
                                // "unknownCommand".
                                switch(Convert.ToInt32(vrlReceive["io_dotyp"]))
                                {
                                    case 2:   //Faktura
                                        Hashtable vrlDocumentInvoiceAddResult = SferaInvoiceAdd(
                                          vrlSfera, vrlReceive, docCategories);

                                       // Every case writes its reply before Disconnect, because
                                       // the client reads the answer on this same connection.
                                       helper.WriteString(JSON.JSON.JsonEncode(vrlDocumentInvoiceAddResult));

                                       vrlPipeServerDoc.Disconnect();
                                        break;

                                    case 9:
                                        Hashtable vrlDocumentWarehouseMovementAddResult = SferaWarehouseMovementAdd(
                                          vrlSfera, vrlReceive, docCategories);

                                        helper.WriteString(JSON.JSON.JsonEncode(vrlDocumentWarehouseMovementAddResult));
                                        vrlPipeServerDoc.Disconnect();
                                        break;

                                    case 10: //PI
                                        Hashtable vrlDocumentWarehouseReceiptAddResult = SferaWarehouseReceiptAdd(
                                          vrlSfera, vrlReceive, docCategories);

                                        helper.WriteString(JSON.JSON.JsonEncode(vrlDocumentWarehouseReceiptAddResult));
                                        vrlPipeServerDoc.Disconnect();
                                        break;

                                    case 11: //WZ
                                        Hashtable vrlDeliveryNoteAddResult = SferaDeliveryNoteAdd(
                                          vrlSfera, vrlReceive, docCategories);

                                        helper.WriteString(JSON.JSON.JsonEncode(vrlDeliveryNoteAddResult));
                                        vrlPipeServerDoc.Disconnect();
                                        break;

                                    case 12: //Przychód
                                        // Cases 12 and 13 call the Subiekt-named add methods;
                                        // their result is sent back just like the other cases.
                                        Hashtable vrlSubiektRevenueAddResult = SubiektWarehouseRevenueAdd(
                                         vrlSfera, vrlReceive, docCategories);

                                        helper.WriteString(JSON.JSON.JsonEncode(vrlSubiektRevenueAddResult));
                                        vrlPipeServerDoc.Disconnect();
                                        break;

                                    case 13: //Rozchód
                                        Hashtable vrlSubiektLossAddResult = SubiektWarehouseLossAdd(
                                         vrlSfera, vrlReceive, docCategories);

                                        helper.WriteString(JSON.JSON.JsonEncode(vrlSubiektLossAddResult));
                                        vrlPipeServerDoc.Disconnect();
                                        break;

                                    case 21:
                                        Hashtable vrlReceiptAddResult = SferaReceiptAdd(vrlSfera, vrlReceive, docCategories
                                            );
                                        helper.WriteString(JSON.JSON.JsonEncode(vrlReceiptAddResult));
                                        vrlPipeServerDoc.Disconnect();
                                        break;

                                    default:
                                        helper.WriteString("unknownCommand");
                                        vrlPipeServerDoc.Disconnect();
                                        break;
                                }
                            }
                            else if (vrlReceive.ContainsKey("ms_id"))
                            {
                                // A request reaches this branch only when io_dotyp is absent, so
                                // one holding both keys is handled as a document.
                                Hashtable vrlSettlementAddResult = SferaSettlementAdd(vrlSfera, vrlReceive, docCategories);

                                helper.WriteString(JSON.JSON.JsonEncode(vrlSettlementAddResult));
                                vrlPipeServerDoc.Disconnect();
                            }
                            else
                            {
                                helper.WriteString("unknownCommand");
                                vrlPipeServerDoc.Disconnect();
                            }
                        }
                        catch (Exception ex)
                        {
                            // The failure is logged, stored in vrcError and answered with "error";
                            // the loop then goes on, so one bad request does not stop the server.
                            Cl_Diagnostics.LogEvent("catch 1173 " + ex.Message, vrcDiagnostics);
                            vrcError = ex;
                            helper.WriteString("error");
                            // If the client has already gone, Disconnect is skipped; if writing
                            // "error" itself throws, that exception goes to the outer catch and
                            // the thread ends.
                            if (vrlPipeServerDoc.IsConnected)
                            {
                                vrlPipeServerDoc.Disconnect();
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // The abort message ends the thread without recording an error; anything else,
                // such as a failed login, is kept for StartDocumentsThread.
                if (ex.Message != "abort")
                {
                    vrcError = ex;
                    Cl_Diagnostics.LogEvent("abort " + ex.Message, vrcDiagnostics);
                }
                return;
            }
            finally
            {
                Cl_Diagnostics.LogEvent("finally sfera thread", vrcDiagnostics);
                // Errors from Dispose are swallowed so that cleanup never throws out of the thread
                // body.
                if (vrlSfera != null)
                {
                    try
                    {
                        vrlSfera.Dispose();
                    }
                    catch { }
                    finally { vrlSfera = null; }
                }
            }
        }

        /// <summary>
        /// Thread body for "Navireo", with the same request loop and replies as SferaThread, but
        /// logging in through Navireo.Zaloguj and closing the session with Zakoncz.
        /// </summary>
        internal static void NavireoThread()
        {
            Navireo vrlNavireo = new Navireo();
            try
            {
                Cl_Diagnostics.LogEvent("Metoda Navireo thread", vrcDiagnostics);
                Cl_Diagnostics.LogEvent("Data " + Convert.ToString(vrcReturnTable["user"]), vrcDiagnostics);


                string vrlConnectionString = Convert.ToString(vrcReturnTable["connection"]);
                string vrlUser = Convert.ToString(vrcReturnTable["user"]);
                string vrlPass = Convert.ToString(vrcReturnTable["pass"]);

                // The connection string is parsed so its server, database, SQL login and
                // integrated-security flag can be passed to Zaloguj one by one. vrlUser must hold
                // an integer, since Convert.ToInt32 throws otherwise and the login fails through
                // the outer catch.
                SqlConnectionStringBuilder vrlConection = new SqlConnectionStringBuilder(vrlConnectionString);
                // IntegratedSecurity true converts to 1 and false to 0, and that number is cast to
                // AutentykacjaEnum.
                vrlNavireo.Zaloguj(vrlConection.DataSource, (AutentykacjaEnum)Convert.ToInt32(vrlConection.IntegratedSecurity),
                    vrlConection.UserID, vrlConection.Password, vrlConection.InitialCatalog, "", "",
                    AutentykacjaEnum.gtaAutentykacjaMieszana, Convert.ToInt32(vrlUser), vrlPass);
                Cl_Diagnostics.LogEvent("zalogowano", vrcDiagnostics);



                // The same pipe name as the Sfera loop, so clients and DisposeThreads need not
                // know which back end is running.
                NamedPipeServerStream vrlPipeServerDoc = new NamedPipeServerStream("dalnoTiaDocumentsPipe",
                    PipeDirection.InOut, 1);
                using (vrlPipeServerDoc)
                {
                    while (true)
                    {

                        vrlPipeServerDoc.WaitForConnection();
                        Cl_Diagnostics.LogEvent("Jesteśmy w wątku Navireło", vrcDiagnostics);

                        StringStreamHelper helper = new StringStreamHelper(vrlPipeServerDoc);
                        string jsonString = helper.ReadString();
                        if (jsonString == "abort")
                        {
                            throw new Exception("abort");
                        }

                        try
                        {
                            int magId = vrlNavireo.MagazynId;
                        }
                        catch (Exception ex)
                        {
                            // Same recovery as in SferaThread: on this code the session is built
                            // anew with the parsed connection values and a 15-second pause, and
                            // the request already read is still served.
                            if (ex.Message.Contains("0x800706BA"))
                            {
                                vrlNavireo = null;
                                vrlNavireo = new Navireo();
                                vrlNavireo.Zaloguj(vrlConection.DataSource, (AutentykacjaEnum)Convert.ToInt32(vrlConection.IntegratedSecurity),
                                    vrlConection.UserID, vrlConection.Password, vrlConection.InitialCatalog, "", "",
                                    AutentykacjaEnum.gtaAutentykacjaMieszana, Convert.ToInt32(vrlUser), vrlPass);

                                Thread.Sleep(15000);
                                ex = null;
                            }
                            else
                            {
                                // Any other probe failure skips the request: the client gets
                                // "error" and the loop waits for the next connection.
                                vrcError = ex;
                                helper.WriteString("error");
                                if (vrlPipeServerDoc.IsConnected)
                                {
                                    vrlPipeServerDoc.Disconnect();
                                }
                                continue;
                            }
                        }

                        try
                        {
                            // vrcError is cleared at the start of every request, and the catch
                            // below sets it again when the request fails.
                            vrcError = null;
                            ClE_DocCategories docCategories = Cl_DocumentUtilities.GetDocumentCategories(vrcConnection);



                            Hashtable vrlReceive = (Hashtable)JSON.JSON.JsonDecode(jsonString);

                            if (vrlReceive.ContainsKey("io_dotyp"))
                            {
                                // Dispatch matches the Sfera loop number for number, calling the
                                // Navireo add methods instead.
                                switch (Convert.ToInt32(vrlReceive["io_dotyp"]))
                                {

                                    case 2:   //Faktura
                                        Hashtable vrlDocumentInvoiceAddResult = 
                                        NavireoInvoiceAdd(vrlNavireo, vrlReceive, docCategories);

                                        helper.WriteString(JSON.JSON.JsonEncode(vrlDocumentInvoiceAddResult));

                                        vrlPipeServerDoc.Disconnect();
                                        break;

                                    case 9:
                                        Hashtable vrlDocumentWarehouseMovementAddResult = 
                                           NavireoWarehouseMovementAdd(vrlNavireo, vrlReceive, docCategories);

                                        helper.WriteString(JSON.JSON.JsonEncode(vrlDocumentWarehouseMovementAddResult));
                                        vrlPipeServerDoc.Disconnect();
                                        break;

                                    case 10: //PI
                                        Hashtable vrlDocumentWarehouseReceiptAddResult = NavireoWarehouseReceiptAdd(vrlNavireo,
                                            vrlReceive, docCategories);

                                        helper.WriteString(JSON.JSON.JsonEncode(vrlDocumentWarehouseReceiptAddResult));
                                        vrlPipeServerDoc.Disconnect();
                                        break;

                                    case 11: //WZ
                                        Hashtable vrlDeliveryNoteAddResult = 
                                        NavireoDeliveryNoteAdd(vrlNavireo, vrlReceive, docCategories);

                                        helper.WriteString(JSON.JSON.JsonEncode(vrlDeliveryNoteAddResult));
                                        vrlPipeServerDoc.Disconnect();
                                        break;

                                    case 12: //Przychód
                                        Hashtable vrlSubiektRevenueAddResult = 
                                        NavireoWarehouseRevenueAdd(vrlNavireo, vrlReceive, docCategories);

                                        helper.WriteString(JSON.JSON.JsonEncode(vrlSubiektRevenueAddResult));
                                        vrlPipeServerDoc.Disconnect();
                                        break;

                                    case 13: //Rozchód
                                        Hashtable vrlSubiektLossAddResult = 
                                        NavireoWarehouseLossAdd(vrlNavireo, vrlReceive, docCategories);

                                        helper.WriteString(JSON.JSON.JsonEncode(vrlSubiektLossAddResult));
                                        vrlPipeServerDoc.Disconnect();
                                        break;

                                    case 21:
                                        Hashtable vrlReceiptAddResult = NavireoReceiptAdd(vrlNavireo, vrlReceive,
                                            docCategories);
                                        helper.WriteString(JSON.JSON.JsonEncode(vrlReceiptAddResult));
                                        vrlPipeServerDoc.Disconnect();
                                        break;

                                    default:
                                        helper.WriteString("unknownCommand");
                                        vrlPipeServerDoc.Disconnect();
                                        break;
                                }
                            }
                            else if (vrlReceive.ContainsKey("ms_id"))
                            {

                                // Settlement requests are recognised only by ms_id when io_dotyp
                                // is missing.
                                Hashtable vrlSettlementAddResult = NavireoSettlementAdd(vrlNavireo, vrlReceive,
                                    docCategories);

                                helper.WriteString(JSON.JSON.JsonEncode(vrlSettlementAddResult));
                                vrlPipeServerDoc.Disconnect();
                            }
                            else
                            {
                                helper.WriteString("unknownCommand");
                                vrlPipeServerDoc.Disconnect();
                            }

                        }
                        catch (Exception ex)
                        {
                            // The log line joins message, stack trace and, when present and not
                            // empty, the inner exception's message.
                            string innerExMessage = string.Empty;
                            if (ex.InnerException != null && !string.IsNullOrEmpty(ex.InnerException.Message)) 
                            {
                                innerExMessage = ex.InnerException.Message;
                            }
                            
                            
                            Cl_Diagnostics.LogEvent(ex.Message + " " + ex.StackTrace + " "+ innerExMessage
                                , vrcDiagnostics);
                            vrcError = ex;
                            helper.WriteString("error");
                            if (vrlPipeServerDoc.IsConnected)
                            {
                                vrlPipeServerDoc.Disconnect();
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Here the log text is built only when vrcDiagnostics is true, and the abort
                // exception is logged as well.
                if (vrcDiagnostics)
                {
                    string innerExMessage = string.Empty;
                    if (ex.InnerException != null && !string.IsNullOrEmpty(ex.InnerException.Message))
                    {
                        innerExMessage = ex.InnerException.Message;
                    }
                    Cl_Diagnostics.LogEvent(ex.Message + " " + ex.StackTrace + " " + innerExMessage
                                , vrcDiagnostics);
                }
                // As in SferaThread, only exceptions other than the abort message are left in
                // vrcError.
                if (ex.Message != "abort")
                {
                    vrcError = ex;
                }
                return;
            }
            finally
            {
                // Zakoncz closes the back-end session; its errors are swallowed and the reference
                // cleared however the thread ends.
                if (vrlNavireo != null)
                {
                    try
                    {
                        vrlNavireo.Zakoncz();
                    }
                    catch { }
                    finally { vrlNavireo = null; }
                }
            }
        }
    }
}
