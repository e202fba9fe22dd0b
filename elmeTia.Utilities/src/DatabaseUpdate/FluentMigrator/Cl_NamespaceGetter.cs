using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using elmeTia.Utilities.Log.AppFrameLogger;

namespace elmeTia.Utilities.DatabaseUpdate.FluentMigrator
{
    /// <summary>
    ///     Klasa dostarczajaca namespace'y z podanego namespace'a najbliższego<para/>
    ///     Delivers namespaces to defined namespace
    /// </summary>
    public class Cl_NamespaceGetter
    {
        /// <summary>
        ///     Metoda zwracajaca z bierzącego assembly wszystkie typy zdefiniowane w namespace'ach o szczegółowości wyższej do i równej podanej<para/>
        ///     Returns all namespaces from current assembly with specific detail above and equal defined one
        /// </summary>
        /// <param name="vrpFromNamespace">
        ///     Namespace, od którego ma nastąpić odczyt. Np. "MyNamespace.SubNamespace.VeryNamespace"<para/>
        ///     Namespace from which reading should occur e.g. "MyNamespace.SubNamespace.VeryNamespace"
        /// </param>
        /// <returns></returns>
        public IEnumerable<string> GetNamespaces(string vrpFromNamespace)
        {
            // The filter uses StartsWith on the raw string, so "A.B" also matches namespaces such
            // as "A.BC". The result keeps one entry per class, so the same namespace can appear
            // many times.
            try
            {
                //Gets data
                return typeof(Cl_NamespaceGetter).Assembly.GetTypes()
                                                          .Where(vrlAssembly => vrlAssembly.IsClass && vrlAssembly.Namespace != null &&
                                                                                vrlAssembly.Namespace.StartsWith(vrpFromNamespace))
                                                          .Select(vrlAssembly => vrlAssembly.Namespace).ToList();
            }
            catch (ReflectionTypeLoadException vrlException)
            {
                //Runs more detailed exceptions

                //Prepares exception log header
                StringBuilder vrlExceptionLog = new StringBuilder();

                //Iterates through all inner exceptions
                foreach (Exception vrlSingleLoaderException in vrlException.LoaderExceptions)
                {
                    //Inserts exception message
                    vrlExceptionLog.AppendLine(vrlSingleLoaderException.Message);

                    //Checks if file not found exception occurred
                    var vrlFileNotFoundException = vrlSingleLoaderException as FileNotFoundException;
                    
                    //Prints fusion log if it exists
                    if (vrlFileNotFoundException != null && !String.IsNullOrEmpty(vrlFileNotFoundException.FusionLog))
                    {
                        //Inserts fusion log to exception
                        vrlExceptionLog.AppendLine("Fusion Log:");
                        // FusionLog is present only when assembly binding logging is turned on.
                        // Otherwise only the message is written for that loader exception.
                        vrlExceptionLog.AppendLine(vrlFileNotFoundException.FusionLog);
                    }

                    //Adds empty line
                    vrlExceptionLog.AppendLine();
                }

                //Writes new exception
                Cl_AppFrameLogger.Logger.Error(vrlExceptionLog.ToString());

                //Rethrows
                throw;
            }
        }
    }
}
