/*
 * Serves cake size records to a mobile device, either as a full download in packets or as a list
 * of changes relative to a timestamp. CakeSizeCountGet reports the total count and ends the round
 * when nothing is pending. CakeSizeList reads one packet through a stored procedure, and
 * CakeSizeChangesList reads changed rows for a given timestamp. Both map rows into ClE_CakeSize
 * entities, which the shared ConvertToJSON encodes. The OK and END methods pass receipt and round
 * end to base-class procedures keyed on ccs_id, and the changes pair also passes the timestamp.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using JSON;
using MobileBase.Utilities;
using MobileBase.Buisness;
using draroLio.Entity;

namespace draroLio.Buisness
{
  public class ClM_CakeSize : ClM_Object
  {
    /// <summary>
    /// The total is pending rows plus rows already delivered. With a packet size of 100, one
    /// earlier packet and 0 pending, it is 0 + 1 * 100 = 100, and because the pending count is 0
    /// the end step below runs first.
    /// </summary>
    public static string CakeSizeCountGet(SqlConnection vrpConnection, int vrpPacketSize, string vrpDeviceId, int vrpExistingCount)
    {
      int numberOfRecords = GetCount(vrpConnection, vrpDeviceId, "sp_mob_CakeSizeCount", vrpExistingCount);
      if (numberOfRecords == 0)
      {
        CakeSizeListEND(vrpConnection, vrpDeviceId);
      }
      return ConvertCountToJSON(numberOfRecords + (vrpExistingCount * vrpPacketSize), vrpPacketSize);
    }

    /// <summary>
    /// Every row of the full list is marked SyncType 1, so its JSON always carries syncType 1 and
    /// puts the id under ccs_id.
    /// </summary>
    public static string CakeSizeList(SqlConnection vrpConnection, int vrpPacketSize, string vrpDeviceId)
    {
      SqlCommand cmd = new SqlCommand();
      cmd.CommandText = "sp_mob_CakeSizeList";
      cmd.CommandType = CommandType.StoredProcedure;
      cmd.Connection = vrpConnection;
      using (SqlCommand myCommand = cmd)
      {
        List<ClE_CakeSize> returnList = new List<ClE_CakeSize>();
        ClE_CakeSize lE_CakeSize = null;

        SqlParameter paramPacketSize = new SqlParameter("@packetSize", SqlDbType.Int);
        paramPacketSize.Value = vrpPacketSize;

        SqlParameter paramDeviceId = new SqlParameter("@device_id", SqlDbType.VarChar);
        paramDeviceId.Value = vrpDeviceId;

        myCommand.Parameters.Add(paramDeviceId);
        myCommand.Parameters.Add(paramPacketSize);

        using (SqlDataReader dr = myCommand.ExecuteReader())
        {
          while (dr.Read())
          {
            lE_CakeSize = new ClE_CakeSize();
            // Only non-NULL columns are copied. A NULL leaves the property at the value a new
            // ClE_CakeSize holds.
            if (dr["ccs_id"] != DBNull.Value)
            {
              lE_CakeSize.Id = Convert.ToInt32(dr["ccs_id"]);
            }
            if (dr["ccs_symbol"] != DBNull.Value)
            {
              lE_CakeSize.Symbol = Convert.ToString(dr["ccs_symbol"]);
            }
            if (dr["ccs_name"] != DBNull.Value)
            {
              lE_CakeSize.Name = Convert.ToString(dr["ccs_name"]);
            }
            if (dr["ccs_x"] != DBNull.Value)
            {
              lE_CakeSize.X = Convert.ToInt32(dr["ccs_x"]);
            }
            if (dr["ccs_y"] != DBNull.Value)
            {
              lE_CakeSize.Y = Convert.ToInt32(dr["ccs_y"]);
            }
            if (dr["ccs_z"] != DBNull.Value)
            {
              lE_CakeSize.Z = Convert.ToInt32(dr["ccs_z"]);
            }
            if (dr["ccs_xv_solid"] != DBNull.Value)
            {
              lE_CakeSize.SolidId = Convert.ToInt32(dr["ccs_xv_solid"]);
            }
            if (dr["ccs_portionfrom"] != DBNull.Value)
            {
              lE_CakeSize.PortionFrom = Convert.ToInt32(dr["ccs_portionfrom"]);
            }
            if (dr["ccs_portionto"] != DBNull.Value)
            {
              lE_CakeSize.PortionTo = Convert.ToInt32(dr["ccs_portionto"]);
            }
            if (dr["ccs_active"] != DBNull.Value)
            {
              // ccs_active is converted to a byte, so a stored value above 255 makes
              // Convert.ToByte throw an OverflowException, which aborts the whole list.
              lE_CakeSize.Active = Convert.ToByte(dr["ccs_active"]);
            }
            if (dr["ccs_notes"] != DBNull.Value)
            {
              lE_CakeSize.Notes = Convert.ToString(dr["ccs_notes"]);
            }
            // This query's rows are not read for db_operationtype, so SyncType is set directly.
            // ConvertToJSON relies on it to pick the id key.
            lE_CakeSize.SyncType = 1;
            returnList.Add(lE_CakeSize);
          }
          dr.Close();
        }
        return ConvertToJSON(returnList);
      }
    }

    private static string ConvertToJSON(List<ClE_CakeSize> vrpSizeList)
    {
      ArrayList resultList = new ArrayList();
      foreach (ClE_CakeSize currentSize in vrpSizeList)
      {
        Hashtable currentCake = new Hashtable();

        // SyncType 0 keys the id as "id" and 1 keys it as "ccs_id". Any other value omits both
        // syncType and the id, while every other field is still added.
        if (currentSize.SyncType == 0)
        {
          currentCake.Add("syncType", 0);
          currentCake.Add("id", currentSize.Id);
        }
        if (currentSize.SyncType == 1)
        {
          currentCake.Add("syncType", 1);
          currentCake.Add("ccs_id", currentSize.Id);
        }
        currentCake.Add("ccs_symbol", currentSize.Symbol);
        currentCake.Add("ccs_name", currentSize.Name);
        currentCake.Add("ccs_x", currentSize.X);
        currentCake.Add("ccs_y", currentSize.Y);
        currentCake.Add("ccs_z", currentSize.Z); 
        currentCake.Add("ccs_xv_solid", currentSize.SolidId); 
        currentCake.Add("ccs_portionfrom", currentSize.PortionFrom); 
        currentCake.Add("ccs_portionto", currentSize.PortionTo); 
        currentCake.Add("ccs_active", currentSize.Active); 
        currentCake.Add("ccs_notes", currentSize.Notes);       
        resultList.Add(currentCake);
      }
      return JSON.JSON.JsonEncode(resultList);
    }

    public static void CakeSizeListOK(SqlConnection vrpConnection, int vrpNumberOfRecords, string vrpDeviceId)
    {
      ProcedureOK(vrpConnection, vrpNumberOfRecords, vrpDeviceId, "ccs_id", null, null);
    }

    public static void CakeSizeListEND(SqlConnection vrpConnection, string vrpDeviceId)
    {
        ProcedureEND(vrpConnection, vrpDeviceId, "ccs_id", null, null);

    }

    /// <summary>
    /// Reads changed rows for the device, passing vrpTimestamp and vrpNumberOfRecords to the
    /// procedure. Unlike the full list, SyncType here comes from each row's db_operationtype, so
    /// the JSON can use either id key.
    /// </summary>
    public static string CakeSizeChangesList(SqlConnection vrpConnection, int vrpNumberOfRecords, long vrpTimestamp, string vrpDeviceId)
    {
      SqlCommand cmd = new SqlCommand();
      cmd.CommandText = "sp_mob_CakeSizeChangesList";
      cmd.CommandType = CommandType.StoredProcedure;
      cmd.Connection = vrpConnection;
      using (SqlCommand myCommand = cmd)
      {
        List<ClE_CakeSize> returnList = new List<ClE_CakeSize>();
        ClE_CakeSize lE_CakeSize = null;



        SqlParameter paramNumberOfRecords = new SqlParameter("@numberofrecords", SqlDbType.Int);
        // Input is already the default direction of a SqlParameter, so setting it only states the
        // intent.
        paramNumberOfRecords.Direction = ParameterDirection.Input;
        paramNumberOfRecords.Value = vrpNumberOfRecords;

        SqlParameter paramDeviceId = new SqlParameter("@device_id", SqlDbType.VarChar);
        paramDeviceId.Direction = ParameterDirection.Input;
        paramDeviceId.Value = vrpDeviceId;

        // The timestamp stays a long and goes to the procedure as BigInt, so no DateTime
        // conversion happens here.
        SqlParameter paramTimestamp = new SqlParameter("@timestamp", SqlDbType.BigInt);
        paramTimestamp.Direction = ParameterDirection.Input;
        paramTimestamp.Value = vrpTimestamp;

        myCommand.Parameters.Add(paramTimestamp);
        myCommand.Parameters.Add(paramNumberOfRecords);
        myCommand.Parameters.Add(paramDeviceId);

        using (SqlDataReader dr = myCommand.ExecuteReader())
        {
          while (dr.Read())
          {
            lE_CakeSize = new ClE_CakeSize();
            if (dr["ccs_id"] != DBNull.Value)
            {
              lE_CakeSize.Id = Convert.ToInt32(dr["ccs_id"]);
            }
            if (dr["ccs_symbol"] != DBNull.Value)
            {
              lE_CakeSize.Symbol = Convert.ToString(dr["ccs_symbol"]);
            }
            if (dr["ccs_name"] != DBNull.Value)
            {
              lE_CakeSize.Name = Convert.ToString(dr["ccs_name"]);
            }
            if (dr["ccs_x"] != DBNull.Value)
            {
              lE_CakeSize.X = Convert.ToInt32(dr["ccs_x"]);
            }
            if (dr["ccs_y"] != DBNull.Value)
            {
              lE_CakeSize.Y = Convert.ToInt32(dr["ccs_y"]);
            }
            if (dr["ccs_z"] != DBNull.Value)
            {
              lE_CakeSize.Z = Convert.ToInt32(dr["ccs_z"]);
            }
            if (dr["ccs_xv_solid"] != DBNull.Value)
            {
              lE_CakeSize.SolidId = Convert.ToInt32(dr["ccs_xv_solid"]);
            }
            if (dr["ccs_portionfrom"] != DBNull.Value)
            {
              lE_CakeSize.PortionFrom = Convert.ToInt32(dr["ccs_portionfrom"]);
            }
            if (dr["ccs_portionto"] != DBNull.Value)
            {
              lE_CakeSize.PortionTo = Convert.ToInt32(dr["ccs_portionto"]);
            }
            if (dr["ccs_active"] != DBNull.Value)
            {
              lE_CakeSize.Active = Convert.ToByte(dr["ccs_active"]);
            }
            if (dr["ccs_notes"] != DBNull.Value)
            {
              lE_CakeSize.Notes = Convert.ToString(dr["ccs_notes"]);
            }
            
            // A NULL db_operationtype leaves SyncType at its default value, and that value then
            // decides whether ConvertToJSON writes an id key at all.
            if (dr["db_operationtype"] != DBNull.Value)
            {
              lE_CakeSize.SyncType = Convert.ToInt16(dr["db_operationtype"]);
            }
            returnList.Add(lE_CakeSize);
          }
          dr.Close();
        }
        return ConvertToJSON(returnList);
      }
    }

    /// <summary>
    /// Unlike CakeSizeListOK, this takes the timestamp and passes it as the last argument of the
    /// base call.
    /// </summary>
    public static void CakeSizeChangesListOK(SqlConnection vrpConnection, int vrpNumberOfRecords, string vrpDeviceId, long vrpTimestamp)
    {
        ProcedureModifiedOKNew(vrpConnection, vrpNumberOfRecords, vrpDeviceId, "ccs_id", null, null, vrpTimestamp);
    }

    /// <summary>
    /// Here the timestamp is the third argument of the base call, not the last as in
    /// CakeSizeChangesListOK, so the two calls cannot share one argument order.
    /// </summary>
    public static void CakeSizeChangesListEND(SqlConnection vrpConnection, string vrpDeviceId, long vrpTimestamp)
    {
      ProcedureModifiedENDNew(vrpConnection, vrpDeviceId, vrpTimestamp, "ccs_id", null, null);
    }
  }
}
