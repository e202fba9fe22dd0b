/*
 * Serves two feeds to a device in packet-based sync: price headers and price connections. Each
 * feed has a count call that asks the base class for a packet count and runs that feed's END step
 * when the count is zero. Each also has a list call that runs a stored procedure for the device id
 * and row count, maps rows into ClE_Price or ClE_PriceConnection, and encodes them through
 * whichever ConvertToJSON overload matches the list's element type. Header dates that are null are
 * replaced by fixed bounds before encoding. The OK and END steps tag the two feeds "prices" and
 * "connections" under the shared "leocp" name.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Data;
using System.Collections;
using LorneRia.Entity;
using MobileBase.Buisness;
using JSON;
using MobileBase.Utilities;

namespace LorneRia.Buisness
{
    public class ClM_Prices : ClM_Object
    {
        public static string PricesCountGet(SqlConnection vrpConnection, string vrpDeviceId, int vrpPacketSize, int vrpExistingCount)
        {
            try
            {
                int vrlPackageCount = GetCount(vrpConnection, vrpDeviceId, "sp_mob_BrarevelPricesPacketCount", vrpExistingCount);
                // A zero packet count runs PricesListEND before the reply is returned.
                if (vrlPackageCount == 0)
                {
                    PricesListEND(vrpConnection, vrpDeviceId);
                }

                // For example, 5 returned, 1 existing and a packet size of 100 give 5 + 100 = 105.
                return ConvertCountToJSON(vrlPackageCount + (vrpExistingCount * vrpPacketSize), vrpPacketSize);
            }
            catch
            {
                
                throw;
            }
        }

        public static string PricesList(SqlConnection vrpConnection, string vrpDeviceId, int vrpNumOfRecords)
        {
            using (SqlCommand vrlCommand = new SqlCommand("sp_mob_BrarevelPricesList"))
            {
                vrlCommand.CommandType = CommandType.StoredProcedure;
                vrlCommand.Connection = vrpConnection;
                // Each row becomes one ClE_Price; a null column leaves its field at the default,
                // except for the two dates, which get fixed fallbacks.
                List<ClE_Price> vrlPrices = new List<ClE_Price>();

                SqlParameter vrlpDeviceId = new SqlParameter("@device_id", SqlDbType.VarChar) { Value = vrpDeviceId };
                SqlParameter vrlpNumberOfRecords = new SqlParameter("@numberofrecords", SqlDbType.Int) { Value = vrpNumOfRecords };

                vrlCommand.Parameters.Add(vrlpDeviceId);
                vrlCommand.Parameters.Add(vrlpNumberOfRecords);

                try
                {
                    using (SqlDataReader vrlReader = vrlCommand.ExecuteReader())
                    {
                        while (vrlReader.Read())
                        {
                            ClE_Price vrlPrice = new ClE_Price();

                            if (vrlReader["zr_Id"] != DBNull.Value)
                            {
                                vrlPrice.Id = Convert.ToInt32(vrlReader["zr_Id"]);
                            }
                            if (vrlReader["zr_Nazwa"] != DBNull.Value)
                            {
                                // A null name leaves Name null, and that null is what gets handed
                                // to the encoder.
                                vrlPrice.Name = Convert.ToString(vrlReader["zr_Nazwa"]);
                            }
                            // An open start date is replaced with the fixed early bound set below,
                            // and an open end date with the fixed far bound, so every row reaches
                            // ConvertDateTimeToLong with a concrete range.
                            if (vrlReader["zr_DataOd"] != DBNull.Value)
                            {
                                vrlPrice.StartDate = Convert.ToDateTime(vrlReader["zr_DataOd"]);
                            }
                            else
                            {
                                vrlPrice.StartDate = new DateTime(1970, 1, 1, 0, 0, 0);
                            }
                            if (vrlReader["zr_DataDo"] != DBNull.Value)
                            {
                                vrlPrice.EndDate = Convert.ToDateTime(vrlReader["zr_DataDo"]);
                            }
                            else
                            {
                                // Only a null end date is replaced; any real end date, even one
                                // later than this bound, passes through unchanged.
                                vrlPrice.EndDate = new DateTime(2100, 1, 1, 0, 0, 0);
                            }                            
                            // A null price level leaves 0.
                            if (vrlReader["zr_PoziomCeny"] != DBNull.Value)
                            {
                                vrlPrice.PriceLevel = Convert.ToInt32(vrlReader["zr_PoziomCeny"]);
                            }

                            vrlPrices.Add(vrlPrice);
                        }

                        vrlReader.Close();
                    }

                    // Overload resolution on List<ClE_Price> picks the header encoder, not the
                    // connection encoder below.
                    return ConvertToJSON(vrlPrices);
                }
                catch
                {
                    throw;
                }
            }
        }

        public static void PricesListOK(SqlConnection vrpConnection, int vrpPacketSize, string vrpDeviceId)
        {
            ProcedureOK(vrpConnection, vrpPacketSize, vrpDeviceId, "leocp", "prices");
        }

        public static void PricesListEND(SqlConnection vrpConnection, string vrpDeviceId)
        {
            ProcedureEND(vrpConnection, vrpDeviceId, "leocp", "prices");
        }

        #region private method
        /// <summary>
        /// It converts a List of ClE_Price into a String that represents a JavaScript array.
        /// </summary>
        internal static string ConvertToJSON(List<ClE_Price> vrPrices)
        {
            try
            {
                ArrayList vrlArrayPrices = new ArrayList();
                foreach(ClE_Price vrlPrice in vrPrices)
	            {
                    // Dates go out as the numbers ConvertDateTimeToLong returns, not as text. Both
                    // ls_active and syncType are the constant 1 for every price row.
                    Hashtable vrlVisit = new Hashtable();
                    vrlVisit.Add("ls_id", vrlPrice.Id);
                    vrlVisit.Add("syncType", 1);
                    vrlVisit.Add("ls_name", vrlPrice.Name);
                    vrlVisit.Add("ls_datefrom", Cl_Converter.ConvertDateTimeToLong(vrlPrice.StartDate));
                    vrlVisit.Add("ls_dateto", Cl_Converter.ConvertDateTimeToLong(vrlPrice.EndDate));
                    vrlVisit.Add("ls_pricelevel", vrlPrice.PriceLevel);
                    vrlVisit.Add("ls_active", 1);

                    vrlArrayPrices.Add(vrlVisit);
	            }

                return JSON.JSON.JsonEncode(vrlArrayPrices);
            }
            catch
            {
                throw;
            }
        }
        #endregion

        #region PRICESCONNECTIONS
        public static string PricesConnectionsCountGet(SqlConnection vrpConnection, string vrpDeviceId, int vrpPacketSize, int vrpExistingCount)
        {
            try
            {
                // This follows the same count pattern for connection rows, with
                // PricesConnectionsListEND on a zero count.
                int vrlPackageCount = GetCount(vrpConnection, vrpDeviceId, "sp_mob_BrarevelPricesConnectionsPacketCount", vrpExistingCount);
                if (vrlPackageCount == 0)
                {
                    PricesConnectionsListEND(vrpConnection, vrpDeviceId);
                }

                // With 0 returned, 3 existing and a packet size of 20, the total is 60, and the
                // end step has already run.
                return ConvertCountToJSON(vrlPackageCount + (vrpExistingCount * vrpPacketSize), vrpPacketSize);
            }
            catch
            {

                throw;
            }
        }

        public static string PricesConnectionsList(SqlConnection vrpConnection, string vrpDeviceId, int vrpNumOfRecords)
        {
            using (SqlCommand vrlCommand = new SqlCommand("sp_mob_BrarevelPricesConnectionsList"))
            {
                vrlCommand.CommandType = CommandType.StoredProcedure;
                vrlCommand.Connection = vrpConnection;
                // Each row becomes one ClE_PriceConnection holding a type, a price id, an object
                // id and two decimal values; null columns leave 0.
                List<ClE_PriceConnection> vrlPriceConnection = new List<ClE_PriceConnection>();

                SqlParameter vrlpDeviceId = new SqlParameter("@device_id", SqlDbType.VarChar) { Value = vrpDeviceId };
                SqlParameter vrlpNumberOfRecords = new SqlParameter("@numberofrecords", SqlDbType.Int) { Value = vrpNumOfRecords };

                vrlCommand.Parameters.Add(vrlpDeviceId);
                vrlCommand.Parameters.Add(vrlpNumberOfRecords);

                try
                {
                    using (SqlDataReader vrlReader = vrlCommand.ExecuteReader())
                    {
                        while (vrlReader.Read())
                        {
                            ClE_PriceConnection vrlPriceConnections = new ClE_PriceConnection();

                            if (vrlReader["zrp_Id"] != DBNull.Value)
                            {
                                vrlPriceConnections.Id = Convert.ToInt32(vrlReader["zrp_Id"]);
                            }
                            if (vrlReader["zrp_Typ"] != DBNull.Value)
                            {
                                vrlPriceConnections.Type = Convert.ToInt32(vrlReader["zrp_typ"]);
                            }
                            if (vrlReader["zrp_ZestawId"] != DBNull.Value)
                            {
                                vrlPriceConnections.PriceId = Convert.ToInt32(vrlReader["zrp_ZestawId"]);
                            }
                            if (vrlReader["zrp_ObiektId"] != DBNull.Value)
                            {
                                vrlPriceConnections.ObjectId = Convert.ToInt32(vrlReader["zrp_ObiektId"]);
                            }
                            // Both values are read as decimals; a null in either column stays 0
                            // and is sent as 0.
                            if (vrlReader["zrp_Wartosc"] != DBNull.Value)
                            {
                                vrlPriceConnections.Value1 = Convert.ToDecimal(vrlReader["zrp_Wartosc"]);
                            }
                            if (vrlReader["zrp_Wartosc2"] != DBNull.Value)
                            {
                                vrlPriceConnections.Value2 = Convert.ToDecimal(vrlReader["zrp_Wartosc2"]);
                            }                           

                            vrlPriceConnection.Add(vrlPriceConnections);
                        }

                        vrlReader.Close();
                    }

                    // Overload resolution on List<ClE_PriceConnection> picks the connection
                    // encoder.
                    return ConvertToJSON(vrlPriceConnection);
                }
                catch
                {
                    throw;
                }
            }
        }

        #region private method
        /// <summary>
        /// It converts a List of ClE_PriceConnection into a String that represents a JavaScript array.
        /// </summary>
        internal static string ConvertToJSON(List<ClE_PriceConnection> vrpPriceConnections)
        {
            try
            {
                ArrayList vrlArrayPriceConnections = new ArrayList();
                foreach (ClE_PriceConnection vrlPriceConnection in vrpPriceConnections)
                {
                    Hashtable vrlConnection = new Hashtable();
                    // Each entity property maps to exactly one lsl_ key, and syncType is fixed at
                    // 1; the lsl_ls_id value comes from PriceId.
                    vrlConnection.Add("lsl_id", vrlPriceConnection.Id);
                    vrlConnection.Add("syncType", 1);
                    vrlConnection.Add("lsl_type", vrlPriceConnection.Type);
                    vrlConnection.Add("lsl_ls_id", vrlPriceConnection.PriceId);
                    vrlConnection.Add("lsl_ob_id", vrlPriceConnection.ObjectId);
                    vrlConnection.Add("lsl_val", vrlPriceConnection.Value1);
                    vrlConnection.Add("lsl_val2", vrlPriceConnection.Value2);

                    vrlArrayPriceConnections.Add(vrlConnection);
                }

                return JSON.JSON.JsonEncode(vrlArrayPriceConnections);
            }
            catch
            {
                throw;
            }
        }
        #endregion

        public static void PricesConnectionsListEND(SqlConnection vrpConnection, string vrpDeviceId)
        {
            // The END and OK steps for connections share the "connections" tag, which is separate
            // from the "prices" tag used by the header feed.
            ProcedureEND(vrpConnection, vrpDeviceId, "leocp", "connections");
        }

        public static void PricesConnectionsListOK(SqlConnection vrpConnection, int vrpPacketSize, string vrpDeviceId)
        {
            ProcedureOK(vrpConnection, vrpPacketSize, vrpDeviceId, "leocp", "connections");
        }
        #endregion
    }
}
