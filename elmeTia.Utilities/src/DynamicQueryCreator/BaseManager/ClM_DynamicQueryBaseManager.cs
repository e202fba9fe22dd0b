using System.Linq;

namespace elmeTia.Utilities.DynamicQueryCreator.BaseManager
{
    /// <summary>
    /// Base of the managers whose table is described by a Cl_DynamicQueryCreator; the builder is
    /// made once, on first use.
    /// </summary>
    public abstract class ClM_DynamicQueryBaseManager<T>
    {
        private Cl_DynamicQueryBuilder<T> vrcDynamicQueryBuilder;

        protected abstract Cl_DynamicQueryBuilder<T> GetDynamicQueryBuilder();

        protected Cl_DynamicQueryBuilder<T> DynamicQueryBuilder
        {
            get
            {
                if (vrcDynamicQueryBuilder == null)
                    vrcDynamicQueryBuilder = GetDynamicQueryBuilder();
                return vrcDynamicQueryBuilder;
            }
        }

        /// <summary>
        /// Inserts the object while its identity is still unset (default value), otherwise updates
        /// it by its primary key.
        /// </summary>
        public void Save(T vrpObject)
        {
            Cl_Column vrlIdentity = DynamicQueryBuilder.GetColumns().FirstOrDefault(c => c.IsIdentity);
            object vrlId = vrlIdentity == null ? null : vrlIdentity.Property.GetValue(vrpObject, null);

            if (vrlId == null || vrlId.Equals(System.Activator.CreateInstance(vrlId.GetType())))
                DynamicQueryBuilder.CreateSaveQuery().ExecuteScript(Cl_Connection.Connection, vrpObject);
            else
                DynamicQueryBuilder.CreateUpdateByPrimaryQuery().ExecuteScript(Cl_Connection.Connection, vrpObject);
        }
    }
}
