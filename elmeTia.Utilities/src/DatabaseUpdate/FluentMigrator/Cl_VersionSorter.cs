using System;
using System.Collections.Generic;
using System.Linq;
using elmeTia.Utilities.Utilities;

namespace elmeTia.Utilities.DatabaseUpdate.FluentMigrator
{
    /// <summary>
    ///     Klasa odpowiedzialna za sortowanie wersji<para />
    ///     Class responsible for sorting versions
    /// </summary>
    public class Cl_VersionSorter
    {
        #region Internal class
        /// <summary>
        ///     Klasa pomocnicza do przechowywania wersji i umozliwienia jej komparacji<para />
        ///     Class for storing version and giving possibilities for comparing
        /// </summary>
        private class Cl_Version : IComparable<Cl_Version>
        {
            /// <summary>
            /// The version string is stored exactly as given. Parsing happens only when two
            /// versions are compared.
            /// </summary>
            public Cl_Version(string vrpVersion)
            {
                Version = vrpVersion;
            }

            public string Version { get; set; }

            /// <summary>
            ///     Compares version
            /// </summary>
            /// <param name="other"></param>
            /// <returns>
            ///     1 if other is an older version, 0 if both are the same instance, -1 otherwise
            /// </returns>
            public int CompareTo(Cl_Version other)
            {
                // A null other sorts this instance after it, as IComparable expects.
                if (other == null) return 1; //Any version is greater than null
                // Only reference equality gives 0. Two separate instances holding the same string
                // still return 1 or -1, so equal versions have no guaranteed order after sorting.
                if (other == this) return 0; //Same instance

                //Compares versions
                var vrlVersionChecker = new Cl_ProgramVersionChecker();
                // Returns 1 when Cl_ProgramVersionChecker reports that other.Version is older than
                // this Version. The meaning of the false argument is not shown here.
                if (vrlVersionChecker.IsLocalOldVersion(other.Version, Version, false)) return 1; //Other version is older

                // Any case where other is not older, including an equal string, returns -1.
                return -1; //Other version is not older
            }

            /// <summary>
            /// This helper is never called within the shown class.
            /// </summary>
            private int CompareTwoInts(int vrpFirstInt, int vrpSecondInt)
            {
                if (vrpFirstInt > vrpSecondInt)
                    return 1;
                if (vrpFirstInt < vrpSecondInt)
                    return -1;
                //Equals
                return 0;
            }
        }
        #endregion

        /// <summary>
        ///     Metoda sortujaca wersje podane jako parametry<para /> Np. "2.4.3 2.4.4 2.4" =>
        ///     "2.4 2.4.3 2.4.4"
        /// </summary>
        /// <param name="vrpVersions">Wersje nieposortowane</param>
        /// <returns>
        ///     Lista wersji posortowane rosnąco<para />
        /// </returns>
        public IEnumerable<string> SortVersions(params string[] vrpVersions)
        {
            // A null array from a direct null argument throws in ToList.
            return SortVersions(vrpVersions.ToList());
        }

        /// <summary>
        ///     Metoda sortujaca wersje w liscie<para />
        ///     Np. "2.4.3 2.4.4 2.4" => "2.4 2.4.3 2.4.4"
        /// </summary>
        /// <param name="vrpVersions">Wersje nieposortowane</param>
        /// <returns>
        ///     Lista wersji<para />
        ///     posortowane rosnąco
        /// </returns>
        public IEnumerable<string> SortVersions(IEnumerable<string> vrpVersions)
        {
            //Converts data to versions classes
            var vrlVersions = ConvertToVersions(vrpVersions).ToList();

            //Sorts versions
            vrlVersions.Sort();

            //Returns sorted versions converted to strings
            return vrlVersions.Select(v => v.Version).ToList();
        }

        /// <summary>
        /// The conversion is deferred and is forced by the ToList call in SortVersions.
        /// </summary>
        private IEnumerable<Cl_Version> ConvertToVersions(IEnumerable<string> vrpVersions)
        {
            return vrpVersions.Select(version => new Cl_Version(version));
        }
    }
}
