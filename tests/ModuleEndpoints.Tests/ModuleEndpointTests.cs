/*
 * Drives server module endpoints the way a device does. Call merges a test's values into a base
 * request for device DEV-1, round-trips it through JSON, invokes the method named in it by
 * reflection, decodes the answer and fails on any non-zero error. The SQL test server is shared
 * and its call log only grows, so each test first notes the log length and inspects only the calls
 * made after that mark. FullDownload replays the count, first, next and closing packets and checks
 * which procedures each step runs; the other tests upload packets and check the echoed ids and the
 * logged save parameters.
 */
using System;
using System.Collections;
using System.Linq;
using ClS_Server = inMobilusServer.inMobilus;
using Server.Tests;
using Xunit;

namespace ModuleEndpoints.Tests
{
    /// <summary>
    /// The server endpoints of modules 001, 002, 005, 007, 013 and 015, one job each. They begin
    /// behind processRequest's licence check: the endpoint is called on the server object with the
    /// parsed request table, as processRequest does once its checks pass. The rows come from the
    /// SQL Server stand-in (Data/*.txt).
    /// </summary>
    public class ModuleEndpointTests
    {
        private readonly ClS_Server mcl_Server;

        /// <summary>
        /// xUnit runs the constructor before every test, so each test gets its own server object
        /// while the SQL server stays shared.
        /// </summary>
        public ModuleEndpointTests()
        {
            // The test environment starts the stand-ins and creates the host program as at start.
            Assert.NotNull(TestEnvironment.Sql);
            mcl_Server = new ClS_Server();
        }

        private Hashtable Call(string vrpMethod, Hashtable vrpValues)
        {
            // The base request carries the method name and device id DEV-1, which later shows up
            // as @deviceId in save calls; test values overwrite keys of the same name.
            Hashtable lch_Request = TestEnvironment.Request(vrpMethod, "DEV-1");
            foreach (DictionaryEntry lcl_Value in vrpValues)
            {
                lch_Request[lcl_Value.Key] = lcl_Value.Value;
            }
            // The table goes through JSON as a device's request does, then to the method that
            // processRequest looks up by name.
            Hashtable lch_Parsed = (Hashtable)JSON.JSON.JsonDecode(JSON.JSON.JsonEncode(lch_Request));
            // The endpoint is found by the name read back from the parsed request and must be a
            // public method taking the table and returning a string; after the JSON round trip it
            // gets numbers and nested lists in their decoded form, not the C# types written in the
            // test.
            string lcs_Answer = (string)typeof(ClS_Server).GetMethod((string)lch_Parsed["method"]).Invoke(mcl_Server, new object[] { lch_Parsed });
            Hashtable lch_Answer = TestEnvironment.Decode(lcs_Answer);
            // A non-zero error fails the test with the method name and the server's errorMsg, so
            // callers can read data directly.
            Assert.True(Convert.ToInt32(lch_Answer["error"]) == 0, vrpMethod + ": " + lch_Answer["errorMsg"]);
            return lch_Answer;
        }

        /// <summary>
        /// A full download: the count, then packet 0 (list only), n (the previous packet confirmed,
        /// then the next listed) and -1 (confirmed and ended, nothing listed). The confirmations
        /// must name the family's own key. Returns the rows of the first packet.
        /// </summary>
        private ArrayList FullDownload(string vrpFamily, string vrpListProcedure, string vrpKey, int vrpRows)
        {
            // With 2 rows expected and a packet count of 1, the server's packet size is at least 2
            // for each family tested here.
            Hashtable lch_Count = (Hashtable)Call("getSync" + vrpFamily + "PacketCount", new Hashtable { { "exCount", 0 } })["data"];
            Assert.Equal(vrpRows, Convert.ToInt32(lch_Count["count"]));
            Assert.Equal(1, Convert.ToInt32(lch_Count["packetCount"]));

            string lcs_Packet = "get" + vrpFamily + "Packet";
            int lci_Mark = TestEnvironment.Sql.Calls.Count;
            ArrayList lcl_First = (ArrayList)Call(lcs_Packet, new Hashtable { { "number", 0 } })["data"];
            Assert.Equal(vrpRows, lcl_First.Count);
            // Packet 0 only lists: exactly one call, to the list procedure, with no confirmation.
            Assert.Equal(new[] { vrpListProcedure }, TestEnvironment.SqlCallsFrom(lci_Mark).Select(c => c.Split(' ')[0]));

            lci_Mark = TestEnvironment.Sql.Calls.Count;
            // Packet 1 first confirms the previous packet with sp_mob_ProcedureOK naming the
            // family's key, then lists again, so two calls in that order.
            Assert.Equal(vrpRows, ((ArrayList)Call(lcs_Packet, new Hashtable { { "number", 1 } })["data"]).Count);
            string[] lca_Calls = TestEnvironment.SqlCallsFrom(lci_Mark);
            Assert.Equal(2, lca_Calls.Length);
            Assert.StartsWith("sp_mob_ProcedureOK", lca_Calls[0]);
            Assert.Contains(vrpKey, lca_Calls[0]);
            Assert.StartsWith(vrpListProcedure, lca_Calls[1]);

            lci_Mark = TestEnvironment.Sql.Calls.Count;
            // Packet -1 lists nothing and answers with the string empty; it confirms and then
            // ends, and the end call must carry the key too.
            Assert.Equal("empty", Call(lcs_Packet, new Hashtable { { "number", -1 } })["data"]);
            lca_Calls = TestEnvironment.SqlCallsFrom(lci_Mark);
            Assert.Equal(new[] { "sp_mob_ProcedureOK", "sp_mob_ProcedureEND" }, lca_Calls.Select(c => c.Split(' ')[0]));
            Assert.Contains(vrpKey, lca_Calls[1]);

            return lcl_First;
        }

        [Fact]
        public void CustomPrices_001_custom_price_upload_is_saved_and_mapped_to_server_ids()
        {
            // One custom price with negative device-side ids, with one customer and one product
            // nested under cpc and cpp.
            ArrayList lcl_Prices = new ArrayList
            {
                new Hashtable
                {
                    { "cp_id", -4 }, { "cp_type", 1 }, { "cp_val", 12.5 }, { "cp_custype", 1 }, { "cp_prodtype", 1 },
                    { "cpc", new ArrayList { new Hashtable { { "cpc_id", -5 }, { "cpc_cu_id", 11 } } } },
                    { "cpp", new ArrayList { new Hashtable { { "cpp_id", -6 }, { "cpp_pr_id", 7 } } } }
                }
            };
            int lci_Mark = TestEnvironment.Sql.Calls.Count;

            ArrayList lcl_Saved = (ArrayList)Call("sendCPPromotionPacket", new Hashtable { { "data", lcl_Prices } })["data"];

            // Single fails unless exactly one entry comes back; that entry echoes the device ids
            // -4, -5 and -6 so the device can match them.
            Hashtable lch_Saved = (Hashtable)lcl_Saved.Cast<object>().Single();
            Assert.Equal(-4, Convert.ToInt32(lch_Saved["cp_id"]));
            Assert.Equal(-5, Convert.ToInt32(lch_Saved["cpc_id"]));
            Assert.Equal(-6, Convert.ToInt32(lch_Saved["cpp_id"]));
            // The upload makes exactly one procedure call, whose parameters take the customer and
            // product from the nested lists and the device from the request.
            string lcs_Save = Assert.Single(TestEnvironment.SqlCallsFrom(lci_Mark));
            Assert.StartsWith("zzs_mob_CustomPriceSave", lcs_Save);
            Assert.Contains("@customerId=11", lcs_Save);
            Assert.Contains("@productId=7", lcs_Save);
            Assert.Contains("@deviceId=DEV-1", lcs_Save);
        }

        [Fact]
        public void CustomPricesNew_002_warehouses_are_downloaded_in_packets()
        {
            ArrayList lcl_Rows = FullDownload("CPNWarehouse", "zzs_mob_CustomPricesNewWarehouseList", "cp_pm_idN", 2);

            // Ids 31 and 32 come from the data file of the list procedure.
            Assert.Equal(new[] { 31, 32 }, lcl_Rows.Cast<Hashtable>().Select(h => Convert.ToInt32(h["pm_id"])));
        }

        [Fact]
        public void LorneRia_013_warehouses_are_downloaded_in_packets()
        {
            ArrayList lcl_Rows = FullDownload("BrarevelWarehouses", "sp_mob_BrarevelWarehousesList", "warehouses", 2);

            Assert.Equal(new[] { 4, 5 }, lcl_Rows.Cast<Hashtable>().Select(h => Convert.ToInt32(h["lsw_ls_id"])));
        }

        [Fact]
        public void Packages_015_packages_are_downloaded_in_packets()
        {
            ArrayList lcl_Rows = FullDownload("Package", "zzs_mob_PackageList", "pd_id", 2);

            Assert.Equal(new[] { "Skrzynka", "Paleta" }, lcl_Rows.Cast<Hashtable>().Select(h => (string)h["pd_name"]));
        }

        [Fact]
        public void calbeNo_007_visit_upload_is_saved_and_sale_chances_are_downloaded()
        {
            ArrayList lcl_Visits = new ArrayList
            {
                new Hashtable { { "mv_id", 3 }, { "mv_sysid", 15 }, { "mv_name", "Wizyta u Alfa" }, { "mv_cu_id", 11 }, { "mv_desc", "Rozmowa" }, { "events", new ArrayList() } }
            };
            int lci_Mark = TestEnvironment.Sql.Calls.Count;

            // The saved visit comes back with both its device id 3 and its system id 15.
            Hashtable lch_Saved = (Hashtable)((ArrayList)Call("sendVisitPacket", new Hashtable { { "data", lcl_Visits } })["data"])[0];

            Assert.Equal(3, Convert.ToInt32(lch_Saved["mv_id"]));
            Assert.Equal(15, Convert.ToInt32(lch_Saved["mv_sysid"]));
            Assert.Contains(TestEnvironment.SqlCallsFrom(lci_Mark), c => c.StartsWith("sp_mob_VisitPacketSave") && c.Contains("@customer=11") && c.Contains("@sysId=15"));

            // A photo of that visit, whose description the database holds as NULL, goes into a new body.
            lci_Mark = TestEnvironment.Sql.Calls.Count;
            Hashtable lch_Photo = (Hashtable)((ArrayList)Call("sendVisitImagePacket", new Hashtable { { "mv_sysid", 15 }, { "mp_id", 1 }, { "mp_binary", "QUJD" }, { "mp_desc", "Front" } })["data"])[0];
            // The photo's system id 9 comes from the server's data, not from the request.
            Assert.Equal(9, Convert.ToInt32(lch_Photo["mp_sysid"]));
            // The binary text reaches the save unchanged.
            Assert.Contains(TestEnvironment.SqlCallsFrom(lci_Mark), c => c.StartsWith("sp_mob_VisitDescriptionSave") && c.Contains("<body><dalnotia>") && c.Contains("QUJD"));

            Hashtable lch_Count = (Hashtable)Call("getSyncSaleChancePacketCount", new Hashtable { { "exCount", 0 } })["data"];
            Assert.Equal(1, Convert.ToInt32(lch_Count["count"]));
            Hashtable lch_Chance = (Hashtable)((ArrayList)Call("getSaleChancePacket", new Hashtable { { "number", 0 } })["data"])[0];
            Assert.Equal(51, Convert.ToInt32(lch_Chance["tr_id"]));
            Assert.Equal("Oferta dla Alfa", lch_Chance["tr_nazwa"]);

            // Its offer document keeps the buyer's NIP as text; a line at a 10 % discount costs 90 %.
            Hashtable lch_Document = (Hashtable)((ArrayList)Call("getSaleChanceDocumentPacket", new Hashtable { { "number", 0 } })["data"])[0];
            // The NIP is compared as a string, so its dashes must survive rather than the value
            // becoming a number.
            Assert.Equal("525-234-40-78", lch_Document["io_buyeridnumber"]);
            Hashtable lch_Line = (Hashtable)((ArrayList)Call("getSaleChanceDocumentLinePacket", new Hashtable { { "number", 0 } })["data"])[0];
            // The gross price is 1.23 times the net: 90.00 × 1.23 = 110.70.
            Assert.Equal(new[] { 90.00m, 110.70m }, new[] { lch_Line["iol_pricenetdis"], lch_Line["iol_pricegrosdis"] }.Select(Convert.ToDecimal));
        }

        [Fact]
        public void draroLio_005_cakes_are_downloaded_and_an_order_form_is_created_with_its_lines()
        {
            Hashtable lch_Count = (Hashtable)Call("getSyncCakePacketCount", new Hashtable { { "exCount", 0 } })["data"];
            Assert.Equal(2, Convert.ToInt32(lch_Count["count"]));
            ArrayList lcl_Cakes = (ArrayList)Call("getCakePacket", new Hashtable { { "number", 0 } })["data"];
            Assert.Equal(new[] { "T-81", "T-82" }, lcl_Cakes.Cast<Hashtable>().Select(h => (string)h["Symbol"]));
            Assert.Equal("jan", ((Hashtable)lcl_Cakes[0])["UserNameConfirm"]);

            int lci_Mark = TestEnvironment.Sql.Calls.Count;
            // The date is sent in epoch seconds, like the other timestamps in these tests.
            Hashtable lch_Form = (Hashtable)Call("cakeOrderFormAdd", new Hashtable { { "documentType", 3 }, { "date", 1700000000L } })["data"];

            Assert.Equal(12, Convert.ToInt32(((Hashtable)lch_Form["document"])["tdo_Number"]));
            Assert.Equal(new[] { 101, 102 }, ((ArrayList)lch_Form["positions"]).Cast<Hashtable>().Select(h => Convert.ToInt32(h["tdl_id"])));
            // Only stored-procedure calls (sp_ and zzs_ prefixes) are kept, so other statements
            // logged on the connection do not disturb the expected order.
            string[] lca_Calls = TestEnvironment.SqlCallsFrom(lci_Mark).Where(c => c.StartsWith("sp_") || c.StartsWith("zzs_")).ToArray();
            Assert.Equal(new[] { "sp_mob_CakeOrderFormSave", "zzs_cor_dalnoTiaDocumentLinesCreate", "sp_mob_CakeOrderFormGet", "sp_mob_CakeOrderFormLinesList" }, lca_Calls.Select(c => c.Split(' ')[0]));
            // The document type reaches the line-creating procedure, the second of the four calls.
            Assert.Contains("@documentType=3", lca_Calls[1]);

            // A new line sent back keeps the line it belongs to (tdl_tdl_Id) in the save and gets the id the save gives it.
            lci_Mark = TestEnvironment.Sql.Calls.Count;
            Hashtable lch_Line = (Hashtable)((ArrayList)Call("sendCakeOrderFormLinePacket", new Hashtable { { "data", new ArrayList { new Hashtable { { "tdl_Id", -1 }, { "tdl_tdo_Id", 91 }, { "tdl_tdl_Id", 101 } } } } })["data"])[0];
            Assert.Equal(555, Convert.ToInt32(lch_Line["tdl_idSys"]));
            // The trailing comma in the check makes 101 match as the whole value, not as the start
            // of a longer number.
            Assert.Contains(TestEnvironment.SqlCallsFrom(lci_Mark), c => c.StartsWith("sp_mob_CakeOrderFormLinesSave") && c.Contains("@tdl_tdl_id=101,"));
        }

        [Fact]
        public void draroLio_005_cake_delivery_confirmations_are_saved_when_the_database_has_the_procedure()
        {
            ArrayList lcl_Confirmations = new ArrayList
            {
                new Hashtable { { "ccd_date", 1700000000L }, { "ccd_serialnumber", "SN-81" }, { "ccd_desc", "Odebrany" }, { "ccd_cu_id", 11 }, { "ccd_cck_id", 81 } }
            };
            int lci_Mark = TestEnvironment.Sql.Calls.Count;

            Hashtable lch_Confirmed = (Hashtable)((ArrayList)Call("sendCakeConfirm", new Hashtable { { "data", lcl_Confirmations } })["data"])[0];

            // A ccd_result of 1 is what the endpoint reports for the saved confirmation.
            Assert.Equal(1, Convert.ToInt32(lch_Confirmed["ccd_result"]));
            // The serial number goes in as @serialnumber, and the cake id from ccd_cck_id goes in
            // as @CakeId.
            Assert.Contains(TestEnvironment.SqlCallsFrom(lci_Mark), c => c.StartsWith("zzs_cor_CakeDeliveryStatusBySerialNumberSet") && c.Contains("@serialnumber=SN-81") && c.Contains("@CakeId=81"));
        }

        [Fact]
        public void draroLio_005_document_line_changes_are_downloaded_and_confirmed_on_tdl_id()
        {
            int lci_Mark = TestEnvironment.Sql.Calls.Count;
            // The count call needs no values beyond the base request.
            Call("getCakeDocumentLineChangePacketCount", new Hashtable());
            Hashtable lch_Change = new Hashtable { { "changesTimestamp", 1700000000L } };
            lch_Change["number"] = 0;
            ArrayList lcl_Lines = (ArrayList)Call("getCakeDocumentLineChangePacket", lch_Change)["data"];
            // The same table is reused, so the closing -1 call sends the same changes timestamp.
            lch_Change["number"] = -1;
            Call("getCakeDocumentLineChangePacket", lch_Change);

            // An operation type of 1 goes out under tdl_Id, a 0 (deleted) under id.
            Hashtable[] lca_Lines = lcl_Lines.Cast<Hashtable>().ToArray();
            Assert.Equal(new[] { 101, 1 }, new[] { Convert.ToInt32(lca_Lines[0]["tdl_Id"]), Convert.ToInt32(lca_Lines[0]["syncType"]) });
            Assert.Equal(new[] { 102, 0 }, new[] { Convert.ToInt32(lca_Lines[1]["id"]), Convert.ToInt32(lca_Lines[1]["syncType"]) });
            string[] lca_Calls = TestEnvironment.SqlCallsFrom(lci_Mark);
            // Change downloads use the New procedures: count, list, confirm and end, each once and
            // in this order.
            Assert.Equal(new[] { "sp_mob_ChangesCountNew", "sp_mob_CakeDocumentLineChangesList", "sp_mob_ChangesOKNew", "sp_mob_ChangesENDNew" }, lca_Calls.Select(c => c.Split(' ')[0]));
            // Every call except the list names tdl_id as its first object name.
            Assert.All(lca_Calls.Where(c => !c.StartsWith("sp_mob_CakeDocumentLine")), c => Assert.Contains("@objectname0=tdl_id", c));
            // The timestamp sent by the device reaches the list procedure.
            Assert.Contains("@timestamp=1700000000", lca_Calls[1]);
        }
    }
}
