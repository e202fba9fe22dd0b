/*
 * Maps the privilege rows of tb_usr_Privilege through the dynamic query builder.
 * GetDynamicQueryBuilder describes the table, PrivilegeLoad reads one program's rows and Delete
 * removes a row by key. Cl_PrivilegeSync combines these with the inherited Save to align the
 * stored privileges with the declared ones.
 */
using System.Collections.Generic;
using elmeTia.Utilities.DynamicQueryCreator;
using elmeTia.Utilities.DynamicQueryCreator.BaseManager;
using elmeTia.Utilities.Privilege.Entity;

namespace elmeTia.Utilities.Privilege.Business
{
    /// <summary>
    /// The privileges a program has declared, in tb_usr_Privilege.
    /// </summary>
    public class ClM_Privilege : ClM_DynamicQueryBaseManager<ClE_Privilege>
    {
        /// <summary>
        /// Filters only on ProgramId, so rows of other programs are never returned. Runs on the
        /// shared Cl_Connection.Connection.
        /// </summary>
        public IEnumerable<ClE_Privilege> PrivilegeLoad(int vrpProgramId)
        {
            return DynamicQueryBuilder.CreateLoadQuery()
                .Where(p => p.ProgramId, vrpProgramId)
                .ExecuteScript(Cl_Connection.Connection);
        }

        /// <summary>
        /// Deletes by primary key, so only vrpPrivilege.Id decides which row goes. Cl_PrivilegeSync
        /// calls it for stored privileges that are no longer declared.
        /// </summary>
        public void Delete(ClE_Privilege vrpPrivilege)
        {
            DynamicQueryBuilder.CreateDeleteByPrimaryQuery().ExecuteScript(Cl_Connection.Connection, vrpPrivilege);
        }

        protected override Cl_DynamicQueryBuilder<ClE_Privilege> GetDynamicQueryBuilder()
        {
            // ProgramId is mapped explicitly to prv_prid. Id is the identity primary key that
            // Delete relies on.
            return new Cl_DynamicQueryCreator<ClE_Privilege>("tb_usr_Privilege", "prv", true)
                .AddColumn(c => c.Id).AsIdentity().AsPrimaryKey().EndCreateColumn()
                .AddColumn(c => c.ProgramId, "prv_prid").EndCreateColumn()
                .AddColumn(c => c.Symbol).EndCreateColumn()
                .AddColumn(c => c.Name).EndCreateColumn()
                .AddColumn(c => c.Description).EndCreateColumn()
                .AddColumn(c => c.GroupName).EndCreateColumn()
                .AddColumn(c => c.GroupDescription).EndCreateColumn()
                .GetDynamicQuery();
        }
    }
}
