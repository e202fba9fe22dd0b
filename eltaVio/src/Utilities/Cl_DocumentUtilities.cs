/*
 * Reads the document-category mapping stored in one row of the parameter table and copies it into
 * a ClE_DocCategories object. The stored value is a '|'-separated list of code#number pairs. Each
 * pair's code picks a property, and its number becomes that property's value. The caller's
 * connection must already be open.
 */
using eltaVio.Entity;
using System;
using System.Data.SqlClient;

namespace eltaVio.Utilities
{
    class Cl_DocumentUtilities
    {
        internal static ClE_DocCategories GetDocumentCategories(SqlConnection vrpConnection)
        {
            ClE_DocCategories returnValue = new ClE_DocCategories();
            string vrlParameterValue = string.Empty;

            // ExecuteScalar returns the first column of the first row. Convert.ToString turns both
            // a missing row (null) and DBNull into an empty string.
            using (SqlCommand vrlCommand = new SqlCommand("SELECT pa_wartosc FROM [dbo].[tb_prm_Parametr] WHERE pa_prid = 28 AND pa_nazwa = 'pa_DocumentsCategories'"))
            {
                vrlCommand.Connection = vrpConnection;
                vrlCommand.CommandType = System.Data.CommandType.Text;
                vrlParameterValue = Convert.ToString(vrlCommand.ExecuteScalar());
            }

            // For example, '2#5|16#7' gives the pairs '2#5' and '16#7', so Invoice becomes 5 and
            // Order becomes 7. An empty stored value yields one empty pair, which matches no case.
            string[] vrlValues = vrlParameterValue.Split('|');

            foreach (string vrlValue in vrlValues)
            {
                // A listed code with no '#' part fails with IndexOutOfRangeException on
                // vrlTemp[1]. A number that isn't an integer makes Convert.ToInt32 throw.
                string[] vrlTemp = vrlValue.Split('#');

                // Codes not listed here are ignored. A repeated code overwrites its earlier value,
                // so the last pair wins. Properties with no pair keep the defaults of a new
                // ClE_DocCategories.
                switch (vrlTemp[0])
                {
                    case "2":
                        {
                            returnValue.Invoice = Convert.ToInt32(vrlTemp[1]);
                            break;
                        }
                    case "211":
                        {
                            returnValue.Reicept = Convert.ToInt32(vrlTemp[1]);
                            break;
                        }
                    case "212":
                        {
                            returnValue.NamedReicept = Convert.ToInt32(vrlTemp[1]);
                            break;
                        }
                    case "16":
                        {
                            returnValue.Order = Convert.ToInt32(vrlTemp[1]);
                            break;
                        }
                    case "51":
                        {
                            returnValue.Offer = Convert.ToInt32(vrlTemp[1]);
                            break;
                        }
                    case "11":
                        {
                            returnValue.DeliveryNote = Convert.ToInt32(vrlTemp[1]);
                            break;
                        }
                    case "17":
                        {
                            returnValue.KP = Convert.ToInt32(vrlTemp[1]);
                            break;
                        }
                    case "18":
                        {
                            returnValue.KW = Convert.ToInt32(vrlTemp[1]);
                            break;
                        }
                    case "9":
                        {
                            returnValue.MM = Convert.ToInt32(vrlTemp[1]);
                            break;
                        }
                    case "10":
                        {
                            returnValue.PZ = Convert.ToInt32(vrlTemp[1]);
                            break;
                        }
                    case "12":
                        {
                            returnValue.PW = Convert.ToInt32(vrlTemp[1]);
                            break;
                        }
                    case "13":
                        {
                            returnValue.RW = Convert.ToInt32(vrlTemp[1]);
                            break;
                        }
                    case "52":
                        {
                            returnValue.IWc = Convert.ToInt32(vrlTemp[1]);
                            break;
                        }
                }
            }

            return returnValue;
        }
    }
}
