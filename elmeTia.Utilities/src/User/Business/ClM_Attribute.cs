/*
 * Reads user attributes and their values. ClM_Attribute maps tb_usr_Attribute and fetches one
 * attribute by Id. ClM_AttributeValue maps tb_usr_AttributeValue and fetches either one value by
 * Id or all values of an attribute through the av_at_id column. Every query runs on the shared
 * Cl_Connection.Connection.
 */
using System.Collections.Generic;
using System.Linq;
using elmeTia.Utilities.DynamicQueryCreator;
using elmeTia.Utilities.DynamicQueryCreator.BaseManager;
using elmeTia.Utilities.User.Entity;

namespace elmeTia.Utilities.User.Business
{
    public class ClM_Attribute : ClM_DynamicQueryBaseManager<ClE_Attribute>
    {
        protected override Cl_DynamicQueryBuilder<ClE_Attribute> GetDynamicQueryBuilder()
        {
            // Only Id and Name are mapped. Id is the identity primary key.
            return new Cl_DynamicQueryCreator<ClE_Attribute>("tb_usr_Attribute", "at", true)
                .AddColumn(e => e.Id).AsPrimaryKey().AsIdentity().EndCreateColumn()
                .AddColumn(e => e.Name).EndCreateColumn()
                .GetDynamicQuery();
        }

        /// <summary>
        /// Returns null when no row has this Id. SingleOrDefault throws if more than one row
        /// matches.
        /// </summary>
        public ClE_Attribute GetAttribute(int vrpAttributeId)
        {
            return DynamicQueryBuilder.CreateLoadQuery()
                .Where(x => x.Id, vrpAttributeId)
                .ExecuteScript(Cl_Connection.Connection)
                .SingleOrDefault();
        }
    }

    public class ClM_AttributeValue : ClM_DynamicQueryBaseManager<ClE_AttributeValue>
    {
        protected override Cl_DynamicQueryBuilder<ClE_AttributeValue> GetDynamicQueryBuilder()
        {
            // AttributeId is mapped explicitly to av_at_id, the column that GetAttributeValues
            // filters on.
            return new Cl_DynamicQueryCreator<ClE_AttributeValue>("tb_usr_AttributeValue", "av", true)
                .AddColumn(e => e.Id).AsPrimaryKey().AsIdentity().EndCreateColumn()
                .AddColumn(e => e.AttributeId, "av_at_id").EndCreateColumn()
                .AddColumn(e => e.Value).EndCreateColumn()
                .GetDynamicQuery();
        }

        /// <summary>
        /// Returns null when no row has this Id, and throws if more than one row matches.
        /// </summary>
        public ClE_AttributeValue GetAttributeValue(int vrpAttributeValueId)
        {
            return DynamicQueryBuilder.CreateLoadQuery()
                .Where(x => x.Id, vrpAttributeValueId)
                .ExecuteScript(Cl_Connection.Connection)
                .SingleOrDefault();
        }

        /// <summary>
        /// Filters on AttributeId rather than Id, so any number of rows can match, and the sequence
        /// is returned without SingleOrDefault.
        /// </summary>
        public IEnumerable<ClE_AttributeValue> GetAttributeValues(int vrpAttributeId)
        {
            return DynamicQueryBuilder.CreateLoadQuery()
                .Where(x => x.AttributeId, vrpAttributeId)
                .ExecuteScript(Cl_Connection.Connection);
        }
    }
}
