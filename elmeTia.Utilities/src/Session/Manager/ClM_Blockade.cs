using System;
using System.Data.SqlClient;

namespace elmeTia.Utilities.Session.Manager
{
	/// <summary>
	/// Class that is responsible for object blockades in application
	/// Blockade always must have a session that was started before
	/// </summary>
	public class ClM_Blockade
	{
		/// <summary>
		/// Every lock row for this object, type and program is removed, regardless of which session
		/// or user holds it.
		/// </summary>
		public void Unblock(Int32 vrpObjectId, Int32 vrpObjectType, Int32 vrpProgramId)
		{
			using (SqlCommand command = Cl_Connection.Connection.CreateCommand())
			{
				command.CommandText = "delete from tb_sys_Blockade where bl_obid = @bl_obid and bl_obtype = @bl_obtype and bl_prid = @bl_prid";
				command.Parameters.Add("@bl_obid", System.Data.SqlDbType.Int);
				command.Parameters.Add("@bl_obtype", System.Data.SqlDbType.Int);
				command.Parameters.Add("@bl_prid", System.Data.SqlDbType.Int);
				command.Parameters["@bl_obid"].Value = vrpObjectId;
				command.Parameters["@bl_obtype"].Value = vrpObjectType;
				command.Parameters["@bl_prid"].Value = vrpProgramId;
				command.ExecuteNonQuery();
			}
		}

		/// <summary>
		/// Block requested object for given session
		/// </summary>
		/// <param name="vrpGuid">
		/// Session GUID (key)
		/// </param>
		/// <param name="vrpObjectId">
		/// Object ID to block
		/// </param>
		/// <param name="vrpObjectType">
		/// Object type
		/// </param>
		/// <param name="vrpProgramId">
		/// Obkect program ID
		/// </param>
		/// <param name="vrpUserId">
		/// User ID
		/// </param>
		/// <param name="vrpUserName">
		/// User name
		/// </param>
		public void Block(Guid vrpGuid, Int32 vrpObjectId, Int32 vrpObjectType, Int32 vrpProgramId, Int32 vrpUserId, String vrpUserName)
		{
			using (SqlCommand command = Cl_Connection.Connection.CreateCommand())
			{
				// The session Guid is stored with the row so that Delete can remove all locks of
				// one session at once. bl_timestamp and bl_createddate are not written here.
				command.CommandText = "insert into tb_sys_Blockade (bl_obid, bl_obtype, bl_guid, bl_us_id, bl_usname, bl_winusername, bl_machinename, bl_prid) " +
					"values (@bl_obid, @bl_obtype, @bl_guid, @bl_us_id, @bl_usname, @bl_winusername, @bl_machinename, @bl_prid)";
				command.Parameters.Add("@bl_obid", System.Data.SqlDbType.Int);
				command.Parameters.Add("@bl_obtype", System.Data.SqlDbType.Int);
				command.Parameters.Add("@bl_guid", System.Data.SqlDbType.UniqueIdentifier);
				command.Parameters.Add("@bl_us_id", System.Data.SqlDbType.Int);
				// SqlParameter cuts longer input strings to the given size: 100 characters for the
				// user name and 255 for the Windows user and machine name.
				command.Parameters.Add("@bl_usname", System.Data.SqlDbType.VarChar, 100);
				command.Parameters.Add("@bl_winusername", System.Data.SqlDbType.VarChar, 255);
				command.Parameters.Add("@bl_machinename", System.Data.SqlDbType.VarChar, 255);
				command.Parameters.Add("@bl_prid", System.Data.SqlDbType.Int);
				command.Parameters["@bl_obid"].Value = vrpObjectId;
				command.Parameters["@bl_obtype"].Value = vrpObjectType;
				command.Parameters["@bl_guid"].Value = vrpGuid;
				command.Parameters["@bl_us_id"].Value = vrpUserId;
				command.Parameters["@bl_usname"].Value = vrpUserName;
				// Windows user and machine come from the process running this code, not from
				// parameters. Those are the values GetBlockade later reports.
				command.Parameters["@bl_winusername"].Value = Environment.UserName;
				command.Parameters["@bl_machinename"].Value = Environment.MachineName;
				command.Parameters["@bl_prid"].Value = vrpProgramId;
				command.ExecuteNonQuery();
			}
		}

		/// <summary>
		/// Delete blockades of requested session
		/// </summary>
		/// <param name="vrpGuid">
		/// Session guid
		/// </param>
		public void Delete(Guid vrpGuid)
		{
			using (SqlCommand command = Cl_Connection.Connection.CreateCommand())
			{
				// Removes all locks belonging to one session. It is used when an existing session
				// row is taken over.
				command.CommandText = "delete from tb_sys_Blockade where bl_guid = @bl_guid";
				command.Parameters.Add("@bl_guid", System.Data.SqlDbType.UniqueIdentifier);
				command.Parameters["@bl_guid"].Value = vrpGuid;
				command.ExecuteNonQuery();
			}
		}

		/// <summary>
		/// Update blockade timestamp
		/// This method is called from session
		/// </summary>
		/// <param name="vrpObjectId">
		/// Object id
		/// </param>
		/// <param name="vrpObjectType">
		/// Type of the object
		/// </param>
		/// <param name="vrpProgramId">
		/// Program id
		/// </param>
		/// <param name="vrpUserId">
		/// User id
		/// </param>
		public void UpdateTimestamp(Int32 vrpObjectId, Int32 vrpObjectType, Int32 vrpProgramId, Int32 vrpUserId)
		{
			using (SqlCommand command = Cl_Connection.Connection.CreateCommand())
			{
				// The timestamp uses the server clock via getdate(), so client clock differences
				// do not affect expiry. Matching is on user id rather than session Guid.
				command.CommandText =
					"update tb_sys_Blockade " +
						"set bl_timestamp = getdate() " +
						"where bl_obid = @bl_obid and bl_obtype = @bl_obtype and bl_us_id = @bl_us_id and bl_prid = @bl_prid";
				command.Parameters.Add("@bl_obid", System.Data.SqlDbType.Int);
				command.Parameters.Add("@bl_obtype", System.Data.SqlDbType.Int);
				command.Parameters.Add("@bl_us_id", System.Data.SqlDbType.Int);
				command.Parameters.Add("@bl_prid", System.Data.SqlDbType.Int);
				command.Parameters["@bl_obid"].Value = vrpObjectId;
				command.Parameters["@bl_obtype"].Value = vrpObjectType;
				command.Parameters["@bl_us_id"].Value = vrpUserId;
				command.Parameters["@bl_prid"].Value = vrpProgramId;
				command.ExecuteNonQuery();
			}
		}

		/// <summary>
		/// Get single blockade for given ids
		/// </summary>
		/// <param name="vrpObjectId">
		/// Id of the object
		/// </param>
		/// <param name="vrpObjectType">
		/// Type of the object
		/// </param>
		/// <param name="vrpProgramId">
		/// Object program id
		/// </param>
		/// <returns>
		/// Blockade entity or null if there are no blockades for requested specification
		/// 
		/// </returns>
		public Entity.ClE_Blockade GetBlockade(Int32 vrpObjectId, Int32 vrpObjectType, Int32 vrpProgramId)
		{
			Entity.ClE_Blockade retVal = null;

			using (SqlCommand command = Cl_Connection.Connection.CreateCommand())
			{
				// Only rows refreshed in the last 7 minutes count. datediff counts minute
				// boundaries crossed, so a row stamped 10:00:00 still matches at 10:07:59, almost
				// 8 real minutes later.
				command.CommandText = "select * from tb_sys_Blockade " +
					"where bl_obid = @bl_obid and bl_obtype = @bl_obtype and datediff(minute, bl_timestamp, getdate()) <= 7 and bl_prid = @bl_prid";
				command.Parameters.Add("@bl_obid", System.Data.SqlDbType.Int);
				command.Parameters.Add("@bl_obtype", System.Data.SqlDbType.Int);
				command.Parameters.Add("@bl_prid", System.Data.SqlDbType.Int);
				command.Parameters["@bl_obid"].Value = vrpObjectId;
				command.Parameters["@bl_obtype"].Value = vrpObjectType;
				command.Parameters["@bl_prid"].Value = vrpProgramId;
				using (SqlDataReader reader = command.ExecuteReader())
				{
					// Only the first row is read. There is no ORDER BY, so when several rows
					// match, which one is returned is not defined.
					if (reader.Read())
					{
						retVal = new Entity.ClE_Blockade();
						// NULL columns keep their defaults: UserId 0, Date DateTime.MinValue and
						// null names.
						if (reader["bl_us_id"] != DBNull.Value)
							retVal.UserId = Convert.ToInt32(reader["bl_us_id"]);
						if (reader["bl_createddate"] != DBNull.Value)
							retVal.Date = Convert.ToDateTime(reader["bl_createddate"]);
						if (reader["bl_machinename"] != DBNull.Value)
							retVal.MachineName = Convert.ToString(reader["bl_machinename"]);
						if (reader["bl_usname"] != DBNull.Value)
							retVal.UserName = Convert.ToString(reader["bl_usname"]);
					}
				}
			}

			return retVal;
		}

	}
}
