/*
 * Drops database objects by running encrypted SQL scripts found under the application's Scripts
 * folder, and overwrites the stored configuration. Each Remove method passes one object kind to
 * ExecuteScripts. ExecuteScripts builds a file name from that kind, opens its own connection,
 * decrypts every matching file with Triple DES and runs the text as one command.
 * InvalidateExeConfig does not touch the database and hands one fixed configuration object to
 * three ClM_Config save calls. The class has no fields, so each method can be called on its own.
 */
using System;
using System.Text;
using telsaVan.Entity;
using System.Data.SqlClient;
using System.IO;
using System.Data;
using System.Security.Cryptography;

namespace telsaVan.Business
{
    class ClM_Uninstall
    {
        /// <summary>
        /// Remove triggers to inMobilus
        /// </summary>
        internal static void RemoveTriggers()
        {
            // The object kind becomes part of the script file name, so this runs files named
            // inMobilusDropTriggersS.sql.
            ExecuteScripts("Triggers");
        }

        /// <summary>
        /// Remove inMobilus procedures
        /// </summary>
        internal static void RemoveProcedures()
        {
            ExecuteScripts("Procedures");
        }

        /// <summary>
        /// Remove inMobilus settings
        /// </summary>
        internal static void RemoveSettings()
        {
            ExecuteScripts("Settings");
        }

        /// <summary>
        /// Remove inMobilus data
        /// </summary>
        internal static void RemoveData()
        {
            ExecuteScripts("Data");
        }

        /// <summary>
        /// Remove inMobilus tables
        /// </summary>
        internal static void RemoveTables()
        {
            ExecuteScripts("Tables");
        }

        internal static void InvalidateExeConfig()
        {
            // Every field gets a fixed value, and the connection string, license key, port, system
            // and both credential fields are blank; the same object goes to all three save calls
            // below.
            ClE_Config eConfig = new ClE_Config()
            {
                Accuracy = "3",
                Address = "a",
                ConnectionString = "",
                LicenseKey = "",
                PhotoSize = "-1",
                Port = "",
                SferaPassword = "",
                SferaUser = "",
                System = ""
            };
            ClM_Config.SaveApplicationConfig(eConfig);
            ClM_Config.SaveConnectionString(eConfig);
            ClM_Config.SaveServiceConfig(eConfig);
        }

        internal static void ExecuteScripts(string vrpObjectName)
        {
            using (SqlConnection sqlConn = new SqlConnection(Utilities.Cl_Common.GetConnectionString()))
            {
                try
                {
                    sqlConn.Open();
                    // The search covers the Scripts folder and all its subfolders; for "Tables"
                    // the pattern is inMobilusDropTablesS.sql. Directory.GetFiles gives no order,
                    // and if nothing matches the loop runs nothing after the connection has been
                    // opened.
                    string[] scripts = Directory.GetFiles(AppDomain.CurrentDomain.BaseDirectory + @"\Scripts\",
                        "inMobilusDrop" + vrpObjectName + "S.sql", SearchOption.AllDirectories);
                    using (SqlCommand sqlCom = new SqlCommand())
                    {
                        sqlCom.CommandType = CommandType.Text;
                        sqlCom.Connection = sqlConn;
                        // With KeySize 192, TripleDES needs exactly 24 key bytes and an 8-byte IV;
                        // ASCII gives one byte per character.
                        byte[] Key192Bit = Encoding.ASCII.GetBytes("SCRIPTKEY_PLACEHOLDER_24");
                        byte[] IV = Encoding.ASCII.GetBytes("IV_PLHDR");
                        using (TripleDESCryptoServiceProvider des = new TripleDESCryptoServiceProvider())
                        {
                            des.KeySize = 192;
                            des.Key = Key192Bit;
                            des.IV = IV;
                            foreach (string script in scripts)
                            {
                                // A new decryptor is made for each file so each one is decrypted
                                // from the start, and the streams are disposed before the next
                                // file is opened.
                                using (FileStream fsInput = new FileStream(script, FileMode.Open, FileAccess.Read))
                                using (CryptoStream cryptostreamDecr = new CryptoStream(fsInput,
                                    des.CreateDecryptor(des.Key, des.IV), CryptoStreamMode.Read))
                                {
                                    // The decrypted bytes are read as code page 1250 text, and the
                                    // whole file is sent as a single command.
                                    using (StreamReader sr = new StreamReader(cryptostreamDecr, Encoding.GetEncoding(1250)))
                                    {
                                        string sqlCommand = sr.ReadToEnd();
                                        sqlCom.CommandText = sqlCommand;
                                        sqlCom.ExecuteNonQuery();
                                    }
                                }
                            }
                        }
                    }

                }
                catch
                {
                    throw;
                }
                finally
                {
                    // The finally block closes the connection even when a script fails; a failure
                    // stops the loop, so later files are not run.
                    sqlConn.Close();
                    sqlConn.Dispose();
                }
            }
        }
    }
}
