using System;
using System.Collections;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.ServiceModel;
using eltaVio.Utilities;
using inMobilusServer;
using LicenceServerStandIn;
using SqlServerStandIn;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Server.Tests
{
    /// <summary>
    /// One environment for the whole run, as the server has process-wide state: the SQL Server and
    /// licence-server stand-ins on 127.0.0.1, and inMobilusHostingService.exe.config written beside
    /// the assemblies from the shipped App.config, with this run's ports and RC4 key.
    /// </summary>
    internal static class TestEnvironment
    {
        public const string cnsRC4Key = "tests-own-rc4-key";
        public static readonly string BaseDirectory = AppDomain.CurrentDomain.BaseDirectory;
        public static readonly string DataFolder = Path.Combine(Path.GetTempPath(), "inMobilus.Server.Tests." + Guid.NewGuid().ToString("N"));
        public static readonly string ServiceUrl = "http://127.0.0.1:" + FreePort() + "/";
        public static readonly TdsServer Sql;
        public static readonly LicenceServer Licence;

        static TestEnvironment()
        {
            Directory.CreateDirectory(DataFolder);
            EventHandler lcf_Clean = (s, e) => { try { Directory.Delete(DataFolder, true); } catch (IOException) { } };
            AppDomain.CurrentDomain.ProcessExit += lcf_Clean;
            AppDomain.CurrentDomain.DomainUnload += lcf_Clean;
            foreach (string lcs_File in Directory.GetFiles(Path.Combine(BaseDirectory, "Data")))
            {
                File.Copy(lcs_File, Path.Combine(DataFolder, Path.GetFileName(lcs_File)));
            }
            Sql = new TdsServer(DataFolder);
            Sql.Start();
            Licence = new LicenceServer();
            Licence.Start();

            string lcs_Config = File.ReadAllText(Path.Combine(BaseDirectory, "shipped.exe.config"))
                .Replace("127.0.0.1,14330", "127.0.0.1," + Sql.Port)
                .Replace("http://127.0.0.1:18080/", Licence.Url)
                .Replace("http://127.0.0.1:8733/", ServiceUrl)
                .Replace("key=\"RC4Key\" value=\"\"", "key=\"RC4Key\" value=\"" + cnsRC4Key + "\"");
            File.WriteAllText(Path.Combine(BaseDirectory, "inMobilusHostingService.exe.config"), lcs_Config);

            string lcs_Scripts = Path.Combine(BaseDirectory, "Scripts", "Custom");
            Directory.CreateDirectory(lcs_Scripts);
            File.WriteAllText(Path.Combine(lcs_Scripts, "custom.sql"), "UPDATE tb_mob_test SET te_value = 1");

            // The program's start opens the shared connection of the libraries (Cl_Connection) here,
            // as for the endpoint methods called in this domain.
            new inMobilusHostingService.HostingService().Dispose();
        }

        public static int FreePort()
        {
            TcpListener lcl_Probe = new TcpListener(IPAddress.Loopback, 0);
            lcl_Probe.Start();
            int lci_Port = ((IPEndPoint)lcl_Probe.LocalEndpoint).Port;
            lcl_Probe.Stop();
            return lci_Port;
        }

        /// <summary>The calls the SQL stand-in received from the index on.</summary>
        public static string[] SqlCallsFrom(int vrpIndex)
        {
            return Sql.Calls.Skip(vrpIndex).ToArray();
        }

        /// <summary>A device request table, as a device sends it.</summary>
        public static Hashtable Request(string vrpMethod, string vrpDeviceId, string vrpLicenceKey = "")
        {
            return new Hashtable
            {
                { "method", vrpMethod },
                { "deviceID", vrpDeviceId },
                { "licenseKey", vrpLicenceKey },
                { "timestamp", (long)(DateTime.UtcNow - new DateTime(1970, 1, 1)).TotalSeconds }
            };
        }

        /// <summary>Encodes a request as a device does: hex of RC4 over the LZMA text of the JSON.</summary>
        public static string Encode(Hashtable vrpRequest)
        {
            string lcs_Packed = CompressionLib.LZMA.Compress(JSON.JSON.JsonEncode(vrpRequest));
            return RC4.bin2hex(RC4.Encrypt(cnsRC4Key, lcs_Packed, false));
        }

        /// <summary>Decodes a server answer: LZMA text to the JSON table {data, error, errorMsg}.</summary>
        public static Hashtable Decode(string vrpAnswer)
        {
            return (Hashtable)JSON.JSON.JsonDecode(CompressionLib.LZMA.Decompress(vrpAnswer));
        }

        /// <summary>Sends one encoded request over SOAP to the server's WCF endpoint.</summary>
        public static Hashtable Send(Hashtable vrpRequest)
        {
            return (Hashtable)JSON.JSON.JsonDecode(Answer(vrpRequest));
        }

        /// <summary>Sends as Send does and gives the answer's JSON text.</summary>
        public static string Answer(Hashtable vrpRequest)
        {
            ChannelFactory<I_inMobilus> lcl_Factory = new ChannelFactory<I_inMobilus>(new BasicHttpBinding(), new EndpointAddress(ServiceUrl));
            try
            {
                return CompressionLib.LZMA.Decompress(lcl_Factory.CreateChannel().processRequest(Encode(vrpRequest)));
            }
            finally
            {
                lcl_Factory.Abort();
            }
        }
    }
}
