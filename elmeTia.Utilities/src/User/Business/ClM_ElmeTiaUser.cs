/*
 * Reads program users from tb_usr_User by Id. Only Id, FirstName and LastName are mapped, and
 * ClE_ElmeTiaUser derives FullName from the last two.
 */
using System.Linq;
using elmeTia.Utilities.DynamicQueryCreator;
using elmeTia.Utilities.DynamicQueryCreator.BaseManager;
using elmeTia.Utilities.User.Entity;

namespace elmeTia.Utilities.User.Business
{
    public class ClM_ElmeTiaUser : ClM_DynamicQueryBaseManager<ClE_ElmeTiaUser>
    {
        protected override Cl_DynamicQueryBuilder<ClE_ElmeTiaUser> GetDynamicQueryBuilder()
        {
            return new Cl_DynamicQueryCreator<ClE_ElmeTiaUser>("tb_usr_User", "us", true)
                .AddColumn(e => e.Id).AsPrimaryKey().AsIdentity().EndCreateColumn()
                .AddColumn(e => e.FirstName).EndCreateColumn()
                .AddColumn(e => e.LastName).EndCreateColumn()
                .GetDynamicQuery();
        }

        /// <summary>
        /// Returns null for an unknown Id. SingleOrDefault throws if more than one row matches. The
        /// query runs on the shared Cl_Connection.Connection.
        /// </summary>
        public ClE_ElmeTiaUser UserGet(int vrpUserId)
        {
            return DynamicQueryBuilder.CreateLoadQuery()
                .Where(x => x.Id, vrpUserId)
                .ExecuteScript(Cl_Connection.Connection)
                .SingleOrDefault();
        }
    }
}
