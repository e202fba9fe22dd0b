/*
 * Serves common discount rows to a device in packet-based sync. DiscountsCountGet asks the base
 * class for a packet count through one stored procedure and runs CommonDiscListEND when that count
 * is zero. It then returns an adjusted total as JSON. DiscountsList runs a second stored procedure
 * for the same device id, maps each row into a ClE_Common and encodes the list through
 * ConvertToJSON. CommonDiscListOK and CommonDiscListEND pass the same "leocp" name and "common"
 * tag to the shared base-class steps, so that pair and the device id tie this feed's count, list,
 * OK and END calls together.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Data;
using System.Collections;
using MobileBase.Buisness;
using JSON;
using LorneRia.Entity;

namespace LorneRia.Buisness
{
    public class ClM_CommonDiscounts : ClM_Object
    {
        public static string DiscountsCountGet(SqlConnection vrpConnection, string vrpDeviceId, int vrpPacketSize, int vrpExistingCount)
        {
            try
            {
                int vrlPackageCount = GetCount(vrpConnection, vrpDeviceId, "sp_mob_BrarevelCommonDiscPacketCount", vrpExistingCount);
                // A zero count runs the end step before the reply is built, so a caller that
                // receives a total with no new packets has already had CommonDiscListEND run for
                // its device.
                if (vrlPackageCount == 0)
                {
                    CommonDiscListEND(vrpConnection, vrpDeviceId);
                }

                // The total adds the existing count scaled by the packet size to what GetCount
                // returned; for example, 3 returned, 2 existing and a packet size of 100 give 3 +
                // 200 = 203.
                return ConvertCountToJSON(vrlPackageCount + (vrpExistingCount * vrpPacketSize), vrpPacketSize);
            }
            catch
            {

                // A bare throw rethrows with the original stack trace, so the caller sees the
                // database or base-class error unchanged.
                throw;
            }
        }

        public static string DiscountsList(SqlConnection vrpConnection, string vrpDeviceId, int vrpNumOfRecords)
        {
            // The connection is only attached here and never opened or closed; ExecuteReader needs
            // it already open, and it stays open for the caller after this method.
            using (SqlCommand vrlCommand = new SqlCommand("sp_mob_BrarevelCommonDiscList"))
            {
                vrlCommand.CommandType = CommandType.StoredProcedure;
                vrlCommand.Connection = vrpConnection;
                List<ClE_Common> vrlCommonDiscounts = new List<ClE_Common>();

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
                            ClE_Common vrlCommon = new ClE_Common();

                            // Each column is copied only when it is not DBNull; a null leaves the
                            // entity default of 0, so a null type, object id or value is sent as
                            // 0.
                            if (vrlReader["zb_Typ"] != DBNull.Value)
                            {
                                vrlCommon.Type = Convert.ToInt32(vrlReader["zb_Typ"]);
                            }
                            if (vrlReader["zb_ObiektId"] != DBNull.Value)
                            {
                                vrlCommon.Id1 = Convert.ToInt32(vrlReader["zb_ObiektId"]);
                            }
                            if (vrlReader["zb_Wartosc"] != DBNull.Value)
                            {
                                vrlCommon.Value = Convert.ToDecimal(vrlReader["zb_Wartosc"]);
                            }

                            vrlCommonDiscounts.Add(vrlCommon);
                        }

                        // Closing the reader frees the caller's connection for its next command
                        // before the using block disposes the reader.
                        vrlReader.Close();
                    }

                    return ConvertToJSON(vrlCommonDiscounts);
                }
                catch
                {
                    throw;
                }
            }
        }

        public static void CommonDiscListOK(SqlConnection vrpConnection, int vrpPacketSize, string vrpDeviceId)
        {
            ProcedureOK(vrpConnection, vrpPacketSize, vrpDeviceId, "leocp", "common");
        }

        public static void CommonDiscListEND(SqlConnection vrpConnection, string vrpDeviceId)
        {
            ProcedureEND(vrpConnection, vrpDeviceId, "leocp", "common");
        }

        #region private method
        /// <summary>
        /// It converts a List of ClE_Common into a String that represents a JavaScript array.  
        /// </summary>
        internal static string ConvertToJSON(List<ClE_Common> vrpCommonDiscounts)
        {
            try
            {
                ArrayList vrlArrayCommonDiscounts = new ArrayList();
                foreach (ClE_Common vrlCommon in vrpCommonDiscounts)
                {
                    Hashtable vrlCommonDiscount = new Hashtable();
                    vrlCommonDiscount.Add("lsa_type", vrlCommon.Type);
                    // Every row is tagged with the constant syncType 1; Type, Value and Id1 go out
                    // under the lsa_ keys, and Id2 is never sent.
                    vrlCommonDiscount.Add("syncType", 1);
                    vrlCommonDiscount.Add("lsa_val", vrlCommon.Value);
                    vrlCommonDiscount.Add("lsa_ob_id", vrlCommon.Id1);

                    vrlArrayCommonDiscounts.Add(vrlCommonDiscount);
                }

                return JSON.JSON.JsonEncode(vrlArrayCommonDiscounts);
            }
            catch
            {
                throw;
            }
        }
        #endregion
    }
}
