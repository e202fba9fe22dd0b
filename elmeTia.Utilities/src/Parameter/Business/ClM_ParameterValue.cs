/*
 * Reads and writes parameter values stored per parameter, user and workstation in
 * tb_par_ParameterValue through the dynamic query builder. A value bound only to a user has an
 * empty workstation, a value bound only to a workstation has user 0, and a value bound to both has
 * both set. Each load method filters on all three columns, so these kinds never mix. Overloads
 * without a connection use the shared Cl_Connection.Connection.
 */
using elmeTia.Utilities.Parameter.Entity;
using System.Data.SqlClient;
using System.Linq;
using elmeTia.Utilities.DynamicQueryCreator.BaseManager;
using elmeTia.Utilities.DynamicQueryCreator;

namespace elmeTia.Utilities.Parameter.Business
{
	public class ClM_ParameterValue : ClM_DynamicQueryBaseManager<ClE_ParameterValue>
	{
		public ClE_ParameterValue LoadParameterByUser(int vrpParameterID, int vrpUserId)
		{
			return LoadParameterByUser(Cl_Connection.Connection, vrpParameterID, vrpUserId);
		}

        public ClE_ParameterValue LoadParameterByWorkstation(int vrpParameterID, string vrpWorkstation)
        {
            return LoadParameterByWorkstation(Cl_Connection.Connection, vrpParameterID, vrpWorkstation);    
        }

		public ClE_ParameterValue LoadParameterByUserAndWorkstation(int vrpParameterID, int vrpUserId, string vrpWorkstation)
		{
			return LoadParameterByUserAndWorkstation(Cl_Connection.Connection, vrpParameterID, vrpUserId, vrpWorkstation);
		}

		/// <summary>
		/// SingleOrDefault gives null when no row matches and throws when more than one row does.
		/// </summary>
		public ClE_ParameterValue LoadParameterByUser(SqlConnection vrpConnection, int vrpParameterID, int vrpUserId)
		{
			return DynamicQueryBuilder.CreateLoadQuery()
				.Where(p => p.ParameterId, vrpParameterID)
				.Where(p => p.UserId, vrpUserId)
				.Where(p => p.Workstation, string.Empty)
				.ExecuteScript(vrpConnection)
				.SingleOrDefault();
		}

        public ClE_ParameterValue LoadParameterByWorkstation(SqlConnection vrpConnection, int vrpParameterID, string vrpWorkstation)
        {
            return DynamicQueryBuilder.CreateLoadQuery()
                .Where(p => p.ParameterId, vrpParameterID)
                .Where(p => p.UserId, 0)
                .Where(p => p.Workstation, vrpWorkstation)
                .ExecuteScript(vrpConnection)
                .SingleOrDefault();
        }

		public ClE_ParameterValue LoadParameterByUserAndWorkstation(SqlConnection vrpConnection, int vrpParameterID, int vrpUserId, string vrpWorkstation)
		{
			return DynamicQueryBuilder.CreateLoadQuery()
				.Where(p => p.ParameterId, vrpParameterID)
				.Where(p => p.UserId, vrpUserId)
				.Where(p => p.Workstation, vrpWorkstation)
				.ExecuteScript(vrpConnection)
				.SingleOrDefault();
		}

		public void UpdateParameter(ClE_ParameterValue vrpParameter)
		{
			UpdateParameter(Cl_Connection.Connection, vrpParameter);
		}

		/// <summary>
		/// Id 0 means a new row, which the save query inserts; any other id updates the existing
		/// row by primary key.
		/// </summary>
		public void UpdateParameter(SqlConnection vrpConnection, ClE_ParameterValue vrpParameter)
		{
			if (vrpParameter.Id == 0)
			{
				DynamicQueryBuilder.CreateSaveQuery()
					.ExecuteScript(vrpConnection, vrpParameter);
			}
			else
			{
				DynamicQueryBuilder.CreateUpdateByPrimaryQuery()
					.ExecuteScript(vrpConnection, vrpParameter);
			}
		}

		protected override Cl_DynamicQueryBuilder<ClE_ParameterValue> GetDynamicQueryBuilder()
		{
			// Maps the entity to tb_par_ParameterValue. ParameterId is named explicitly as
			// pv_pa_id, and Id is the identity primary key that UpdateParameter checks for 0.
			return new Cl_DynamicQueryCreator<ClE_ParameterValue>("tb_par_ParameterValue", "pv", false)
				.AddColumn(c => c.Id).AsIdentity().AsPrimaryKey().EndCreateColumn()
				.AddColumn(c => c.ParameterId, "pv_pa_id").EndCreateColumn()
				.AddColumn(c => c.Value).EndCreateColumn()
				.AddColumn(c => c.UserId).EndCreateColumn()
				.AddColumn(c => c.Workstation).EndCreateColumn()
				.AddUserInsertColumns()
				.AddUserUpdateColumns()
				.GetDynamicQuery();
		}
	}
}
