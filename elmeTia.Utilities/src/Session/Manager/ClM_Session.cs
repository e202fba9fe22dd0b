using System;
using System.Data.SqlClient;
using System.Linq;

namespace elmeTia.Utilities.Session.Manager
{
	/// <summary>
	/// Class responsible for managing sessions
	/// </summary>
	public class ClM_Session
	{
		/// <summary>
		/// Update session timestamp, when session still exists
		/// </summary>
		/// <param name="vrpGuid">
		/// Session guid
		/// </param>
		public void UpdateTimestamp(Guid vrpGuid)
		{
			using (SqlCommand command = Cl_Connection.Connection.CreateCommand())
			{
				// If the row has been deleted, this updates nothing and raises no error.
				// Recreating the row is left to the session's existence check.
				command.CommandText = "update tb_sys_Session set se_timestamp = getdate() where se_guid = @se_guid";
				command.Parameters.Add("@se_guid", System.Data.SqlDbType.UniqueIdentifier);
				command.Parameters["@se_guid"].Value = vrpGuid;
				command.ExecuteNonQuery();
			}
		}

		/// <summary>
		/// Delete session and blockades for given program that are older then given number of minutes
		/// </summary>
		/// <param name="vrpProgramId">
		/// Program id
		/// </param>
		/// <param name="vrpMinutesOld">
		/// Minutes since the timestamp was last updated
		/// </param>
		public void DeleteOldSessionsAndBlockades(Int32 vrpProgramId, Int32 vrpMinutesOld)
		{
			using (SqlCommand command = Cl_Connection.Connection.CreateCommand())
			{
				// Both deletes run as one batch with one cutoff. The test is strictly greater
				// than, in minute boundaries. A row stamped 10:00:30 survives at 10:03:59
				// (difference 3) and goes at 10:04:00 (difference 4). Blockades expire by their
				// own timestamp, independently of their session.
				command.CommandText = "delete tb_sys_Session where datediff(minute, se_timestamp, getdate()) > @count and se_prid = @prid; delete tb_sys_Blockade where datediff(minute, bl_timestamp, getdate()) > @count and bl_prid = @prid";
				command.Parameters.Add("@count", System.Data.SqlDbType.Int);
				command.Parameters.Add("@prid", System.Data.SqlDbType.Int);
				command.Parameters["@count"].Value = vrpMinutesOld;
				command.Parameters["@prid"].Value = vrpProgramId;
				command.ExecuteNonQuery();
			}
		}

		/// <summary>
		/// Delete sessions for given session guid
		/// </summary>
		/// <param name="vrpGuid">
		/// Session guid
		/// </param>
		public void DeleteSessions(Guid vrpGuid)
		{
			using (SqlCommand command = Cl_Connection.Connection.CreateCommand())
			{
				command.CommandText = "delete from tb_sys_Session where se_guid = @se_guid";
				command.Parameters.Add("@se_guid", System.Data.SqlDbType.UniqueIdentifier);
				command.Parameters["@se_guid"].Value = vrpGuid;
				command.ExecuteNonQuery();
			}
		}

		/// <summary>
		/// Get single session
		/// </summary>
		/// <param name="vrpGuid">
		/// Guid of the session
		/// </param>
		/// <param name="vrpUserId">
		/// Id of the user, who started session
		/// </param>
		/// <param name="vrpProgramId">
		/// Id of the program, that started session
		/// </param>
		/// <returns>
		/// Entity of session read from database
		/// </returns>
		public Entity.ClE_Session GetSession(Guid vrpGuid, Int32 vrpUserId, Int32 vrpProgramId)
		{
			using (SqlCommand command = Cl_Connection.Connection.CreateCommand())
			{
				// Filtering also on user and program means a Guid belonging to another user or
				// program returns null.
				command.CommandText = "select * from tb_sys_Session where se_us_id = @se_us_id and se_guid = @se_guid and se_prid = @se_prid";
				command.Parameters.Add("@se_us_id", System.Data.SqlDbType.Int);
				command.Parameters.Add("@se_prid", System.Data.SqlDbType.Int);
				command.Parameters.Add("@se_guid", System.Data.SqlDbType.UniqueIdentifier);
				command.Parameters["@se_us_id"].Value = vrpUserId;
				command.Parameters["@se_guid"].Value = vrpGuid;
				command.Parameters["@se_prid"].Value = vrpProgramId;
				return GetSessionFromDR(command.ExecuteReader());
			}
		}

		/// <summary>
		/// Get single session for given user and program
		/// </summary>
		/// <param name="vrpUserId">
		/// Id of the user
		/// </param>
		/// <param name="vrpComputer">
		/// Name of the computer
		/// </param>
		/// <param name="vrpProgramId">
		/// Id of the program, to check if thereis a valid session
		/// </param>
		/// <returns>
		/// Entity of session or null if there is no session for given user
		/// </returns>
		public Entity.ClE_Session GetSession(Int32 vrpUserId, String vrpComputer, Int32 vrpProgramId)
		{
			using (SqlCommand command = Cl_Connection.Connection.CreateCommand())
			{
				command.CommandText = "select * from tb_sys_Session where se_us_id = @se_us_id and se_machinename = @se_machinename and se_prid = @se_prid";
				command.Parameters.Clear();
				command.Parameters.Add("@se_us_id", System.Data.SqlDbType.Int);
				command.Parameters.Add("@se_prid", System.Data.SqlDbType.Int);
				// No size is given, so it is inferred from the value. Matching on machine name
				// lets a restarted program on the same computer find its earlier session.
				command.Parameters.Add("@se_machinename", System.Data.SqlDbType.VarChar);
				command.Parameters["@se_us_id"].Value = vrpUserId;
				command.Parameters["@se_prid"].Value = vrpProgramId;
				command.Parameters["@se_machinename"].Value = vrpComputer;
				return GetSessionFromDR(command.ExecuteReader());
			}
		}

		/// <summary>
		/// Reads at most the first row, then closes the reader itself. Callers do not close it, and
		/// an open reader would block further commands on a shared connection.
		/// </summary>
		private Entity.ClE_Session GetSessionFromDR(SqlDataReader vrpReader)
		{
			Entity.ClE_Session retVal = null;

			if (vrpReader.Read())
			{
				retVal = new Entity.ClE_Session();
				if (vrpReader["se_guid"] != DBNull.Value)
					retVal.Guid = Guid.Parse(Convert.ToString(vrpReader["se_guid"]));
				if (vrpReader["se_createddate"] != DBNull.Value)
					retVal.Date = Convert.ToDateTime(vrpReader["se_createddate"]);
				if (vrpReader["se_machinename"] != DBNull.Value)
					retVal.Computer = Convert.ToString(vrpReader["se_machinename"]);
				if (vrpReader["se_usname"] != DBNull.Value)
					retVal.UserName = Convert.ToString(vrpReader["se_usname"]);
			}
			vrpReader.Close();

			return retVal;
		}

		/// <summary>
		/// Get count of sessions that are active (touched during last 7 minutes)
		/// </summary>
		/// <param name="vrpProgramId">
		/// Program id
		/// </param>
		/// <returns>
		/// Count of the active sessions (sessions that have been touched during last 7 minutes)
		/// </returns>
		public Int32 GetActiveSessionsCount(Int32 vrpProgramId)
		{
			using (SqlCommand command = Cl_Connection.Connection.CreateCommand())
			{
				// The strict < 7 here differs from the <= 7 in GetBlockade. A session stamped
				// 10:00:10 is no longer counted at 10:07:00 (difference 7).
				command.CommandText = "select count(*) from tb_sys_Session where datediff(minute, se_timestamp, getdate()) < 7 and se_prid = @se_prid";
				command.Parameters.Add("@se_prid", System.Data.SqlDbType.Int);
				command.Parameters["@se_prid"].Value = vrpProgramId;
				return Convert.ToInt32(command.ExecuteScalar());
			}
		}

		/// <summary>
		/// Create session for requested user and return Guid of created session 
		/// </summary>
		/// <param name="vrpUserId">
		/// Id of user, that has started session
		/// </param>
		/// <param name="vrpUserName">
		/// Name of the user, that has started session
		/// </param>
		/// <param name="vrpProgramId">
		/// Id of the program.
		/// </param>
		/// <returns>
		/// Guid of the session
		/// </returns>
		public Guid SaveSession(Int32 vrpUserId, String vrpUserName, Int32 vrpProgramId)
		{
			using (SqlCommand command = Cl_Connection.Connection.CreateCommand())
			{
				// OUTPUT returns the Guid the database generated for the new row, and
				// ExecuteScalar reads it from the first column. Machine and Windows user come from
				// the current process.
				command.CommandText = "insert into tb_sys_Session (se_us_id, se_usname, se_winusername, se_machinename, se_prid) OUTPUT inserted.se_guid " +
					"values (@se_us_id, @se_usname, @se_winusername, @se_machinename, @se_prid)";
				command.Parameters.Add("@se_us_id", System.Data.SqlDbType.Int);
				command.Parameters.Add("@se_usname", System.Data.SqlDbType.VarChar, 100);
				command.Parameters.Add("@se_winusername", System.Data.SqlDbType.VarChar, 255);
				command.Parameters.Add("@se_machinename", System.Data.SqlDbType.VarChar, 255);
				command.Parameters.Add("@se_prid", System.Data.SqlDbType.Int);
				command.Parameters["@se_us_id"].Value = vrpUserId;
				command.Parameters["@se_usname"].Value = vrpUserName;
				command.Parameters["@se_winusername"].Value = Environment.UserName;
				command.Parameters["@se_machinename"].Value = Environment.MachineName;
				command.Parameters["@se_prid"].Value = vrpProgramId;
				return Guid.Parse(Convert.ToString(command.ExecuteScalar()));
			}
		}
	}
}
