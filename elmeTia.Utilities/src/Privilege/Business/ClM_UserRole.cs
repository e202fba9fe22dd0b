/*
 * Reads a program's user–role memberships from tb_usr_UserRole. GetDynamicQueryBuilder maps the
 * table, and UserRoleLoad filters it by program.
 */
using System.Collections.Generic;
using elmeTia.Utilities.DynamicQueryCreator;
using elmeTia.Utilities.DynamicQueryCreator.BaseManager;
using elmeTia.Utilities.Privilege.Entity;

namespace elmeTia.Utilities.Privilege.Business
{
    public class ClM_UserRole : ClM_DynamicQueryBaseManager<ClE_UserRole>
    {
        /// <summary>
        /// Only ProgramId is filtered, not Active, so inactive memberships are returned too.
        /// </summary>
        public IEnumerable<ClE_UserRole> UserRoleLoad(int vrpProgramId)
        {
            return DynamicQueryBuilder.CreateLoadQuery()
                .Where(p => p.ProgramId, vrpProgramId)
                .ExecuteScript(Cl_Connection.Connection);
        }

        protected override Cl_DynamicQueryBuilder<ClE_UserRole> GetDynamicQueryBuilder()
        {
            // ProgramId, UserId and RoleId map to the explicitly named columns ur_prid, ur_us_id
            // and ur_ro_id.
            return new Cl_DynamicQueryCreator<ClE_UserRole>("tb_usr_UserRole", "ur", true)
                .AddColumn(c => c.Id).AsIdentity().AsPrimaryKey().EndCreateColumn()
                .AddColumn(c => c.ProgramId, "ur_prid").EndCreateColumn()
                .AddColumn(c => c.UserId, "ur_us_id").EndCreateColumn()
                .AddColumn(c => c.RoleId, "ur_ro_id").EndCreateColumn()
                .AddColumn(c => c.Active).EndCreateColumn()
                .GetDynamicQuery();
        }
    }
}
