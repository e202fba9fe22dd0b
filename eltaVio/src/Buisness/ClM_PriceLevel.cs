/*
 * Builds the list of price levels offered to a device. GetPriceLevel reads price level names and
 * currency symbols from a stored procedure into a ClE_PriceLevel, and ConvertToJSON turns such an
 * object into a JSON array of entries keyed tl_id, tl_name and tl_cursymbol. The array always
 * starts with sixteen fixed entries with negative ids and one fixed entry with id 0, all in PLN.
 * These are followed by ids 1 to 10, taken from the object's PriceName and PriceCurSymbol
 * properties. The connection comes from the caller already open and is left open.
 */
using MobileBase.Buisness;
using System;
using System.Collections;
using System.Data;
using System.Data.SqlClient;
using JSON;
using eltaVio.Entity;

namespace eltaVio.Buisness
{
    /// <summary>
    /// Holds only static methods, so nothing is kept between calls.
    /// </summary>
    class ClM_PriceLevel : ClM_Object
    {
        /// <summary>
        /// Nazwy poziomów cen w towarach
        /// </summary>
        /// <param name="vrpConnection">Połączenie do bazy</param>
        /// <param name="vrpDeviceId">Unikalny identyfikator urządzenia</param>
        /// <returns>Poziomy cen w systemie galvavo</returns>
        internal static ClE_PriceLevel GetPriceLevel(SqlConnection vrpConnection, String vrpDeviceId)
        {
            // The command is disposed by the using below, but the connection is not.
            SqlCommand oSqlCommand = new SqlCommand("sp_mob_PriceLevelsList");
            oSqlCommand.CommandType = CommandType.StoredProcedure;
            oSqlCommand.Connection = vrpConnection;

            using (SqlCommand cmd = oSqlCommand)
            {
                // This starts as an empty object, so a result with no rows still returns a
                // non-null ClE_PriceLevel with every name and symbol at its default.
                ClE_PriceLevel oPriceLevel = new ClE_PriceLevel();
                // This holds the object for the row being read; it is declared outside the loop
                // but replaced on every row.
                ClE_PriceLevel oPriceLevelInner = null;

                // The device id is the procedure's only input, and nothing in this method filters
                // rows by it.
                SqlParameter cParamPriceLevels = new SqlParameter("@device_id", SqlDbType.VarChar);
                cParamPriceLevels.Direction = System.Data.ParameterDirection.Input;
                cParamPriceLevels.Value = vrpDeviceId;
                cmd.Parameters.Add(cParamPriceLevels);

                try
                {
                    using (var dr = cmd.ExecuteReader())
                    {
                        // Each row is mapped into a new object that then replaces oPriceLevel, so
                        // only the last row read is returned. With rows A then B, the result holds
                        // B's values and nothing from A, even where B had DBNull.
                        while (dr.Read())
                        {
                            oPriceLevelInner = new ClE_PriceLevel();

                            // The columns twp_NazwaCeny1..10 fill PriceName1..10 in matching
                            // number order, and a DBNull column leaves that name at its default.
                            if (dr["twp_NazwaCeny1"] != System.DBNull.Value)
                            {
                                oPriceLevelInner.PriceName1 = Convert.ToString(dr["twp_NazwaCeny1"]);
                            }

                            if (dr["twp_NazwaCeny2"] != System.DBNull.Value)
                            {
                                oPriceLevelInner.PriceName2 = Convert.ToString(dr["twp_NazwaCeny2"]);
                            }

                            if (dr["twp_NazwaCeny3"] != System.DBNull.Value)
                            {
                                oPriceLevelInner.PriceName3 = Convert.ToString(dr["twp_NazwaCeny3"]);
                            }

                            if (dr["twp_NazwaCeny4"] != System.DBNull.Value)
                            {
                                oPriceLevelInner.PriceName4 = Convert.ToString(dr["twp_NazwaCeny4"]);
                            }

                            if (dr["twp_NazwaCeny5"] != System.DBNull.Value)
                            {
                                oPriceLevelInner.PriceName5 = Convert.ToString(dr["twp_NazwaCeny5"]);
                            }

                            if (dr["twp_NazwaCeny6"] != System.DBNull.Value)
                            {
                                oPriceLevelInner.PriceName6 = Convert.ToString(dr["twp_NazwaCeny6"]);
                            }

                            if (dr["twp_NazwaCeny7"] != System.DBNull.Value)
                            {
                                oPriceLevelInner.PriceName7 = Convert.ToString(dr["twp_NazwaCeny7"]);
                            }

                            if (dr["twp_NazwaCeny8"] != System.DBNull.Value)
                            {
                                oPriceLevelInner.PriceName8 = Convert.ToString(dr["twp_NazwaCeny8"]);
                            }

                            if (dr["twp_NazwaCeny9"] != System.DBNull.Value)
                            {
                                oPriceLevelInner.PriceName9 = Convert.ToString(dr["twp_NazwaCeny9"]);
                            }

                            // All twenty twp_ columns must be present in the result set, because
                            // reading a missing column name throws IndexOutOfRangeException and
                            // ends the whole call.
                            if (dr["twp_NazwaCeny10"] != System.DBNull.Value)
                            {
                                oPriceLevelInner.PriceName10 = Convert.ToString(dr["twp_NazwaCeny10"]);
                            }

                            // The columns twp_WalutaCeny1..10 fill PriceCurSymbol1..10 the same
                            // way, so name N and symbol N describe the same level N.
                            if (dr["twp_WalutaCeny1"] != System.DBNull.Value)
                            {
                                oPriceLevelInner.PriceCurSymbol1 = Convert.ToString(dr["twp_WalutaCeny1"]);
                            }

                            if (dr["twp_WalutaCeny2"] != System.DBNull.Value)
                            {
                                oPriceLevelInner.PriceCurSymbol2 = Convert.ToString(dr["twp_WalutaCeny2"]);
                            }

                            if (dr["twp_WalutaCeny3"] != System.DBNull.Value)
                            {
                                oPriceLevelInner.PriceCurSymbol3 = Convert.ToString(dr["twp_WalutaCeny3"]);
                            }

                            if (dr["twp_WalutaCeny4"] != System.DBNull.Value)
                            {
                                oPriceLevelInner.PriceCurSymbol4 = Convert.ToString(dr["twp_WalutaCeny4"]);
                            }

                            if (dr["twp_WalutaCeny5"] != System.DBNull.Value)
                            {
                                oPriceLevelInner.PriceCurSymbol5 = Convert.ToString(dr["twp_WalutaCeny5"]);
                            }

                            if (dr["twp_WalutaCeny6"] != System.DBNull.Value)
                            {
                                oPriceLevelInner.PriceCurSymbol6 = Convert.ToString(dr["twp_WalutaCeny6"]);
                            }

                            if (dr["twp_WalutaCeny7"] != System.DBNull.Value)
                            {
                                oPriceLevelInner.PriceCurSymbol7 = Convert.ToString(dr["twp_WalutaCeny7"]);
                            }

                            if (dr["twp_WalutaCeny8"] != System.DBNull.Value)
                            {
                                oPriceLevelInner.PriceCurSymbol8 = Convert.ToString(dr["twp_WalutaCeny8"]);
                            }

                            if (dr["twp_WalutaCeny9"] != System.DBNull.Value)
                            {
                                oPriceLevelInner.PriceCurSymbol9 = Convert.ToString(dr["twp_WalutaCeny9"]);
                            }

                            if (dr["twp_WalutaCeny10"] != System.DBNull.Value)
                            {
                                oPriceLevelInner.PriceCurSymbol10 = Convert.ToString(dr["twp_WalutaCeny10"]);
                            }

                            oPriceLevel = oPriceLevelInner;
                        }
                        dr.Close();
                    }

                    // This returns either the untouched initial object or the last row's object,
                    // and never null.
                    return oPriceLevel;
                }
                catch
                {
                    throw;
                }
            }
        }
        /// <summary>
        /// Konwersja parametrów z systemu galvavo do JSON
        /// </summary>
        /// <param name="vrpObject">Poziomu cen</param>
        /// <returns>Koneroswane poziomy cen</returns>
        internal static String ConvertToJSON(ClE_PriceLevel vrpObject)
        {
            // The list is built in a fixed order and encoded at the end. The client receives the
            // entries in exactly this order: -1 down to -16, then 0, then 1 to 10, which makes 27
            // entries in all.
            ArrayList oList = new ArrayList();

            try
            {
                //SPECJALNE
                Hashtable oHashCenaZOstatniejDostawy = new Hashtable();
                // Negative ids mark entries that are not read from vrpObject. Each one has a fixed
                // Polish label and the currency PLN, whatever currency symbols the object holds.
                oHashCenaZOstatniejDostawy.Add("tl_id", -1);
                oHashCenaZOstatniejDostawy.Add("tl_name", "Cena z ostatniej dostawy");
                oHashCenaZOstatniejDostawy.Add("tl_cursymbol", "PLN");
                oList.Add(oHashCenaZOstatniejDostawy);

                Hashtable oHashSredniaWazonaCena = new Hashtable();
                oHashSredniaWazonaCena.Add("tl_id", -2);
                oHashSredniaWazonaCena.Add("tl_name", "Średnia ważona cena z istniejących dostaw");
                oHashSredniaWazonaCena.Add("tl_cursymbol", "PLN");
                oList.Add(oHashSredniaWazonaCena);

                Hashtable oHashArytmetycznaCena = new Hashtable();
                oHashArytmetycznaCena.Add("tl_id", -3);
                oHashArytmetycznaCena.Add("tl_name", "Średnia arytmetyczna cena z istniejących dostaw");
                oHashArytmetycznaCena.Add("tl_cursymbol", "PLN");
                oList.Add(oHashArytmetycznaCena);

                Hashtable oHashCenaOstatniejDostawy = new Hashtable();
                oHashCenaOstatniejDostawy.Add("tl_id", -4);
                oHashCenaOstatniejDostawy.Add("tl_name", "Cena z najstarszej istniejącej dostawy");
                oHashCenaOstatniejDostawy.Add("tl_cursymbol", "PLN");
                oList.Add(oHashCenaOstatniejDostawy);

                Hashtable oHashCenaNajnowszejDostawy = new Hashtable();
                oHashCenaNajnowszejDostawy.Add("tl_id", -5);
                oHashCenaNajnowszejDostawy.Add("tl_name", "Cena z najmłodszej istniejącej dostawy");
                oHashCenaNajnowszejDostawy.Add("tl_cursymbol", "PLN");
                oList.Add(oHashCenaNajnowszejDostawy);

                Hashtable oHashCenaMin = new Hashtable();
                oHashCenaMin.Add("tl_id", -6);
                oHashCenaMin.Add("tl_name", "Minimalna cena z istniejących dostaw");
                oHashCenaMin.Add("tl_cursymbol", "PLN");
                oList.Add(oHashCenaMin);

                Hashtable oHashCenaMax = new Hashtable();
                oHashCenaMax.Add("tl_id", -7);
                oHashCenaMax.Add("tl_name", "Maksymalna cena z istniejących dostaw");
                oHashCenaMax.Add("tl_cursymbol", "PLN");
                oList.Add(oHashCenaMax);


                // The ids keep counting down by one with no gaps across the whole fixed block, so
                // -8 and -9 here follow -7 above.
                Hashtable oHashCenaMinDostawy = new Hashtable();
                oHashCenaMinDostawy.Add("tl_id", -8);
                oHashCenaMinDostawy.Add("tl_name", "Minimalna cena dostawy");
                oHashCenaMinDostawy.Add("tl_cursymbol", "PLN");
                oList.Add(oHashCenaMinDostawy);

                Hashtable oHashCenaMaxDostawy = new Hashtable();
                oHashCenaMaxDostawy.Add("tl_id", -9);
                oHashCenaMaxDostawy.Add("tl_name", "Maksymalna cena dostawy");
                oHashCenaMaxDostawy.Add("tl_cursymbol", "PLN");
                oList.Add(oHashCenaMaxDostawy);

                // The entries from -10 to -16 follow the same pattern, and their labels are
                // literal text in this method rather than database values.
                Hashtable oHashUCS = new Hashtable();
                oHashUCS.Add("tl_id", -10);
                oHashUCS.Add("tl_name", "Ostatnia cena sprzedaży");
                oHashUCS.Add("tl_cursymbol", "PLN");
                oList.Add(oHashUCS);

                Hashtable oHashUCSK = new Hashtable();
                oHashUCSK.Add("tl_id", -11);
                oHashUCSK.Add("tl_name", "Ostatnia cena sprzedaży kontrahenta");
                oHashUCSK.Add("tl_cursymbol", "PLN");
                oList.Add(oHashUCSK);

                Hashtable oHashUCZ = new Hashtable();
                oHashUCZ.Add("tl_id", -12);
                oHashUCZ.Add("tl_name", "Ostatnia cena zakupu");
                oHashUCZ.Add("tl_cursymbol", "PLN");
                oList.Add(oHashUCZ);

                Hashtable oHashUCZK = new Hashtable();
                oHashUCZK.Add("tl_id", -13);
                oHashUCZK.Add("tl_name", "Ostatnia cena zakupu kontrahenta");
                oHashUCZK.Add("tl_cursymbol", "PLN");
                oList.Add(oHashUCZK);

                Hashtable oHashUCP = new Hashtable();
                oHashUCP.Add("tl_id", -14);
                oHashUCP.Add("tl_name", "Ostatnia cena przychodu");
                oHashUCP.Add("tl_cursymbol", "PLN");
                oList.Add(oHashUCP);

                Hashtable oHashUCRS = new Hashtable();
                oHashUCRS.Add("tl_id", -15);
                oHashUCRS.Add("tl_name", "Ostatnia cena sprzedaży kontrahenta z rabatem");
                oHashUCRS.Add("tl_cursymbol", "PLN");
                oList.Add(oHashUCRS);

                Hashtable oHashCOD = new Hashtable();
                oHashCOD.Add("tl_id", -16);
                oHashCOD.Add("tl_name", "Cena z ostatniej dostawy dla kontrahenta");
                oHashCOD.Add("tl_cursymbol", "PLN");
                oList.Add(oHashCOD);

                // Id 0 is also fixed. It sits between the negative block and the numbered levels.
                Hashtable oHashKartotekowa = new Hashtable();
                oHashKartotekowa.Add("tl_id", 0);
                oHashKartotekowa.Add("tl_name", "Kartotekowa");
                oHashKartotekowa.Add("tl_cursymbol", "PLN");
                oList.Add(oHashKartotekowa);

                // Ids 1..10 map directly onto PriceName1..10 and PriceCurSymbol1..10. This is the
                // first time vrpObject is read, so a null argument throws NullReferenceException
                // here, after all the fixed entries have been built. Hashtable accepts null
                // values, so a level whose name or symbol was DBNull in GetPriceLevel is still
                // emitted with that property's default.
                Hashtable oHashPrice1 = new Hashtable();
                oHashPrice1.Add("tl_id", 1);
                oHashPrice1.Add("tl_name", vrpObject.PriceName1);
                oHashPrice1.Add("tl_cursymbol", vrpObject.PriceCurSymbol1);
                oList.Add(oHashPrice1);

                Hashtable oHashPrice2 = new Hashtable();
                oHashPrice2.Add("tl_id", 2);
                oHashPrice2.Add("tl_name", vrpObject.PriceName2);
                oHashPrice2.Add("tl_cursymbol", vrpObject.PriceCurSymbol2);
                oList.Add(oHashPrice2);

                Hashtable oHashPrice3 = new Hashtable();
                oHashPrice3.Add("tl_id", 3);
                oHashPrice3.Add("tl_name", vrpObject.PriceName3);
                oHashPrice3.Add("tl_cursymbol", vrpObject.PriceCurSymbol3);
                oList.Add(oHashPrice3);

                Hashtable oHashPrice4 = new Hashtable();
                oHashPrice4.Add("tl_id", 4);
                oHashPrice4.Add("tl_name", vrpObject.PriceName4);
                oHashPrice4.Add("tl_cursymbol", vrpObject.PriceCurSymbol4);
                oList.Add(oHashPrice4);

                Hashtable oHashPrice5 = new Hashtable();
                oHashPrice5.Add("tl_id", 5);
                oHashPrice5.Add("tl_name", vrpObject.PriceName5);
                oHashPrice5.Add("tl_cursymbol", vrpObject.PriceCurSymbol5);
                oList.Add(oHashPrice5);

                Hashtable oHashPrice6 = new Hashtable();
                oHashPrice6.Add("tl_id", 6);
                oHashPrice6.Add("tl_name", vrpObject.PriceName6);
                oHashPrice6.Add("tl_cursymbol", vrpObject.PriceCurSymbol6);
                oList.Add(oHashPrice6);

                Hashtable oHashPrice7 = new Hashtable();
                oHashPrice7.Add("tl_id", 7);
                oHashPrice7.Add("tl_name", vrpObject.PriceName7);
                oHashPrice7.Add("tl_cursymbol", vrpObject.PriceCurSymbol7);
                oList.Add(oHashPrice7);

                Hashtable oHashPrice8 = new Hashtable();
                oHashPrice8.Add("tl_id", 8);
                oHashPrice8.Add("tl_name", vrpObject.PriceName8);
                oHashPrice8.Add("tl_cursymbol", vrpObject.PriceCurSymbol8);
                oList.Add(oHashPrice8);

                Hashtable oHashPrice9 = new Hashtable();
                oHashPrice9.Add("tl_id", 9);
                oHashPrice9.Add("tl_name", vrpObject.PriceName9);
                oHashPrice9.Add("tl_cursymbol", vrpObject.PriceCurSymbol9);
                oList.Add(oHashPrice9);

                // The tenth level is the last entry, and no id above 10 is produced.
                Hashtable oHashPrice10 = new Hashtable();
                oHashPrice10.Add("tl_id", 10);
                oHashPrice10.Add("tl_name", vrpObject.PriceName10);
                oHashPrice10.Add("tl_cursymbol", vrpObject.PriceCurSymbol10);
                oList.Add(oHashPrice10);

                // Each Hashtable becomes one JSON object in the encoded array, and the catch
                // passes any encoder error to the caller unchanged.
                return JSON.JSON.JsonEncode(oList);
            }
            catch
            {
                throw;
            }
        }
    }
}
