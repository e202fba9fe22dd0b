/*
 * Reads cash register rows from sp_mob_CashRegistersList into ClE_CashRegister objects and encodes
 * such a list as a JSON array for a device. CashRegisterList works on an open connection supplied
 * by the caller and disposes only its own command and reader. ConvertToJSON makes no database call
 * and can take any such list, such as the one CashRegisterList returns.
 */
using System.Collections;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Data;
using System;
using eltaVio.Entity;
using MobileBase.Buisness;

namespace eltaVio.Buisness
{
    class ClM_CashRegister : ClM_Object
    {
        /// <summary>
        /// Maps each row to a ClE_CashRegister and skips DBNull columns. ks_glowna and
        /// ks_wielowalutowa become true only when their value converts to exactly 1, so 0, 2 or -1
        /// all give false. The parameters keep the default Input direction.
        /// </summary>
        internal static List<eltaVio.Entity.ClE_CashRegister> CashRegisterList(SqlConnection vrpConnection, int vrpNumberOfRecords, string vrpDeviceId)
        {
            try
            {
                SqlCommand vrlCommand = new SqlCommand("sp_mob_CashRegistersList");
                vrlCommand.CommandType = CommandType.StoredProcedure;
                vrlCommand.Connection = vrpConnection;
                using (vrlCommand)
                {
                    List<ClE_CashRegister> vrlCasheRegisterList = new List<ClE_CashRegister>();
                    SqlParameter vrlNumberOfRecords = new SqlParameter("@numberofrecords", SqlDbType.Int);
                    vrlNumberOfRecords.Value = vrpNumberOfRecords;
                    SqlParameter vrlDeviceId = new SqlParameter("@device_id", SqlDbType.VarChar);
                    vrlDeviceId.Value = vrpDeviceId;
                    vrlCommand.Parameters.Add(vrlDeviceId);
                    vrlCommand.Parameters.Add(vrlNumberOfRecords);
                    // ExecuteReader throws if the connection is not open, and the catch below
                    // rethrows that exception unchanged.
                    using (SqlDataReader vrlReader = vrlCommand.ExecuteReader())
                    {
                        while (vrlReader.Read())
                        {
                            ClE_CashRegister vrlCacheRgister = new ClE_CashRegister();
                            if (vrlReader["ks_id"] != System.DBNull.Value)
                            {
                                vrlCacheRgister.Id = Convert.ToInt32(vrlReader["ks_id"]);
                            }
                            if (vrlReader["ks_symbol"] != System.DBNull.Value)
                            {
                                vrlCacheRgister.Symbol = Convert.ToString(vrlReader["ks_symbol"]);
                            }
                            if (vrlReader["ks_nazwa"] != System.DBNull.Value)
                            {
                                vrlCacheRgister.Name = Convert.ToString(vrlReader["ks_nazwa"]);
                            }
                            if (vrlReader["ks_glowna"] != System.DBNull.Value)
                            {
                                vrlCacheRgister.Main = Convert.ToInt32(vrlReader["ks_glowna"]) == 1 ? true : false;
                            }
                            if (vrlReader["ks_waluta"] != System.DBNull.Value)
                            {
                                vrlCacheRgister.CurrencySymbol = Convert.ToString(vrlReader["ks_waluta"]);
                            }
                            if (vrlReader["ks_wielowalutowa"] != System.DBNull.Value)
                            {
                                vrlCacheRgister.MultiCurrency = Convert.ToInt32(vrlReader["ks_wielowalutowa"]) == 1 ? true : false;
                            }
                            vrlCasheRegisterList.Add(vrlCacheRgister);
                        }
                        vrlReader.Close();
                    }
                    return vrlCasheRegisterList;
                }
            }
            catch
            {

                throw;
            }
        }
        /// <summary>
        /// A register whose Symbol, Name and CurrencySymbol are all the string "0" becomes syncType
        /// 0 keyed by id; any other register becomes syncType 1 keyed by cs_id. A null field fails
        /// the "0" comparison, so it leads to syncType 1. The two booleans are written as 1 or 0,
        /// the reverse of how CashRegisterList reads them.
        /// </summary>
        internal static string ConvertToJSON(List<ClE_CashRegister> vrpCashList)
        {
            try
            {
                ArrayList vrlTableList = new ArrayList();
                foreach (Entity.ClE_CashRegister vrlObject in vrpCashList)
                {
                    Hashtable vrlSingleTable = new Hashtable();
                    if (vrlObject.Symbol == "0" && vrlObject.Name == "0" && vrlObject.CurrencySymbol == "0")
                    {
                        vrlSingleTable.Add("id", vrlObject.Id);
                        vrlSingleTable.Add("syncType", 0);
                    }
                    else
                    {
                        vrlSingleTable.Add("cs_id", vrlObject.Id);
                        vrlSingleTable.Add("syncType", 1);
                    }
                    vrlSingleTable.Add("cs_symbol", vrlObject.Symbol);
                    vrlSingleTable.Add("cs_name", vrlObject.Name);
                    vrlSingleTable.Add("cs_main", vrlObject.Main == true ? 1 : 0);
                    vrlSingleTable.Add("cs_cursymbol", vrlObject.CurrencySymbol);
                    vrlSingleTable.Add("cs_multicurrency", vrlObject.MultiCurrency == true ? 1 : 0);
                    vrlTableList.Add(vrlSingleTable);
                }
                return JSON.JSON.JsonEncode(vrlTableList);
            }
            catch
            {
                throw;
            }
        }
    }
}
