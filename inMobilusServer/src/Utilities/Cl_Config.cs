/*
 * Reads and rewrites the hosting service's configuration file. GetConnectionString returns the
 * database connection string. When its connect timeout is not 60, the string is rebuilt by
 * GenerateNewConnectionString and written back by SaveConnectionString. When the timeout already
 * is 60, a plain section is encrypted in place where CanProtect allows. GetAppConfig copies the
 * appSettings values into static members of inMobilus and likewise encrypts a plain section after
 * reading it. CompatibilityLevelGet queries the database, so inMobilus.ConnectionString must
 * already be set.
 */
using System;
using System.Configuration;
using System.Data.SqlClient;
using System.Security.Cryptography;
using System.Text;

using System.Data;
using System.Resources;
using System.Threading;

namespace inMobilusServer.Utilities
{
   static class Cl_Config
   {
      public static int timestampLife = 1000;
      public const string cnsEncryptKey = "ENCRYPT_KEY_PLACEHOLDER";

      /// <summary>
      /// DPAPI protection of the configuration sections exists only on Windows. Under Mono,
      /// ProtectSection and Save empty the file, and a Save of a section that was only read drops it,
      /// so there the sections stay plain and are not saved back after a read.
      /// </summary>
      internal static bool CanProtect => Type.GetType("Mono.Runtime") == null;


      /// <summary>
      /// Returns the entry named inMobilus.ConnectionString, normalizing or encrypting the stored
      /// copy as a side effect; exceptions are rethrown to the caller.
      /// </summary>
      internal static string GetConnectionString()
      {
         try
         {
            // OpenExeConfiguration takes the executable path and opens the .config file beside it,
            // which is the same file SaveConnectionString opens by its full name.
            Configuration vrlWcfServicesConfig = ConfigurationManager.OpenExeConfiguration(System.IO.Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "inMobilusHostingService.exe"));
            ConnectionStringsSection vrpConnStrSect = (ConnectionStringsSection)vrlWcfServicesConfig.GetSection("connectionStrings");
            string vrlConnectionString = string.Empty;


            if (vrpConnStrSect.SectionInformation.IsProtected)
            {
               // This decrypts only the in-memory section; the file stays encrypted because this
               // configuration object is not saved on this branch.
               vrpConnStrSect.SectionInformation.UnprotectSection();
               // Convert.ToString yields the entry's connection string. A missing entry gives an
               // empty string, which parses with the default timeout of 15 and so takes the
               // rebuild path.
               vrlConnectionString = Convert.ToString(vrpConnStrSect.ConnectionStrings["inMobilus.ConnectionString"]);
               SqlConnectionStringBuilder vrlDBConnString = new SqlConnectionStringBuilder(vrlConnectionString);

               // Timeout 60 marks a string already produced by GenerateNewConnectionString, so the
               // rewrite happens once. A stored string with the default timeout of 15 is rebuilt
               // and saved, and on the next start it reads 60 and is kept.
               if (vrlDBConnString.ConnectTimeout != 60)
               {
                  vrlConnectionString = GenerateNewConnectionString(vrlDBConnString);
                  // The rebuilt string is returned directly rather than reread from the file
                  // SaveConnectionString has just written.
                  SaveConnectionString(vrlConnectionString);
               }
            }
            else
            {
               vrlConnectionString = Convert.ToString(vrpConnStrSect.ConnectionStrings["inMobilus.ConnectionString"]);
               SqlConnectionStringBuilder vrlDBConnString = new SqlConnectionStringBuilder(vrlConnectionString);

               if (vrlDBConnString.ConnectTimeout != 60)
               {
                  // SaveConnectionString writes the rebuilt string and encrypts the section
                  // itself, so this configuration object is not saved over it.
                  vrlConnectionString = GenerateNewConnectionString(vrlDBConnString);
                  SaveConnectionString(vrlConnectionString);
               }
               else if (CanProtect)
               {
                  // A plain string that is already normalized only needs encrypting. This is done
                  // with the DPAPI provider and saved through the same object that read it.
                  vrpConnStrSect.SectionInformation.ProtectSection("DataProtectionConfigurationProvider");
                  vrlWcfServicesConfig.Save();
               }
            }

            return vrlConnectionString;
         }
         catch (Exception Ex)
         {
            throw Ex;
         }
      }

      /// <summary>
      /// Builds the string by hand from the parsed parts, so only the server, database and
      /// credentials survive and every other keyword of the input is replaced. Example: Data
      /// Source=srv;Initial Catalog=db;Integrated Security=True gives Data Source=srv;Initial
      /// Catalog=db;Integrated Security=sspi;MultipleActiveResultSets=true;Timeout=60;Application
      /// Name=inMobilus;
      /// </summary>
      internal static string GenerateNewConnectionString(SqlConnectionStringBuilder vrpConnStrBuilder)
      {
         StringBuilder vrpConnStrTextBuilder = new StringBuilder();

         try
         {
            vrpConnStrTextBuilder.Append(@"Data Source=");
            vrpConnStrTextBuilder.Append(vrpConnStrBuilder.DataSource);
            vrpConnStrTextBuilder.Append(";Initial Catalog=");
            vrpConnStrTextBuilder.Append(vrpConnStrBuilder.InitialCatalog);

            if (vrpConnStrBuilder.IntegratedSecurity)
            {
               vrpConnStrTextBuilder.Append(";Integrated Security=sspi");
            }
            else
            {
               // Without integrated security, the user name and password are copied from the
               // builder as they are.
               vrpConnStrTextBuilder.Append(";Integrated Security=false");
               vrpConnStrTextBuilder.Append(";UID=");
               vrpConnStrTextBuilder.Append(vrpConnStrBuilder.UserID);
               vrpConnStrTextBuilder.Append(";PWD=");
               vrpConnStrTextBuilder.Append(vrpConnStrBuilder.Password);
            }

            vrpConnStrTextBuilder.Append(";MultipleActiveResultSets=true;");

            // Timeout is a synonym of Connect Timeout, so a builder parsing this string reports a
            // ConnectTimeout of 60, which is the value GetConnectionString checks.
            vrpConnStrTextBuilder.Append(@"Timeout=60;");
            vrpConnStrTextBuilder.Append("Application Name=inMobilus;");

            return vrpConnStrTextBuilder.ToString();
         }
         catch
         {
            throw;
         }
      }

      /// <summary>
      /// Replaces the inMobilus.ConnectionString entry in the service's .config file with the given
      /// string, registered for the System.Data.SqlClient provider, and saves the file.
      /// </summary>
      internal static void SaveConnectionString(string vrpConnectionString)
      {
         try
         {
            Configuration vrlWcfServicesConfig = ConfigurationManager.OpenMappedExeConfiguration(new ExeConfigurationFileMap { ExeConfigFilename = System.IO.Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "inMobilusHostingService.exe.config") }, ConfigurationUserLevel.None);
            ConnectionStringsSection vrpConnStrSect = (ConnectionStringsSection)vrlWcfServicesConfig.GetSection("connectionStrings");

            if (vrpConnStrSect.SectionInformation.IsProtected)
            {
               vrpConnStrSect.SectionInformation.UnprotectSection();
               vrpConnStrSect.ConnectionStrings.Remove("inMobilus.ConnectionString");

               ConnectionStringSettings vrpConnSettings = new ConnectionStringSettings("inMobilus.ConnectionString", vrpConnectionString);
               vrpConnSettings.ProviderName = "System.Data.SqlClient";

               vrpConnStrSect.ConnectionStrings.Add(vrpConnSettings);
               // A section that was protected is protected again before saving, whether or not
               // CanProtect is true.
               vrpConnStrSect.SectionInformation.ProtectSection("DataProtectionConfigurationProvider");
               vrlWcfServicesConfig.Save();
            }
            else
            {
               vrpConnStrSect.ConnectionStrings.Remove("inMobilus.ConnectionString");

               ConnectionStringSettings vrpConnSettings = new ConnectionStringSettings("inMobilus.ConnectionString", vrpConnectionString);
               vrpConnSettings.ProviderName = "System.Data.SqlClient";

               vrpConnStrSect.ConnectionStrings.Add(vrpConnSettings);
               // A plain section is encrypted on save only where CanProtect allows; otherwise it
               // is written back in plain text.
               if (CanProtect)
               {
                  vrpConnStrSect.SectionInformation.ProtectSection("DataProtectionConfigurationProvider");
               }
               vrlWcfServicesConfig.Save();
            }
         }
         catch
         {
            throw;
         }
      }

      /// <summary>
      /// Loads appSettings into static members of inMobilus. LicenseKey, PacketSize, SferaUser,
      /// SferaPass, PhotoSize and System must be present, since a missing one fails on .Value and
      /// the error is rethrown. RC4Key may be missing and is then set to null, and Accuracy falls
      /// back to 3.
      /// </summary>
      internal static void GetAppConfig()
      {
         try
         {
            Configuration vrlWcfServicesConfig = ConfigurationManager.OpenExeConfiguration(System.IO.Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "inMobilusHostingService.exe"));
            AppSettingsSection vrlAppSettings = (AppSettingsSection)vrlWcfServicesConfig.GetSection("appSettings");

            // Both branches read the same keys; they differ only in whether the section is
            // encrypted and saved afterwards.
            if (vrlAppSettings.SectionInformation.IsProtected)
            {
               //unprotect
               vrlAppSettings.SectionInformation.UnprotectSection();
               inMobilus.LicenseKey = Convert.ToString(vrlAppSettings.Settings["LicenseKey"].Value);
               inMobilus.RC4Key = Convert.ToString(vrlAppSettings.Settings["RC4Key"]?.Value);
               inMobilus.PacketSize = Convert.ToInt32(vrlAppSettings.Settings["PacketSize"].Value);
               inMobilus.SferaUser = Convert.ToString(vrlAppSettings.Settings["SferaUser"].Value);
               inMobilus.SferaPass = Convert.ToString(vrlAppSettings.Settings["SferaPass"].Value);
               inMobilus.PhotoSize = Convert.ToInt32(vrlAppSettings.Settings["PhotoSize"].Value);
               inMobilus.ERPSystem = Convert.ToString(vrlAppSettings.Settings["System"].Value);

               if (vrlAppSettings.Settings["Accuracy"] != null)
               {
                  // Convert.ToByte throws for values outside 0 to 255 or for non-numeric text,
                  // which aborts the whole load.
                  inMobilus.Accuracy = Convert.ToByte(vrlAppSettings.Settings["Accuracy"].Value);
               }
               else
               {
                  inMobilus.Accuracy = 3;
               }
            }
            else
            {
               inMobilus.SferaUser = Convert.ToString(vrlAppSettings.Settings["SferaUser"].Value);
               inMobilus.SferaPass = Convert.ToString(vrlAppSettings.Settings["SferaPass"].Value);
               inMobilus.PhotoSize = Convert.ToInt32(vrlAppSettings.Settings["PhotoSize"].Value);
               inMobilus.LicenseKey = Convert.ToString(vrlAppSettings.Settings["LicenseKey"].Value);
               inMobilus.RC4Key = Convert.ToString(vrlAppSettings.Settings["RC4Key"]?.Value);
               inMobilus.PacketSize = Convert.ToInt32(vrlAppSettings.Settings["PacketSize"].Value);
               inMobilus.ERPSystem = Convert.ToString(vrlAppSettings.Settings["System"].Value);

               if (vrlAppSettings.Settings["Accuracy"] != null)
               {
                  inMobilus.Accuracy = Convert.ToByte(vrlAppSettings.Settings["Accuracy"].Value);
               }
               else
               {
                  inMobilus.Accuracy = 3;
               }

               // Once the section is encrypted and saved here, later starts take the protected
               // branch above and do not save again.
               if (CanProtect)
               {
                  vrlAppSettings.SectionInformation.ProtectSection("DataProtectionConfigurationProvider");
                  vrlWcfServicesConfig.Save();
               }
            }
         }
         catch (Exception Ex)
         {
            throw Ex;
         }
      }

      /// <summary>
      /// Stores in inMobilus.CompatibilityLevel the compatibility level of the database the
      /// connection string points at, found through db_name() in sys.databases.
      /// </summary>
      internal static void CompatibilityLevelGet()
      {
         using (SqlConnection sqlcSqlConnection = new SqlConnection(inMobilusServer.inMobilus.ConnectionString))
         {
            sqlcSqlConnection.Open();

            using (SqlCommand sqlcSqlCommand = new SqlCommand("select compatibility_level from sys.databases where name = db_name()"))
            {
               sqlcSqlCommand.CommandType = CommandType.Text;
               sqlcSqlCommand.Connection = sqlcSqlConnection;

               inMobilus.CompatibilityLevel = Convert.ToInt32(sqlcSqlCommand.ExecuteScalar());
            }
         }
      }      
      
   }
}
