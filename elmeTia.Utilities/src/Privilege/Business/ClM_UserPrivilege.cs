/*
 * Reads the privileges granted directly to users of a program from tb_usr_UserPrivilege.
 * GetDynamicQueryBuilder maps the table, and UserPrivilegeLoad filters it by program.
 */
using System.Collections.Generic;
using elmeTia.Utilities.DynamicQueryCreator;
using elmeTia.Utilities.DynamicQueryCreator.BaseManager;
using elmeTia.Utilities.Privilege.Entity;

namespace elmeTia.Utilities.Privilege.Business
{
    public class ClM_UserPrivilege : ClM_DynamicQueryBaseManager<ClE_UserPrivilege>
    {
        /// <summary>
        /// Only ProgramId is filtered, not Active, so inactive grants are returned too.
        /// </summary>
        public IEnumerable<ClE_UserPrivilege> UserPrivilegeLoad(int vrpProgramId)
        {
            return DynamicQueryBuilder.CreateLoadQuery()
                .Where(p => p.ProgramId, vrpProgramId)
                .ExecuteScript(Cl_Connection.Connection);
        }

        protected override Cl_DynamicQueryBuilder<ClE_UserPrivilege> GetDynamicQueryBuilder()
        {
            // ProgramId, UserId and PrivilegeId map to the explicitly named columns up_prid,
            // up_us_id and up_prv_id.
            return new Cl_DynamicQueryCreator<ClE_UserPrivilege>("tb_usr_UserPrivilege", "up", true)
                .AddColumn(c => c.Id).AsIdentity().AsPrimaryKey().EndCreateColumn()
                .AddColumn(c => c.ProgramId, "up_prid").EndCreateColumn()
                .AddColumn(c => c.UserId, "up_us_id").EndCreateColumn()
                .AddColumn(c => c.PrivilegeId, "up_prv_id").EndCreateColumn()
                .AddColumn(c => c.Active).EndCreateColumn()
                .GetDynamicQuery();
        }
    }
}
