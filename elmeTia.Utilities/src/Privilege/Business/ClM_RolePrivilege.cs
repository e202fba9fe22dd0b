/*
 * Reads a program's role–privilege grants from tb_usr_RolePrivilege. GetDynamicQueryBuilder maps
 * the table, and RolePrivilegeLoad filters it by program on the shared connection.
 */
using System.Collections.Generic;
using elmeTia.Utilities.DynamicQueryCreator;
using elmeTia.Utilities.DynamicQueryCreator.BaseManager;
using elmeTia.Utilities.Privilege.Entity;

namespace elmeTia.Utilities.Privilege.Business
{
    public class ClM_RolePrivilege : ClM_DynamicQueryBaseManager<ClE_RolePrivilege>
    {
        /// <summary>
        /// Only ProgramId is filtered, not Active, so inactive grants are returned too.
        /// </summary>
        public IEnumerable<ClE_RolePrivilege> RolePrivilegeLoad(int vrpProgramId)
        {
            return DynamicQueryBuilder.CreateLoadQuery()
                .Where(p => p.ProgramId, vrpProgramId)
                .ExecuteScript(Cl_Connection.Connection);
        }

        protected override Cl_DynamicQueryBuilder<ClE_RolePrivilege> GetDynamicQueryBuilder()
        {
            // ProgramId, RoleId and PrivilegeId map to the explicitly named columns rp_prid,
            // rp_ro_id and rp_prv_id. Id is the identity key.
            return new Cl_DynamicQueryCreator<ClE_RolePrivilege>("tb_usr_RolePrivilege", "rp", true)
                .AddColumn(c => c.Id).AsIdentity().AsPrimaryKey().EndCreateColumn()
                .AddColumn(c => c.ProgramId, "rp_prid").EndCreateColumn()
                .AddColumn(c => c.RoleId, "rp_ro_id").EndCreateColumn()
                .AddColumn(c => c.PrivilegeId, "rp_prv_id").EndCreateColumn()
                .AddColumn(c => c.Active).EndCreateColumn()
                .GetDynamicQuery();
        }
    }
}
