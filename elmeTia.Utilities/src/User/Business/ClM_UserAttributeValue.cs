/*
 * Maps user-attribute-value rows to ClE_UserAttributeValue through a fluent column definition and
 * offers queries over them. Every query here filters on Active = true and runs on
 * Cl_Connection.Connection. The full-data loader attaches the attribute, attribute value and user
 * to each row through their own managers. The in-use checks tell whether an attribute, or one of
 * its values, is still assigned to any user.
 */
using System.Collections.Generic;
using System.Linq;
using elmeTia.Utilities.DynamicQueryCreator;
using elmeTia.Utilities.DynamicQueryCreator.BaseManager;
using elmeTia.Utilities.User.Entity;

namespace elmeTia.Utilities.User.Business
{
    public class ClM_UserAttributeValue : ClM_DynamicQueryBaseManager<ClE_UserAttributeValue>
    {
        protected override Cl_DynamicQueryBuilder<ClE_UserAttributeValue> GetDynamicQueryBuilder()
        {
            var vrlBuilder = new Cl_DynamicQueryCreator<ClE_UserAttributeValue>("tb_usr_UserAttributeValue", "uav", false);

            // Id and Active use the builder's default column names; the foreign keys are named
            // explicitly.
            return vrlBuilder.AddColumn(e => e.Id)
                .AsPrimaryKey()
                .AsIdentity()
                .EndCreateColumn()
                .AddColumn(e => e.AttributeId, "uav_at_id")
                .EndCreateColumn()
                .AddColumn(e => e.AttributeValueId, "uav_av_id")
                .EndCreateColumn()
                .AddColumn(e => e.UserId, "uav_us_id")
                .EndCreateColumn()
                .AddColumn(e => e.Active)
                .EndCreateColumn()
                .AddUserInsertColumns()
                .AddUserUpdateColumns()
                .GetDynamicQuery();
        }

        public IEnumerable<ClE_UserAttributeValue> GetUserAttributeValuesFullData(int vrpUserId)
        {
            var vrlAttManager = new ClM_Attribute();
            var vrlValueManager = new ClM_AttributeValue();
            var vrlUserManager = new ClM_ElmeTiaUser();
            // The user is loaded once before the query, even when no rows come back, and the same
            // object is shared by every row. Attribute and value are fetched with one call per
            // row.
            var vrlUser=vrlUserManager.UserGet(vrpUserId);
            var vrlItems = DynamicQueryBuilder.CreateLoadQuery()
                .Where(x => x.Active, true)
                .Where(x => x.UserId, vrpUserId)
                .ExecuteScript(Cl_Connection.Connection);

            vrlItems.Foreach(x => x.UserAttribute = vrlAttManager.GetAttribute(x.AttributeId));
            vrlItems.Foreach(x => x.AttributeValue = vrlValueManager.GetAttributeValue(x.AttributeValueId));
            vrlItems.Foreach(x => x.User = vrlUser);

            return vrlItems;
        }

        public bool IsAttributeValueInUse(int vrpAttributeValueId)
        {
            var vrlItems = DynamicQueryBuilder.CreateLoadQuery()
                .Where(x=>x.Active,true)
                .Where(x => x.AttributeValueId, vrpAttributeValueId)
                .ExecuteScript(Cl_Connection.Connection);

            return vrlItems.Any();
        }

        /// <summary>
        /// Checks through the attribute's values. With no values it returns false without querying;
        /// otherwise the load is filtered by the set of their ids.
        /// </summary>
        public bool IsAttributeInUse(int vrpAttributeId)
        {
            var manager = new ClM_AttributeValue();
            var vrlAttributeValues = manager.GetAttributeValues(vrpAttributeId);
            if (vrlAttributeValues.Any())
            {
                var vrlItems = DynamicQueryBuilder.CreateLoadQuery()
                .Where(x => x.Active, true)
                .Where(x => x.AttributeValueId, vrlAttributeValues.Select(x => x.Id))
                .ExecuteScript(Cl_Connection.Connection);

                return vrlItems.Any();
            }

            return false;
        }
    }
}
