/*
 * Maps user-feature rows to ClE_UserFeature and loads the active ones for a user or a feature on
 * Cl_Connection.Connection.
 */
using System.Collections.Generic;
using System.Linq;
using elmeTia.Utilities.DynamicQueryCreator;
using elmeTia.Utilities.DynamicQueryCreator.BaseManager;
using elmeTia.Utilities.User.Entity;

namespace elmeTia.Utilities.User.Business
{
    public class ClM_UserFeature : ClM_DynamicQueryBaseManager<ClE_UserFeature>
    {
        /// <summary>
        /// As in the attribute-value manager, Id and Active take default column names and the
        /// foreign keys are named explicitly.
        /// </summary>
        protected override Cl_DynamicQueryBuilder<ClE_UserFeature> GetDynamicQueryBuilder()
        {
            var vrlBuilder = new Cl_DynamicQueryCreator<ClE_UserFeature>("tb_usr_UserFeature", "uf", false);

            return vrlBuilder.AddColumn(e => e.Id)
                .AsPrimaryKey()
                .AsIdentity()
                .EndCreateColumn()
                .AddColumn(e => e.FeatureId, "uf_fe_id")
                .EndCreateColumn()
                .AddColumn(e => e.UserId, "uf_us_id")
                .EndCreateColumn()
                .AddColumn(e => e.Active)
                .EndCreateColumn()
                .AddUserInsertColumns()
                .AddUserUpdateColumns()
                .GetDynamicQuery();
        }

        public IEnumerable<ClE_UserFeature> GetUserFeature(int vrpUserId)
        {
            var vrlItems = DynamicQueryBuilder.CreateLoadQuery()
                .Where(x => x.Active, true)
                .Where(x => x.UserId, vrpUserId)
                .ExecuteScript(Cl_Connection.Connection);

            return vrlItems;
        }

        /// <summary>
        /// Builds on GetUserFeature and fills Feature with one ClM_Feature.GetFeature call per row,
        /// returning what Foreach returns.
        /// </summary>
        public IEnumerable<ClE_UserFeature> GetFullUserFeatureData(int vrpUserId)
        {
            var vrlManager=new ClM_Feature();

            return GetUserFeature(vrpUserId)
                .Foreach(x => x.Feature = vrlManager.GetFeature(x.FeatureId));
        }

        /// <summary>
        /// True when any active row points at the feature, so deactivated assignments do not count.
        /// </summary>
        public bool IsFeatureInUse(int vrpFeatureId)
        {
            var vrlItems = DynamicQueryBuilder.CreateLoadQuery()
                .Where(x => x.Active, true)
                .Where(x => x.FeatureId, vrpFeatureId)
                .ExecuteScript(Cl_Connection.Connection);

            return vrlItems.Any();
        }
    }
}
