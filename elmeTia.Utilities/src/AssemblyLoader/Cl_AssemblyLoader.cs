using System;
using System.Reflection;

namespace elmeTia.Utilities.AssemblyLoader
{
   /// <summary>
   /// Klasa wykorzystywana   dla operacji na appdomenach
   /// </summary>
   public class Cl_AssemblyLoader : MarshalByRefObject
   {
      /// <summary>
      /// Pobranie nowej instancji zlozneta - uzyta przy okazji operacji na appdomenach
      /// </summary>
      /// <param name="vrpAssemblyPath">Sciezka zespolu na majacy byc zaladowanymi</param>
      /// <returns>zespol ladowany ze sciezki</returns>
      public Assembly GetAssembly( string vrpAssemblyPath )
      {
         // LoadFrom loads the assembly into the AppDomain where this object lives. Because the
         // class derives from MarshalByRefObject, a call through a proxy loads it in the remote
         // domain, and the returned Assembly is then marshalled back to the caller.
         return Assembly.LoadFrom( vrpAssemblyPath );
      }
   }
}
