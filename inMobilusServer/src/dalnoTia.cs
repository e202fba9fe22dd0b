/*
 * Serves paged synchronisation data to mobile devices: each method reads request values from the
 * Hashtable, opens its own SqlConnection, calls a static helper on Cl_eltaVio or an
 * eltaVio.Buisness class, and wraps what that helper returns with response. The *Count methods
 * report how many packets a device has to fetch. The matching *Packet methods follow one paging
 * protocol keyed by "number": 0 returns the first packet, a positive number confirms the previous
 * packet with the *OK helper and then returns the next one, and -1 confirms the last packet and
 * ends the run with the *END helper. The deviceID sent with every call is what links these steps
 * together. Most failures are caught and turned into response("\"not ok\"", error) rather than
 * thrown. Several methods branch on ERPSystem, and for Nexo, or for data types that are not
 * implemented, they return fixed empty or zero-count answers.
 */
using System;
using System.Collections;
using System.Data.SqlClient;
using eltaVio;

namespace inMobilusServer
{     
    public partial class inMobilus : I_inMobilus, IDisposable
    {
        /// <summary>
        /// Pobranie pakietu zmian słowników atrybutów produktów
        /// </summary>
        public string getProdAttrChangePacket(Hashtable vrlTable)
        {
            // The connection lives only for this call. The using block disposes it, and the
            // finally block closes it first, even when the try returns early or an exception is
            // caught.
            using (SqlConnection Conn = new SqlConnection(ConnectionString))
            {
                try
                {
                    // A missing "number" key makes the Hashtable return null, and
                    // Convert.ToInt32(null) yields 0, so such a request is treated as a request
                    // for the first packet. Text that is not numeric throws here, inside the try,
                    // and is reported as "not ok".
                    int PackNumber = Convert.ToInt32(vrlTable["number"]);
                    string res = string.Empty;

                    // The connection is opened only after the packet number has been parsed, so a
                    // bad number fails before any database work starts.
                    Conn.Open();

                    // Packet 0 starts a run: it only lists, with nothing to confirm. PacketSize
                    // sets the size of each packet, and the changesTimestamp from the request,
                    // converted to Int64 (0 when the key is missing), limits which changes are
                    // listed.
                    if (PackNumber == 0)
                        res = Cl_eltaVio.ProductAttrDicChangesList(Conn, PacketSize, PackNumber, Convert.ToInt64(vrlTable["changesTimestamp"]), Convert.ToString(vrlTable["deviceID"]));

                    // The three ifs are not chained with else, but their conditions cannot
                    // overlap, so at most one runs. A number below -1, such as -2, matches none of
                    // them and returns response with an empty string.
                    if (PackNumber > 0)
                    {
                        // The confirmation has to run before the next listing, because the
                        // following call asks for the packet after the one that was just
                        // confirmed. Both calls receive the same number and timestamp.
                        Cl_eltaVio.ProductAttrDicChangesOK(Conn, PacketSize, Convert.ToString(vrlTable["deviceID"]), PackNumber, Convert.ToInt64(vrlTable["changesTimestamp"]));
                        res = Cl_eltaVio.ProductAttrDicChangesList(Conn, PacketSize, PackNumber, Convert.ToInt64(vrlTable["changesTimestamp"]), Convert.ToString(vrlTable["deviceID"]));
                    }

                    // -1 is the client's signal that it has received everything. No list is
                    // produced, so res stays empty and the reply carries an empty payload.
                    if (PackNumber == -1)
                    {
                        // The last packet is confirmed with -1 as its number, and END then closes
                        // the change sequence for this device and timestamp. The order matters:
                        // END runs only after the final confirmation.
                        Cl_eltaVio.ProductAttrDicChangesOK(Conn, PacketSize, Convert.ToString(vrlTable["deviceID"]), PackNumber, Convert.ToInt64(vrlTable["changesTimestamp"]));
                        Cl_eltaVio.ProductAttrDicChangesEND(Conn, Convert.ToString(vrlTable["deviceID"]), Convert.ToInt64(vrlTable["changesTimestamp"]));
                    }

                    // res holds whatever the helper built, or string.Empty for -1. response wraps
                    // it into the service reply.
                    return response(res);
                }
                catch (Exception error)
                {
                    // Any failure, whether from parsing, opening the connection or a helper,
                    // becomes a "not ok" reply that includes the exception, so the caller never
                    // sees the exception itself.
                    return response("\"not ok\"", error);
                }
                finally
                {
                    // Closing a connection that is already closed, or that never opened, does not
                    // throw, so this is harmless even when Open failed.
                    Conn.Close();
                }
            }
        }

        /// <summary>
        /// Pobranie pakietu z liczbami pakietów atrybutów produktów
        /// </summary>
        public string getSyncProdPrAttrPacketCount(Hashtable vrlTable)
        {
            // Unlike getProdAttrChangePacket, this method branches on ERPSystem, and each branch
            // has its own try/finally.
            using (SqlConnection Conn = new SqlConnection(ConnectionString))
            {
                // For Navireo or Subiekt the count comes from the database. Any other value falls
                // through to the Nexo test and then to the error reply.
                if (ERPSystem == "Navireo" || ERPSystem == "Subiekt")
                {
                    try
                    {
                        Conn.Open();
                        // The size argument is the literal 100, not PacketSize. exCount is read
                        // from the request as an Int32 (0 when missing), and the helper's text is
                        // returned through response.
                        return response(Cl_eltaVio.ProductAttrCountGet(Conn, 100, Convert.ToString(vrlTable["deviceID"]), Convert.ToInt32(vrlTable["exCount"])));
                    }

                    catch (Exception error)
                    {
                        return response("\"not ok\"", error);
                    }

                    finally
                    {
                        Conn.Close();
                    }
                }


                // For Nexo the method opens a connection, reads deviceID and then returns a raw
                // empty string without wrapping it in response, so the client receives no count at
                // all.
                if (ERPSystem == "Nexo")
                {
                    try
                    {
                        Conn.Open();

                        // deviceID is read here but not used on this path.
                        string deviceID = Convert.ToString(vrlTable["deviceID"]);

                        //wszystkie metody aktualnie realizowane na produkcie Nexo są zwracane jako puste- ANNUALL-51
                        return "";
                    }
                    catch (Exception error)
                    {
                        return response("\"not ok\"", error);
                    }
                    finally
                    {
                        Conn.Close();
                    }
                }

                // The ERPSystem value matches none of the known systems, so the reply is "not ok"
                // with a text message instead of an exception.
                return response("\"not ok\"", "Nieznany parametr ERPSystem");
            }
        }

        /// <summary>
        /// Pobranie pakietu atrybutów produktów
        /// </summary>
        public string getProdPrAttrPacket(Hashtable vrlTable)
        {
            // This parse sits outside every try, so a non-numeric "number" throws out of the
            // method instead of producing a "not ok" reply. It also runs before ERPSystem is
            // checked.
            int PackNumber = Convert.ToInt32(vrlTable["number"]);
            string json = string.Empty;

            using (SqlConnection Conn = new SqlConnection(ConnectionString))
            {
                // The three branches end in three different replies: database data, an empty
                // payload for Nexo, or an error for an unknown system.
                if (ERPSystem == "Navireo" || ERPSystem == "Subiekt")
                {
                    try
                    {
                        Conn.Open();

                        // The product attribute list takes no packet number. The helper is asked
                        // for the device's next packet, and the preceding OK call is what moves it
                        // forward.
                        if (PackNumber == 0)
                            json = Cl_eltaVio.ProductAttrList(Conn, 100, Convert.ToString(vrlTable["deviceID"]));

                        // The order is confirm first, then list. Without ListOK the next
                        // ProductAttrList call would have no confirmation of the packet the device
                        // already holds. The size passed here is again the literal 100.
                        if (PackNumber > 0)
                        {
                            Cl_eltaVio.ProductAttrListOK(Conn, 100, Convert.ToString(vrlTable["deviceID"]));
                            json = Cl_eltaVio.ProductAttrList(Conn, 100, Convert.ToString(vrlTable["deviceID"]));
                        }

                        // The final confirmation is followed by END for this device, and json
                        // stays empty.
                        if (PackNumber == -1)
                        {
                            Cl_eltaVio.ProductAttrListOK(Conn, 100, Convert.ToString(vrlTable["deviceID"]));
                            Cl_eltaVio.ProductAttrListEND(Conn, Convert.ToString(vrlTable["deviceID"]));
                        }

                        return response(json);
                    }
                    catch (Exception error)
                    {
                        return response("\"not ok\"", error);
                    }
                    finally
                    {
                        Conn.Close();
                    }
                }

                // json is still string.Empty on this path, so Nexo clients get response("") no
                // matter which number they send.
                if (ERPSystem == "Nexo")
                {
                    try
                    {
                        //wszystkie metody aktualnie realizowane na produkcie Nexo są zwracane jako puste- ANNUALL-51
                        string deviceID = Convert.ToString(vrlTable["deviceID"]);

                        Conn.Open();

                        // The connection is opened without being queried, so a database that
                        // cannot be reached still produces "not ok" here.
                        return response(json);
                    }
                    catch (Exception error)
                    {
                        return response("\"not ok\"", error);
                    }
                    finally
                    {
                        Conn.Close();
                    }
                }

                // An unrecognised ERPSystem is reported with a fixed message, in the same way as
                // in the count method above.
                return response("\"not ok\"", "Nieznany parametr ERPSystem");
            }
        }



        /// <summary>
        /// Pobranie pakietu zmian atrybutów produktów
        /// </summary>
        public string getProdPrAttrChangePacketCount(Hashtable vrlTable)
        {
            // This count of attribute changes uses a different helper argument order from the
            // full-list count: connection, deviceID, then the size 100, and no exCount.
            using (SqlConnection Conn = new SqlConnection(ConnectionString))
            {
                if (ERPSystem == "Navireo" || ERPSystem == "Subiekt")
                {
                    try
                    {
                        Conn.Open();

                        // The helper result is wrapped directly. There is no exCount, so the count
                        // depends only on the device and on the database state.
                        return response(Cl_eltaVio.ProductAttrChangesCount(Conn, Convert.ToString(vrlTable["deviceID"]), 100));
                    }
                    catch (Exception error)
                    {
                        return response("\"not ok\"", error);
                    }
                    finally
                    {
                        Conn.Close();
                    }
                }

                // Nexo receives a fixed JSON object with zero packets, a zero timestamp and a zero
                // count, so a client that follows the packetCount value requests no change
                // packets.
                if (ERPSystem == "Nexo")
                {
                    //wszystkie metody aktualnie realizowane na produkcie Nexo są zwracane jako puste- ANNUALL-51
                    return response("{\"packetCount\":0, \"timestamp\":0, \"count\":0}");
                }
                // An unknown ERPSystem returns a bare empty string, not the "not ok" reply that
                // getSyncProdPrAttrPacketCount gives in the same situation.
                return "";
            }
        }

        /// <summary>
        /// Pobranie pakietu zmian w atrybutach produktów
        /// </summary>
        public string getProdPrAttrChangePacket(Hashtable vrlTable)
        {
            // This mirrors getProdAttrChangePacket, but it uses the ProductAttrChanges helpers and
            // the literal 100 in place of PacketSize. It does not check ERPSystem.
            using (SqlConnection Conn = new SqlConnection(ConnectionString))
            {
                try
                {
                    // Because the parse is inside the try, a bad number becomes "not ok" here,
                    // unlike in getProdPrAttrPacket.
                    int PackNumber = Convert.ToInt32(vrlTable["number"]);
                    string res = string.Empty;

                    Conn.Open();

                    // The first change packet is listed for the client's changesTimestamp. A
                    // missing timestamp converts to 0.
                    if (PackNumber == 0)
                        res = Cl_eltaVio.ProductAttrChangesList(Conn, 100, PackNumber, Convert.ToInt64(vrlTable["changesTimestamp"]), Convert.ToString(vrlTable["deviceID"]));

                    if (PackNumber > 0)
                    {
                        // The previous change packet is confirmed with the incoming number before
                        // the next one is listed, both against the same timestamp.
                        Cl_eltaVio.ProductAttrChangesOK(Conn, 100, Convert.ToString(vrlTable["deviceID"]), PackNumber, Convert.ToInt64(vrlTable["changesTimestamp"]));
                        res = Cl_eltaVio.ProductAttrChangesList(Conn, 100, PackNumber, Convert.ToInt64(vrlTable["changesTimestamp"]), Convert.ToString(vrlTable["deviceID"]));
                    }

                    // This ends the change run: confirm with -1, then call END with the device and
                    // timestamp. res is left empty.
                    if (PackNumber == -1)
                    {
                        Cl_eltaVio.ProductAttrChangesOK(Conn, 100, Convert.ToString(vrlTable["deviceID"]), PackNumber, Convert.ToInt64(vrlTable["changesTimestamp"]));
                        Cl_eltaVio.ProductAttrChangesEND(Conn, Convert.ToString(vrlTable["deviceID"]), Convert.ToInt64(vrlTable["changesTimestamp"]));
                    }

                    // The reply is the listed changes, or an empty payload after -1 or after an
                    // unmatched negative number.
                    return response(res);
                }
                catch (Exception error)
                {
                    return response("\"not ok\"", error);
                }
                finally
                {
                    Conn.Close();
                }
            }
        }



        /// <summary>
        /// Sprawdza zgodnosc wersji serwisu i klienta
        /// </summary>
        public string checkAppVersion(Hashtable vrlTable)
        {
            // System.Version needs at least "major.minor". A missing key converts to an empty
            // string, and a value such as "3" throws. No try surrounds this method, so those
            // exceptions reach the caller.
            System.Version clientVersion = new System.Version(Convert.ToString(vrlTable["version"]));

            // The server version is read from the file version of inMobilusHostingService.exe in
            // the application base directory, not from this assembly. If that file is missing or
            // has no file version, this throws.
            System.Version thisInstanceVersion = new System.Version(System.Diagnostics.FileVersionInfo.GetVersionInfo(System.IO.Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "inMobilusHostingService.exe")).FileVersion);

            if (clientVersion.Major == thisInstanceVersion.Major && clientVersion.Minor == thisInstanceVersion.Minor)
                return response("\"ok\"");
            else
                return response("\"Wersje programu nie zgadzają się pomiędzy urządzeniem a serwerem w firmie." +
                    "  " + string.Format("Wersja na urządzeniu:{0}.{1}, wersja serwera: {2}.{3}\n\r", clientVersion.Major, clientVersion.Minor, thisInstanceVersion.Major, thisInstanceVersion.Minor) +
                    "  Program pozostaje w pełni funkcjonalny lecz mogą wystąpić problemy związane z kompatybilnością.\"");
        }


        /// <summary>
        /// Pobranie pakietu z liczbami pakietów kas fiskalnych
        /// </summary>
        public string getSyncCashPacketCount(Hashtable vrlTable)
        {
            // This has the same shape as getSyncProdPrAttrPacketCount, but for cash registers, and
            // it passes PacketSize instead of the literal 100.
            using (SqlConnection Conn = new SqlConnection(ConnectionString))
            {
                if (ERPSystem == "Navireo" || ERPSystem == "Subiekt")
                {
                    try
                    {
                        Conn.Open();
                        // deviceID and exCount come from the request, and a missing exCount
                        // converts to 0. Whatever text CashRegisterCountGet returns is wrapped by
                        // response.
                        return response(Cl_eltaVio.CashRegisterCountGet(Conn, PacketSize, Convert.ToString(vrlTable["deviceID"]), Convert.ToInt32(vrlTable["exCount"])));
                    }

                    catch (Exception error)
                    {
                        return response("\"not ok\"", error);
                    }

                    finally
                    {
                        Conn.Close();
                    }
                }

                // For Nexo a connection is opened and deviceID is read, but the method returns a
                // bare empty string, not a wrapped reply.
                if (ERPSystem == "Nexo")
                {
                    try
                    {
                        Conn.Open();
                        string deviceID = Convert.ToString(vrlTable["deviceID"]);

                        // This empty string bypasses response, so the reply has a different shape
                        // from the other branches.
                        return "";
                    }
                    catch (Exception error)
                    {
                        return response("\"not ok\"", error);
                    }
                    finally
                    {
                        Conn.Close();
                    }
                }

                // The ERPSystem matches no known system, so the reply is "not ok" with a fixed
                // message.
                return response("\"not ok\"", "Nieznany parametr ERPSystem");
            }
        }

        /// <summary>
        /// Pobranie pakietu kas fiskalnych
        /// </summary>
        public string getCashPacket(Hashtable vrlTable)
        {
            // As in getProdPrAttrPacket, this parse is outside any try, so a malformed "number"
            // throws before ERPSystem is checked.
            int PackNumber = Convert.ToInt32(vrlTable["number"]);
            string json = string.Empty;

            using (SqlConnection Conn = new SqlConnection(ConnectionString))
            {
                if (ERPSystem == "Navireo" || ERPSystem == "Subiekt")
                {
                    try
                    {
                        Conn.Open();

                        // The first cash register packet is requested with PacketSize as the size.
                        if (PackNumber == 0)
                            json = Cl_eltaVio.CashRegistersList(Conn, PacketSize, Convert.ToString(vrlTable["deviceID"]));

                        if (PackNumber > 0)
                        {
                            // The preceding packet is confirmed before the next one is fetched.
                            // Reversing these two calls would break the pairing between a
                            // confirmation and the packet the device holds.
                            Cl_eltaVio.CashRegistersListOK(Conn, PacketSize, Convert.ToString(vrlTable["deviceID"]));
                            json = Cl_eltaVio.CashRegistersList(Conn, PacketSize, Convert.ToString(vrlTable["deviceID"]));
                        }

                        // -1 closes the cash register run. json remains empty.
                        if (PackNumber == -1)
                        {
                            Cl_eltaVio.CashRegistersListOK(Conn, PacketSize, Convert.ToString(vrlTable["deviceID"]));
                            Cl_eltaVio.CashRegistersListEND(Conn, Convert.ToString(vrlTable["deviceID"]));
                        }

                        return response(json);
                    }
                    catch (Exception error)
                    {
                        return response("\"not ok\"", error);
                    }
                    finally
                    {
                        Conn.Close();
                    }
                }

                // The Nexo path opens a connection but queries nothing, and returns response with
                // an empty json.
                if (ERPSystem == "Nexo")
                {
                    try
                    {
                        string deviceID = Convert.ToString(vrlTable["deviceID"]);

                        Conn.Open();

                        return response(json);
                    }
                    catch (Exception error)
                    {
                        return response("\"not ok\"", error);
                    }
                    finally
                    {
                        Conn.Close();
                    }
                }

                // An unknown ERPSystem value produces a "not ok" reply with a text message.
                return response("\"not ok\"", "Nieznany parametr ERPSystem");
            }

        }


        /// <summary>
        /// Change counts for cash registers are not computed. Every call gets the fixed zero-count
        /// object, whatever the request contains.
        /// </summary>
        public string getCashChangePacketCount(Hashtable vrlTable)
        {
            return response("{\"packetCount\":0, \"timestamp\":0, \"count\":0}");
        }


        /// <summary>
        /// This returns the same zero-count object as the count method, not an empty payload, even
        /// though it answers a packet request.
        /// </summary>
        public string getCashChangePacket(Hashtable vrlTable)
        {

            return response("{\"packetCount\":0, \"timestamp\":0, \"count\":0}");
        }
        /// <summary>
        /// Pobranie pakietu z liczbami pakietów pól ewidencji
        /// </summary>
        public string getSyncFieldPacketCount(Hashtable vrlTable)
        {
            // Field definitions are never read from the database. The reply is always the fixed
            // zero-count object.
            return response("{\"packetCount\":0, \"timestamp\":0, \"count\":0}");
        }

        /// <summary>
        /// Pobranie pakietu pól ewidencji
        /// </summary>
        public string getFieldPacket(Hashtable vrlTable)
        {
            // This returns the same zero-count object for every packet number, so no field packet
            // is ever served.
            return response("{\"packetCount\":0, \"timestamp\":0, \"count\":0}");
        }

        /// <summary>
        /// Pobranie pakietu zmian pól ewidencji
        /// </summary>
        public string getFieldChangePacketCount(Hashtable vrlTable)
        {
            // Change counting for fields is fixed at zero packets.
            return response("{\"packetCount\":0, \"timestamp\":0, \"count\":0}");
        }

        /// <summary>
        /// Pobranie pakietu zmian pól ewidencji
        /// </summary>
        public string getFieldChangePacket(Hashtable vrlTable)
        {
            // Every field change packet request receives the zero-count object.
            return response("{\"packetCount\":0, \"timestamp\":0, \"count\":0}");
        }









        //STORE-402
        /// <summary>
        /// POBIERANIE WARTOŚCI PÓL EWIDENCJI
        /// </summary>
        public string getSyncFieldDataPacketCount(Hashtable vrlTable)
        {
            // Field value counts are fixed at zero packets, with zero timestamp and zero count.
            return response("{\"packetCount\":0, \"timestamp\":0, \"count\":0}");
        }

        /// <summary>
        /// Pobranie pakietu wartości pól ewidencji
        /// </summary>
        public string getFieldDataPacket(Hashtable vrlTable)
        {
            // No field value data is served. The reply is the fixed zero-count object.
            return response("{\"packetCount\":0, \"timestamp\":0, \"count\":0}");
        }

        //STORE-402
        /// <summary>
        /// Pobranie pakietu z liczbami zmian pól ewidencji
        /// </summary>
        public string getFieldDataChangePacketCount(Hashtable vrlTable)
        {
            // Field value change counts are always reported as zero.
            return response("{\"packetCount\":0, \"timestamp\":0, \"count\":0}");
        }

        //STORE-402
        /// <summary>
        /// Pobranie pakietu zmian wartości pól ewidencji
        /// </summary>
        public string getFieldDataChangePacket(Hashtable vrlTable)
        {
            // The reply is the fixed zero-count object, whatever the number or timestamp sent.
            return response("{\"packetCount\":0, \"timestamp\":0, \"count\":0}");
        }

        //STORE-402
        /// <summary>
        /// Wysłanie zmian wartości pól ewidencji
        /// </summary>
        public string sendFieldDataPacket(Hashtable vrlTable)
        {
            // Incoming field data in vrlTable is not read or stored. The method only sends back
            // the fixed zero-count object.
            return response("{\"packetCount\":0, \"timestamp\":0, \"count\":0}");
        }


        //STORE-401
        /// <summary>
        /// Pobranie pakietu z liczbą pakietów targetów sprzedażowych
        /// </summary>
        public string getSyncSaleTargetPacketCount(Hashtable vrlTable)
        {
            // Sale targets do not depend on ERPSystem. A connection is opened for every request.
            using (SqlConnection Conn = new SqlConnection(ConnectionString))
            {
                try
                {
                    Conn.Open();
                    // The literal 1 is passed where other count helpers receive a packet size,
                    // together with deviceID and exCount from the request.
                    return response(Cl_eltaVio.TargetCountGet(Conn, 1, Convert.ToString(vrlTable["deviceID"]), Convert.ToInt32(vrlTable["exCount"])));
                }

                catch (Exception error)
                {
                    return response("\"not ok\"", error);
                }

                finally
                {
                    Conn.Close();
                }
            }
        }

        /// <summary>
        /// Pobranie paczkami targetów sprzedażowych
        /// </summary>
        public string getSaleTargetPacket(Hashtable vrlTable)
        {
            // This follows the same 0 / positive / -1 paging protocol, using the Target helpers
            // and the literal 1 as the size argument.
            using (SqlConnection Conn = new SqlConnection(ConnectionString))
            {
                try
                {
                    int PackNumber = Convert.ToInt32(vrlTable["number"]);
                    string json = string.Empty;


                    Conn.Open();

                    // The first sale target packet is fetched for this device.
                    if (PackNumber == 0)
                        json = Cl_eltaVio.TargetsList(Conn, 1, Convert.ToString(vrlTable["deviceID"]));
                    if (PackNumber > 0)
                    {
                        // The confirm helper is TargetListOK, while the list helper is
                        // TargetsList. The confirmation runs before the next listing.
                        Cl_eltaVio.TargetListOK(Conn, 1, Convert.ToString(vrlTable["deviceID"]));
                        json = Cl_eltaVio.TargetsList(Conn, 1, Convert.ToString(vrlTable["deviceID"]));
                    }
                    if (PackNumber == -1)
                    {
                        // After the final confirmation, TargetsListEND closes the run, and json
                        // stays empty.
                        Cl_eltaVio.TargetListOK(Conn, 1, Convert.ToString(vrlTable["deviceID"]));
                        Cl_eltaVio.TargetsListEND(Conn, Convert.ToString(vrlTable["deviceID"]));
                    }
                    return response(json);
                }
                catch (Exception error)
                {

                    return response("\"not ok\"", error);

                }
                finally
                {
                    Conn.Close();
                }
            }
        }


        //STORE-401
        /// <summary>
        /// Pobranie pakietu z liczbami zmian targetów sprzedażowych
        /// </summary>

        public string getSaleTargetChangePacketCount(Hashtable vrlTable)
        {
            //W betcie ta metoda nie jest realizpwana

            return response("{\"packetCount\":0, \"timestamp\":0, \"count\":0}");
        }


        //STORE-401
        /// <summary>
        /// Pobranie pakietu zmian targetów sprzedażowych
        /// </summary>
        public string getSaleTargetChangePacket(Hashtable vrlTable)
        {

            //W betcie ta metoda nie jest realizpwana
            return response("{\"packetCount\":0, \"timestamp\":0, \"count\":0}");
        }



        /// <summary>
        /// Pobranie pakietu z liczbami pakietów layoutów
        /// </summary>
        public string getSyncPrintWorkersPacketCount(Hashtable vrlTable)
        {

            // Print layout counts use the same pattern as sale targets, with 1 as the size
            // argument and no ERPSystem branch.
            using (SqlConnection Conn = new SqlConnection(ConnectionString))
            {
                try
                {
                    Conn.Open();
                    // The helper receives deviceID and exCount, which converts to 0 when missing.
                    // Its result is wrapped by response.
                    return response(Cl_eltaVio.PrintLayoutCountGet(Conn, 1, Convert.ToString(vrlTable["deviceID"]), Convert.ToInt32(vrlTable["exCount"])));
                }

                catch (Exception error)
                {
                    return response("\"not ok\"", error);
                }

                finally
                {
                    Conn.Close();
                }
            }
        }

        /// <summary>
        /// Pobranie pakietu layoutów
        /// </summary>
        public string getPrintWorkersPacket(Hashtable vrlTable)
        {
            // Print layouts are paged with the same protocol: list, confirm then list, or confirm
            // then END.
            using (SqlConnection Conn = new SqlConnection(ConnectionString))
            {
                try
                {
                    int PackNumber = Convert.ToInt32(vrlTable["number"]);
                    string json = string.Empty;


                    Conn.Open();

                    // Packet 0 lists the first layout packet, with nothing to confirm yet.
                    if (PackNumber == 0)
                        json = Cl_eltaVio.PrintLayoutList(Conn, 1, Convert.ToString(vrlTable["deviceID"]));
                    if (PackNumber > 0)
                    {
                        Cl_eltaVio.PrintLayoutListOK(Conn, 1, Convert.ToString(vrlTable["deviceID"]));
                        // This listing follows PrintLayoutListOK, so it returns the packet after
                        // the one that was just confirmed.
                        json = Cl_eltaVio.PrintLayoutList(Conn, 1, Convert.ToString(vrlTable["deviceID"]));
                    }
                    if (PackNumber == -1)
                    {
                        Cl_eltaVio.PrintLayoutListOK(Conn, 1, Convert.ToString(vrlTable["deviceID"]));
                        // END is called only after the -1 confirmation. No layout data is returned
                        // for -1.
                        Cl_eltaVio.PrintLayoutListEND(Conn, Convert.ToString(vrlTable["deviceID"]));
                    }
                    return response(json);
                }
                catch (Exception error)
                {
                    return response("\"not ok\"", error);
                }
                finally
                {
                    Conn.Close();
                }
            }
        }


        /// <summary>
        /// Pobranie pakietu z liczbami pakietów layoutów
        /// </summary>
        public string getPrintWorkersChangePacketCount(Hashtable vrlTable)
        {
            // Layout change counts are not computed and always come back as zero.
            return response("{\"packetCount\":0, \"timestamp\":0, \"count\":0}");
        }

        /// <summary>
        /// Pobranie pakietu layoutów
        /// </summary>
        public string getPrintWorkersChangePacket(Hashtable vrlTable)
        {
            // No layout change packets exist on this path. The fixed zero-count object is
            // returned.
            return response("{\"packetCount\":0, \"timestamp\":0, \"count\":0}");
        }


        // FLAGI


        public string getSyncFlagPacketCount(Hashtable vrlTable)
        {
            // Flag counts are taken for every ERPSystem value, using PacketSize and the device's
            // exCount.
            using (SqlConnection Conn = new SqlConnection(ConnectionString))
            {
                try
                {
                    Conn.Open();
                    // FlagsCount takes the same arguments as the other *CountGet helpers: size,
                    // deviceID, exCount.
                    return response(Cl_eltaVio.FlagsCount(Conn, PacketSize, Convert.ToString(vrlTable["deviceID"]), Convert.ToInt32(vrlTable["exCount"])));
                }

                catch (Exception error)
                {
                    return response("\"not ok\"", error);
                }

                finally
                {
                    Conn.Close();
                }
            }
        }

        /// <summary>
        /// Pobranie pakietu Flag
        /// </summary>
        public string getFlagPacket(Hashtable vrlTable)
        {
            // Flags are paged with the standard protocol against the FlagsList, FlagsListOK and
            // FlagsListEND helpers.
            using (SqlConnection Conn = new SqlConnection(ConnectionString))
            {
                try
                {
                    int PackNumber = Convert.ToInt32(vrlTable["number"]);

                    string json = string.Empty;
                    Conn.Open();

                    // PacketSize sets the size of each flag packet. The first request lists
                    // without confirming.
                    if (PackNumber == 0)
                        json = Cl_eltaVio.FlagsList(Conn, PacketSize, Convert.ToString(vrlTable["deviceID"]));

                    if (PackNumber > 0)
                    {
                        Cl_eltaVio.FlagsListOK(Conn, PacketSize, Convert.ToString(vrlTable["deviceID"]));
                        json = Cl_eltaVio.FlagsList(Conn, PacketSize, Convert.ToString(vrlTable["deviceID"]));
                    }

                    // The final confirmation is followed by FlagsListEND for the device, and the
                    // reply payload is empty.
                    if (PackNumber == -1)
                    {
                        Cl_eltaVio.FlagsListOK(Conn, PacketSize, Convert.ToString(vrlTable["deviceID"]));
                        Cl_eltaVio.FlagsListEND(Conn, Convert.ToString(vrlTable["deviceID"]));
                    }

                    return response(json);
                }
                catch (Exception error)
                {
                    return response("\"not ok\"", error);
                }
                finally
                {
                    Conn.Close();
                }
            }
        }

        /// <summary>
        /// Pobranie pakietu z liczbami pakietów zmian w flagach
        /// </summary>
        public string getFlagChangePacketCount(Hashtable vrlTable)
        {
            // The change count takes deviceID before PacketSize and has no exCount, the same order
            // as ProductAttrChangesCount.
            using (SqlConnection sqlConn = new SqlConnection(ConnectionString))
            {
                try
                {
                    sqlConn.Open();
                    // The result depends on the device and on the size. The reply wraps the
                    // helper's text unchanged.
                    return response(Cl_eltaVio.FlagsChangesCount(sqlConn, Convert.ToString(vrlTable["deviceID"]), PacketSize));
                }
                catch (Exception ex)
                {
                    return response("\"not ok\"", ex);
                }
                finally
                {
                    sqlConn.Close();
                }
            }
        }

        /// <summary>
        /// Pobranie pakietu zmian flag
        /// </summary>
        public string getFlagChangePacket(Hashtable vrlTable)
        {
            // Flag changes are paged by number and also filtered by the client's changesTimestamp,
            // like the other *Changes methods.
            using (SqlConnection sqlConn = new SqlConnection(ConnectionString))
            {
                try
                {
                    // A missing "number" gives 0, which starts the change run from the first
                    // packet.
                    int number = Convert.ToInt32(vrlTable["number"]);
                    string packet = string.Empty;

                    sqlConn.Open();
                    // The number, 0 here, is passed to the list helper together with the Int64
                    // timestamp.
                    if (number == 0)
                    {
                        packet = Cl_eltaVio.FlagsChangesList(sqlConn, PacketSize, number, Convert.ToInt64(vrlTable["changesTimestamp"]), Convert.ToString(vrlTable["deviceID"]));
                    }
                    if (number > 0)
                    {
                        // The incoming packet number and timestamp are confirmed before
                        // FlagsChangesList returns the next packet for the same number.
                        Cl_eltaVio.FlagsChangesOK(sqlConn, PacketSize, Convert.ToString(vrlTable["deviceID"]), number, Convert.ToInt64(vrlTable["changesTimestamp"]));
                        packet = Cl_eltaVio.FlagsChangesList(sqlConn, PacketSize, number, Convert.ToInt64(vrlTable["changesTimestamp"]), Convert.ToString(vrlTable["deviceID"]));
                    }
                    if (number == -1)
                    {
                        // With -1 the confirmation receives -1 as its number, and FlagsChangesEND
                        // then closes the run for this device and timestamp.
                        Cl_eltaVio.FlagsChangesOK(sqlConn, PacketSize, Convert.ToString(vrlTable["deviceID"]), number, Convert.ToInt64(vrlTable["changesTimestamp"]));
                        Cl_eltaVio.FlagsChangesEND(sqlConn, Convert.ToString(vrlTable["deviceID"]), Convert.ToInt64(vrlTable["changesTimestamp"]));
                    }

                    return response(packet);
                }
                catch (Exception ex)
                {
                    return response("\"not ok\"", ex);
                }
                finally
                {
                    sqlConn.Close();
                }
            }
        }








        /// <summary>
        /// Flag value counts use PacketSize, the deviceID and exCount from the request, and no
        /// ERPSystem branch.
        /// </summary>
        public string getSyncFlagValPacketCount(Hashtable vrlTable)
        {
            using (SqlConnection Conn = new SqlConnection(ConnectionString))
            {
                try
                {
                    Conn.Open();
                    // A missing deviceID converts to an empty string, not null, before it is
                    // passed to FlagValuesCount.
                    return response(Cl_eltaVio.FlagValuesCount(Conn, PacketSize, Convert.ToString(vrlTable["deviceID"]), Convert.ToInt32(vrlTable["exCount"])));
                }

                catch (Exception error)
                {
                    return response("\"not ok\"", error);
                }

                finally
                {
                    Conn.Close();
                }
            }
        }

        /// <summary>
        /// Pobranie pakietu wartości Flag
        /// </summary>
        public string getFlagValPacket(Hashtable vrlTable)
        {
            // Flag values are paged with the standard protocol through the FlagValues helpers.
            using (SqlConnection Conn = new SqlConnection(ConnectionString))
            {
                try
                {
                    int PackNumber = Convert.ToInt32(vrlTable["number"]);

                    string json = string.Empty;
                    Conn.Open();

                    // The first flag value packet is fetched without any prior confirmation.
                    if (PackNumber == 0)
                        json = Cl_eltaVio.FlagValuesList(Conn, PacketSize, Convert.ToString(vrlTable["deviceID"]));

                    if (PackNumber > 0)
                    {
                        Cl_eltaVio.FlagValuesListOK(Conn, PacketSize, Convert.ToString(vrlTable["deviceID"]));
                        json = Cl_eltaVio.FlagValuesList(Conn, PacketSize, Convert.ToString(vrlTable["deviceID"]));
                    }

                    // The last confirmation is followed by FlagValuesListEND, and json is left
                    // empty.
                    if (PackNumber == -1)
                    {
                        Cl_eltaVio.FlagValuesListOK(Conn, PacketSize, Convert.ToString(vrlTable["deviceID"]));
                        Cl_eltaVio.FlagValuesListEND(Conn, Convert.ToString(vrlTable["deviceID"]));
                    }

                    return response(json);
                }
                catch (Exception error)
                {
                    return response("\"not ok\"", error);
                }
                finally
                {
                    Conn.Close();
                }
            }
        }

        /// <summary>
        /// Pobranie pakietu z liczbami pakietów zmian w flagach
        /// </summary>
        public string getFlagValChangePacketCount(Hashtable vrlTable)
        {
            // The flag value change count takes deviceID before PacketSize and has no exCount.
            using (SqlConnection Conn = new SqlConnection(ConnectionString))
            {
                try
                {
                    Conn.Open();

                    // The helper's result goes straight into response. Errors are caught below and
                    // become "not ok".
                    return response(Cl_eltaVio.FlagValuesChangesCount(Conn, Convert.ToString(vrlTable["deviceID"]), PacketSize));
                }
                catch (Exception error)
                {
                    return response("\"not ok\"", error);
                }
                finally
                {
                    Conn.Close();
                }
            }
        }

        /// <summary>
        /// Pobranie pakietu zmian flag
        /// </summary>
        public string getFlagValChangePacket(Hashtable vrlTable)
        {
            // Flag value changes are paged by number and filtered by changesTimestamp, in the same
            // sequence as getFlagChangePacket.
            using (SqlConnection Conn = new SqlConnection(ConnectionString))
            {
                try
                {
                    int PackNumber = Convert.ToInt32(vrlTable["number"]);
                    string res = string.Empty;

                    Conn.Open();

                    // 0 lists the first change packet for the given timestamp.
                    if (PackNumber == 0)
                        res = Cl_eltaVio.FlagValuesChangesList(Conn, PacketSize, PackNumber, Convert.ToInt64(vrlTable["changesTimestamp"]), Convert.ToString(vrlTable["deviceID"]));

                    if (PackNumber > 0)
                    {
                        // The confirmation comes before the listing, so the listing returns the
                        // packet that follows the confirmed one.
                        Cl_eltaVio.FlagValuesChangesOK(Conn, PacketSize, Convert.ToString(vrlTable["deviceID"]), PackNumber, Convert.ToInt64(vrlTable["changesTimestamp"]));
                        res = Cl_eltaVio.FlagValuesChangesList(Conn, PacketSize, PackNumber, Convert.ToInt64(vrlTable["changesTimestamp"]), Convert.ToString(vrlTable["deviceID"]));
                    }

                    if (PackNumber == -1)
                    {
                        Cl_eltaVio.FlagValuesChangesOK(Conn, PacketSize, Convert.ToString(vrlTable["deviceID"]), PackNumber, Convert.ToInt64(vrlTable["changesTimestamp"]));
                        // FlagValuesChangesEND finishes the run after the -1 confirmation, and res
                        // stays empty.
                        Cl_eltaVio.FlagValuesChangesEND(Conn, Convert.ToString(vrlTable["deviceID"]), Convert.ToInt64(vrlTable["changesTimestamp"]));
                    }

                    return response(res);
                }
                catch (Exception error)
                {
                    return response("\"not ok\"", error);
                }
                finally
                {
                    Conn.Close();
                }
            }
        }









        /// <summary>
        /// Dictionary counts come from ClM_Dictionary only for Navireo and Subiekt.
        /// </summary>
        public string getSyncDictionaryPacketCount(Hashtable vrlTable)
        {
            using (SqlConnection Conn = new SqlConnection(ConnectionString))
            {
                if (ERPSystem == "Navireo" || ERPSystem == "Subiekt")
                {
                    try
                    {
                        Conn.Open();
                        // PacketSize, deviceID and exCount are passed, and the helper's text is
                        // wrapped by response.
                        return response(eltaVio.Buisness.ClM_Dictionary.DictionaryCountGet(Conn, PacketSize, Convert.ToString(vrlTable["deviceID"]), Convert.ToInt32(vrlTable["exCount"])));
                    }

                    catch (Exception error)
                    {
                        return response("\"not ok\"", error);
                    }

                    finally
                    {
                        Conn.Close();
                    }
                }


                // Nexo does not touch the open try path and receives the zero-count object.
                if (ERPSystem == "Nexo")
                {
                    return response("{\"packetCount\":0, \"timestamp\":0, \"count\":0}");
                }

                // Any other ERPSystem value gets a bare empty string, not a "not ok" reply.
                return "";
            }
        }



        /// <summary>
        /// Pobranie pakietu Słowników
        /// </summary>
        public string getDictionaryPacket(Hashtable vrlTable)
        {
            // Dictionary packets do not check ERPSystem, so Nexo devices that ask for them still
            // reach ClM_Dictionary.
            using (SqlConnection Conn = new SqlConnection(ConnectionString))
            {
                try
                {
                    int PackNumber = Convert.ToInt32(vrlTable["number"]);

                    string json = string.Empty;
                    Conn.Open();

                    // The first dictionary packet is listed with PacketSize for this device.
                    if (PackNumber == 0)
                        json = eltaVio.Buisness.ClM_Dictionary.DictionaryList(Conn, PacketSize, Convert.ToString(vrlTable["deviceID"]));

                    if (PackNumber > 0)
                    {
                        // DictionaryListOK confirms the previous packet before DictionaryList
                        // returns the next one.
                        eltaVio.Buisness.ClM_Dictionary.DictionaryListOK(Conn, PacketSize, Convert.ToString(vrlTable["deviceID"]));
                        json = eltaVio.Buisness.ClM_Dictionary.DictionaryList(Conn, PacketSize, Convert.ToString(vrlTable["deviceID"]));
                    }

                    if (PackNumber == -1)
                    {
                        eltaVio.Buisness.ClM_Dictionary.DictionaryListOK(Conn, PacketSize, Convert.ToString(vrlTable["deviceID"]));
                        // After the final confirmation, DictionaryListEND closes the run, and json
                        // stays empty.
                        eltaVio.Buisness.ClM_Dictionary.DictionaryListEND(Conn, Convert.ToString(vrlTable["deviceID"]));
                    }

                    return response(json);
                }
                catch (Exception error)
                {
                    return response("\"not ok\"", error);
                }
                finally
                {
                    Conn.Close();
                }
            }
        }


        /// <summary>
        /// Dictionary change counts always report zero packets.
        /// </summary>
        public string getDictionaryChangePacketCount(Hashtable vrlTable)
        {
            return response("{\"packetCount\":0, \"timestamp\":0, \"count\":0}");
        }



        /// <summary>
        /// The fixed zero-count object is returned for every dictionary change packet request.
        /// </summary>
        public string getDictionaryChangePacket(Hashtable vrlTable)
        {
            return response("{\"packetCount\":0, \"timestamp\":0, \"count\":0}");
        }












        /// <summary>
        /// Dictionary value counts branch on ERPSystem in the same way as
        /// getSyncDictionaryPacketCount.
        /// </summary>
        public string getSyncDictionaryValuePacketCount(Hashtable vrlTable)
        {
            using (SqlConnection Conn = new SqlConnection(ConnectionString))
            {
                if (ERPSystem == "Navireo" || ERPSystem == "Subiekt")
                {
                    try
                    {
                        Conn.Open();
                        // Only Navireo and Subiekt reach DictionaryValuesCountGet, which receives
                        // PacketSize, deviceID and exCount.
                        return response(eltaVio.Buisness.ClM_Dictionary.DictionaryValuesCountGet(Conn, PacketSize, Convert.ToString(vrlTable["deviceID"]), Convert.ToInt32(vrlTable["exCount"])));
                    }

                    catch (Exception error)
                    {
                        return response("\"not ok\"", error);
                    }

                    finally
                    {
                        Conn.Close();
                    }
                }

                // Nexo gets a zero-count answer, so it fetches no dictionary value packets.
                if (ERPSystem == "Nexo")
                {
                    return response("{\"packetCount\":0, \"timestamp\":0, \"count\":0}");
                }

                // An unknown ERPSystem value returns a bare empty string.
                return "";
            }
        }



        /// <summary>
        /// Pobranie pakietu wartości Słowników
        /// </summary>
        public string getDictionaryValuePacket(Hashtable vrlTable)
        {
            // This method pages dictionary values for any ERPSystem, using the standard 0 /
            // positive / -1 protocol.
            using (SqlConnection Conn = new SqlConnection(ConnectionString))
            {
                try
                {
                    int PackNumber = Convert.ToInt32(vrlTable["number"]);

                    string json = string.Empty;
                    Conn.Open();

                    // The first dictionary values packet is listed for the device.
                    if (PackNumber == 0)
                        json = eltaVio.Buisness.ClM_Dictionary.DictionaryValuesList(Conn, PacketSize, Convert.ToString(vrlTable["deviceID"]));

                    if (PackNumber > 0)
                    {
                        // The confirmation must precede the next listing so that the listing
                        // returns the packet after the confirmed one.
                        eltaVio.Buisness.ClM_Dictionary.DictionaryValuesListOK(Conn, PacketSize, Convert.ToString(vrlTable["deviceID"]));
                        json = eltaVio.Buisness.ClM_Dictionary.DictionaryValuesList(Conn, PacketSize, Convert.ToString(vrlTable["deviceID"]));
                    }

                    if (PackNumber == -1)
                    {
                        eltaVio.Buisness.ClM_Dictionary.DictionaryValuesListOK(Conn, PacketSize, Convert.ToString(vrlTable["deviceID"]));
                        // END runs after the -1 confirmation, and the reply carries an empty
                        // payload.
                        eltaVio.Buisness.ClM_Dictionary.DictionaryValuesListEND(Conn, Convert.ToString(vrlTable["deviceID"]));
                    }

                    return response(json);
                }
                catch (Exception error)
                {
                    return response("\"not ok\"", error);
                }
                finally
                {
                    Conn.Close();
                }
            }
        }



        /// <summary>
        /// Dictionary value change counts are fixed at zero.
        /// </summary>
        public string getDictionaryValueChangePacketCount(Hashtable vrlTable)
        {
            return response("{\"packetCount\":0, \"timestamp\":0, \"count\":0}");
        }


        /// <summary>
        /// The zero-count object is returned for every dictionary value change packet request.
        /// </summary>
        public string getDictionaryValueChangePacket(Hashtable vrlTable)
        {

            return response("{\"packetCount\":0, \"timestamp\":0, \"count\":0}");
        }



        /// <summary>
        /// Stocktaking counts come from ClM_Stocktaking for every ERPSystem value.
        /// </summary>
        public string getSyncStocktakingPacketCount(Hashtable vrlTable)
        {
            using (SqlConnection Conn = new SqlConnection(ConnectionString))
            {
                try
                {
                    Conn.Open();
                    // PacketSize, deviceID and exCount are passed, and a missing exCount converts
                    // to 0.
                    return response(eltaVio.Buisness.ClM_Stocktaking.StocktakingCountGet(Conn, PacketSize, Convert.ToString(vrlTable["deviceID"]), Convert.ToInt32(vrlTable["exCount"])));
                }

                catch (Exception error)
                {
                    return response("\"not ok\"", error);
                }

                finally
                {
                    Conn.Close();
                }
            }
        }


        /// <summary>
        /// Pobranie pakietu inwentaryzacji
        /// </summary>
        public string getStocktakingPacket(Hashtable vrlTable)
        {
            // Stocktaking documents are paged with the same protocol: list, confirm then list, or
            // confirm then END.
            using (SqlConnection Conn = new SqlConnection(ConnectionString))
            {
                try
                {
                    int PackNumber = Convert.ToInt32(vrlTable["number"]);

                    string json = string.Empty;
                    Conn.Open();

                    // Packet 0 lists the first stocktaking packet, with nothing to confirm.
                    if (PackNumber == 0)
                        json = eltaVio.Buisness.ClM_Stocktaking.StocktakingList(Conn, PacketSize, Convert.ToString(vrlTable["deviceID"]));

                    if (PackNumber > 0)
                    {
                        // The previous stocktaking packet is confirmed before the next one is
                        // listed.
                        eltaVio.Buisness.ClM_Stocktaking.StocktakingListOK(Conn, PacketSize, Convert.ToString(vrlTable["deviceID"]));
                        json = eltaVio.Buisness.ClM_Stocktaking.StocktakingList(Conn, PacketSize, Convert.ToString(vrlTable["deviceID"]));
                    }

                    if (PackNumber == -1)
                    {
                        // -1 confirms the last packet and then closes the stocktaking run for the
                        // device with StocktakingListEND.
                        eltaVio.Buisness.ClM_Stocktaking.StocktakingListOK(Conn, PacketSize, Convert.ToString(vrlTable["deviceID"]));
                        eltaVio.Buisness.ClM_Stocktaking.StocktakingListEND(Conn, Convert.ToString(vrlTable["deviceID"]));
                    }

                    return response(json);
                }
                catch (Exception error)
                {
                    return response("\"not ok\"", error);
                }
                finally
                {
                    Conn.Close();
                }
            }
        }




    }
}
