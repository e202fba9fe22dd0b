/*
 * Each test calls a public endpoint method of the server object by name through reflection,
 * passing a request table built the way a device builds it. It then decodes the LZMA-packed JSON
 * answer to read data, error and errorMsg. The SQL and licence servers and their call logs are
 * shared by the whole run. So a test notes the log length before a step and inspects only the
 * calls made after it. The upload-lock test instead sends its calls through a WCF host, so they
 * arrive as service operations.
 */
using System;
using System.Collections;
using System.IO;
using System.Linq;
using System.ServiceModel;
using inMobilusServer;
using LicenceServerStandIn;
using Xunit;

namespace Server.Tests
{
    /// <summary>
    /// The jobs behind processRequest's licence check: the endpoint method is called on the server
    /// object with the parsed request table, as processRequest does once its checks pass.
    /// </summary>
    public class ServerEndpointTests
    {
        private readonly inMobilusServer.inMobilus mcl_Server;

        /// <summary>
        /// Reading TestEnvironment.Sql runs that class's static constructor before any server
        /// object is made here. The constructor starts the SQL and licence servers, writes the
        /// config and starts the host program.
        /// </summary>
        public ServerEndpointTests()
        {
            Assert.NotNull(TestEnvironment.Sql);
            mcl_Server = new inMobilusServer.inMobilus();
        }

        /// <summary>
        /// The method is looked up by name on the public type. The string it returns is packed
        /// text, which Decode turns into a table.
        /// </summary>
        private static Hashtable Invoke(inMobilusServer.inMobilus vrpServer, string vrpMethod, Hashtable vrpRequest)
        {
            return TestEnvironment.Decode((string)typeof(inMobilusServer.inMobilus).GetMethod(vrpMethod).Invoke(vrpServer, new object[] { vrpRequest }));
        }

        /// <summary>
        /// Keys in vrpValues overwrite the base request's keys, so a caller can also replace method
        /// or deviceID. The JSON round-trip hands the server the table as the JSON decoder builds
        /// it, not the test's own objects.
        /// </summary>
        private Hashtable Call(string vrpMethod, string vrpDeviceId, Hashtable vrpValues = null)
        {
            Hashtable lch_Request = TestEnvironment.Request(vrpMethod, vrpDeviceId);
            foreach (DictionaryEntry lcl_Value in vrpValues ?? new Hashtable())
            {
                lch_Request[lcl_Value.Key] = lcl_Value.Value;
            }
            // The table goes through JSON as a device's request does.
            return Invoke(mcl_Server, vrpMethod, (Hashtable)JSON.JSON.JsonDecode(JSON.JSON.JsonEncode(lch_Request)));
        }

        [Fact]
        public void Device_check_and_status_know_only_active_devices()
        {
            // The calls in the try block run while this result file answers the check procedure
            // with status 1. After finally deletes it, the DEV-UNKNOWN calls that follow run
            // without it.
            string lcs_File = Path.Combine(TestEnvironment.DataFolder, "sp_mob_CheckDeviceActive.txt");
            File.WriteAllText(lcs_File, "status:int\n1\n");
            try
            {
                Assert.True(mcl_Server.checkDevice("DEV-ACTIVE"));
                Assert.Equal("ok", Call("checkDeviceActive", "DEV-ACTIVE")["data"]);
            }
            finally
            {
                File.Delete(lcs_File);
            }

            Assert.False(mcl_Server.checkDevice("DEV-UNKNOWN"));
            Assert.Equal("no", Call("checkDeviceActive", "DEV-UNKNOWN")["data"]);
        }

        [Fact]
        public void App_version_is_compared_with_the_services_major_and_minor()
        {
            Version lcv_Service = new Version(System.Diagnostics.FileVersionInfo.GetVersionInfo(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "inMobilusHostingService.exe")).FileVersion);

            // Only major and minor are compared. For a service at 1.25, "1.25.9" must pass and
            // "1.26" must be refused with a message.
            Assert.Equal("ok", Call("checkAppVersion", "DEV-1", new Hashtable { { "version", lcv_Service.Major + "." + lcv_Service.Minor + ".9" } })["data"]);
            Assert.StartsWith("Wersje programu", (string)Call("checkAppVersion", "DEV-1", new Hashtable { { "version", lcv_Service.Major + "." + (lcv_Service.Minor + 1) } })["data"]);
        }

        [Fact]
        public void Device_activation_is_refused_by_the_licence_server()
        {
            // The licence server is shared by the run, so only the growth in its calls during this
            // test is checked.
            int lci_Before = TestEnvironment.Licence.Calls.Count;

            Hashtable lch_Answer = Call("activateDevice", "DEV-NEW");

            Assert.Equal(1, Convert.ToInt32(lch_Answer["error"]));
            Assert.Equal("not ok", lch_Answer["data"]);
            Assert.StartsWith(LicenceServer.cnsRefusal, (string)lch_Answer["errorMsg"]);
            Assert.True(TestEnvironment.Licence.Calls.Count > lci_Before);
        }

        [Fact]
        public void Customers_are_counted_and_sent_in_packets()
        {
            Hashtable lch_Count = (Hashtable)Call("getSyncCustomersPacketCount", "DEV-1", new Hashtable { { "exCount", 0 } })["data"];
            Assert.Equal(3, Convert.ToInt32(lch_Count["count"]));
            Assert.Equal(1, Convert.ToInt32(lch_Count["packetCount"]));

            // 0: the first packet only.
            int lci_Mark = TestEnvironment.Sql.Calls.Count;
            ArrayList lcl_Packet = (ArrayList)Call("getCustomersPacket", "DEV-1", new Hashtable { { "number", 0 } })["data"];
            Assert.Equal(new[] { "K-ALFA", "K-BETA" }, lcl_Packet.Cast<Hashtable>().Select(h => (string)h["cu_symbol"]));
            Assert.DoesNotContain(TestEnvironment.SqlCallsFrom(lci_Mark), c => c.StartsWith("sp_mob_ProcedureOK"));

            // n: the previous packet is confirmed before the next is listed.
            lci_Mark = TestEnvironment.Sql.Calls.Count;
            lcl_Packet = (ArrayList)Call("getCustomersPacket", "DEV-1", new Hashtable { { "number", 1 } })["data"];
            Assert.Equal(2, lcl_Packet.Count);
            string[] lca_Calls = TestEnvironment.SqlCallsFrom(lci_Mark);
            // FindIndex gives each call's position within this step's log, so the confirmation
            // must come before the listing.
            Assert.True(Array.FindIndex(lca_Calls, c => c.StartsWith("sp_mob_ProcedureOK")) < Array.FindIndex(lca_Calls, c => c.StartsWith("sp_mob_CustomerList")));

            // -1: the last packet is confirmed and the transfer ended, nothing is listed.
            lci_Mark = TestEnvironment.Sql.Calls.Count;
            Assert.Equal("empty", Call("getCustomersPacket", "DEV-1", new Hashtable { { "number", -1 } })["data"]);
            lca_Calls = TestEnvironment.SqlCallsFrom(lci_Mark);
            Assert.Contains(lca_Calls, c => c.StartsWith("sp_mob_ProcedureEND"));
            Assert.DoesNotContain(lca_Calls, c => c.StartsWith("sp_mob_CustomerList"));
        }

        [Fact]
        public void Stocktaking_lines_are_saved_and_confirmed()
        {
            int lci_Mark = TestEnvironment.Sql.Calls.Count;
            ArrayList lcl_Lines = new ArrayList { new Hashtable { { "stl_Id", 5 }, { "stl_st_id", 7 }, { "stl_Quantity", 2 } } };

            // The answer is expected to echo the saved line by its stl_Id, and the save procedure
            // must be logged with that id as @lineId.
            ArrayList lcl_Saved = (ArrayList)Call("sendStocktakingLinePacket", "DEV-1", new Hashtable { { "data", lcl_Lines } })["data"];

            Assert.Equal(5, Convert.ToInt32(((Hashtable)lcl_Saved[0])["stl_Id"]));
            Assert.Contains(TestEnvironment.SqlCallsFrom(lci_Mark), c => c.StartsWith("sp_mob_StocktakingLineSave") && c.Contains("@lineId=5"));
        }

        /// <summary>
        /// A minimal WCF contract that takes an endpoint name and the request JSON, so the lock
        /// test's calls run inside real service operations.
        /// </summary>
        [ServiceContract]
        public interface I_Gate
        {
            [OperationContract]
            string Call(string vrpMethod, string vrpJson);
        }

        /// <summary>Calls an endpoint method inside a WCF operation, as processRequest does after its checks.</summary>
        [ServiceBehavior(InstanceContextMode = InstanceContextMode.Single)]
        public class Gate : I_Gate
        {
            /// <summary>
            /// Under InstanceContextMode.Single, one Gate, and so this one server object, serves
            /// every call of the lock test.
            /// </summary>
            private readonly inMobilusServer.inMobilus mcl_Server = new inMobilusServer.inMobilus();

            /// <summary>
            /// The returned string is still the server's packed answer, and the caller decodes it.
            /// </summary>
            public string Call(string vrpMethod, string vrpJson)
            {
                return (string)typeof(inMobilusServer.inMobilus).GetMethod(vrpMethod).Invoke(mcl_Server, new object[] { JSON.JSON.JsonDecode(vrpJson) });
            }
        }

        [Fact]
        public void Upload_lock_lets_one_device_send_at_a_time()
        {
            string lcs_Url = "http://127.0.0.1:" + TestEnvironment.FreePort() + "/";
            // WCF accepts a ready-made instance in ServiceHost only for a singleton service, which
            // is why Gate is marked Single.
            ServiceHost lcl_Host = new ServiceHost(new Gate());
            lcl_Host.AddServiceEndpoint(typeof(I_Gate), new BasicHttpBinding(), lcs_Url);
            lcl_Host.Open();
            ChannelFactory<I_Gate> lcl_Factory = new ChannelFactory<I_Gate>(new BasicHttpBinding(), new EndpointAddress(lcs_Url));
            try
            {
                I_Gate lcl_Gate = lcl_Factory.CreateChannel();
                Func<string, string, Hashtable, object> lcf_Call = (method, device, values) =>
                {
                    Hashtable lch_Request = TestEnvironment.Request(method, device);
                    foreach (DictionaryEntry lcl_Value in values ?? new Hashtable()) lch_Request[lcl_Value.Key] = lcl_Value.Value;
                    return TestEnvironment.Decode(lcl_Gate.Call(method, JSON.JSON.JsonEncode(lch_Request)))["data"];
                };

                // DEV-A takes the lock. DEV-B is refused while DEV-A holds it, and DEV-A asking
                // again is still allowed.
                Assert.Equal("allow", lcf_Call("startSendingData", "DEV-A", null));
                Assert.Equal("deny", lcf_Call("startSendingData", "DEV-B", null));
                Assert.Equal("allow", lcf_Call("startSendingData", "DEV-A", null));

                // The upload releases the lock.
                lcf_Call("sendStocktakingLinePacket", "DEV-A", new Hashtable { { "data", new ArrayList() } });
                Assert.Equal("allow", lcf_Call("startSendingData", "DEV-B", null));
            }
            finally
            {
                // Abort, unlike Close, neither waits on open channels nor throws when the object
                // is faulted.
                lcl_Factory.Abort();
                lcl_Host.Abort();
            }
        }
    }
}
