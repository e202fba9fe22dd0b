/*
 * Moves custom price records between the database and JSON in both directions. ListCustomPrices
 * and ListCustomPricesModified run stored procedures on the caller's connection and map each
 * result row to a ClE_CustomPrice. ConvertToJSON turns such a list into an encoded array of
 * hashtables keyed cp_*. On the way in, CustomPriceSave runs a save procedure for each decoded
 * item and returns the ids the procedure writes back, paired with the sender's ids.
 * CustomPriceSysIdUpdate stores one id pair, and ConvertHashtableToCustomPrice builds an entity
 * from one decoded item. The database methods need an already open connection and neither open nor
 * close it.
 */
using System;
using System.Collections;

using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;

using JSON;

using MobileBase.Buisness;
using MobileBase.Utilities;

using CustomPrices.Entity;

namespace CustomPrices.Buisness
{
    /// <summary>
    /// Holds only static methods and no fields, so calls share nothing except the connection that
    /// each caller passes in.
    /// </summary>
    internal class ClM_CustomPrice : ClM_Object
    {
        internal static List<ClE_CustomPrice> ListCustomPrices(SqlConnection vrpConnection, string vrpDeviceId, int vrpNumberOfRows)
        {
            // The using block disposes the command whether the method returns or throws.
            using (SqlCommand cmdListObject = new SqlCommand("zzs_mob_CustomPricesList"))
            {
                cmdListObject.CommandType = System.Data.CommandType.StoredProcedure;
                cmdListObject.Connection = vrpConnection;

                List<ClE_CustomPrice> lCustomPrice = new List<ClE_CustomPrice>();
                ClE_CustomPrice tmpCustomPrice = null;

                SqlParameter deviceId = new SqlParameter("@device_id", System.Data.SqlDbType.VarChar);
                deviceId.Direction = System.Data.ParameterDirection.Input;
                deviceId.Value = vrpDeviceId;

                SqlParameter numberOfRecords = new SqlParameter("@numberofrecords", System.Data.SqlDbType.Int);
                numberOfRecords.Direction = System.Data.ParameterDirection.Input;
                numberOfRecords.Value = vrpNumberOfRows;

                cmdListObject.Parameters.Add(deviceId);
                cmdListObject.Parameters.Add(numberOfRecords);

                try
                {
                    // The list is filled completely before it is returned. The open reader keeps
                    // the connection busy, so no other command can run on it until this block
                    // ends.
                    using (SqlDataReader rSqlDataReader = cmdListObject.ExecuteReader())
                    {
                        while (rSqlDataReader.Read())
                        {
                            // A new entity is made for each row. Each property is set only when
                            // its column is not NULL, so a NULL column leaves that property at the
                            // entity's own default.
                            tmpCustomPrice = new ClE_CustomPrice();
                            if (rSqlDataReader["pr_id"] != DBNull.Value)
                            {
                                tmpCustomPrice.Id = Convert.ToInt32(rSqlDataReader["pr_id"]);
                            }
                            if (rSqlDataReader["pr_typ"] != DBNull.Value)
                            {
                                tmpCustomPrice.Type = Convert.ToInt32(rSqlDataReader["pr_typ"]);
                            }
                            if (rSqlDataReader["pr_towartyp"] != DBNull.Value)
                            {
                                tmpCustomPrice.ProductType = Convert.ToInt32(rSqlDataReader["pr_towartyp"]);
                            }
                            if (rSqlDataReader["pr_grt_Id"] != DBNull.Value)
                            {
                                tmpCustomPrice.ProductCategoryId = Convert.ToInt32(rSqlDataReader["pr_grt_Id"]);
                            }
                            if (rSqlDataReader["pr_kontrahenttyp"] != DBNull.Value)
                            {
                                tmpCustomPrice.CustomerType = Convert.ToInt32(rSqlDataReader["pr_kontrahenttyp"]);
                            }
                            if (rSqlDataReader["pr_grk_Id"] != DBNull.Value)
                            {
                                tmpCustomPrice.CustomerCategoryId = Convert.ToInt32(rSqlDataReader["pr_grk_Id"]);
                            }
                            if (rSqlDataReader["pr_okrestyp"] != DBNull.Value)
                            {
                                tmpCustomPrice.PeriodType = Convert.ToInt32(rSqlDataReader["pr_okrestyp"]);
                            }
                            // Dates and hours are read as DateTime here. ConvertToJSON later sends
                            // them as longs through Cl_Converter.
                            if (rSqlDataReader["pr_dataod"] != DBNull.Value)
                            {
                                tmpCustomPrice.DateFrom = Convert.ToDateTime(rSqlDataReader["pr_dataod"]);
                            }
                            if (rSqlDataReader["pr_datado"] != DBNull.Value)
                            {
                                tmpCustomPrice.DateTo = Convert.ToDateTime(rSqlDataReader["pr_datado"]);
                            }
                            // Days is kept as text and passed to JSON unchanged as cp_days.
                            if (rSqlDataReader["pr_dni"] != DBNull.Value)
                            {
                                tmpCustomPrice.Days = Convert.ToString(rSqlDataReader["pr_dni"]);
                            }
                            if (rSqlDataReader["pr_godzinaod"] != DBNull.Value)
                            {
                                tmpCustomPrice.HourFrom = Convert.ToDateTime(rSqlDataReader["pr_godzinaod"]);
                            }
                            if (rSqlDataReader["pr_godzinado"] != DBNull.Value)
                            {
                                tmpCustomPrice.HourTo = Convert.ToDateTime(rSqlDataReader["pr_godzinado"]);
                            }
                            if (rSqlDataReader["pr_magazyntyp"] != DBNull.Value)
                            {
                                tmpCustomPrice.WarehouseType = Convert.ToInt32(rSqlDataReader["pr_magazyntyp"]);
                            }
                            if (rSqlDataReader["pr_cenapoziom"] != DBNull.Value)
                            {
                                tmpCustomPrice.PriceLevel = Convert.ToInt32(rSqlDataReader["pr_cenapoziom"]);
                            }
                            // The price value is read as decimal and later sent as cp_val.
                            if (rSqlDataReader["pr_wartosc"] != DBNull.Value)
                            {
                                tmpCustomPrice.Value = Convert.ToDecimal(rSqlDataReader["pr_wartosc"]);
                            }
                            // pr_timestamp is read as a DateTime and later sent as cp_syncdate.
                            if (rSqlDataReader["pr_timestamp"] != DBNull.Value)
                            {
                                tmpCustomPrice.Timestamp = Convert.ToDateTime(rSqlDataReader["pr_timestamp"]);
                            }
                            // Active is read as a byte and later sent as cp_active.
                            if (rSqlDataReader["pr_aktywny"] != DBNull.Value)
                            {
                                tmpCustomPrice.Active = Convert.ToByte(rSqlDataReader["pr_aktywny"]);
                            }
                            lCustomPrice.Add(tmpCustomPrice);
                        }

                        rSqlDataReader.Close();
                    }

                    return lCustomPrice;
                }
                catch (Exception ex)
                {
                    throw ex;
                }
            }
        }

        internal static List<ClE_CustomPrice> ListCustomPricesModified(SqlConnection vrpConnection, long vrpTimestamp, int vrpNumberOfRows, string vrpDeviceId, int vrpPacketNumber)
        {
            using (SqlCommand cmdListObject = new SqlCommand("zzs_mob_CustomPricesModifiedList"))
            {
                cmdListObject.CommandType = System.Data.CommandType.StoredProcedure;
                cmdListObject.Connection = vrpConnection;

                List<ClE_CustomPrice> lCustomPrice = new List<ClE_CustomPrice>();
                ClE_CustomPrice tmpCustomPrice = null;

                // The timestamp goes out as a BigInt long, while the rows' pr_timestamp column is
                // read back as a DateTime.
                SqlParameter timestamp = new SqlParameter("@timestamp", System.Data.SqlDbType.BigInt);
                timestamp.Direction = System.Data.ParameterDirection.Input;
                timestamp.Value = vrpTimestamp;

                SqlParameter numberOfRecords = new SqlParameter("@numberofrecords", System.Data.SqlDbType.Int);
                numberOfRecords.Direction = System.Data.ParameterDirection.Input;
                numberOfRecords.Value = vrpNumberOfRows;

                SqlParameter deviceId = new SqlParameter("@device_id", System.Data.SqlDbType.VarChar);
                deviceId.Direction = System.Data.ParameterDirection.Input;
                deviceId.Value = vrpDeviceId;

                SqlParameter packetNumber = new SqlParameter("@packetnumber", System.Data.SqlDbType.Int);
                packetNumber.Direction = System.Data.ParameterDirection.Input;
                packetNumber.Value = vrpPacketNumber;

                cmdListObject.Parameters.Add(timestamp);
                cmdListObject.Parameters.Add(numberOfRecords);
                cmdListObject.Parameters.Add(deviceId);
                cmdListObject.Parameters.Add(packetNumber);

                try
                {
                    using (SqlDataReader rSqlDataReader = cmdListObject.ExecuteReader())
                    {
                        // Each row is mapped exactly as in ListCustomPrices, with NULL columns
                        // skipped.
                        while (rSqlDataReader.Read())
                        {
                            tmpCustomPrice = new ClE_CustomPrice();
                            if (rSqlDataReader["pr_id"] != DBNull.Value)
                            {
                                tmpCustomPrice.Id = Convert.ToInt32(rSqlDataReader["pr_id"]);
                            }
                            if (rSqlDataReader["pr_typ"] != DBNull.Value)
                            {
                                tmpCustomPrice.Type = Convert.ToInt32(rSqlDataReader["pr_typ"]);
                            }
                            if (rSqlDataReader["pr_towartyp"] != DBNull.Value)
                            {
                                tmpCustomPrice.ProductType = Convert.ToInt32(rSqlDataReader["pr_towartyp"]);
                            }
                            if (rSqlDataReader["pr_grt_Id"] != DBNull.Value)
                            {
                                tmpCustomPrice.ProductCategoryId = Convert.ToInt32(rSqlDataReader["pr_grt_Id"]);
                            }
                            if (rSqlDataReader["pr_kontrahenttyp"] != DBNull.Value)
                            {
                                tmpCustomPrice.CustomerType = Convert.ToInt32(rSqlDataReader["pr_kontrahenttyp"]);
                            }
                            if (rSqlDataReader["pr_grk_Id"] != DBNull.Value)
                            {
                                tmpCustomPrice.CustomerCategoryId = Convert.ToInt32(rSqlDataReader["pr_grk_Id"]);
                            }
                            if (rSqlDataReader["pr_okrestyp"] != DBNull.Value)
                            {
                                tmpCustomPrice.PeriodType = Convert.ToInt32(rSqlDataReader["pr_okrestyp"]);
                            }
                            if (rSqlDataReader["pr_dataod"] != DBNull.Value)
                            {
                                tmpCustomPrice.DateFrom = Convert.ToDateTime(rSqlDataReader["pr_dataod"]);
                            }
                            if (rSqlDataReader["pr_datado"] != DBNull.Value)
                            {
                                tmpCustomPrice.DateTo = Convert.ToDateTime(rSqlDataReader["pr_datado"]);
                            }
                            if (rSqlDataReader["pr_dni"] != DBNull.Value)
                            {
                                tmpCustomPrice.Days = Convert.ToString(rSqlDataReader["pr_dni"]);
                            }
                            if (rSqlDataReader["pr_godzinaod"] != DBNull.Value)
                            {
                                tmpCustomPrice.HourFrom = Convert.ToDateTime(rSqlDataReader["pr_godzinaod"]);
                            }
                            if (rSqlDataReader["pr_godzinado"] != DBNull.Value)
                            {
                                tmpCustomPrice.HourTo = Convert.ToDateTime(rSqlDataReader["pr_godzinado"]);
                            }
                            if (rSqlDataReader["pr_magazyntyp"] != DBNull.Value)
                            {
                                tmpCustomPrice.WarehouseType = Convert.ToInt32(rSqlDataReader["pr_magazyntyp"]);
                            }
                            if (rSqlDataReader["pr_cenapoziom"] != DBNull.Value)
                            {
                                tmpCustomPrice.PriceLevel = Convert.ToInt32(rSqlDataReader["pr_cenapoziom"]);
                            }
                            if (rSqlDataReader["pr_wartosc"] != DBNull.Value)
                            {
                                tmpCustomPrice.Value = Convert.ToDecimal(rSqlDataReader["pr_wartosc"]);
                            }
                            if (rSqlDataReader["pr_timestamp"] != DBNull.Value)
                            {
                                tmpCustomPrice.Timestamp = Convert.ToDateTime(rSqlDataReader["pr_timestamp"]);
                            }
                            if (rSqlDataReader["pr_aktywny"] != DBNull.Value)
                            {
                                tmpCustomPrice.Active = Convert.ToByte(rSqlDataReader["pr_aktywny"]);
                            }
                            lCustomPrice.Add(tmpCustomPrice);
                        }

                        rSqlDataReader.Close();
                    }

                    return lCustomPrice;
                }
                catch (Exception ex)
                {
                    throw ex;
                }
            }
        }

        /// <summary>
        /// Builds one Hashtable per entity, in list order, collects them in an ArrayList and
        /// encodes the whole list with JSON.JsonEncode.
        /// </summary>
        internal static string ConvertToJSON(List<ClE_CustomPrice> vrpObjectList)
        {
            try
            {
                ArrayList finalObj = new ArrayList();

                Boolean isNew;

                foreach (ClE_CustomPrice tmpCustomPrice in vrpObjectList)
                {
                    // An entity counts as new only when Type, ProductCategoryId, Value, PeriodType
                    // and PriceLevel are all zero; other fields such as CustomerType play no part.
                    // For example, Id 7 with those five at zero goes out as id 7 with syncType 0.
                    // The same entity with Value 2.50 goes out as cp_id 7 with syncType 1.
                    if (tmpCustomPrice.Type == 0 &&
                        tmpCustomPrice.ProductCategoryId == 0 &&
                        tmpCustomPrice.Value == 0 &&
                        tmpCustomPrice.PeriodType == 0 &&
                        tmpCustomPrice.PriceLevel == 0)
                    {
                        isNew = true;
                    }
                    else
                    {
                        isNew = false;
                    }

                    Hashtable customprice = new Hashtable();

                    // Exactly one of the two branches runs, so the id lands under either cp_id or
                    // id, and syncType is added once. A second Add of syncType would make
                    // Hashtable throw.
                    if (!isNew)
                    {
                        customprice.Add("cp_id", tmpCustomPrice.Id);
                        customprice.Add("syncType", 1);
                    }

                    if (isNew)
                    {
                        customprice.Add("id", tmpCustomPrice.Id);
                        customprice.Add("syncType", 0);
                    }

                    // The remaining keys are written for every entity, new or not. They are the
                    // same keys that ConvertHashtableToCustomPrice reads back.
                    customprice.Add("cp_type", tmpCustomPrice.Type);
                    customprice.Add("cp_prodtype", tmpCustomPrice.ProductType);
                    customprice.Add("cp_pc_id", tmpCustomPrice.ProductCategoryId);
                    customprice.Add("cp_custype", tmpCustomPrice.CustomerType);
                    customprice.Add("cp_cc_id", tmpCustomPrice.CustomerCategoryId);
                    customprice.Add("cp_periodtype", tmpCustomPrice.PeriodType);
                    // DateTime values are converted to longs by Cl_Converter, and
                    // ConvertHashtableToCustomPrice reads these keys back with
                    // Cl_Converter.ConvertLongToDateTime.
                    customprice.Add("cp_datefrom", Cl_Converter.ConvertDateTimeToLong(tmpCustomPrice.DateFrom));
                    customprice.Add("cp_dateto", Cl_Converter.ConvertDateTimeToLong(tmpCustomPrice.DateTo));
                    customprice.Add("cp_days", tmpCustomPrice.Days);
                    customprice.Add("cp_timefrom", Cl_Converter.ConvertDateTimeToLong(tmpCustomPrice.HourFrom));
                    customprice.Add("cp_timeto", Cl_Converter.ConvertDateTimeToLong(tmpCustomPrice.HourTo));
                    customprice.Add("cp_warehousetype", tmpCustomPrice.WarehouseType);
                    customprice.Add("cp_pricelevel", tmpCustomPrice.PriceLevel);
                    customprice.Add("cp_val", tmpCustomPrice.Value);
                    // The entity's Timestamp goes out under cp_syncdate.
                    // ConvertHashtableToCustomPrice does not read it back.
                    customprice.Add("cp_syncdate", Cl_Converter.ConvertDateTimeToLong(tmpCustomPrice.Timestamp));
                    customprice.Add("cp_active", tmpCustomPrice.Active);

                    finalObj.Add(customprice);
                }

                // JSON.JSON is written in full because the namespace and the class share the name
                // JSON.
                String json = JSON.JSON.JsonEncode(finalObj);

                return json;
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }
        /// <summary>
        /// Expects vrpData to hold an ArrayList of Hashtables under data and a device id under
        /// deviceID. Each item carries cp_* fields plus cpc and cpp lists, of which only the first
        /// element of each is used. zzs_mob_CustomPriceSave runs once per item. The result holds
        /// one hashtable per item pairing the incoming cp_id, cpp_id and cpc_id with the values the
        /// procedure wrote back.
        /// </summary>
        internal static ArrayList CustomPriceSave(SqlConnection vrpConnection, Hashtable vrpData)
        {
            try
            {
                ArrayList lSaveResult = new ArrayList();

                ArrayList finalList = new ArrayList();

                // A missing data key gives null here, and the foreach below then throws a
                // NullReferenceException. A value of any other type makes this cast throw.
                finalList = (ArrayList)vrpData["data"];

                using (SqlCommand cmdSave = new SqlCommand("zzs_mob_CustomPriceSave"))
                {
                    cmdSave.Connection = vrpConnection;
                    cmdSave.CommandType = System.Data.CommandType.StoredProcedure;

                    // The three id parameters are InputOutput. The sender's ids go in, and after
                    // ExecuteNonQuery their Value holds whatever the procedure set, which becomes
                    // the sysid entries below.
                    SqlParameter promoId = new SqlParameter("@promoId", System.Data.SqlDbType.Int);
                    promoId.Direction = ParameterDirection.InputOutput;

                    SqlParameter promoCusId = new SqlParameter("@promoCusId", System.Data.SqlDbType.Int);
                    promoCusId.Direction = ParameterDirection.InputOutput;

                    SqlParameter promoProdId = new SqlParameter("@promoProdId", System.Data.SqlDbType.Int);
                    promoProdId.Direction = ParameterDirection.InputOutput;

                    // The remaining parameters are input only, the default direction when none is
                    // set.
                    SqlParameter promoCusType = new SqlParameter("@promoCusType", System.Data.SqlDbType.Int);
                    SqlParameter promoPeriodType = new SqlParameter("@promoPeriodType", System.Data.SqlDbType.Int);
                    SqlParameter promoPriceLevel = new SqlParameter("@promoPriceLevel", System.Data.SqlDbType.Int);
                    SqlParameter promoProdType = new SqlParameter("@promoProdType", System.Data.SqlDbType.Int);
                    SqlParameter promoType = new SqlParameter("@promoType", System.Data.SqlDbType.Int);
                    SqlParameter promoVal = new SqlParameter("@promoVal", System.Data.SqlDbType.Money);
                    SqlParameter promoWarehType = new SqlParameter("@promoWarehType", System.Data.SqlDbType.Int);

                    SqlParameter customerId = new SqlParameter("@customerId", System.Data.SqlDbType.Int);
                    SqlParameter productId = new SqlParameter("@productId", System.Data.SqlDbType.Int);

                    SqlParameter deviceId = new SqlParameter("@deviceId", System.Data.SqlDbType.VarChar);
                    // The device id is set once and sent unchanged with every item.
                    deviceId.Value = vrpData["deviceID"];

                    // Each parameter is created and added only once and then reused for all items;
                    // only its Value changes per iteration. Every value is overwritten before each
                    // call, so nothing carries over from the previous item except the device id.
                    cmdSave.Parameters.Add(promoId);
                    cmdSave.Parameters.Add(promoCusId);
                    cmdSave.Parameters.Add(promoProdId);
                    cmdSave.Parameters.Add(promoCusType);
                    cmdSave.Parameters.Add(promoPeriodType);
                    cmdSave.Parameters.Add(promoPriceLevel);
                    cmdSave.Parameters.Add(promoProdType);
                    cmdSave.Parameters.Add(promoType);
                    cmdSave.Parameters.Add(promoVal);
                    cmdSave.Parameters.Add(promoWarehType);

                    cmdSave.Parameters.Add(customerId);
                    cmdSave.Parameters.Add(productId);

                    cmdSave.Parameters.Add(deviceId);

                    foreach (Hashtable tmpCP in finalList)
                    {
                        // Only element 0 of cpc and cpp is read. An empty list throws
                        // ArgumentOutOfRangeException, and a missing key makes the cast yield
                        // null, which then throws when indexed.
                        Hashtable tmpCPC = (Hashtable)((ArrayList)tmpCP["cpc"])[0];
                        Hashtable tmpCPP = (Hashtable)((ArrayList)tmpCP["cpp"])[0];

                        // Convert.ToInt32 turns a missing key into 0 instead of failing, so an
                        // item without cp_id is sent with id 0.
                        promoId.Value = Convert.ToInt32(tmpCP["cp_id"]);
                        promoCusId.Value = Convert.ToInt32(tmpCPC["cpc_id"]);
                        promoProdId.Value = Convert.ToInt32(tmpCPP["cpp_id"]);

                        promoCusType.Value = Convert.ToInt32(tmpCP["cp_custype"]);
                        promoPeriodType.Value = Convert.ToInt32(tmpCP["cp_periodtype"]);
                        promoPriceLevel.Value = Convert.ToInt32(tmpCP["cp_pricelevel"]);
                        promoProdType.Value = Convert.ToInt32(tmpCP["cp_prodtype"]);
                        promoType.Value = Convert.ToInt32(tmpCP["cp_type"]);
                        promoVal.Value = Convert.ToDecimal(tmpCP["cp_val"]);
                        promoWarehType.Value = Convert.ToInt32(tmpCP["cp_warehousetype"]);

                        customerId.Value = Convert.ToInt32(tmpCPC["cpc_cu_id"]);
                        productId.Value = Convert.ToInt32(tmpCPP["cpp_pr_id"]);

                        // Each item is sent in its own call. If a call throws, the loop stops,
                        // later items are not sent, and the caller gets the exception instead of
                        // the result list.
                        cmdSave.ExecuteNonQuery();

                        Hashtable tmpSaveResult = new Hashtable();
                        // The incoming cp_id object is echoed as received. cp_sysid is read from
                        // the parameter after the call, so it reflects the procedure's output.
                        tmpSaveResult.Add("cp_id", tmpCP["cp_id"]);
                        tmpSaveResult.Add("cp_sysid", promoId.Value);

                        tmpSaveResult.Add("cpp_id", tmpCPP["cpp_id"]);
                        tmpSaveResult.Add("cpp_sysid", promoProdId.Value);

                        // The cpc and cpp pairs are built the same way, from the first element of
                        // each list and the matching output parameter.
                        tmpSaveResult.Add("cpc_id", tmpCPC["cpc_id"]);
                        tmpSaveResult.Add("cpc_sysid", promoCusId.Value);

                        lSaveResult.Add(tmpSaveResult);
                    }
                }

                return lSaveResult;
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }
        /// <summary>
        /// Sends one id pair to zzs_mob_CustomPriceUpdateSysId. The pair has the same shape as the
        /// cp_id and cp_sysid values that CustomPriceSave returns. Nothing is returned, and any
        /// failure reaches the caller as an exception.
        /// </summary>
        internal static void CustomPriceSysIdUpdate(SqlConnection vrpConnection, int vrpCustomPriceId, int vrpCustomPriceSysId)
        {
            using (SqlCommand cmdListObject = new SqlCommand("zzs_mob_CustomPriceUpdateSysId"))
            {
                cmdListObject.CommandType = System.Data.CommandType.StoredProcedure;
                cmdListObject.Connection = vrpConnection;

                SqlParameter cp_id = new SqlParameter("@cp_id", System.Data.SqlDbType.Int);
                cp_id.Direction = System.Data.ParameterDirection.Input;
                cp_id.Value = vrpCustomPriceId;

                SqlParameter sys_id = new SqlParameter("@sys_id", System.Data.SqlDbType.Int);
                sys_id.Direction = System.Data.ParameterDirection.Input;
                sys_id.Value = vrpCustomPriceSysId;

                cmdListObject.Parameters.Add(cp_id);
                cmdListObject.Parameters.Add(sys_id);

                try
                {
                    cmdListObject.ExecuteNonQuery();
                }
                catch (Exception ex)
                {
                    throw ex;
                }
            }
        }

        /// <summary>
        /// Builds an entity from one decoded item, using the keys ConvertToJSON writes. Id is
        /// forced to 0, and Timestamp and Active are left unset. Missing numeric keys become 0
        /// because the Convert methods return zero for null, but a missing cp_days throws on
        /// ToString. Dates are read as longs and turned into DateTime by
        /// Cl_Converter.ConvertLongToDateTime. An item whose type, category, value, period and
        /// level are all 0 would be flagged new by ConvertToJSON.
        /// </summary>
        internal static ClE_CustomPrice ConvertHashtableToCustomPrice(Hashtable vrlTable)
        {
            return new ClE_CustomPrice()
            {
                Id = 0,
                Type = Convert.ToInt32(vrlTable["cp_type"]),
                ProductType = Convert.ToInt32(vrlTable["cp_prodtype"]),
                ProductCategoryId = Convert.ToInt32(vrlTable["cp_pc_id"]),
                CustomerType = Convert.ToInt32(vrlTable["cp_custype"]),
                CustomerCategoryId = Convert.ToInt32(vrlTable["cp_cc_id"]),
                PeriodType = Convert.ToInt32(vrlTable["cp_periodtype"]),
                DateFrom = Cl_Converter.ConvertLongToDateTime(Convert.ToInt64(vrlTable["cp_datefrom"])),
                DateTo = Cl_Converter.ConvertLongToDateTime(Convert.ToInt64(vrlTable["cp_dateto"])),
                Days = vrlTable["cp_days"].ToString(),
                HourFrom = Cl_Converter.ConvertLongToDateTime(Convert.ToInt64(vrlTable["cp_timefrom"])),
                HourTo = Cl_Converter.ConvertLongToDateTime(Convert.ToInt64(vrlTable["cp_timeto"])),
                WarehouseType = Convert.ToInt32(vrlTable["cp_warehousetype"]),
                PriceLevel = Convert.ToInt32(vrlTable["cp_pricelevel"]),
                Value = Convert.ToDecimal(vrlTable["cp_val"])
            };
        }
    }
}
