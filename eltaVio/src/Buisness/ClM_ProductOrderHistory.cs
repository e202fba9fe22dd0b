/*
 * Loads order-history lines for one customer and one product from a stored procedure and
 * serializes them to JSON. ListProductOrdersHistory binds @customerid, @productid and @type on the
 * caller's open connection. It maps each row's issue date, quantity, unit, document number, net
 * price and discount into a ClE_ProductOrderHistory. ConvertToJSON then turns that list into an
 * array of objects with short keys, one object per entity in list order.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using System.Data.SqlClient;
using System.Data;
using MobileBase.Utilities;
using eltaVio.Entity;


namespace eltaVio.Buisness
{
    class ClM_ProductOrderHistory : MobileBase.Buisness.ClM_Object
    {
        /// <summary>
        /// vrpType is a byte but is sent as SmallInt, so every value from 0 to 255 fits. Its
        /// meaning is left to the procedure. An empty result gives an empty list, not null, and the
        /// connection must already be open for ExecuteReader to succeed.
        /// </summary>
        internal static List<ClE_ProductOrderHistory> ListProductOrdersHistory(SqlConnection vrpConnection, int vrpCustomerId, int vrpProductId, byte vrpType)
        {
            SqlCommand clSqlCommand = new SqlCommand("sp_mob_ProductOrdersHistoryList");
            clSqlCommand.CommandType = CommandType.StoredProcedure;
            clSqlCommand.Connection = vrpConnection;

            using (clSqlCommand)
            {
                List<ClE_ProductOrderHistory> rlClBOM = new List<ClE_ProductOrderHistory>();
                ClE_ProductOrderHistory rlClBOMi = null;

                // The local names do not match the parameters they carry: this variable holds
                // @customerid, and clSqlParam_points holds @productid.
                SqlParameter clSqlParam_numberofrecords = new SqlParameter("@customerid", SqlDbType.Int);
                clSqlParam_numberofrecords.Direction = ParameterDirection.Input;
                clSqlParam_numberofrecords.Value = vrpCustomerId;

                SqlParameter clSqlParam_type = new SqlParameter("@type", SqlDbType.SmallInt);
                clSqlParam_type.Direction = ParameterDirection.Input;
                clSqlParam_type.Value = vrpType;

                SqlParameter clSqlParam_points = new SqlParameter("@productid", SqlDbType.Int);
                clSqlParam_points.Direction = ParameterDirection.Input;
                clSqlParam_points.Value = vrpProductId;

                clSqlCommand.Parameters.Add(clSqlParam_numberofrecords);
                clSqlCommand.Parameters.Add(clSqlParam_type);
                clSqlCommand.Parameters.Add(clSqlParam_points);

                try
                {
                    using (SqlDataReader rlSqlDataReader = clSqlCommand.ExecuteReader())
                    {
                        while (rlSqlDataReader.Read())
                        {
                            rlClBOMi = new ClE_ProductOrderHistory();

                            // Each column is looked up by name, so a result set without it throws
                            // IndexOutOfRangeException. A NULL value is skipped, which leaves that
                            // property at the entity's initial value.
                            if (rlSqlDataReader["dok_DataWyst"] != DBNull.Value)
                            {
                                rlClBOMi.IssueDate = Convert.ToDateTime(rlSqlDataReader["dok_DataWyst"]);
                            }

                            if (rlSqlDataReader["ob_Ilosc"] != DBNull.Value)
                            {
                                rlClBOMi.Quantity = Convert.ToDecimal(rlSqlDataReader["ob_Ilosc"]);
                            }

                            if (rlSqlDataReader["ob_Jm"] != DBNull.Value)
                            {
                                rlClBOMi.UoM = Convert.ToString(rlSqlDataReader["ob_Jm"]);
                            }

                            if (rlSqlDataReader["dok_NrPelny"] != DBNull.Value)
                            {
                                rlClBOMi.DocNumber = Convert.ToString(rlSqlDataReader["dok_NrPelny"]);
                            }

                            if (rlSqlDataReader["ob_CenaNetto"] != DBNull.Value)
                            {
                                rlClBOMi.PriceNet = Convert.ToDecimal(rlSqlDataReader["ob_CenaNetto"]);
                            }

                            if (rlSqlDataReader["ob_Rabat"] != DBNull.Value)
                            {
                                rlClBOMi.Discount = Convert.ToDecimal(rlSqlDataReader["ob_Rabat"]);
                            }

                            rlClBOM.Add(rlClBOMi);
                        }

                        rlSqlDataReader.Close();
                    }

                    return rlClBOM;
                }
                catch
                {
                    throw;
                }
            }
        }

        /// <summary>
        /// Every entry yields all six keys, even for properties whose column was NULL. Before
        /// encoding, the issue date goes through Cl_Converter.ConvertDateTimeToLong rather than
        /// being written as a DateTime.
        /// </summary>
        internal static string ConvertToJSON(List<ClE_ProductOrderHistory> vrpObjectsList)
        {
            try
            {
                var rlJSONObjectsList = new ArrayList();
                foreach (ClE_ProductOrderHistory rlJSONObject in vrpObjectsList)
                {
                    var rlHref = new Hashtable();

                    // "number" carries the full document number string, and "count" and "um" carry
                    // the quantity and its unit as read from ob_Ilosc and ob_Jm.
                    rlHref.Add("number", rlJSONObject.DocNumber);
                    rlHref.Add("date", Cl_Converter.ConvertDateTimeToLong(rlJSONObject.IssueDate));
                    rlHref.Add("count", rlJSONObject.Quantity);
                    rlHref.Add("um", rlJSONObject.UoM);
                    rlHref.Add("priceNet", rlJSONObject.PriceNet);
                    rlHref.Add("discount", rlJSONObject.Discount);
                    
                    rlJSONObjectsList.Add(rlHref);
                }

                // The catch around this only rethrows with the original stack trace, so any
                // failure during conversion or encoding reaches the caller unchanged.
                return JSON.JSON.JsonEncode(rlJSONObjectsList);
            }
            catch
            {
                throw;
            }
        }
    }
}
