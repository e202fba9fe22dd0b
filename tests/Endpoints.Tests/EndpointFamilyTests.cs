/*
 * Calls the server's endpoints directly by name through reflection, skipping decryption and the
 * licence, device and time checks. Each test checks both the decoded answers and the order of the
 * stored procedure calls the endpoints make. A test records TestEnvironment.Sql.Calls.Count before
 * a call, reads the calls made after it with SqlCallsFrom, and compares positions found by Index
 * to prove that a packet is confirmed before or after it is listed. Tests that change shared
 * static state (CompatibilityLevel, ERPSystem, thread culture) restore it in finally, because
 * every test sees the same statics.
 */
using System;
using System.Collections;
using System.Globalization;
using System.Linq;
using System.Threading;
using inMobilusServer;
using Server.Tests;
using Xunit;

namespace Endpoints.Tests
{
    using inMobilus = inMobilusServer.inMobilus;

    /// <summary>
    /// The 006 endpoints, one test a family group. Like processRequest once its
    /// licence, device and time checks pass, each test calls the endpoint by name with the parsed
    /// request table; the rows come from the SQL Server stand-in's data folder (Data\*.txt).
    /// </summary>
    public class EndpointFamilyTests
    {
        /// <summary>
        /// xUnit builds a new class instance for each test, so every test gets a fresh server
        /// object, while the static configuration stays shared.
        /// </summary>
        private readonly inMobilus mcl_Server;

        public EndpointFamilyTests()
        {
            // Fails early when the shared SQL environment has not been set up.
            Assert.NotNull(TestEnvironment.Sql);
            mcl_Server = new inMobilus();
        }

        /// <summary>Calls the endpoint as processRequest does and decodes its answer {data, error, errorMsg}.</summary>
        private Hashtable Call(string vrpMethod, string vrpDeviceId, Hashtable vrpValues = null)
        {
            Hashtable lch_Request = TestEnvironment.Request(vrpMethod, vrpDeviceId);
            // Extra values overwrite the keys of the base request, for example "number" or "data".
            foreach (DictionaryEntry lcl_Value in vrpValues ?? new Hashtable())
            {
                lch_Request[lcl_Value.Key] = lcl_Value.Value;
            }
            // Encoding and decoding again gives values the parser's own types (numbers, ArrayList,
            // Hashtable), as processRequest would pass them.
            Hashtable lch_Parsed = (Hashtable)JSON.JSON.JsonDecode(JSON.JSON.JsonEncode(lch_Request));
            return TestEnvironment.Decode((string)typeof(inMobilus).GetMethod(vrpMethod).Invoke(mcl_Server, new object[] { lch_Parsed }));
        }

        /// <summary>
        /// Matches the procedure name exactly or followed by a space. This keeps "sp_mob_ChangesOK"
        /// from matching "sp_mob_ChangesOKNew". The result is -1 when no call matches.
        /// </summary>
        private static int Index(string[] vrpCalls, string vrpProcedure)
        {
            return Array.FindIndex(vrpCalls, c => c.StartsWith(vrpProcedure + " ") || c == vrpProcedure);
        }

        [Fact]
        public void Products_categories_and_flag_changes_are_counted_and_paged()
        {
            // The device's products count is expected to be 2 with nothing excluded.
            Hashtable lch_Count = (Hashtable)Call("getSyncProductsPacketCount", "DEV-PR", new Hashtable { { "exCount", 0 } })["data"];
            Assert.Equal(2, Convert.ToInt32(lch_Count["count"]));

            ArrayList lcl_Packet = (ArrayList)Call("getProductsCategoriesPacket", "DEV-PR", new Hashtable { { "number", 0 } })["data"];
            Assert.Equal(new[] { "Napoje", "Słodycze" }, lcl_Packet.Cast<Hashtable>().Select(h => (string)h["pc_name"]));

            // n: the previous packet is confirmed before the next one is listed.
            int lci_Mark = TestEnvironment.Sql.Calls.Count;
            // Assert.InRange(a, 0, b - 1) passes only when a is found and comes before b. For
            // example, OK at 0 and the listing at 3 gives InRange(0, 0, 2).
            Call("getProductsCategoriesPacket", "DEV-PR", new Hashtable { { "number", 1 } });
            string[] lca_Calls = TestEnvironment.SqlCallsFrom(lci_Mark);
            Assert.InRange(Index(lca_Calls, "sp_mob_ProcedureOK"), 0, Index(lca_Calls, "sp_mob_ProductCategoriesList") - 1);

            // -1: confirmed and ended, nothing listed.
            lci_Mark = TestEnvironment.Sql.Calls.Count;
            // Packet -1 lists nothing, so the answer carries the "empty" placeholder.
            Assert.Equal("empty", Call("getProductsCategoriesPacket", "DEV-PR", new Hashtable { { "number", -1 } })["data"]);
            lca_Calls = TestEnvironment.SqlCallsFrom(lci_Mark);
            Assert.True(Index(lca_Calls, "sp_mob_ProcedureEND") >= 0);
            Assert.Equal(-1, Index(lca_Calls, "sp_mob_ProductCategoriesList"));

            // Flag changes: counted on flg_Id; an upsert goes out as flg_id, a deletion (0) as id.
            lci_Mark = TestEnvironment.Sql.Calls.Count;
            Hashtable lch_Changes = (Hashtable)Call("getFlagChangePacketCount", "DEV-PR")["data"];
            // Expects one packet, two changes and change timestamp 77, in that order.
            Assert.Equal(new[] { 1, 2, 77 }, new[] { lch_Changes["packetCount"], lch_Changes["count"], lch_Changes["timestamp"] }.Select(Convert.ToInt32));
            Assert.Contains(TestEnvironment.SqlCallsFrom(lci_Mark), c => c.StartsWith("sp_mob_ChangesCount") && c.Contains("@objectname0=flg_Id"));
            // The timestamp returned by the count is sent back as changesTimestamp and must reach
            // the listing procedure as @timestamp.
            ArrayList lcl_Flags = (ArrayList)Call("getFlagChangePacket", "DEV-PR", new Hashtable { { "number", 0 }, { "changesTimestamp", 77 } })["data"];
            Assert.Equal(21, Convert.ToInt32(((Hashtable)lcl_Flags[0])["flg_id"]));
            Assert.Equal("VIP", ((Hashtable)lcl_Flags[0])["flg_name"]);
            Assert.Equal(22, Convert.ToInt32(((Hashtable)lcl_Flags[1])["id"]));
            Assert.Contains(TestEnvironment.SqlCallsFrom(lci_Mark), c => c.StartsWith("sp_mob_FlagsChangesList") && c.Contains("@timestamp=77"));
        }

        [Fact]
        public void Customer_data_is_read_and_customer_phones_are_saved()
        {
            int lci_Mark = TestEnvironment.Sql.Calls.Count;
            // The customer id must reach sp_mob_CustomerGet, and the symbol comes back in the
            // data.
            Hashtable lch_Customer = (Hashtable)Call("getCustomer", "DEV-CU", new Hashtable { { "cu_id", 11 } })["data"];
            Assert.Equal("K-ALFA", lch_Customer["cu_symbol"]);
            Assert.Contains(TestEnvironment.SqlCallsFrom(lci_Mark), c => c.StartsWith("sp_mob_CustomerGet") && c.Contains("@cu_id=11"));

            lci_Mark = TestEnvironment.Sql.Calls.Count;
            ArrayList lcl_Phones = new ArrayList { new Hashtable { { "cph_id", 5 }, { "cph_cu_id", 11 }, { "cph_number", "123456789" }, { "cph_name", "biuro" }, { "cph_fax", 0 }, { "cph_type", 1 }, { "cph_sync", 1 }, { "cph_primary", 1 } } };
            Hashtable lch_Saved = (Hashtable)((ArrayList)Call("sendCustomerPhonesPacket", "DEV-CU", new Hashtable { { "data", lcl_Phones } })["data"])[0];
            // The saved phone returns its server id 501 beside the device's own id 5, so the
            // device can pair them.
            Assert.Equal(501, Convert.ToInt32(lch_Saved["cph_idsys"]));
            Assert.Equal(5, Convert.ToInt32(lch_Saved["cph_id"]));
            Assert.Contains(TestEnvironment.SqlCallsFrom(lci_Mark), c => c.StartsWith("sp_mob_CustomerPhoneSave") && c.Contains("@number=123456789"));

            // A new company with no tax number is saved, not refused with the whole batch.
            ArrayList lcl_Customers = new ArrayList { new Hashtable { { "cu_id", -1 }, { "cu_idsys", 0 }, { "cu_isperson", 0 }, { "cu_codevat", "" }, { "cu_timestamp", 1 } } };
            // cu_id -1 with cu_idsys 0 is a new customer. It must come back with server id 700
            // even though cu_codevat is empty.
            Hashtable lch_Company = (Hashtable)((ArrayList)Call("sendCustomerPacket", "DEV-CU", new Hashtable { { "data", lcl_Customers } })["data"])[0];
            Assert.Equal(700, Convert.ToInt32(lch_Company["cu_idsys"]));
        }

        [Fact]
        public void Warehouses_are_listed_and_price_changes_come_in_packets_of_the_count()
        {
            ArrayList lcl_Packet = (ArrayList)Call("getWarehousesPacket", "DEV-WH", new Hashtable { { "number", 0 } })["data"];
            // Packet 0 of the warehouses lists the warehouse with symbol MAG first.
            Assert.Equal("MAG", ((Hashtable)lcl_Packet[0])["xwa_symbol"]);

            // A product's prices name the product as pp_pr_id.
            Hashtable lch_Price = (Hashtable)((ArrayList)Call("getProdPrices", "DEV-WH", new Hashtable { { "pr_id", 7 } })["data"])[0];
            Assert.Equal(7, Convert.ToInt32(lch_Price["pp_pr_id"]));

            // getProdPricesChangePacketCount counts packets of 25 rows; the packets use the same size,
            // and from compatibility level 100 the New functions.
            int lci_Level = inMobilus.CompatibilityLevel;
            // Setting level 100 switches the price change paging to the New procedures. The
            // original level is restored in finally.
            inMobilus.CompatibilityLevel = 100;
            try
            {
                int lci_Mark = TestEnvironment.Sql.Calls.Count;
                // Packet 2 confirms the previous packet with sp_mob_ChangesOKNew before listing 25
                // rows.
                Call("getProdPricesChangePacket", "DEV-WH", new Hashtable { { "number", 2 }, { "changesTimestamp", 99 } });
                string[] lca_Calls = TestEnvironment.SqlCallsFrom(lci_Mark);
                Assert.InRange(Index(lca_Calls, "sp_mob_ChangesOKNew"), 0, Index(lca_Calls, "sp_mob_PricesChangesListNew") - 1);
                Assert.Contains(lca_Calls, c => c.StartsWith("sp_mob_PricesChangesListNew") && c.Contains("@numberofrecords=25"));

                lci_Mark = TestEnvironment.Sql.Calls.Count;
                // -1 ends with sp_mob_ChangesENDNew and lists nothing.
                Call("getProdPricesChangePacket", "DEV-WH", new Hashtable { { "number", -1 }, { "changesTimestamp", 99 } });
                lca_Calls = TestEnvironment.SqlCallsFrom(lci_Mark);
                Assert.True(Index(lca_Calls, "sp_mob_ChangesENDNew") >= 0);
                Assert.Equal(-1, Index(lca_Calls, "sp_mob_PricesChangesListNew"));
            }
            finally
            {
                inMobilus.CompatibilityLevel = lci_Level;
            }
        }

        [Fact]
        public void Promotion_changes_are_paged_and_Nexo_gets_no_promotions()
        {
            int lci_Mark = TestEnvironment.Sql.Calls.Count;
            // Packet 1 confirms with sp_mob_ChangesOK before listing the promotion customers
            // changed since timestamp 55.
            ArrayList lcl_Packet = (ArrayList)Call("getPromotionCustomersChangePacket", "DEV-PM", new Hashtable { { "number", 1 }, { "changesTimestamp", 55 } })["data"];
            Assert.Equal(11, Convert.ToInt32(((Hashtable)lcl_Packet[0])["ttc_cu_id"]));
            string[] lca_Calls = TestEnvironment.SqlCallsFrom(lci_Mark);
            Assert.InRange(Index(lca_Calls, "sp_mob_ChangesOK"), 0, Index(lca_Calls, "sp_mob_PromotionCustomersChangesList") - 1);

            lci_Mark = TestEnvironment.Sql.Calls.Count;
            Call("getPromotionCustomersChangePacket", "DEV-PM", new Hashtable { { "number", -1 }, { "changesTimestamp", 55 } });
            Assert.True(Index(TestEnvironment.SqlCallsFrom(lci_Mark), "sp_mob_ChangesEND") >= 0);

            // As in the neighbouring ERP families, Nexo has nothing behind them and the database is not asked.
            string lcs_System = inMobilus.ERPSystem;
            // Under Nexo the count must be zero packets, and no SQL call may mention the device
            // id.
            inMobilus.ERPSystem = "Nexo";
            try
            {
                lci_Mark = TestEnvironment.Sql.Calls.Count;
                Hashtable lch_Count = (Hashtable)Call("getSyncPromotionsPacketCount", "DEV-PM", new Hashtable { { "exCount", 0 } })["data"];
                Assert.Equal(0, Convert.ToInt32(lch_Count["packetCount"]));
                Assert.DoesNotContain(TestEnvironment.SqlCallsFrom(lci_Mark), c => c.Contains("DEV-PM"));
            }
            finally
            {
                inMobilus.ERPSystem = lcs_System;
            }
        }

        [Fact]
        public void Customer_settlements_are_counted_and_listed()
        {
            // One packet of customer settlements is expected.
            Hashtable lch_Count = (Hashtable)Call("getSyncCustomerSettlementsPacketCount", "DEV-ST", new Hashtable { { "exCount", 0 } })["data"];
            Assert.Equal(1, Convert.ToInt32(lch_Count["packetCount"]));

            Hashtable lch_Row = (Hashtable)((ArrayList)Call("getCustomerSettlementsPacket", "DEV-ST", new Hashtable { { "number", 0 } })["data"])[0];
            Assert.Equal(11, Convert.ToInt32(lch_Row["mcs_cu_id"]));
            // The debt must survive as the exact decimal 20.25.
            Assert.Equal(20.25m, Convert.ToDecimal(lch_Row["mcs_owe"]));
        }

        [Fact]
        public void Image_packets_are_confirmed_then_listed_at_the_packet_number()
        {
            int lci_Mark = TestEnvironment.Sql.Calls.Count;
            // The image packet's confirmation must be limited to the "zdjecie" object and come
            // before sp_mob_ImagesList, which receives @packetnumber=2.
            Hashtable lch_Image = (Hashtable)((ArrayList)Call("getImagesPacket", "DEV-IM", new Hashtable { { "number", 2 } })["data"])[0];

            Assert.Equal(42, Convert.ToInt32(lch_Image["im_pr_id"]));
            // The photo bytes come back Base64-encoded.
            Assert.Equal(Convert.ToBase64String(new byte[] { 1, 2, 255 }), lch_Image["im_photo"]);
            string[] lca_Calls = TestEnvironment.SqlCallsFrom(lci_Mark);
            int lci_OK = Array.FindIndex(lca_Calls, c => c.StartsWith("sp_mob_ProcedureOK") && c.Contains("zdjecie"));
            Assert.InRange(lci_OK, 0, Index(lca_Calls, "sp_mob_ImagesList") - 1);
            Assert.Contains(lca_Calls, c => c.StartsWith("sp_mob_ImagesList") && c.Contains("@packetnumber=2"));
        }

        [Fact]
        public void Calendar_changes_are_confirmed_on_zadanie_then_listed_and_ended()
        {
            int lci_Mark = TestEnvironment.Sql.Calls.Count;
            // Packet 1 confirms the changes on zd_Id for "zadanie" before listing the calendar
            // changes since 66.
            ArrayList lcl_Packet = (ArrayList)Call("getCalendarChangePacket", "DEV-CAL", new Hashtable { { "number", 1 }, { "changesTimestamp", 66 } })["data"];
            Hashtable lch_Entry = (Hashtable)lcl_Packet[0];
            Assert.Equal(31, Convert.ToInt32(lch_Entry["ts_id"]));
            Assert.Equal("Spotkanie", lch_Entry["ts_title"]);
            Assert.Equal(1, Convert.ToInt32(lch_Entry["syncType"]));
            // A deletion (operation 0) goes out as id with syncType 0.
            Assert.Equal(32, Convert.ToInt32(((Hashtable)lcl_Packet[1])["id"]));
            Assert.Equal(0, Convert.ToInt32(((Hashtable)lcl_Packet[1])["syncType"]));
            string[] lca_Calls = TestEnvironment.SqlCallsFrom(lci_Mark);
            int lci_OK = Array.FindIndex(lca_Calls, c => c.StartsWith("sp_mob_ChangesOK ") && c.Contains("zd_Id") && c.Contains("zadanie"));
            Assert.InRange(lci_OK, 0, Index(lca_Calls, "sp_mob_CalendarChangesList") - 1);
            Assert.Contains(lca_Calls, c => c.StartsWith("sp_mob_CalendarChangesList") && c.Contains("@timestamp=66"));

            lci_Mark = TestEnvironment.Sql.Calls.Count;
            // -1 ends the "zadanie" changes without listing.
            Call("getCalendarChangePacket", "DEV-CAL", new Hashtable { { "number", -1 }, { "changesTimestamp", 66 } });
            lca_Calls = TestEnvironment.SqlCallsFrom(lci_Mark);
            Assert.Contains(lca_Calls, c => c.StartsWith("sp_mob_ChangesEND") && c.Contains("zadanie"));
            Assert.Equal(-1, Index(lca_Calls, "sp_mob_CalendarChangesList"));
        }

        [Fact]
        public void An_invoice_is_written_into_the_ERP_and_the_device_gets_its_number()
        {
            // An FS (type 2) goes to the documents thread and its ERP session (System Subiekt in the
            // shipped config); its line comes from sp_mob_DocumentPositionsList, and the ERP's total
            // (2 x 12.30, gross = net in the stand-in) must match io_valgros for the save to go on.
            Hashtable lch_Invoice = new Hashtable { { "io_id", 7 }, { "io_dotyp", 2 }, { "io_idsys", 0 }, { "io_timestamp", 1718000000L },
                { "io_datereal", 1718000000L }, { "io_datepay", 0 }, { "io_xwa_id", 1 }, { "io_cu_id", 11 }, { "io_cu_idrec", 11 }, { "io_tl_id", 1 },
                { "io_calcnetto", 1 }, { "io_cs_id", 0 }, { "io_ca_id", 0 }, { "io_valgros", 24.6m }, { "io_nrful", "" }, { "io_idsysreal", 0 } };
            int lci_Mark = TestEnvironment.Sql.Calls.Count;
            Hashtable lch_Saved;
            try
            {
                // sendOrderPacket returns a list with one saved document per document sent.
                lch_Saved = (Hashtable)((ArrayList)Call("sendOrderPacket", "DEV-ORD", new Hashtable { { "data", new ArrayList { lch_Invoice } } })["data"])[0];
            }
            finally
            {
                // Ends the documents thread, so that its pipe does not outlive the test.
                eltaVio.Cl_eltaVio.DisposeThread();
            }

            // The ERP's document number comes back in io_nrful, and io_id echoes the device's id
            // so the device can match it.
            Assert.Equal("FS 1/2024", lch_Saved["io_nrful"]);
            Assert.Equal(7, Convert.ToInt32(lch_Saved["io_id"]));
            string[] lca_Calls = TestEnvironment.SqlCallsFrom(lci_Mark);
            // The document history check must run before the positions are read.
            Assert.InRange(Index(lca_Calls, "sp_mob_CheckDocumentHistory"), 0, Index(lca_Calls, "sp_mob_DocumentPositionsList") - 1);
            Assert.Contains(lca_Calls, c => c.StartsWith("sp_mob_DocumentPositionsList") && c.Contains("@iol_io_id=7"));
            Assert.Contains(lca_Calls, c => c.StartsWith("sp_mob_DocumentHistoryAdd") && c.Contains("@io_id=7") && c.Contains("@doc_type=2"));
        }

        [Fact]
        public void Geolocations_are_stored_as_sent_under_a_comma_or_a_dot_culture()
        {
            // The server's constructor sets pl-PL, so the test sets each culture itself and
            // restores the saved one afterwards.
            CultureInfo lcc_Culture = Thread.CurrentThread.CurrentCulture;
            try
            {
                foreach (string lcs_Culture in new[] { "pl-PL", "en-US" })
                {
                    Thread.CurrentThread.CurrentCulture = new CultureInfo(lcs_Culture);
                    int lci_Mark = TestEnvironment.Sql.Calls.Count;
                    Call("geoCheckAdd", "DEV-GEO", new Hashtable { { "lat", "50.0614" }, { "lng", "19.9366" } });
                    ArrayList lcl_Points = new ArrayList { new Hashtable { { "geo_id", 1 }, { "geo_lat", 50.0614m }, { "geo_lng", 19.9366m }, { "geo_timestamp", 5 } } };
                    Call("sendGeolocalizationPacket", "DEV-GEO", new Hashtable { { "data", lcl_Points } });
                    // Two matches are expected, one from geoCheckAdd and one from
                    // sendGeolocalizationPacket. Each latitude must be written with a dot,
                    // followed by a comma, under both cultures.
                    Assert.Equal(2, TestEnvironment.SqlCallsFrom(lci_Mark).Count(c => c.StartsWith("sp_mob_GeoCheckAdd") && c.Contains("@latitude=50.0614,")));
                }
            }
            finally
            {
                Thread.CurrentThread.CurrentCulture = lcc_Culture;
            }
        }

        [Fact]
        public void Document_positions_are_listed_in_packets_and_each_packet_sent_is_confirmed()
        {
            // Packets 0 and 1 both list first and confirm afterwards.
            foreach (int lci_Number in new[] { 0, 1 })
            {
                int lci_Mark = TestEnvironment.Sql.Calls.Count;
                Hashtable lch_Packet = (Hashtable)Call("getDocPositions", "DEV-DP", new Hashtable { { "number", lci_Number }, { "do_id", 9 }, { "do_type", 2 } })["data"];
                Assert.Equal(31, Convert.ToInt32(((Hashtable)((ArrayList)lch_Packet["positions"])[0])["dl_id"]));
                // A packet is confirmed after it is listed, as many rows as a packet holds.
                string[] lca_Calls = TestEnvironment.SqlCallsFrom(lci_Mark);
                Assert.InRange(Index(lca_Calls, "sp_mob_DocumentPositionList"), 0, Index(lca_Calls, "sp_mob_ProcedureOK") - 1);
                // The trailing comma makes the match exact, so a PacketSize of 20 does not match
                // 200.
                Assert.Contains("@numberofrecords=" + inMobilus.PacketSize + ",", lca_Calls[Index(lca_Calls, "sp_mob_ProcedureOK")]);
            }
        }

        [Fact]
        public void Messages_are_listed_and_acknowledged()
        {
            // getMessages needs no extra values beyond the base request.
            Hashtable lch_Message = (Hashtable)((ArrayList)Call("getMessages", "DEV-MSG")["data"])[0];
            Assert.Equal("Zadzwoń do biura", lch_Message["msg_content"]);

            int lci_Mark = TestEnvironment.Sql.Calls.Count;
            ArrayList lcl_Ids = new ArrayList { new Hashtable { { "msg_id", 7 } }, new Hashtable { { "msg_id", 8 } } };
            // One confirmation call answers "ok" for the whole list, while each id gets its own
            // sp_mob_MessagesACK call.
            Assert.Equal("ok", Call("sendMessagesConfirm", "DEV-MSG", new Hashtable { { "data", lcl_Ids } })["data"]);
            string[] lca_Calls = TestEnvironment.SqlCallsFrom(lci_Mark);
            Assert.Contains(lca_Calls, c => c.StartsWith("sp_mob_MessagesACK") && c.Contains("@msg_id=7"));
            Assert.Contains(lca_Calls, c => c.StartsWith("sp_mob_MessagesACK") && c.Contains("@msg_id=8"));
        }
    }
}
