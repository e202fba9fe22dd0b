// Stand-in for the ERP's Microsoft SQL Server database (the server behind the connection string
// "inMobilus.ConnectionString"). It is a small TDS 7.4 server on 127.0.0.1 that
// System.Data.SqlClient connects to without TLS, with MARS through the SMP session layer. It knows
// no stored procedures and holds no ERP data: a procedure call or batch returns no rows, return
// status 0 and its output parameters as sent, unless the data folder holds "<procedure name>.txt"
// with rows or output values for it, or a file of rows for a piece of SQL text (see
// ClS_ProcedureData). Each call is written as one line to Output and kept in Calls.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;

namespace SqlServerStandIn
{
    public sealed class TdsServer : IDisposable
    {
        private readonly string mstr_DataFolder;
        private readonly int mint_RequestedPort;
        private readonly List<string> mlst_Calls = new List<string>();
        private readonly List<TcpClient> mlst_Clients = new List<TcpClient>();
        private TcpListener mcl_Listener;
        private volatile bool mbl_Disposed;

        public TdsServer(string dataFolder, int port = 0)
        {
            mstr_DataFolder = dataFolder;
            mint_RequestedPort = port;
        }

        /// <summary>Where each call line is written as well (Console.Out when run on its own).</summary>
        public TextWriter Output { get; set; }

        public int Port { get; private set; }

        public string ConnectionString
        {
            get { return "Data Source=127.0.0.1," + Port + ";Initial Catalog=inMobilus;User ID=sa;Password=sa;MultipleActiveResultSets=true;Encrypt=false;Connect Timeout=15"; }
        }

        public IReadOnlyList<string> Calls
        {
            get { lock (mlst_Calls) { return mlst_Calls.ToArray(); } }
        }

        public void Start()
        {
            mcl_Listener = new TcpListener(IPAddress.Loopback, mint_RequestedPort);
            mcl_Listener.Start();
            Port = ((IPEndPoint)mcl_Listener.LocalEndpoint).Port;
            new Thread(AcceptLoop) { IsBackground = true, Name = "TdsServer accept" }.Start();
        }

        private void AcceptLoop()
        {
            while (!mbl_Disposed)
            {
                TcpClient lcl_Client;
                try
                {
                    lcl_Client = mcl_Listener.AcceptTcpClient();
                }
                catch (Exception)
                {
                    return;
                }
                lcl_Client.NoDelay = true;
                lock (mlst_Clients) { mlst_Clients.Add(lcl_Client); }
                TdsConnection lcl_Connection = new TdsConnection(this, lcl_Client.GetStream());
                new Thread(() =>
                {
                    lcl_Connection.Run();
                    lcl_Client.Close();
                    lock (mlst_Clients) { mlst_Clients.Remove(lcl_Client); }
                }) { IsBackground = true, Name = "TdsServer connection" }.Start();
            }
        }

        internal void LogCall(string vrpLine)
        {
            lock (mlst_Calls)
            {
                mlst_Calls.Add(vrpLine);
                TextWriter lcw_Output = Output;
                if (lcw_Output != null)
                {
                    lcw_Output.WriteLine(vrpLine);
                    lcw_Output.Flush();
                }
            }
        }

        /// <summary>The rows of the data file named after the procedure, or null when there is none.</summary>
        internal ClS_ProcedureData FindData(string vrpProcedureName)
        {
            if (string.IsNullOrEmpty(mstr_DataFolder) || vrpProcedureName == null || !Directory.Exists(mstr_DataFolder))
                return null;
            string lcs_Name = NormalizeName(vrpProcedureName);
            foreach (string lcs_File in Directory.GetFiles(mstr_DataFolder, "*.txt"))
            {
                if (string.Equals(NormalizeName(Path.GetFileNameWithoutExtension(lcs_File)), lcs_Name, StringComparison.OrdinalIgnoreCase))
                {
                    ClS_ProcedureData lcd_Data = ClS_ProcedureData.Load(lcs_File);
                    if (lcd_Data.Text == null)
                        return lcd_Data;
                }
            }
            return null;
        }

        /// <summary>The rows of the data file whose SQL text the statement contains (the longest such text), or null.</summary>
        internal ClS_ProcedureData FindText(string vrpStatement)
        {
            if (string.IsNullOrEmpty(mstr_DataFolder) || !Directory.Exists(mstr_DataFolder))
                return null;
            string lcs_Statement = ClS_ProcedureData.Fold(vrpStatement);
            return Directory.GetFiles(mstr_DataFolder, "*.txt").Where(f => File.ReadLines(f).FirstOrDefault()?.StartsWith("--") == true)
                .Select(ClS_ProcedureData.Load).Where(d => lcs_Statement.Contains(d.Text))
                .OrderByDescending(d => d.Text.Length).FirstOrDefault();
        }

        /// <summary>"[dbo].[Name]", "dbo.Name" and "Name" all give "Name".</summary>
        internal static string NormalizeName(string vrpName)
        {
            string lcs_Name = vrpName.Replace("[", "").Replace("]", "").Trim();
            if (lcs_Name.StartsWith("dbo.", StringComparison.OrdinalIgnoreCase))
                lcs_Name = lcs_Name.Substring(4);
            return lcs_Name;
        }

        public void Dispose()
        {
            mbl_Disposed = true;
            if (mcl_Listener != null)
                mcl_Listener.Stop();
            lock (mlst_Clients)
            {
                foreach (TcpClient lcl_Client in mlst_Clients)
                    lcl_Client.Close();
                mlst_Clients.Clear();
            }
        }

        /// <summary>SqlServer.exe port [dataFolder]: serves until the process is stopped.</summary>
        public static int Main(string[] args)
        {
            int lci_Port;
            if (args.Length < 1 || !int.TryParse(args[0], out lci_Port))
            {
                Console.Error.WriteLine("usage: mono SqlServer.exe port [dataFolder]");
                return 2;
            }
            TdsServer lcs_Server = new TdsServer(args.Length > 1 ? args[1] : null, lci_Port);
            lcs_Server.Output = Console.Out;
            lcs_Server.Start();
            Console.WriteLine("SQL Server stand-in listening on 127.0.0.1," + lcs_Server.Port);
            Thread.Sleep(Timeout.Infinite);
            return 0;
        }
    }
}
