/*
 * Caches the string from Cl_Config.GetConnectionString in a static field, loading it on the first
 * read and again whenever the cached value is null or empty.
 */
using System;
using System.Data.SqlClient;


namespace inMobilusServer.Utilities.ConnectionString
{
   public class ConnectionStringProvider
   {
      private static string vrcConnectionString;

      public static string ConnectionString
      {
         get
         {
            if (String.IsNullOrEmpty(vrcConnectionString))
            {
               vrcConnectionString = Cl_Config.GetConnectionString();
            }

            return vrcConnectionString;
         }
      }
   }
}
