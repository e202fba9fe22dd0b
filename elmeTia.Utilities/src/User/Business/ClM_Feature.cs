/*
 * Reads features from tb_usr_Feature by Id, mapping only the identity key Id and Name.
 */
using System.Linq;
using elmeTia.Utilities.DynamicQueryCreator;
using elmeTia.Utilities.DynamicQueryCreator.BaseManager;
using elmeTia.Utilities.User.Entity;

namespace elmeTia.Utilities.User.Business
{
    public class ClM_Feature : ClM_DynamicQueryBaseManager<ClE_Feature>
    {
        protected override Cl_DynamicQueryBuilder<ClE_Feature> GetDynamicQueryBuilder()
        {
            return new Cl_DynamicQueryCreator<ClE_Feature>("tb_usr_Feature", "fe", true)
                .AddColumn(e => e.Id).AsPrimaryKey().AsIdentity().EndCreateColumn()
                .AddColumn(e => e.Name).EndCreateColumn()
                .GetDynamicQuery();
        }

        /// <summary>
        /// Returns null when no feature has this Id. SingleOrDefault throws if more than one row
        /// matches. The query runs on the shared Cl_Connection.Connection.
        /// </summary>
        public ClE_Feature GetFeature(int vrpFeatureId)
        {
            return DynamicQueryBuilder.CreateLoadQuery()
                .Where(x => x.Id, vrpFeatureId)
                .ExecuteScript(Cl_Connection.Connection)
                .SingleOrDefault();
        }
    }
}
