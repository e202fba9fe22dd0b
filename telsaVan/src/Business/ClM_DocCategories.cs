/*
 * Reads and writes document-category settings for the mobile system in SQL Server.
 * GetCategoriesList fills a list of dictionary items from the sp_mob_DictionariesList procedure.
 * GetConfig and SaveConfig share one text format: pipe-separated "code#categoryId" pairs, where
 * each numeric code is tied to one property of Entity.ClE_DocCategories. GetConfig reads that text
 * from a tb_prm_Parametr row, and SaveConfig builds the whole string afresh and hands it to
 * sp_mob_ConfDocumentsCategoriesSave, so the code-to-property mapping in the two methods must be
 * kept in step. Each call opens and disposes its own connection from the passed connection string.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Data;
using eltaVio.Utilities;

namespace telsaVan.Business
{
    class ClM_DocCategories : Utilities.Cl_Common
    {
        /// <summary>
        /// Odczyt listy słowników systemu służących do kategoryzowania dokumentów.
        /// </summary>
        /// <param name="vrpConnectionString">Parametr połączeniowy do bazy danych sql.</param>
        /// <returns>Lista obiektów definiujących element słownika.</returns>
        internal static List<Entity.ClE_DictionaryObject> GetCategoriesList(string vrpConnectionString)
        {
            List<Entity.ClE_DictionaryObject> vlDictionaryObjects = new List<Entity.ClE_DictionaryObject>();
            try
            {
                using (SqlConnection vlConn = new SqlConnection(vrpConnectionString))
                {
                    // The command is created before the connection is opened; Open runs inside the
                    // using block, so the command is disposed even if Open throws.
                    SqlCommand vlCmd = new SqlCommand("sp_mob_DictionariesList")
                    {
                        Connection = vlConn,
                        CommandType = CommandType.StoredProcedure
                    };

                    using (vlCmd)
                    {
                        vlConn.Open();

                        // The only argument sent is the fixed @dictype value 7, typed as SmallInt.
                        SqlParameter vlPrDictype = new SqlParameter("@dictype", SqlDbType.SmallInt)
                        {
                            Direction = ParameterDirection.Input,
                            Value = 7
                        };

                        vlCmd.Parameters.Add(vlPrDictype);

                        using (SqlDataReader vlDr = vlCmd.ExecuteReader())
                        {
                            while (vlDr.Read()) //odczyt zwróconych wierszy
                            {
                                // One object is added per row even when both columns are NULL, in
                                // which case ObjectId and PrimaryName keep whatever defaults the
                                // entity gives them.
                                Entity.ClE_DictionaryObject vlDictionaryObject = new Entity.ClE_DictionaryObject();
                                // Each column is checked against DBNull separately because
                                // Convert.ToInt32 on DBNull.Value throws InvalidCastException.
                                if (vlDr["Id"] != DBNull.Value)
                                {
                                    vlDictionaryObject.ObjectId = Convert.ToInt32(vlDr["Id"]);
                                }
                                if (vlDr["Name"] != DBNull.Value)
                                {
                                    vlDictionaryObject.PrimaryName = Convert.ToString(vlDr["Name"]);
                                }

                                vlDictionaryObjects.Add(vlDictionaryObject);
                            }
                        }
                    }
                }
            }
            catch
            {
                // The bare rethrow keeps the original stack trace, and the using blocks still
                // dispose the reader, command and connection on the way out.
                throw;
            }
            // With no rows the caller gets an empty list, never null.
            return vlDictionaryObjects;
        }

        /// <summary>
        /// Odczyt konfiguracji kategorii dokumentów.
        /// </summary>
        /// <param name="vrpConnectionString">Parametr połączeniowy do bazy danych sql.</param>
        /// <returns>Kategorie dokumentów przypisane pod określone akcje w systemie.</returns>
        internal static Entity.ClE_DocCategories GetConfig(string vrpConnectionString)
        {
            Entity.ClE_DocCategories vlCategories = new Entity.ClE_DocCategories();
            string vlConfigString = string.Empty;

            using (SqlConnection vlConn = new SqlConnection(vrpConnectionString))
            {
                vlConn.Open();

                // ExecuteScalar takes the first column of the first row and ignores any further
                // rows the query may return.
                SqlCommand vlCmd = new SqlCommand(@"SELECT pa_wartosc FROM [dbo].[tb_prm_Parametr] WHERE pa_prid = 28 AND pa_nazwa = 'pa_DocumentsCategories'")
                {
                    Connection = vlConn,
                    CommandType = CommandType.Text
                };

                using (vlCmd)
                {
                    // Convert.ToString turns both a missing row (null) and a NULL column (DBNull)
                    // into an empty string, which splits into a single segment that no case
                    // matches, so every property keeps its default.
                    vlConfigString = Convert.ToString(vlCmd.ExecuteScalar());
                }
            }

            // Example: "16#5|2#7" splits into "16#5" and "2#7", which set Order to 5 and Invoice
            // to 7; properties whose code is absent keep their defaults.
            string[] vlcParams = vlConfigString.Split(new char[] { '|' });
            string[] vlDocConfigVal;

            foreach (string vlcParam in vlcParams)
            {
                // Only index 1 is used, so "16#5#9" still yields 5, but a recognised code with no
                // '#' throws IndexOutOfRangeException and a non-numeric value throws
                // FormatException.
                vlDocConfigVal = vlcParam.Split(new char[] { '#' });

                // Unknown codes fall to default and are ignored; if a code appears twice, the
                // later pair overwrites the earlier one.
                switch (vlDocConfigVal[0])
                {
                    case "2":
                        vlCategories.Invoice = Convert.ToInt32(vlDocConfigVal[1]);
                        break;
                    case "211": //recepty
                        vlCategories.Reicept = Convert.ToInt32(vlDocConfigVal[1]);
                        break;
                    case "212": //recepty na wskazanie lek.
                        vlCategories.NamedReicept = Convert.ToInt32(vlDocConfigVal[1]);
                        break;
                    case "16":
                        vlCategories.Order = Convert.ToInt32(vlDocConfigVal[1]);
                        break;
                    case "51":
                        vlCategories.Offer = Convert.ToInt32(vlDocConfigVal[1]);
                        break;
                    case "11":
                        vlCategories.DeliveryNote = Convert.ToInt32(vlDocConfigVal[1]);
                        break;
                    case "17":
                        vlCategories.KP = Convert.ToInt32(vlDocConfigVal[1]);
                        break;
                    case "18":
                        vlCategories.KW = Convert.ToInt32(vlDocConfigVal[1]);
                        break;
                    case "9":
                        vlCategories.MM = Convert.ToInt32(vlDocConfigVal[1]);
                        break;
                    case "10":
                        vlCategories.PZ = Convert.ToInt32(vlDocConfigVal[1]);
                        break;
                    case "12":
                        vlCategories.PW = Convert.ToInt32(vlDocConfigVal[1]);
                        break;
                    case "13":
                        vlCategories.RW = Convert.ToInt32(vlDocConfigVal[1]);
                        break;
                    case "52":
                        vlCategories.IWc = Convert.ToInt32(vlDocConfigVal[1]);
                        break;
                    default:
                        break;
                }
            }

            return vlCategories;
        }

        /// <summary>
        /// Zapis definicji kategorii dla wybranych akcji systemu.
        /// </summary>
        /// <param name="vrpConnectionString">Parametr połączeniowy do bazy danych sql.</param>
        /// <param name="vrpCategories">Lista definicji kategorii dla akcji systemowych.</param>
        internal static void SaveConfig(string vrpConnectionString, Entity.ClE_DocCategories vrpCategories)
        {
            try
            {
                // The string always lists all thirteen codes, each followed by the current
                // property value, so saving replaces every mapping rather than merging. The order
                // differs from GetConfig's switch, which does not depend on order.
                string vlParamsStr = string.Empty;
                // The first pair has no leading '|', so the result never starts with an empty
                // segment; for example, Order 5 and Invoice 7 give "16#5|2#7|211#…".
                vlParamsStr += "16#" + vrpCategories.Order.ToString();
                vlParamsStr += "|2#" + vrpCategories.Invoice.ToString();
                vlParamsStr += "|211#" + vrpCategories.Reicept.ToString();
                vlParamsStr += "|212#" + vrpCategories.NamedReicept.ToString();
                vlParamsStr += "|51#" + vrpCategories.Offer.ToString();
                vlParamsStr += "|11#" + vrpCategories.DeliveryNote.ToString();
                vlParamsStr += "|17#" + vrpCategories.KP.ToString();
                vlParamsStr += "|18#" + vrpCategories.KW.ToString();
                vlParamsStr += "|9#" + vrpCategories.MM.ToString();
                vlParamsStr += "|10#" + vrpCategories.PZ.ToString();
                vlParamsStr += "|12#" + vrpCategories.PW.ToString();
                vlParamsStr += "|13#" + vrpCategories.RW.ToString();
                vlParamsStr += "|52#" + vrpCategories.IWc.ToString();

                using (SqlConnection vlConn = new SqlConnection(vrpConnectionString))
                {
                    vlConn.Open();

                    SqlCommand vlCmd = new SqlCommand("sp_mob_ConfDocumentsCategoriesSave")
                    {
                        Connection = vlConn,
                        CommandType = CommandType.StoredProcedure
                    };

                    using (vlCmd)
                    {
                        // VarChar is given without an explicit Size, so the length is taken from
                        // the value when the command runs.
                        SqlParameter vlPrDocCategories = new SqlParameter("@docCategories", SqlDbType.VarChar)
                        {
                            Value = vlParamsStr
                        };

                        vlCmd.Parameters.Add(vlPrDocCategories);
                        vlCmd.ExecuteNonQuery();
                    }
                }
            }
            catch
            {
                throw;
            }
        }
    }
}
