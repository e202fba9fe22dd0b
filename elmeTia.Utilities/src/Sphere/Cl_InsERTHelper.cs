/*
 * Splits a SQL connection string into server, database, login and password, encrypts the password
 * through Dodatki.Szyfruj, and writes those values with the operator name and password onto a GT
 * instance. Callers build it with the connection string and operator pair, call InitProperties,
 * then InitGT. Before InitProperties runs, the parsed properties are still null and Authentication
 * holds its default value.
 */
using System;
using System.Data.SqlClient;
using System.Text.RegularExpressions;
using InsERT;

namespace elmeTia.Utilities.Sphere
{
    internal class Cl_InsERTHelper
    {
        private readonly string vrcConnectionString = string.Empty;
        private readonly string vrcOperator = string.Empty;
        private readonly string vrcOperatorPassword = string.Empty;

        public Cl_InsERTHelper(string vrpConnectionString, string vrpOperator, string vrpOperatorPassword)
        {
            vrcConnectionString = vrpConnectionString;
            vrcOperator = vrpOperator;
            vrcOperatorPassword = vrpOperatorPassword;
        }

        public void InitProperties()
        {
            // The SqlConnection is never opened. It only parses the string so that DataSource
            // yields the server, and its constructor throws on a malformed string.
            using (var vrlConnection = new SqlConnection(vrcConnectionString))
            {
                Server = vrlConnection.DataSource;
                Database = string.Empty;
                DbUser = string.Empty;
                DbUserPassword = string.Empty;
                DbUserPasswordEncrypted = string.Empty;

                // Each pattern keeps its last match. Catalog and user id need a following
                // semicolon, so such a key at the very end with no trailing ';' stays empty, while
                // password also accepts end of string. Example: "Data Source=srv;Initial
                // Catalog=db1;User ID=u1;Password=p1" gives Server srv, Database db1, DbUser u1,
                // DbUserPassword p1.
                foreach (Match vrlMatch in Regex.Matches(vrcConnectionString, "initial catalog=(?<baza>.*?);",
                    RegexOptions.IgnoreCase))
                {
                    Database = vrlMatch.Groups["baza"].Value;
                }
                foreach (Match vrlMatch in Regex.Matches(vrcConnectionString, "user id=(?<login>.*?);",
                    RegexOptions.IgnoreCase))
                {
                    DbUser = vrlMatch.Groups["login"].Value;
                }
                foreach (Match vrlMatch in Regex.Matches(vrcConnectionString, "password=(?<haslo>.*?)(;|$)",
                    RegexOptions.IgnoreCase))
                {
                    DbUserPassword = vrlMatch.Groups["haslo"].Value;
                }

                // Lower-casing makes case irrelevant, but the spacing must match exactly. Any
                // other string, including "Persist Security Info = True", selects Windows
                // authentication.
                if (vrcConnectionString.ToLower().Contains("persist security info=true"))
                {
                    Authentication = AutentykacjaEnum.gtaAutentykacjaMieszana;
                }
                else
                {
                    Authentication = AutentykacjaEnum.gtaAutentykacjaWindows;
                }

                Dodatki vrlDodatki = null;

                // The Dodatki instance is handed to Cl_ComObjectManager.ReleaseObject even when
                // construction or Szyfruj throws.
                try
                {
                    vrlDodatki = new Dodatki();
                    DbUserPasswordEncrypted = vrlDodatki.Szyfruj(DbUserPassword);
                }
                finally
                {
                    Cl_ComObjectManager.ReleaseObject(vrlDodatki);
                }
            }
        }

        /// <summary>
        /// GT receives the encrypted database password, while the operator password goes over
        /// unchanged.
        /// </summary>
        public void InitGT(GT vrcGT)
        {
            vrcGT.Baza = Database;
            vrcGT.Serwer = Server;
            vrcGT.Uzytkownik = DbUser;
            vrcGT.UzytkownikHaslo = DbUserPasswordEncrypted;
            vrcGT.Operator = Operator;
            vrcGT.OperatorHaslo = OperatorPassword;
            vrcGT.Autentykacja = Authentication;
        }

        public string DbUser { get; private set; }

        public string DbUserPassword { get; private set; }

        public string DbUserPasswordEncrypted { get; private set; }

        public string Operator
        {
            get { return vrcOperator; }
        }

        public string OperatorPassword
        {
            get { return vrcOperatorPassword; }
        }

        public string ConnectionString
        {
            get { return vrcConnectionString; }
        }

        public string Database { get; private set; }

        public string Server { get; private set; }

        public AutentykacjaEnum Authentication
        {
            get; private set;
        }
    }
}
