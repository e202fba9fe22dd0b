/*
 * Reads the company VAT number from the database of a given system, choosing the query by system
 * type and normalising the result.
 */
using elmeTia.Utilities.MultiSystem.Utilities;
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Linq;

namespace elmeTia.Utilities.License
{
    public class Cl_VatNumberManager
    {
        /// <summary>
        /// Built once in the constructor. Subiekt and Navireo share one query, Nexo has its own,
        /// and any other type has no entry.
        /// </summary>
        private Dictionary<E_SystemType, string> vrcCommandDictionary;
        private const string cnsSubiektNavireoCommand = "select adr_NIP from adr__Ewid where adr_TypAdresu = 8";
        private const string cnsNexoCommand = "SELECT NIP FROM ModelDanychContainer.Podmioty where __MdmDiscriminator__ = 'PodmiotMojaFirma'";
        private readonly E_SystemType vrcSystemType;

        public Cl_VatNumberManager(E_SystemType vrpSystemType)
        {
            vrcSystemType = vrpSystemType;
            CreateCommandDictionary();
        }

        /// <summary>
        /// Runs the query on the caller's connection, which must already be open, and takes the
        /// first column of the first row. No row or a NULL value gives an empty string; otherwise
        /// dashes and spaces are removed, so "123-45 67" becomes "1234567".
        /// </summary>
        public virtual string GetVatNumber(SqlConnection vrpConnection)
        {
            string vrlVatNumber = String.Empty;

            SqlCommand vrlCommand = vrpConnection.CreateCommand();
            vrlCommand.CommandType = System.Data.CommandType.Text;
            vrlCommand.CommandText = GetCommandText();

            vrlVatNumber = Convert.ToString(vrlCommand.ExecuteScalar());
            if (!string.IsNullOrEmpty(vrlVatNumber))
            {
                vrlVatNumber = vrlVatNumber.Replace("-", "").Replace(" ", "").Trim();
            }
            else
            {
                vrlVatNumber = string.Empty;
            }

            return vrlVatNumber;
        }

        /// <summary>
        /// A system type without an entry throws ArgumentException before any query is sent.
        /// </summary>
        private string GetCommandText()
        {
            if (vrcCommandDictionary.Any(x => x.Key == vrcSystemType))
            {
                return vrcCommandDictionary.Single(x => x.Key == vrcSystemType).Value;
            }

            throw new ArgumentException("Nieobsługiwany typ podmiotu.");
        }

        private void CreateCommandDictionary()
        {
            vrcCommandDictionary = new Dictionary<E_SystemType, string>();

            vrcCommandDictionary.Add(E_SystemType.Navireo, cnsSubiektNavireoCommand);
            vrcCommandDictionary.Add(E_SystemType.Subiekt, cnsSubiektNavireoCommand);
            vrcCommandDictionary.Add(E_SystemType.Nexo, cnsNexoCommand);
        }
    }
}
