/*
 * Serves cake serial number ranges to a mobile device in packets and stores the positions the
 * device reports back. A round starts with CakeSerialNumberCountGet, which gets the pending row
 * count from the base class and closes the round at once when nothing is pending.
 * CakeSerialNumberList then reads one packet through a stored procedure, maps each row to an
 * entity and encodes the entities as JSON. CakeSerialNumberListOK and CakeSerialNumberListEND pass
 * packet receipt and round end to base-class procedures keyed on csnp_Id. CakeSerialNumberSave
 * works in the other direction and writes device data inside one transaction.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Collections;
using System.Collections.Generic;
using MobileBase.Utilities;
using JSON;
using draroLio.Entity;
using MobileBase.Buisness;


namespace draroLio.Buisness
{
  public class ClM_CakeSerialNumber : MobileBase.Buisness.ClM_Object
  {

    /// <summary>
    /// Returns as JSON the total expected count, which is the rows still pending plus the rows
    /// already delivered in earlier packets. With a packet size of 50, two packets already sent and
    /// 7 rows pending, the total passed on is 7 + 2 * 50 = 107.
    /// </summary>
    public static string CakeSerialNumberCountGet(SqlConnection vrpConnection, int vrpPacketSize, string vrpDeviceId, int vrpExistingCount)
    {
      int numberOfRecords = GetCount(vrpConnection, vrpDeviceId, "sp_mob_CakeSerialNumberCount", vrpExistingCount);
      // When nothing is pending, the end step runs before the count is returned, so a zero count
      // still closes the round on the server.
      if (numberOfRecords == 0)
      {
        CakeSerialNumberListEND(vrpConnection, vrpDeviceId);
      }
      return ConvertCountToJSON(numberOfRecords + (vrpExistingCount * vrpPacketSize), vrpPacketSize);
    }



    /// <summary>
    /// Reads one packet of rows for the device. The stored procedure receives the packet size and
    /// device id and picks which rows are returned.
    /// </summary>
    public static string CakeSerialNumberList(SqlConnection vrpConnection, int vrpPacketSize, String vrpDeviceId)
    {
      SqlCommand cmd = new SqlCommand();
      cmd.CommandText = "sp_mob_CakeSerialNumberList";
      cmd.CommandType = CommandType.StoredProcedure;
      cmd.Connection = vrpConnection;
      using (SqlCommand myCommand = cmd)
      {
        List<ClE_CakeSerialNumber> returnList = new List<ClE_CakeSerialNumber>();
        ClE_CakeSerialNumber lE_CakeSerialNumber = null;

        SqlParameter paramPacketSize = new SqlParameter("@packetSize", SqlDbType.Int);
        paramPacketSize.Value = vrpPacketSize;

        SqlParameter paramDeviceId = new SqlParameter("@device_id", SqlDbType.VarChar);
        paramDeviceId.Value = vrpDeviceId;

        // Parameters of a stored procedure are matched by name, so the order of these two Add
        // calls does not matter.
        myCommand.Parameters.Add(paramDeviceId);
        myCommand.Parameters.Add(paramPacketSize);

        using (SqlDataReader dr = myCommand.ExecuteReader())
        {
          while (dr.Read())
          {
            lE_CakeSerialNumber = new ClE_CakeSerialNumber();
            // Each column is copied only when it is not NULL. A NULL column leaves the property at
            // whatever value a new ClE_CakeSerialNumber holds.
            if (dr["csnp_Id"] != DBNull.Value)
            {
              lE_CakeSerialNumber.Id = Convert.ToInt32(dr["csnp_Id"]);
            }
            if (dr["csnp_de_Id"] != DBNull.Value)
            {
              lE_CakeSerialNumber.DeviceId = Convert.ToInt32(dr["csnp_de_Id"]);
            }
            if (dr["csnp_ValueFrom"] != DBNull.Value)
            {
              lE_CakeSerialNumber.ValueFrom = Convert.ToInt32(dr["csnp_ValueFrom"]);
            }
            if (dr["csnp_ValueTo"] != DBNull.Value)
            {
              lE_CakeSerialNumber.ValueTo = Convert.ToInt32(dr["csnp_ValueTo"]);
            }
            if (dr["csnp_ActualNumber"] != DBNull.Value)
            {
              lE_CakeSerialNumber.ActualNumber = Convert.ToString(dr["csnp_ActualNumber"]);
            }
            if (dr["csnp_ActualValue"] != DBNull.Value)
            {
              lE_CakeSerialNumber.ActualValue = Convert.ToInt32(dr["csnp_ActualValue"]);
            }
            
            if (dr["csnp_Active"] != DBNull.Value)
            {
              lE_CakeSerialNumber.Active = Convert.ToInt16(dr["csnp_Active"]);
            }
            if (dr["csnp_Timestamp"] != DBNull.Value)
            {
              lE_CakeSerialNumber.Timestamp = Convert.ToDateTime(dr["csnp_Timestamp"]);
            }
            // db_operationtype becomes SyncType, which ConvertToJSON uses to choose the key name
            // for the id.
            if (dr["db_operationtype"] != DBNull.Value)
            {
              lE_CakeSerialNumber.SyncType = Convert.ToInt16(dr["db_operationtype"]);
            }
            returnList.Add(lE_CakeSerialNumber);
          }
          dr.Close();
        }
        return ConvertToJSON(returnList);
      }
    }

    private static string ConvertToJSON(List<ClE_CakeSerialNumber> vrpSizeList)
    {
      ArrayList resultList = new ArrayList();
      foreach (ClE_CakeSerialNumber currentSize in vrpSizeList)
      {
        Hashtable currentCake = new Hashtable();

        // SyncType 0 writes the id under "id" and 1 writes it under "csnp_Id". Any other value
        // writes neither syncType nor an id key, while the remaining fields are still added.
        if (currentSize.SyncType == 0)
        {
          currentCake.Add("syncType", 0);
          currentCake.Add("id", currentSize.Id);
        }
        if (currentSize.SyncType == 1)
        {
          currentCake.Add("syncType", 1);
          currentCake.Add("csnp_Id", currentSize.Id);
        }
        currentCake.Add("csnp_de_Id", currentSize.DeviceId);
        currentCake.Add("csnp_ValueFrom", currentSize.ValueFrom);
        currentCake.Add("csnp_ValueTo", currentSize.ValueTo);
        currentCake.Add("csnp_ActualNumber", currentSize.ActualNumber);
        currentCake.Add("csnp_ActualValue", currentSize.ActualValue);
        currentCake.Add("csnp_Active", currentSize.Active);
        // The timestamp is sent as a long from Cl_Converter, the same form that
        // CakeSerialNumberSave turns back into a DateTime.
        currentCake.Add("csnp_Timestamp", Cl_Converter.ConvertDateTimeToLong(currentSize.Timestamp));

        resultList.Add(currentCake);
      }
      return JSON.JSON.JsonEncode(resultList);
    }

    public static void CakeSerialNumberListOK(SqlConnection vrpConnection, int vrpNumberOfRecords, string vrpDeviceId)
    {
      ProcedureOK(vrpConnection, vrpNumberOfRecords, vrpDeviceId, "csnp_Id", null, null);
    }

    public static void CakeSerialNumberListEND(SqlConnection vrpConnection, string vrpDeviceId)
    {
      ProcedureEND(vrpConnection, vrpDeviceId, "csnp_Id", null, null);
    }

    /// <summary>
    /// Saves the serial number positions the device has reached, all in one transaction, and
    /// answers with the ranges whose save touched a row.
    /// </summary>
    public static string CakeSerialNumberSave(SqlConnection vrpConnection, string vrpDeviceId, ArrayList vrpData)
    {
      ArrayList result = new ArrayList();
      // One transaction covers every entity, so either all saves commit or none do.
      using (SqlTransaction transaction = vrpConnection.BeginTransaction("dalnoTiaCakeSerialNumberSave"))
      {
        try
        {
          using (SqlCommand dbCommand = new SqlCommand("sp_mob_CakeSerialNumberSave"))
          {
            dbCommand.CommandType = CommandType.StoredProcedure;
            dbCommand.Connection = vrpConnection;
            dbCommand.Transaction = transaction;

            // The parameters are created once and only their values change for each entity, so one
            // command is executed once for each Hashtable in vrpData.
            SqlParameter paramId = new SqlParameter("@csnp_id", SqlDbType.Int);
            SqlParameter paramActualNumber = new SqlParameter("@actualNumber", SqlDbType.VarChar);
            SqlParameter paramActualValue = new SqlParameter("@actualValue", SqlDbType.Int);
            SqlParameter paramTimestamp = new SqlParameter("@timestamp", SqlDbType.DateTime);
            SqlParameter paramDeviceID = new SqlParameter("@deviceID", SqlDbType.VarChar);
            paramDeviceID.Value = vrpDeviceId;

            dbCommand.Parameters.Add(paramId);
            dbCommand.Parameters.Add(paramActualNumber);
            dbCommand.Parameters.Add(paramActualValue);
            dbCommand.Parameters.Add(paramTimestamp);
            dbCommand.Parameters.Add(paramDeviceID);

            // Each element must be a Hashtable. Any other element makes the loop throw, and the
            // catch below turns that into a rollback.
            foreach (Hashtable entity in vrpData)
            {
              paramId.Value = Convert.ToInt32(entity["csnp_Id"]);
              paramActualNumber.Value = Convert.ToString(entity["csnp_ActualNumber"]);
              paramActualValue.Value = Convert.ToInt32(entity["csnp_ActualValue"]);
              paramTimestamp.Value = Cl_Converter.ConvertLongToDateTime(Convert.ToInt64(entity["csnp_Timestamp"]));

              // Only saves that report touching at least one row are acknowledged. A result of 0,
              // or of -1 when row counts are not reported, leaves the entity out of the reply.
              if (dbCommand.ExecuteNonQuery() > 0)
              {
                Hashtable item = new Hashtable();
                // The reply echoes the device's own csnp_Id value and marks it with csnp_Sync 1.
                item.Add("csnp_Id", entity["csnp_Id"]);
                item.Add("csnp_Sync", 1);
                result.Add(item);
              }
            }
          }
          transaction.Commit();
        }
        catch
        {
          // On any failure the whole batch is undone and the exception is rethrown, so the caller
          // gets no JSON for a partial save.
          transaction.Rollback();
          throw;
        }
      }
      return JSON.JSON.JsonEncode(result);
    }
  }
}
