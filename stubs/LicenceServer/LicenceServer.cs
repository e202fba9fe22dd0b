// Stand-in for the vendor's licence and error-report server (the SOAP processRequest endpoint that
// eltaVio.Utilities.Cl_HttpCommunication posts to: device activation and deactivation, licence refresh,
// company data, error reports). A plain stand-in on 127.0.0.1: it reads each request, records it,
// and always refuses, answering {"data":"","error":1,"errorMsg":...} inside a SOAP envelope.
// It holds no key and decodes nothing. Run: mono LicenceServer.exe PORT
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Security;
using System.Text;
using System.Threading;

namespace LicenceServerStandIn
{
    public class LicenceServer : IDisposable
    {
        public const string cnsRefusal = "Licence server stand-in: request refused.";

        private readonly HttpListener vrcListener = new HttpListener();
        private readonly List<string> vrcCalls = new List<string>();
        private Thread vrcThread;

        public LicenceServer(int vrpPort = 0)
        {
            if (vrpPort == 0)
            {
                TcpListener vrlProbe = new TcpListener(IPAddress.Loopback, 0);
                vrlProbe.Start();
                vrpPort = ((IPEndPoint)vrlProbe.LocalEndpoint).Port;
                vrlProbe.Stop();
            }
            Url = "http://127.0.0.1:" + vrpPort + "/";
            vrcListener.Prefixes.Add(Url);
        }

        public string Url { get; }

        /// <summary>Where each refused request is noted as well (Console.Out when run on its own).</summary>
        public TextWriter Output { get; set; }

        /// <summary>The body of every request received, in order.</summary>
        public IReadOnlyList<string> Calls
        {
            get { lock (vrcCalls) { return vrcCalls.ToArray(); } }
        }

        public void Start()
        {
            vrcListener.Start();
            vrcThread = new Thread(Serve) { IsBackground = true };
            vrcThread.Start();
        }

        private void Serve()
        {
            while (vrcListener.IsListening)
            {
                HttpListenerContext vrlContext;
                try
                {
                    vrlContext = vrcListener.GetContext();
                }
                catch
                {
                    return;
                }
                try
                {
                    using (StreamReader vrlReader = new StreamReader(vrlContext.Request.InputStream, Encoding.UTF8))
                    {
                        string vrlBody = vrlReader.ReadToEnd();
                        lock (vrcCalls)
                        {
                            vrcCalls.Add(vrlBody);
                        }
                        Output?.WriteLine("licence server: request of " + vrlBody.Length + " characters refused");
                    }
                    string vrlJson = "{\"data\":\"\",\"error\":1,\"errorMsg\":\"" + cnsRefusal + "\"}";
                    string vrlAnswer = "<?xml version=\"1.0\" encoding=\"UTF-8\"?>" +
                        "<SOAP-ENV:Envelope xmlns:SOAP-ENV=\"http://schemas.xmlsoap.org/soap/envelope/\"><SOAP-ENV:Body>" +
                        "<processRequestResponse><return>" + SecurityElement.Escape(vrlJson) + "</return></processRequestResponse>" +
                        "</SOAP-ENV:Body></SOAP-ENV:Envelope>";
                    byte[] vrlBytes = Encoding.UTF8.GetBytes(vrlAnswer);
                    vrlContext.Response.ContentType = "text/xml; charset=UTF-8";
                    vrlContext.Response.ContentLength64 = vrlBytes.Length;
                    vrlContext.Response.OutputStream.Write(vrlBytes, 0, vrlBytes.Length);
                    vrlContext.Response.OutputStream.Close();
                }
                catch
                {
                }
            }
        }

        public void Dispose()
        {
            try
            {
                vrcListener.Stop();
                vrcListener.Close();
            }
            catch
            {
            }
        }

        public static void Main(string[] vrpArgs)
        {
            using (LicenceServer vrlServer = new LicenceServer(vrpArgs.Length > 0 ? int.Parse(vrpArgs[0]) : 0))
            {
                vrlServer.Output = Console.Out;
                vrlServer.Start();
                Console.WriteLine("Licence server stand-in listening on " + vrlServer.Url);
                Thread.Sleep(Timeout.Infinite);
            }
        }
    }
}
