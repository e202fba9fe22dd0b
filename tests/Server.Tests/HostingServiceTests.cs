using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.IO.Pipes;
using System.Linq;
using System.Reflection;
using System.ServiceModel;
using dalnoTiaServer.Utilities;
using inMobilus.Common.Common;
using inMobilus.Common.Parameter;
using inMobilusHostingService;
using LicenceServerStandIn;
using Xunit;
using Xunit.Abstractions;
using Xunit.Sdk;

namespace Server.Tests
{
    /// <summary>The hosting service as mono-service runs it: ServiceBase's OnStart and OnStop.</summary>
    public class TestService : HostingService
    {
        /// <summary>
        /// OnStart and OnStop are protected, so these wrappers expose them to the fixture; the
        /// empty array means no start arguments.
        /// </summary>
        public void Start() { OnStart(new string[0]); }
        public void Stop() { OnStop(); }

        /// <summary>A document-status parameter and LogDiagnostic, as the service's domain holds them.</summary>
        public object[] Parameters()
        {
            // The object is reached through a cross-domain proxy, so this runs in the service's
            // domain and reads the parameters that start loaded there.
            inMobilusParameters lcp_Parameters = inMobilusCommon.InMobilusParameters;
            // The int? value boxes as a plain int, so a stored 4 compares equal to the 4 in the
            // start test's expected array.
            return new object[] { lcp_Parameters.GetParameterValue<int?>(x => x.DocumentStatusOnSalesDocument), lcp_Parameters.GetParameterValue<bool>(x => x.LogDiagnostic) };
        }
    }

    /// <summary>
    /// Starts the service once, in its own application domain whose configuration file is
    /// inMobilusHostingService.exe.config, as mono-service does.
    /// </summary>
    public sealed class ServiceFixture : IDisposable
    {
        /// <summary>
        /// Field initializers run before the constructor body, so this count is taken before Start.
        /// Touching TestEnvironment here also runs its static constructor, which writes the
        /// configuration file before CreateDomain needs it.
        /// </summary>
        public readonly int SqlCallsBeforeStart = TestEnvironment.Sql.Calls.Count;
        public readonly TestService Service;
        /// <summary>
        /// Set by the first Stop, so a stop from the test and the later Dispose do not both call
        /// OnStop.
        /// </summary>
        private bool mbl_Stopped;

        public ServiceFixture()
        {
            // ApplicationBase lets the new domain load the test assemblies, and ConfigurationFile
            // makes its configuration reads use the generated file.
            AppDomainSetup lcl_Setup = new AppDomainSetup
            {
                ApplicationBase = TestEnvironment.BaseDirectory,
                ConfigurationFile = Path.Combine(TestEnvironment.BaseDirectory, "inMobilusHostingService.exe.config")
            };
            AppDomain lcl_Domain = AppDomain.CreateDomain("inMobilusService", null, lcl_Setup);
            // ServiceBase derives from MarshalByRefObject, so this is a proxy and every call on
            // Service executes in the new domain.
            Service = (TestService)lcl_Domain.CreateInstanceAndUnwrap(typeof(TestService).Assembly.FullName, typeof(TestService).FullName);
            Service.Start();
        }

        /// <summary>
        /// Idempotent, so the stop test and Dispose can both call it.
        /// </summary>
        public void Stop()
        {
            if (!mbl_Stopped)
            {
                mbl_Stopped = true;
                Service.Stop();
            }
        }

        public void Dispose()
        {
            Stop();
        }
    }

    /// <summary>Runs the stop test after the others.</summary>
    public class StopLastOrderer : ITestCaseOrderer
    {
        public IEnumerable<TTestCase> OrderTestCases<TTestCase>(IEnumerable<TTestCase> vrpTestCases) where TTestCase : ITestCase
        {
            // OrderBy sorts false before true, so names starting with "Stop" go last. The sort is
            // stable, so the other tests keep their incoming order.
            return vrpTestCases.OrderBy(t => t.TestMethod.Method.Name.StartsWith("Stop", StringComparison.Ordinal));
        }
    }

    /// <summary>
    /// The orderer is found by its type and assembly name as strings, so renaming either silently
    /// drops the ordering.
    /// </summary>
    [TestCaseOrderer("Server.Tests.StopLastOrderer", "Server.Tests")]
    public class HostingServiceTests : IClassFixture<ServiceFixture>
    {
        private readonly ServiceFixture mcl_Fixture;

        public HostingServiceTests(ServiceFixture vrpFixture)
        {
            mcl_Fixture = vrpFixture;
        }

        /// <summary>
        /// Connect waits up to 5000 ms and throws if no server end is listening. Out-only mode is
        /// used when no reply is read.
        /// </summary>
        private static string Pipe(string vrpPipe, string vrpMessage, bool vrpAnswer)
        {
            using (NamedPipeClientStream lcl_Pipe = new NamedPipeClientStream(".", vrpPipe, vrpAnswer ? PipeDirection.InOut : PipeDirection.Out))
            {
                lcl_Pipe.Connect(5000);
                StringStreamHelper lcl_Helper = new StringStreamHelper(lcl_Pipe);
                lcl_Helper.WriteString(vrpMessage);
                return vrpAnswer ? lcl_Helper.ReadString() : null;
            }
        }

        private static Hashtable Maintenance(string vrpJson)
        {
            string lcs_Answer = Pipe("inMobilusMaintenancePipe", vrpJson, true);
            // A plain "ok" reply becomes null, and any other reply is decoded as a JSON table. A
            // successful setParams therefore returns null.
            return lcs_Answer == "ok" ? null : (Hashtable)JSON.JSON.JsonDecode(lcs_Answer);
        }

        [Fact]
        public void Start_runs_the_custom_scripts_and_reads_the_parameters_from_the_database()
        {
            string[] lca_Calls = TestEnvironment.SqlCallsFrom(mcl_Fixture.SqlCallsBeforeStart);
            Assert.Contains("UPDATE tb_mob_test SET te_value = 1", lca_Calls);
            Assert.Contains(lca_Calls, c => c.StartsWith("select pa_nazwa, pa_wartosc from tb_prm_Parametr where pa_prid = @prid @prid=28"));
            // Data/tb_prm_Parametr.txt holds the rows.
            Assert.Equal(new object[] { 4, true }, mcl_Fixture.Service.Parameters());
        }

        [Fact]
        public void Device_request_is_decoded_and_refused_for_a_licence_key_the_server_does_not_hold()
        {
            Hashtable lch_Answer = TestEnvironment.Send(TestEnvironment.Request("getSyncCustomersPacketCount", "DEV-1", "ANY-KEY"));

            Assert.Equal(1, Convert.ToInt32(lch_Answer["error"]));
            Assert.Equal("Błędny klucz licencji.", lch_Answer["errorMsg"]);
        }

        [Fact]
        public void Maintenance_pipe_reads_and_sets_the_params_and_devices_get_the_maintenance_answer()
        {
            Assert.Equal(0, Convert.ToInt32(Maintenance("{\"method\":\"getParams\"}")["maintenance"]));

            Assert.Null(Maintenance("{\"method\":\"setParams\",\"sending\":0,\"maintenance\":1}"));
            // The fixture is shared, so maintenance must be switched off again even when an
            // assertion fails. Otherwise later device requests would get the maintenance answer.
            try
            {
                Hashtable lch_Params = Maintenance("{\"method\":\"getParams\"}");
                Assert.Equal(1, Convert.ToInt32(lch_Params["maintenance"]));
                Assert.Equal(0, Convert.ToInt32(lch_Params["sending"]));
                // The message's line break goes out escaped, as JSON text allows.
                string lcs_Answer = TestEnvironment.Answer(TestEnvironment.Request("getSyncCustomersPacketCount", "DEV-1"));
                Assert.DoesNotContain("\n", lcs_Answer);
                Assert.StartsWith("Serwer inMobilus jest w trakcie konserwacji.\n", (string)((Hashtable)JSON.JSON.JsonDecode(lcs_Answer))["errorMsg"]);
            }
            finally
            {
                Maintenance("{\"method\":\"setParams\",\"sending\":0,\"maintenance\":0}");
            }
            // Confirms the reset took effect before other tests run.
            Assert.Equal(0, Convert.ToInt32(Maintenance("{\"method\":\"getParams\"}")["maintenance"]));
        }

        [Fact]
        public void Update_command_on_the_update_pipe_is_handled_and_the_pipe_listens_again()
        {
            Pipe("inMobilusUpdatePipe", "update", false);

            // The service checked for updates, dropped the connection and waits for the next command
            // (the panel's update button, then "kill" at stop); a dead pipe fails the connect.
            Pipe("inMobilusUpdatePipe", "update", false);
        }

        [Fact]
        public void Nightly_licence_refresh_asks_the_licence_server_and_is_refused()
        {
            int lci_Before = TestEnvironment.Licence.Calls.Count;
            // The method is private static and found by name, so a rename returns null and the
            // Invoke fails.
            MethodInfo lcm_Refresh = typeof(HostingService).GetMethod("UpdateLicences", BindingFlags.Static | BindingFlags.NonPublic);

            TargetInvocationException lcx_Error = Assert.Throws<TargetInvocationException>(() => lcm_Refresh.Invoke(null, null));

            Assert.Equal(LicenceServer.cnsRefusal, lcx_Error.InnerException.Message);
            Assert.True(TestEnvironment.Licence.Calls.Count > lci_Before);
        }

        [Fact]
        public void Stop_closes_the_device_endpoint()
        {
            // Going through the fixture marks it stopped, so Dispose does not stop the service a
            // second time.
            mcl_Fixture.Stop();

            // ThrowsAny also accepts derived types such as EndpointNotFoundException.
            Assert.ThrowsAny<CommunicationException>(() => TestEnvironment.Send(TestEnvironment.Request("getSyncCustomersPacketCount", "DEV-1")));
        }
    }
}
