/*
 * Answers the mobile device's synchronization calls against the ERP database. Each public method
 * reads its arguments from a Hashtable, opens a new SqlConnection from ConnectionString, passes
 * the query to a static Cl_eltaVio helper and wraps the resulting string with response or
 * binaryResponse. Most methods branch on the static inMobilus.ERPSystem: "Navireo" and "Subiekt"
 * share the path that does the database work, "Nexo" gives empty or fixed zero-count results, and
 * other values give a "not ok" response or an empty string. Records are paged by
 * inMobilus.PacketSize: a ...PacketCount call reports how many pages exist, then the matching
 * ...Packet method is called with number 0, then positive numbers, then -1. Exceptions come back
 * as a "not ok" response carrying the exception instead of being thrown, and the using block
 * disposes the connection on every path.
 */
using System;
using System.Collections;
using System.Data.SqlClient;

using eltaVio;
using inMobilusServer.Synchronization.ClientToServer.Status;


namespace inMobilusServer
{

    public partial class inMobilus : I_inMobilus, IDisposable
    {
        /// <summary>
        /// Wysyłanie przez urządzenie mobilne raportu kasowego do systemu wraz z przypisanym do niego płatnościami.
        /// Metoda przyjmuje obiekt HashTable z wartościami:
        ///     Naglowek       - dane nagłówków poszczególnych dokumentów kasowych wraz z płatnościami
        ///     ProtokolInfo   - informacja o serial kolektora jakiego inventoryWB został wygenerowany nagłówek
        ///     DataPakietu    - na podstawie daty utworzenia inventoryWB zwrócony będzie przez inMobilusa
        ///     DeviceID       - unikatowy identyfikator urządenie mobilnego
        ///     NumerPakietu   - numer tablicy płatności jaki zwrócił inMobilus, bądź 0 jeżeli dokument nie posiada płatności
        /// </summary>
        /// <param name="vrlTable">obiekt z tablicami Hashmap</param>
        /// <returns>obiekt w tablicy Hashtable z DC_UniqueID dokumentów, które zostały poprawnie wykonanane, zakończonym znakiem | dla rozdzielenia dokumentów, a kończonym także | dla rozdzielenia od ewentualnego statusu zleceń 
        /// nak adu, które zostały wystawione a podłączone do przekazanego</returns>
        public string sendSettlementPacket(Hashtable vrlTable)
        {
            // A fresh connection is created per call, so no connection state is shared between
            // requests; the using block disposes it even on the paths that never open it.
            using (SqlConnection xSqlConn = new SqlConnection(ConnectionString))
            {
                // Navireo and Subiekt fall through to the same block, so both systems store the
                // settlement through the same Cl_eltaVio call.
                switch (inMobilus.ERPSystem)
                {
                    case "Navireo":
                    case "Subiekt":
                        {
                            try
                            {
                                xSqlConn.Open();

                                // The whole request table goes to DocumentSettlementAdd together
                                // with vrcSystem, the Sfera user and password and the raw
                                // ConnectionString, alongside the already open connection. The
                                // return expression is evaluated before the finally block runs, so
                                // the connection is still open while the settlement is written and
                                // is closed only afterwards.
                                return response(Cl_eltaVio.DocumentSettlementAdd(xSqlConn, vrlTable, vrcSystem, inMobilus.SferaUser, inMobilus.SferaPass, ConnectionString));
                            }
                            catch (Exception ex)
                            {
                                // Any failure while opening or storing becomes a "not ok" response
                                // built from the exception, so the caller always gets a string
                                // back rather than an exception.
                                return response("\"not ok\"", ex);
                            }
                            finally
                            {
                                xSqlConn.Close();
                                // ReleaseSynchronization sits in finally, so it runs after a
                                // successful store, after a caught exception and after the early
                                // return alike. It runs only after the connection has been closed.
                                ClientToServerSynchronizationStatus.ReleaseSynchronization();
                            }
                        }
                    case "Nexo":
                        {
                            try
                            {
                                xSqlConn.Open();
                            }
                            catch (Exception ex)
                            {
                                return response("\"not ok\"", ex);
                            }
                            finally
                            {
                                xSqlConn.Close();
                                ClientToServerSynchronizationStatus.ReleaseSynchronization();
                            }
                            break;
                        }
                    default:
                        break;
                }
            }

            // Reached only when the switch breaks out, that is on the Nexo path without an
            // exception or for an unrecognized ERPSystem value. The empty string is returned as
            // is, without being wrapped by response.
            return "";
        }

        /// <summary>
        /// Does not touch the database and ignores vrlTable. It always answers with an empty JSON
        /// string value plus a fixed message saying the function is not available yet.
        /// </summary>
        public string sendCalendarPacket(Hashtable vrlTable)
        {
            return response("\"\"","sendCalendarPacket: Niestety, funkcjonalność z której próbujesz skorzystać jest obecnie niedostępna, jednak cały czas pracujemy nad jej wdrożeniem.");
        }

        /// <summary>
        /// Pobieranie obrazu towaru bezpośrednio z bazy danych w oryginalnym pliku
        /// </summary>
        /// <param name="vrlTable">obiekt z tablicami Hashmap</param>
        /// <returns>Obiekt w tablicy Hashtable z wartościami:
        ///     OrgRozmiar      - rozmiar pliku przed kompresją w bajtach
        ///     psOrgNazwa      - nazwa pliku wraz z rozszerzeniem
        ///     kompr           - tablica bitowa stanowiąca skompresowany obrazek tak jak przed kompresją
        /// </returns>
        public string getProdImage(Hashtable vrlTable)
        {
            // Unlike most methods here, there is no ERPSystem switch, so every ERP system runs the
            // same query.
            using (SqlConnection xSqlConn = new SqlConnection(ConnectionString))
            {
                try
                {
                    xSqlConn.Open();

                    // pr_id is read from the request table. A missing key yields null and
                    // Convert.ToInt32(null) gives 0, so the query then runs for product id 0. The
                    // result goes through binaryResponse instead of response because the payload
                    // is the image data.
                    return binaryResponse(Cl_eltaVio.GetProdImage(xSqlConn, Convert.ToInt32(vrlTable["pr_id"])));
                }
                catch (Exception ex)
                {
                    return response("\"not ok\"", ex);
                }
                finally
                {
                    xSqlConn.Close();
                }
            }
        }

        /// <summary>
        /// Returns stock information for a single product, read through pr_id and deviceID, without
        /// the ERPSystem switch and without paging.
        /// </summary>
        public string getProdInventory(Hashtable vrlTable)
        {
            using (SqlConnection xSqlConn = new SqlConnection(ConnectionString))
            {
                try
                {
                    xSqlConn.Open();

                    // Accuracy is passed through unchanged, so whatever precision the
                    // configuration sets for quantities also applies to this single-product
                    // lookup.
                    return response(Cl_eltaVio.GetProductInventory(xSqlConn, Convert.ToInt32(vrlTable["pr_id"]), Convert.ToString(vrlTable["deviceID"]), Accuracy));
                }
                catch (Exception ex)
                {
                    return response("\"not ok\"", ex);
                }
                finally
                {
                    xSqlConn.Close();
                }
            }
        }

        /// <summary>
        /// Starts a full customer sync: the count it returns tells the device how many
        /// getCustomersPacket calls of PacketSize records each will follow.
        /// </summary>
        public string getSyncCustomersPacketCount(Hashtable vrlTable)
        {
            using (SqlConnection xSqlConn = new SqlConnection(ConnectionString))
            {
                switch (inMobilus.ERPSystem)
                {
                    case "Navireo":
                    case "Subiekt":
                        {
                            try
                            {
                                xSqlConn.Open();

                                // exCount is passed to the count query in addition to the device
                                // id and page size. The change-count methods further down take no
                                // exCount.
                                return response(Cl_eltaVio.GetCustomerCount(xSqlConn, inMobilus.PacketSize, Convert.ToString(vrlTable["deviceID"]), Convert.ToInt32(vrlTable["exCount"])));
                            }
                            catch (Exception ex)
                            {
                                return response("\"not ok\"", ex);
                            }
                            finally
                            {
                                xSqlConn.Close();
                            }
                        }
                    case "Nexo":
                        {
                            try
                            {
                                xSqlConn.Open();
                                // The Nexo path only opens and closes the connection. It then
                                // breaks out of the switch and returns the unwrapped empty string
                                // below.
                                Convert.ToString(vrlTable["deviceID"]);
                            }
                            catch (Exception ex)
                            {
                                return response("\"not ok\"", ex);
                            }
                            finally
                            {
                                xSqlConn.Close();
                            }
                            break;
                        }
                    default:
                        {
                            // An unrecognized ERPSystem value is reported as a "not ok" response
                            // with a fixed message, before any connection is opened.
                            return response("\"not ok\"", "Nieznany parametr ERPSystem");
                        }
                }
            }

            return "";
        }

        /// <summary>
        /// Serves one page of the full customer list. Each call pairs with the page numbering
        /// reported by getSyncCustomersPacketCount.
        /// </summary>
        public string getCustomersPacket(Hashtable vrlTable)
        {
            // number is parsed before any try block, so a value that Convert cannot parse throws
            // out of the method instead of becoming a "not ok" response. A missing key gives 0,
            // which means the first page.
            int number = Convert.ToInt32(vrlTable["number"]);
            string ret = string.Empty;

            using (SqlConnection xSqlConn = new SqlConnection(ConnectionString))
            {
                switch (inMobilus.ERPSystem)
                {
                    case "Navireo":
                    case "Subiekt":
                        {
                            try
                            {
                                xSqlConn.Open();

                                // Paging protocol, for example with three pages: the device sends
                                // 0 and gets page one, sends 1 and gets page two, sends 2 and gets
                                // page three, then sends -1 to close the sync. Here 0 only lists
                                // and does not call CustomerOK first.
                                if (number == 0)
                                {
                                    ret = Cl_eltaVio.ListCustomer(xSqlConn, inMobilus.PacketSize, Convert.ToString(vrlTable["deviceID"]));
                                }

                                // For any positive number, CustomerOK runs before ListCustomer on
                                // the same connection, so its effect is visible to the listing
                                // that follows. Only the sign matters: the value of number is
                                // never passed on, so pages are not addressed by index.
                                if (number > 0)
                                {
                                    Cl_eltaVio.CustomerOK(xSqlConn, inMobilus.PacketSize, Convert.ToString(vrlTable["deviceID"]));
                                    ret = Cl_eltaVio.ListCustomer(xSqlConn, inMobilus.PacketSize, Convert.ToString(vrlTable["deviceID"]));
                                }

                                // -1 runs CustomerOK and then CustomerEND. ret stays empty, so the
                                // device receives response(""). Values below -1 match none of the
                                // three branches and also return an empty response with no
                                // database calls.
                                if (number == -1)
                                {
                                    Cl_eltaVio.CustomerOK(xSqlConn, inMobilus.PacketSize, Convert.ToString(vrlTable["deviceID"]));
                                    Cl_eltaVio.CustomerEND(xSqlConn, Convert.ToString(vrlTable["deviceID"]));
                                }

                                return response(ret);
                            }
                            catch (Exception ex)
                            {
                                return response("\"not ok\"", ex);
                            }
                            finally
                            {
                                xSqlConn.Close();
                            }
                        }
                    case "Nexo":
                        {
                            try
                            {
                                // The Nexo path does not open the connection and returns the empty
                                // ret wrapped by response.
                                Convert.ToString(vrlTable["deviceID"]);

                                return response(ret);
                            }
                            catch (Exception ex)
                            {
                                return response("\"not ok\"", ex);
                            }
                            finally
                            {
                                xSqlConn.Close();
                            }
                        }
                    default:
                        {
                            return response("\"not ok\"", "Nieznany parametr ERPSystem");
                        }
                }
            }
        }

        /// <summary>
        /// Counts pending customer changes. The three ERPSystem branches each return directly, so
        /// no code runs after the switch.
        /// </summary>
        public string getCustomersChangePacketCount(Hashtable vrlTable)
        {
            using (SqlConnection xSqlConn = new SqlConnection(ConnectionString))
            {
                switch (inMobilus.ERPSystem)
                {
                    case "Navireo":
                    case "Subiekt":
                        {
                            try
                            {
                                xSqlConn.Open();

                                // Unlike the full-sync count, no exCount is read. Only the page
                                // size and device id go to GetCustomerChangesCount.
                                return response(Cl_eltaVio.GetCustomerChangesCount(xSqlConn, inMobilus.PacketSize, Convert.ToString(vrlTable["deviceID"])));
                            }
                            catch (Exception ex)
                            {
                                return response("\"not ok\"", ex);
                            }
                            finally
                            {
                                xSqlConn.Close();
                            }
                        }
                    case "Nexo":
                        {
                            // Nexo gets a fixed JSON object with packetCount, timestamp and count
                            // all 0, built without touching the database.
                            return response("{\"packetCount\":0, \"timestamp\":0, \"count\":0}");
                        }
                    default:
                        {
                            // Unknown ERPSystem values get a bare empty string here, not the "not
                            // ok" response the full-sync count methods give.
                            return string.Empty;
                        }
                }
            }
        }

        /// <summary>
        /// This method has no ERPSystem switch, so Nexo and unknown systems also run the Cl_eltaVio
        /// change queries.
        /// </summary>
        public string getCustomersChangePacket(Hashtable vrlTable)
        {
            using (SqlConnection xSqlConn = new SqlConnection(ConnectionString))
            {
                try
                {
                    int number;
                    string ret = string.Empty;

                    // Parsed inside the try, so unlike getCustomersPacket a non-numeric number
                    // becomes a "not ok" response.
                    number = Convert.ToInt32(vrlTable["number"]);


                    xSqlConn.Open();

                    if (number == 0)
                    {
                        // changesTimestamp is read as Int64. A missing key converts to 0, so the
                        // listing then runs with timestamp 0. number, which is 0 here, is also
                        // passed to the listing.
                        ret = Cl_eltaVio.ListCustomerChanges(xSqlConn, inMobilus.PacketSize, number, Convert.ToInt64(vrlTable["changesTimestamp"]), Convert.ToString(vrlTable["deviceID"]));
                    }

                    if (number > 0)
                    {
                        // Unlike the full-sync paging, the actual page number and the timestamp
                        // both reach CustomerChangesOK and ListCustomerChanges. For example,
                        // number 3 with timestamp T acknowledges using 3 and T, then lists using 3
                        // and T.
                        Cl_eltaVio.CustomerChangesOK(xSqlConn, inMobilus.PacketSize, Convert.ToString(vrlTable["deviceID"]), number, Convert.ToInt64(vrlTable["changesTimestamp"]));
                        ret = Cl_eltaVio.ListCustomerChanges(xSqlConn, inMobilus.PacketSize, number, Convert.ToInt64(vrlTable["changesTimestamp"]), Convert.ToString(vrlTable["deviceID"]));
                    }

                    if (number == -1)
                    {
                        // At -1 the value -1 itself is passed to CustomerChangesOK, then
                        // CustomerChangesEND receives the same timestamp. ret stays empty, so the
                        // reply is response("").
                        Cl_eltaVio.CustomerChangesOK(xSqlConn, inMobilus.PacketSize, Convert.ToString(vrlTable["deviceID"]), number, Convert.ToInt64(vrlTable["changesTimestamp"]));
                        Cl_eltaVio.CustomerChangesEND(xSqlConn, Convert.ToString(vrlTable["deviceID"]), Convert.ToInt64(vrlTable["changesTimestamp"]));
                    }

                    return response(ret);
                }
                catch (Exception ex)
                {
                    return response("\"not ok\"", ex);
                }
                finally
                {
                    xSqlConn.Close();
                }
            }
        }

        /// <summary>
        /// Category counterpart of getSyncCustomersPacketCount, with the same branches and the same
        /// exCount input.
        /// </summary>
        public string getCustomersCategoriesPacketCount(Hashtable vrlTable)
        {
            using (SqlConnection xSqlConn = new SqlConnection(ConnectionString))
            {
                switch (inMobilus.ERPSystem)
                {
                    case "Navireo":
                    case "Subiekt":
                        {
                            try
                            {
                                xSqlConn.Open();

                                return response(Cl_eltaVio.GetCustomerCategoriesCount(xSqlConn, inMobilus.PacketSize, Convert.ToString(vrlTable["deviceID"]), Convert.ToInt32(vrlTable["exCount"])));
                            }
                            catch (Exception ex)
                            {
                                return response("\"not ok\"", ex);
                            }
                            finally
                            {
                                xSqlConn.Close();
                            }
                        }
                    case "Nexo":
                        {
                            try
                            {
                                xSqlConn.Open();
                                // As with the other Nexo count paths, control leaves the switch
                                // and the method returns an unwrapped empty string.
                                Convert.ToString(vrlTable["deviceID"]);
                            }
                            catch (Exception ex)
                            {
                                return response("\"not ok\"", ex);
                            }
                            finally
                            {
                                xSqlConn.Close();
                            }
                            break;
                        }
                    default:
                        {
                            return response("\"not ok\"", "Nieznany parametr ERPSystem");
                        }
                }
            }

            return "";
        }

        /// <summary>
        /// Category paging follows the same 0 / positive / -1 protocol as getCustomersPacket.
        /// number is again parsed outside any try.
        /// </summary>
        public string getCustomersCategoriesPacket(Hashtable vrlTable)
        {
            int number = Convert.ToInt32(vrlTable["number"]);
            string ret = string.Empty;

            using (SqlConnection xSqlConn = new SqlConnection(ConnectionString))
            {
                switch (inMobilus.ERPSystem)
                {
                    case "Navireo":
                    case "Subiekt":
                        {
                            try
                            {
                                xSqlConn.Open();

                                if (number == 0)
                                {
                                    ret = Cl_eltaVio.ListCustomerCategory(xSqlConn, inMobilus.PacketSize, Convert.ToString(vrlTable["deviceID"]));
                                }

                                // CustomerCategoryOK gets only the page size and device id, so any
                                // positive number behaves the same.
                                if (number > 0)
                                {
                                    Cl_eltaVio.CustomerCategoryOK(xSqlConn, inMobilus.PacketSize, Convert.ToString(vrlTable["deviceID"]));
                                    ret = Cl_eltaVio.ListCustomerCategory(xSqlConn, inMobilus.PacketSize, Convert.ToString(vrlTable["deviceID"]));
                                }

                                // The close-out call returns an empty payload. Values below -1
                                // skip every branch and also return response("").
                                if (number == -1)
                                {
                                    Cl_eltaVio.CustomerCategoryOK(xSqlConn, inMobilus.PacketSize, Convert.ToString(vrlTable["deviceID"]));
                                    Cl_eltaVio.CustomerCategoryEND(xSqlConn, Convert.ToString(vrlTable["deviceID"]));
                                }

                                return response(ret);
                            }
                            catch (Exception ex)
                            {
                                return response("\"not ok\"", ex);
                            }
                            finally
                            {
                                xSqlConn.Close();
                            }
                        }
                    case "Nexo":
                        {
                            try
                            {
                                Convert.ToString(vrlTable["deviceID"]);

                                return response(ret);
                            }
                            catch (Exception ex)
                            {
                                return response("\"not ok\"", ex);
                            }
                            finally
                            {
                                xSqlConn.Close();
                            }
                        }
                    default:
                        {
                            return response("\"not ok\"", "Nieznany parametr ERPSystem");
                        }
                }
            }
        }

        /// <summary>
        /// Counts pending category changes. Nexo and unknown systems never open a connection here.
        /// </summary>
        public string getCustomersCategoriesChangePacketCount(Hashtable vrlTable)
        {
            using (SqlConnection xSqlConn = new SqlConnection(ConnectionString))
            {
                switch (inMobilus.ERPSystem)
                {
                    case "Navireo":
                    case "Subiekt":
                        {
                            try
                            {
                                xSqlConn.Open();

                                // The helper name is used exactly as Cl_eltaVio declares it.
                                return response(Cl_eltaVio.GetCustomerCategoriesChageCount(xSqlConn, inMobilus.PacketSize, Convert.ToString(vrlTable["deviceID"])));
                            }
                            catch (Exception ex)
                            {
                                return response("\"not ok\"", ex);
                            }
                            finally
                            {
                                xSqlConn.Close();
                            }
                        }
                    case "Nexo":
                        {
                            return response("{\"packetCount\":0, \"timestamp\":0, \"count\":0}");
                        }
                    default:
                        {
                            return string.Empty;
                        }
                }
            }
        }

        /// <summary>
        /// Same change-paging scheme as getCustomersChangePacket, also without an ERPSystem switch.
        /// </summary>
        public string getCustomersCategoriesChangePacket(Hashtable vrlTable)
        {
            using (SqlConnection xSqlConn = new SqlConnection(ConnectionString))
            {
                try
                {
                    int number = Convert.ToInt32(vrlTable["number"]);
                    string ret;

                    xSqlConn.Open();

                    // ret gets a value in both branches of this if/else, so it is definitely
                    // assigned before the later branches may overwrite it. With -1 it stays empty.
                    if (number == 0)
                    {
                        ret = Cl_eltaVio.ListCustomerCategoriesChanges(xSqlConn, inMobilus.PacketSize, number, Convert.ToInt64(vrlTable["changesTimestamp"]), Convert.ToString(vrlTable["deviceID"]));
                    }
                    else
                        ret = string.Empty;

                    if (number > 0)
                    {
                        // The page number and timestamp are both forwarded, as in the
                        // customer-change path.
                        Cl_eltaVio.CustomerCategoriesChangesOK(xSqlConn, inMobilus.PacketSize, Convert.ToString(vrlTable["deviceID"]), number, Convert.ToInt64(vrlTable["changesTimestamp"]));
                        ret = Cl_eltaVio.ListCustomerCategoriesChanges(xSqlConn, inMobilus.PacketSize, number, Convert.ToInt64(vrlTable["changesTimestamp"]), Convert.ToString(vrlTable["deviceID"]));
                    }

                    if (number == -1)
                    {
                        // CustomerCategoriesChangesOK runs before CustomerCategoriesChangesEND,
                        // and both use the same timestamp.
                        Cl_eltaVio.CustomerCategoriesChangesOK(xSqlConn, inMobilus.PacketSize, Convert.ToString(vrlTable["deviceID"]), number, Convert.ToInt64(vrlTable["changesTimestamp"]));
                        Cl_eltaVio.CustomerCategoriesChangesEND(xSqlConn, Convert.ToString(vrlTable["deviceID"]), Convert.ToInt64(vrlTable["changesTimestamp"]));
                    }

                    return response(ret);
                }
                catch (Exception ex)
                {
                    return response("\"not ok\"", ex);
                }
                finally
                {
                    xSqlConn.Close();
                }
            }
        }

        /// <summary>
        /// Discount counterpart of the full-sync counts, but Nexo gets the fixed zero-count JSON
        /// instead of an empty string.
        /// </summary>
        public string getDiscountsPacketCount(Hashtable vrlTable)
        {
            using (SqlConnection xSqlConn = new SqlConnection(ConnectionString))
            {
                switch (inMobilus.ERPSystem)
                {
                    case "Navireo":
                    case "Subiekt":
                        {
                            try
                            {
                                xSqlConn.Open();

                                // exCount is read here as in the other full-sync counts. A missing
                                // key converts to 0.
                                return response(Cl_eltaVio.GetDiscountCount(xSqlConn, inMobilus.PacketSize, Convert.ToString(vrlTable["deviceID"]), Convert.ToInt32(vrlTable["exCount"])));
                            }
                            catch (Exception ex)
                            {
                                return response("\"not ok\"", ex);
                            }
                            finally
                            {
                                xSqlConn.Close();
                            }
                        }
                    case "Nexo":
                        {
                            return response("{\"packetCount\":0, \"timestamp\":0, \"count\":0}");
                        }
                    default:
                        {
                            return string.Empty;
                        }
                }
            }
        }

        /// <summary>
        /// Full discount paging runs without an ERPSystem switch, and number is parsed inside the
        /// try, so a bad value yields "not ok".
        /// </summary>
        public string getDiscountsPacket(Hashtable vrlTable)
        {
            using (SqlConnection xSqlConn = new SqlConnection(ConnectionString))
            {
                try
                {
                    int number = Convert.ToInt32(vrlTable["number"]);
                    string ret = string.Empty;

                    xSqlConn.Open();

                    // With number 0 the first page is listed without calling DiscountOK.
                    if (number == 0)
                    {
                        ret = Cl_eltaVio.ListDiscount(xSqlConn, inMobilus.PacketSize, Convert.ToString(vrlTable["deviceID"]));
                    }

                    if (number > 0)
                    {
                        // DiscountOK ignores the value of number, so a repeated or skipped
                        // positive number still acknowledges and returns the next page.
                        Cl_eltaVio.DiscountOK(xSqlConn, inMobilus.PacketSize, Convert.ToString(vrlTable["deviceID"]));
                        ret = Cl_eltaVio.ListDiscount(xSqlConn, inMobilus.PacketSize, Convert.ToString(vrlTable["deviceID"]));
                    }

                    if (number == -1)
                    {
                        // Close-out: DiscountOK then DiscountEND, and the reply carries an empty
                        // payload.
                        Cl_eltaVio.DiscountOK(xSqlConn, inMobilus.PacketSize, Convert.ToString(vrlTable["deviceID"]));
                        Cl_eltaVio.DiscountEND(xSqlConn, Convert.ToString(vrlTable["deviceID"]));
                    }

                    return response(ret);
                }
                catch (Exception ex)
                {
                    return response("\"not ok\"", ex);
                }
                finally
                {
                    xSqlConn.Close();
                }
            }
        }

        public string getDiscountsChangePacketCount(Hashtable vrlTable)
        {
            // The switch comes before the connection is created, so only Navireo and Subiekt
            // allocate a SqlConnection.
            switch (inMobilus.ERPSystem)
            {
                case "Navireo":
                case "Subiekt":
                    {
                        using (SqlConnection xSqlConn = new SqlConnection(ConnectionString))
                        {
                            try
                            {
                                xSqlConn.Open();

                                // The result is wrapped inside the try, so a failure in building
                                // the count is also caught and reported as "not ok".
                                return response(Cl_eltaVio.GetDiscountChangesCount(xSqlConn, inMobilus.PacketSize, Convert.ToString(vrlTable["deviceID"])));
                            }
                            catch (Exception ex)
                            {
                                return response("\"not ok\"", ex);
                            }
                            finally
                            {
                                xSqlConn.Close();
                            }
                        }
                    }
                case "Nexo":
                    {
                        // Fixed zero-count JSON for Nexo, the same shape as the other change-count
                        // stubs.
                        return response("{\"packetCount\":0, \"timestamp\":0, \"count\":0}");
                    }
                default:
                    {
                        return string.Empty;
                    }

            }

        }

        /// <summary>
        /// Discount-change paging. The reply variable is named toSend but plays the same role as
        /// ret in the sibling methods.
        /// </summary>
        public string getDiscountsChangePacket(Hashtable vrlTable)
        {
            using (SqlConnection xSqlConn = new SqlConnection(ConnectionString))
            {
                try
                {
                    int number = Convert.ToInt32(vrlTable["number"]);
                    string toSend = string.Empty;

                    xSqlConn.Open();

                    if (number == 0)
                    {
                        // number (0) and changesTimestamp go to the listing. A missing timestamp
                        // converts to 0L.
                        toSend = Cl_eltaVio.ListDiscountChanges(xSqlConn, inMobilus.PacketSize, number, Convert.ToInt64(vrlTable["changesTimestamp"]), Convert.ToString(vrlTable["deviceID"]));
                    }

                    if (number > 0)
                    {
                        // DiscountsChangesOK receives the positive page number and the timestamp
                        // before the next page is listed.
                        Cl_eltaVio.DiscountsChangesOK(xSqlConn, inMobilus.PacketSize, Convert.ToString(vrlTable["deviceID"]), number, Convert.ToInt64(vrlTable["changesTimestamp"]));
                        toSend = Cl_eltaVio.ListDiscountChanges(xSqlConn, inMobilus.PacketSize, number, Convert.ToInt64(vrlTable["changesTimestamp"]), Convert.ToString(vrlTable["deviceID"]));
                    }

                    if (number == -1)
                    {
                        // The -1 close-out passes -1 to DiscountsChangesOK, then
                        // DiscountsChangesEND with the same timestamp. Nothing is listed.
                        Cl_eltaVio.DiscountsChangesOK(xSqlConn, inMobilus.PacketSize, Convert.ToString(vrlTable["deviceID"]), number, Convert.ToInt64(vrlTable["changesTimestamp"]));
                        Cl_eltaVio.DiscountsChangesEND(xSqlConn, Convert.ToString(vrlTable["deviceID"]), Convert.ToInt64(vrlTable["changesTimestamp"]));
                    }

                    return response(toSend);
                }
                catch (Exception ex)
                {
                    return response("\"not ok\"", ex);
                }
                finally
                {
                    xSqlConn.Close();
                }
            }

        }

        /// <summary>
        /// Inventory counterpart of the full-sync counts, with the same exCount input and the same
        /// Nexo and default handling.
        /// </summary>
        public string getSyncInventoryPacketCount(Hashtable vrlTable)
        {
            using (SqlConnection xSqlConn = new SqlConnection(ConnectionString))
            {
                switch (inMobilus.ERPSystem)
                {
                    case "Navireo":
                    case "Subiekt":
                        {
                            try
                            {
                                xSqlConn.Open();

                                // Both the page size and exCount shape the count that the later
                                // getInventoryPacket calls page through.
                                return response(Cl_eltaVio.GetInventoryCount(xSqlConn, inMobilus.PacketSize, Convert.ToString(vrlTable["deviceID"]), Convert.ToInt32(vrlTable["exCount"])));
                            }
                            catch (Exception ex)
                            {
                                return response("\"not ok\"", ex);
                            }
                            finally
                            {
                                xSqlConn.Close();
                            }
                        }
                    case "Nexo":
                        {
                            try
                            {
                                xSqlConn.Open();
                                Convert.ToString(vrlTable["deviceID"]);
                            }
                            catch (Exception ex)
                            {
                                return response("\"not ok\"", ex);
                            }
                            finally
                            {
                                xSqlConn.Close();
                            }
                            break;
                        }
                    default:
                        {
                            return response("\"not ok\"", "Nieznany parametr ERPSystem");
                        }
                }
            }

            return "";
        }

        /// <summary>
        /// Full inventory paging. number is parsed before the try, so a non-numeric value throws
        /// out of the method.
        /// </summary>
        public string getInventoryPacket(Hashtable vrlTable)
        {
            int number = Convert.ToInt32(vrlTable["number"]);
            string ret = string.Empty;

            using (SqlConnection xSqlConn = new SqlConnection(ConnectionString))
            {
                switch (inMobilus.ERPSystem)
                {
                    case "Navireo":
                    case "Subiekt":
                        {
                            try
                            {
                                xSqlConn.Open();

                                if (number == 0)
                                {
                                    // Inventory listings also receive inMobilus.Accuracy, which
                                    // the customer and discount listings do not.
                                    ret = Cl_eltaVio.ListInventory(xSqlConn, inMobilus.PacketSize, Convert.ToString(vrlTable["deviceID"]), inMobilus.Accuracy);
                                }

                                if (number > 0)
                                {
                                    // InventoryOK runs before ListInventory on the same
                                    // connection, so its effect is visible to the next page.
                                    Cl_eltaVio.InventoryOK(xSqlConn, inMobilus.PacketSize, Convert.ToString(vrlTable["deviceID"]));
                                    ret = Cl_eltaVio.ListInventory(xSqlConn, inMobilus.PacketSize, Convert.ToString(vrlTable["deviceID"]), inMobilus.Accuracy);
                                }

                                if (number == -1)
                                {
                                    // At -1 the sync is closed with InventoryOK then InventoryEND,
                                    // and an empty payload is returned.
                                    Cl_eltaVio.InventoryOK(xSqlConn, inMobilus.PacketSize, Convert.ToString(vrlTable["deviceID"]));
                                    Cl_eltaVio.InventoryEND(xSqlConn, Convert.ToString(vrlTable["deviceID"]));
                                }

                                return response(ret);
                            }
                            catch (Exception ex)
                            {
                                return response("\"not ok\"", ex);
                            }
                            finally
                            {
                                xSqlConn.Close();
                            }
                        }
                    case "Nexo":
                        {
                            try
                            {
                                // The Nexo path does not open the connection and returns the empty
                                // ret through response.
                                Convert.ToString(vrlTable["deviceID"]);

                                return response(ret);
                            }
                            catch (Exception ex)
                            {
                                return response("\"not ok\"", ex);
                            }
                            finally
                            {
                                xSqlConn.Close();
                            }
                        }
                    default:
                        {
                            return response("\"not ok\"", "Nieznany parametr ERPSystem");
                        }
                }
            }
        }

        /// <summary>
        /// Counts inventory changes. CompatibilityLevel decides between two Cl_eltaVio counting
        /// functions.
        /// </summary>
        public string getInventoryChangePacketCount(Hashtable vrlTable)
        {
            using (SqlConnection xSqlConn = new SqlConnection(ConnectionString))
            {
                switch (inMobilus.ERPSystem)
                {
                    case "Navireo":
                    case "Subiekt":
                        {
                            try
                            {
                                string CountingResult = string.Empty;

                                xSqlConn.Open();
                                
                                // Below 100 the original GetInventoryChangesCount runs. At 100 or
                                // above, GetInventoryChangesCountNew runs. Both receive the same
                                // page size and device id, so only the helper differs.
                                if (CompatibilityLevel < 100)
                                {
                                    CountingResult = Cl_eltaVio.GetInventoryChangesCount(xSqlConn, inMobilus.PacketSize, Convert.ToString(vrlTable["deviceID"]));
                                }
                                else
                                {
                                    CountingResult = Cl_eltaVio.GetInventoryChangesCountNew(xSqlConn, inMobilus.PacketSize, Convert.ToString(vrlTable["deviceID"]));
                                }

                                return response(CountingResult);
                            }
                            catch (Exception ex)
                            {
                                return response("\"not ok\"", ex);
                            }
                            finally
                            {
                                xSqlConn.Close();
                            }
                        }
                    case "Nexo":
                        {
                            // Nexo skips the database and reports zero packets, timestamp 0 and
                            // count 0.
                            return response("{\"packetCount\":0, \"timestamp\":0, \"count\":0}");
                        }
                    default:
                        {
                            return string.Empty;
                        }
                }
            }
        }

        /// <summary>
        /// No ERPSystem switch here. Every call goes through the CompatibilityLevel split below,
        /// and the level is read separately in each branch.
        /// </summary>
        public string getInventoryChangePacket(Hashtable vrlTable)
        {
            using (SqlConnection xSqlConn = new SqlConnection(ConnectionString))
            {
                try
                {
                    int number = Convert.ToInt32(vrlTable["number"]);
                    string ret = string.Empty;

                    xSqlConn.Open();

                    if (number == 0)
                    {
                        // For number 0 the threshold picks the listing. The original
                        // ListInventoryChanges also receives number, while ListInventoryChangesNew
                        // is called without it. For example, a level of 90 uses
                        // ListInventoryChanges and a level of 110 uses ListInventoryChangesNew.
                        if (CompatibilityLevel < 100)
                        {
                            ret = Cl_eltaVio.ListInventoryChanges(xSqlConn, inMobilus.PacketSize, Convert.ToInt64(vrlTable["changesTimestamp"]), Convert.ToString(vrlTable["deviceID"]), number, inMobilus.Accuracy);
                        }
                        else
                        {
                            ret = Cl_eltaVio.ListInventoryChangesNew(xSqlConn, inMobilus.PacketSize, Convert.ToInt64(vrlTable["changesTimestamp"]), Convert.ToString(vrlTable["deviceID"]), inMobilus.Accuracy);
                        }
                    }

                    if (number > 0)
                    {
                        if (CompatibilityLevel < 100)
                        {
                            // The original OK call receives the positive page number and the
                            // timestamp before listing the next page, with number again passed to
                            // the listing.
                            Cl_eltaVio.InventoryChangesOK(xSqlConn, inMobilus.PacketSize, Convert.ToString(vrlTable["deviceID"]), number, Convert.ToInt64(vrlTable["changesTimestamp"]));
                            ret = Cl_eltaVio.ListInventoryChanges(xSqlConn, inMobilus.PacketSize, Convert.ToInt64(vrlTable["changesTimestamp"]), Convert.ToString(vrlTable["deviceID"]), number, inMobilus.Accuracy);
                        }
                        else
                        {
                            // The New variants take no page number: InventoryChangesOKNew gets the
                            // page size, device id and timestamp, and the listing gets the same
                            // arguments plus Accuracy.
                            Cl_eltaVio.InventoryChangesOKNew(xSqlConn, inMobilus.PacketSize, Convert.ToString(vrlTable["deviceID"]), Convert.ToInt64(vrlTable["changesTimestamp"]));
                            ret = Cl_eltaVio.ListInventoryChangesNew(xSqlConn, inMobilus.PacketSize, Convert.ToInt64(vrlTable["changesTimestamp"]), Convert.ToString(vrlTable["deviceID"]), inMobilus.Accuracy);
                        }
                    }

                    if (number == -1)
                    {
                        // The close-out follows the same threshold. The original pair passes -1 to
                        // InventoryChangesOK, and the New pair passes only the device id and
                        // timestamp.
                        if (CompatibilityLevel < 100)
                        {
                            Cl_eltaVio.InventoryChangesOK(xSqlConn, inMobilus.PacketSize, Convert.ToString(vrlTable["deviceID"]), number, Convert.ToInt64(vrlTable["changesTimestamp"]));
                            Cl_eltaVio.InventoryChangesEND(xSqlConn, Convert.ToString(vrlTable["deviceID"]), Convert.ToInt64(vrlTable["changesTimestamp"]));
                        }
                        else
                        {
                            Cl_eltaVio.InventoryChangesOKNew(xSqlConn, inMobilus.PacketSize, Convert.ToString(vrlTable["deviceID"]), Convert.ToInt64(vrlTable["changesTimestamp"]));
                            Cl_eltaVio.InventoryChangesENDNew(xSqlConn, Convert.ToString(vrlTable["deviceID"]), Convert.ToInt64(vrlTable["changesTimestamp"]));
                        }
                    }

                    

                    // For -1, and for values below -1 that match no branch, ret is still empty and
                    // the reply is response("").
                    return response(ret);
                }
                catch (Exception ex)
                {
                    return response("\"not ok\"", ex);
                }
                finally
                {
                    xSqlConn.Close();
                }
            }
        }

        /// <summary>
        /// Price counterpart of the full-sync counts, with the same exCount input and the same Nexo
        /// and default handling.
        /// </summary>
        public string getProdPricesPacketCount(Hashtable vrlTable)
        {
            using (SqlConnection xSqlConn = new SqlConnection(ConnectionString))
            {
                switch (inMobilus.ERPSystem)
                {
                    case "Navireo":
                    case "Subiekt":
                        {
                            try
                            {
                                xSqlConn.Open();

                                // The page size and exCount passed here determine how many
                                // getProdPricesPacket calls follow.
                                return response(Cl_eltaVio.GetPriceCount(xSqlConn, inMobilus.PacketSize, Convert.ToString(vrlTable["deviceID"]), Convert.ToInt32(vrlTable["exCount"])));
                            }
                            catch (Exception ex)
                            {
                                return response("\"not ok\"", ex);
                            }
                            finally
                            {
                                xSqlConn.Close();
                            }
                        }
                    case "Nexo":
                        {
                            try
                            {
                                xSqlConn.Open();
                                Convert.ToString(vrlTable["deviceID"]);
                            }
                            catch (Exception ex)
                            {
                                return response("\"not ok\"", ex);
                            }
                            finally
                            {
                                xSqlConn.Close();
                            }
                            break;
                        }
                    default:
                        {
                            return response("\"not ok\"", "Nieznany parametr ERPSystem");
                        }
                }
            }

            return "";
        }

        /// <summary>
        /// Full price paging. number is parsed before the switch and outside any try.
        /// </summary>
        public string getProdPricesPacket(Hashtable vrlTable)
        {
            int number = Convert.ToInt32(vrlTable["number"]);
            string ret = string.Empty;

            using (SqlConnection xSqlConn = new SqlConnection(ConnectionString))
            {
                switch (inMobilus.ERPSystem)
                {
                    case "Navireo":
                    case "Subiekt":
                        {
                            try
                            {
                                xSqlConn.Open();

                                if (number == 0)
                                {
                                    // The first page is listed without calling PriceOK.
                                    ret = Cl_eltaVio.ListPrice(xSqlConn, inMobilus.PacketSize, Convert.ToString(vrlTable["deviceID"]));
                                }

                                if (number > 0)
                                {
                                    // PriceOK does not receive number, so only its sign selects
                                    // this branch.
                                    Cl_eltaVio.PriceOK(xSqlConn, inMobilus.PacketSize, Convert.ToString(vrlTable["deviceID"]));
                                    ret = Cl_eltaVio.ListPrice(xSqlConn, inMobilus.PacketSize, Convert.ToString(vrlTable["deviceID"]));
                                }

                                if (number == -1)
                                {
                                    // Close-out: PriceOK then PriceEND, returning an empty
                                    // payload.
                                    Cl_eltaVio.PriceOK(xSqlConn, inMobilus.PacketSize, Convert.ToString(vrlTable["deviceID"]));
                                    Cl_eltaVio.PriceEND(xSqlConn, Convert.ToString(vrlTable["deviceID"]));
                                }

                                return response(ret);
                            }
                            catch (Exception ex)
                            {
                                return response("\"not ok\"", ex);
                            }
                            finally
                            {
                                xSqlConn.Close();
                            }
                        }
                    case "Nexo":
                        {
                            try
                            {
                                Convert.ToString(vrlTable["deviceID"]);

                                // On this Nexo path the connection is opened after the device id
                                // is read. The method still returns the empty ret.
                                xSqlConn.Open();

                                return response(ret);
                            }
                            catch (Exception ex)
                            {
                                return response("\"not ok\"", ex);
                            }
                            finally
                            {
                                xSqlConn.Close();
                            }
                        }
                    default:
                        {
                            return response("\"not ok\"", "Nieznany parametr ERPSystem");
                        }
                }
            }
        }

        /// <summary>
        /// Counts price changes, switching between the original and New helpers on
        /// CompatibilityLevel in the same way as the inventory change count.
        /// </summary>
        public string getProdPricesChangePacketCount(Hashtable vrlTable)
        {
            using (SqlConnection xSqlConn = new SqlConnection(ConnectionString))
            {
                switch (inMobilus.ERPSystem)
                {
                    case "Navireo":
                    case "Subiekt":
                        {
                            try
                            {
                                string CountingResult = string.Empty;

                                xSqlConn.Open();

                                if (CompatibilityLevel < 100)
                                {
                                    // The page size here is the literal 25, not
                                    // inMobilus.PacketSize. Changing PacketSize therefore does not
                                    // change how price changes are counted.
                                    CountingResult = Cl_eltaVio.GetPricesChangesCount(xSqlConn, 25, Convert.ToString(vrlTable["deviceID"]));
                                }
                                else
                                {
                                    // The New variant receives the same literal 25 and device id,
                                    // so only the helper chosen by the level differs.
                                    CountingResult = Cl_eltaVio.GetPricesChangesCountNew(xSqlConn, 25, Convert.ToString(vrlTable["deviceID"]));
                                }

                                return response(CountingResult);

                            }
                            catch (Exception ex)
                            {
                                return response("\"not ok\"", ex);
                            }
                            finally
                            {
                                xSqlConn.Close();
                            }
                        }
                    case "Nexo":
                        {
                            // Nexo returns the fixed zero-count JSON without opening the
                            // connection.
                            return response("{\"packetCount\":0, \"timestamp\":0, \"count\":0}");
                        }
                    default:
                        {
                            // An unrecognized ERPSystem gets an unwrapped empty string, as in the
                            // other change-count methods.
                            return string.Empty;
                        }
                }
            }
        }
    }
}
