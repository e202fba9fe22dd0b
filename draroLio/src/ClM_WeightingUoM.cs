/*
 * Serves weighting unit-of-measure rows to a mobile device as JSON through stored procedures, in
 * two flows: a full list and a list of changes since a timestamp. The count call asks GetCount for
 * a row count and, when it is zero, runs the full list's END call. Both list methods read rows
 * into entity objects and pass them to one shared converter, which builds hashtables and encodes
 * them as JSON. The OK and END methods hand the device id and the "cwu_id" column name to
 * base-class procedures, and the change flow also passes the timestamp.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using draroLio.Entity;
using MobileBase.Utilities;

namespace draroLio.Buisness
{
	public class ClM_WeightingUoM : MobileBase.Buisness.ClM_Object
	{
		/// <summary>
		/// Returns rowCount + vrpExistingCount * vrpPacketSize as the count, so with rowCount 7,
		/// existing count 2 and packet size 50 the JSON carries 107, alongside the packet size.
		/// </summary>
		public static string WeightingUoMCountGet(SqlConnection vrpConnection, int vrpPacketSize, string vrpDeviceId, int vrpExistingCount)
		{
			int rowCount = GetCount(vrpConnection, vrpDeviceId, "sp_mob_CakeWeightinUomCount", vrpExistingCount);

			// A zero count from GetCount runs the END call for this device before the JSON is
			// built.
			if (rowCount == 0)
			{
				WeightingUoMListEND(vrpConnection, vrpDeviceId);
			}

			return MobileBase.Buisness.ClM_Object.ConvertCountToJSON(rowCount + vrpExistingCount * vrpPacketSize, vrpPacketSize);
		}

		/// <summary>
		/// Runs sp_mob_CakeWeightinUomList and maps each row to an entity, setting a field only
		/// when its column is not DBNull, so null columns keep the entity's default values.
		/// </summary>
		public static String WeightingUoMList(SqlConnection vrpConnection, int vrpPacketSize, string vrpDeviceId)
		{
			using (SqlCommand cm = new SqlCommand("sp_mob_CakeWeightinUomList"))
			{
				cm.CommandType = CommandType.StoredProcedure;
				cm.Connection = vrpConnection;

				var dataList = new List<ClE_WeightingUoM>();
				ClE_WeightingUoM data = null;

				var paramPacketSize = new SqlParameter("@packetSize", SqlDbType.Int);
				paramPacketSize.Value = vrpPacketSize;

				var paramDeviceId = new SqlParameter("@device_id", SqlDbType.VarChar);
				paramDeviceId.Value = vrpDeviceId;

				// With CommandType.StoredProcedure, SqlClient binds parameters by name, so adding
				// them in a different order from their creation has no effect.
				cm.Parameters.Add(paramDeviceId);
				cm.Parameters.Add(paramPacketSize);

				using (SqlDataReader dr = cm.ExecuteReader())
				{
					while (dr.Read())
					{
						data = new ClE_WeightingUoM();

						if (dr["cwu_id"] != DBNull.Value)
						{
							data.Id = Convert.ToInt32(dr["cwu_id"]);
						}
						if (dr["cwu_UoM"] != DBNull.Value)
						{
							data.UoM = Convert.ToString(dr["cwu_UoM"]);
						}
						if (dr["cwu_Selected"] != DBNull.Value)
						{
							data.Selected = Convert.ToInt16(dr["cwu_Selected"]);
						}
						if (dr["cwu_Active"] != DBNull.Value)
						{
							data.Active = Convert.ToInt16(dr["cwu_Active"]);
						}
						if (dr["cwu_UomType"] != DBNull.Value)
						{
							data.UoMType = Convert.ToInt32(dr["cwu_UomType"]);
						}
						if (dr["cwu_Timestamp"] != DBNull.Value)
						{
							data.Timestamp = Convert.ToDateTime(dr["cwu_Timestamp"]);
						}

						// Every full-list row gets SyncType 1, so ConvertToJSON writes its id
						// under the key "cwu_id" with syncType 1.
						data.SyncType = 1;
						dataList.Add(data);
					}
					dr.Close();
				}

				//Convert To JSON
				return ConvertToJSON(dataList);
			}
		}

		/// <summary>
		/// Passes the record count, device id and "cwu_id" to ProcedureOK; the END call below
		/// passes no count.
		/// </summary>
		public static void WeightingUoMListOK(SqlConnection vrpConnection, int vrpNumberOfRecords, string vrpDeviceId)
		{
			ProcedureOK(vrpConnection, vrpNumberOfRecords, vrpDeviceId, "cwu_id", null, null);
		}

		public static void WeightingUoMListEND(SqlConnection vrpConnection, string vrpDeviceId)
		{
			ProcedureEND(vrpConnection, vrpDeviceId, "cwu_id", null, null);
		}

		/// <summary>
		/// SyncType 0 writes the id under "id", and SyncType 1 writes it under "cwu_id". Any other
		/// value writes neither an id nor a syncType key, but the remaining five fields are still
		/// added. The timestamp is sent as a long made by Cl_Converter.
		/// </summary>
		private static String ConvertToJSON(List<ClE_WeightingUoM> vrpWeightingUoMList)
		{
			var data = new ArrayList();
			foreach (ClE_WeightingUoM clE_WeightingUoM in vrpWeightingUoMList)
			{
				var item = new Hashtable();

				if (clE_WeightingUoM.SyncType == 0)
				{
					item.Add("syncType", 0);
					item.Add("id", clE_WeightingUoM.Id);
				}

				if (clE_WeightingUoM.SyncType == 1)
				{
					item.Add("syncType", 1);
					item.Add("cwu_id", clE_WeightingUoM.Id);
				}

				item.Add("cwu_UoM", clE_WeightingUoM.UoM);
				item.Add("cwu_Selected", clE_WeightingUoM.Selected);
				item.Add("cwu_Active", clE_WeightingUoM.Active);
				item.Add("cwu_UomType", clE_WeightingUoM.UoMType);
				item.Add("cwu_Timestamp", Cl_Converter.ConvertDateTimeToLong(clE_WeightingUoM.Timestamp));

				data.Add(item);
			}
			return JSON.JSON.JsonEncode(data);
		}

		/// <summary>
		/// Reads changes through sp_mob_CakeWeightinUomChangesList using the timestamp, record
		/// count and device id. Unlike the full list, it takes SyncType from each row's
		/// db_operationtype, and that value picks the id key in the JSON.
		/// </summary>
		public static String CakeWeightingUoMChangesList(SqlConnection vrpConnection, int vrpNumberOfRecords, long vrpTimestamp, string vrpDeviceId)
		{
			using (SqlCommand cm = new SqlCommand("sp_mob_CakeWeightinUomChangesList"))
			{
				cm.CommandType = CommandType.StoredProcedure;
				cm.Connection = vrpConnection;

				var dataList = new List<ClE_WeightingUoM>();
				ClE_WeightingUoM data = null;

				var paramNumberOfRecords = new SqlParameter("@numberofrecords", SqlDbType.Int);
				paramNumberOfRecords.Direction = ParameterDirection.Input;
				paramNumberOfRecords.Value = vrpNumberOfRecords;

				var paramDeviceId = new SqlParameter("@device_id", SqlDbType.VarChar);
				paramDeviceId.Direction = ParameterDirection.Input;
				paramDeviceId.Value = vrpDeviceId;

				var paramTimestamp = new SqlParameter("@timestamp", SqlDbType.BigInt);
				paramTimestamp.Direction = ParameterDirection.Input;
				paramTimestamp.Value = vrpTimestamp;

				cm.Parameters.Add(paramTimestamp);
				cm.Parameters.Add(paramNumberOfRecords);
				cm.Parameters.Add(paramDeviceId);

				using (SqlDataReader dr = cm.ExecuteReader())
				{
					while (dr.Read())
					{
						data = new ClE_WeightingUoM();
						
						if (dr["cwu_id"] != DBNull.Value)
						{
							data.Id = Convert.ToInt32(dr["cwu_id"]);
						}
						if (dr["cwu_UoM"] != DBNull.Value)
						{
							data.UoM = Convert.ToString(dr["cwu_UoM"]);
						}
						if (dr["cwu_Selected"] != DBNull.Value)
						{
							data.Selected = Convert.ToInt16(dr["cwu_Selected"]);
						}
						if (dr["cwu_Active"] != DBNull.Value)
						{
							data.Active = Convert.ToInt16(dr["cwu_Active"]);
						}
						if (dr["cwu_UomType"] != DBNull.Value)
						{
							data.UoMType = Convert.ToInt32(dr["cwu_UomType"]);
						}
						if (dr["cwu_Timestamp"] != DBNull.Value)
						{
							data.Timestamp = Convert.ToDateTime(dr["cwu_Timestamp"]);
						}
						// When db_operationtype is null, SyncType keeps the entity's default
						// value, and ConvertToJSON keys the id from that default.
						if (dr["db_operationtype"] != DBNull.Value)
						{
							data.SyncType = Convert.ToInt16(dr["db_operationtype"]);
						}

						dataList.Add(data);
					}
					dr.Close();
				}

				//Convert To JSON
				return ConvertToJSON(dataList);
			}
		}


		/// <summary>
		/// The timestamp comes last in the ProcedureModifiedOKNew call but third in the
		/// ProcedureModifiedENDNew call below, so check each call's argument order before editing
		/// it.
		/// </summary>
		public static void CakeWeightingUoMChangesListOK(SqlConnection vrpConnection, int vrpNumberOfRecords, string vrpDeviceId, long vrpTimestamp)
		{
			ProcedureModifiedOKNew(vrpConnection, vrpNumberOfRecords, vrpDeviceId, "cwu_id", null, null, vrpTimestamp);
		}

		public static void CakeWeightingUoMChangesListEND(SqlConnection vrpConnection, string vrpDeviceId, long vrpTimestamp)
		{
			ProcedureModifiedENDNew(vrpConnection, vrpDeviceId, vrpTimestamp, "cwu_id", null, null);
		}
	}
}
