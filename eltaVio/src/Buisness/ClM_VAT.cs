/*
 * Loads VAT rates for a device from a stored procedure and encodes them as a JSON array. ListVAT
 * reads each row into a ClE_VAT on the caller's already open connection and copies only the
 * columns that are not NULL. ConvertToJSON maps each entity to a Hashtable with xva_ keys before
 * handing the list to the JSON encoder.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using eltaVio.Entity;
using System.Data;
using System.Data.SqlClient;
using MobileBase.Utilities;

namespace eltaVio.Buisness
{
    internal class ClM_VAT : MobileBase.Buisness.ClM_Object
    {

        /// <summary>
        /// Returns one entry per row, or an empty list when the procedure returns none. The
        /// connection is neither opened nor closed here.
        /// </summary>
        internal static List<ClE_VAT> ListVAT(SqlConnection vrpConnection, int vrpNumberOfRecords, string vrpDeviceId)
        {

            using (SqlCommand loCommand = new SqlCommand("sp_mob_VATList"))
            {
                loCommand.CommandType = CommandType.StoredProcedure;
                loCommand.Connection = vrpConnection;

                List<ClE_VAT> loObjectList = new List<ClE_VAT>();

                ClE_VAT loObject = null;

                SqlParameter tOP = new SqlParameter("@numberofrecords", SqlDbType.Int);
                tOP.Direction = ParameterDirection.Input;
                tOP.Value = vrpNumberOfRecords;
                SqlParameter deviceId = new SqlParameter("@device_id", SqlDbType.VarChar);
                deviceId.Direction = ParameterDirection.Input;
                deviceId.Value = vrpDeviceId;

                // Stored procedure parameters are bound by name, so adding @device_id before
                // @numberofrecords does not change the call.
                loCommand.Parameters.Add(deviceId);
                loCommand.Parameters.Add(tOP);
                try
                {
                    using (SqlDataReader loDataReader = loCommand.ExecuteReader())
                    {
                        while (loDataReader.Read())
                        {
                            loObject = new ClE_VAT();

                            if (loDataReader["vat_Id"] != DBNull.Value)
                            {
                                loObject.VatId = Convert.ToInt32(loDataReader["vat_Id"]);
                            }
                            if (loDataReader["vat_Nazwa"] != DBNull.Value)
                            {
                                loObject.Name = Convert.ToString(loDataReader["vat_Nazwa"]);
                            }
                            if (loDataReader["vat_Stawka"] != DBNull.Value)
                            {
                                // A NULL rate leaves VatValue at the ClE_VAT default, which is
                                // then encoded like any other value.
                                loObject.VatValue = Convert.ToDecimal(loDataReader["vat_Stawka"]);
                            }
                            if (loDataReader["vat_Symbol"] != DBNull.Value)
                            {
                                loObject.Symbol = Convert.ToString(loDataReader["vat_Symbol"]);
                            }

                            loObjectList.Add(loObject);
                        }
                        loDataReader.Close();
                    }
                    return loObjectList;
                }
                catch
                {
                    throw;
                }

            }
        }

        /// <summary>
        /// Each entity yields exactly one table, so the output array has as many objects as the
        /// input list. xva_val carries VatValue, and xva_symbol carries Symbol.
        /// </summary>
        internal static string ConvertToJSON(List<ClE_VAT> vrpObjectsList)
        {
            try
            {
                ArrayList arrayList = new ArrayList();

                foreach (ClE_VAT item in vrpObjectsList)
                {
                    Hashtable objectsTable = new Hashtable();
                    objectsTable.Add("xva_id", item.VatId);
                    objectsTable.Add("xva_val", item.VatValue);
                    objectsTable.Add("xva_symbol", item.Symbol);
                    objectsTable.Add("xva_name", item.Name);
                    arrayList.Add(objectsTable);
                }
                return JSON.JSON.JsonEncode(arrayList);
            }
            catch
            {
                throw;
            }
        }
    }
}
