/*
 * Hands the creator's shared property set to each query type for T. Save and update queries also
 * get the user, while load and delete queries do not. Each Create call makes a new query object.
 */
using elmeTia.Utilities.DynamicQueryCreator.Queries;
using elmeTia.Utilities.User.Interface;


namespace elmeTia.Utilities.DynamicQueryCreator
{
    public class Cl_DynamicQueryBuilder<T>
    {
        private readonly I_QueryCreatorProperties vrcQueryCreatorProperties;
        /// <summary>
        /// May be null when the creator had no user; it is passed unchanged to save and update
        /// queries.
        /// </summary>
        private readonly I_User vrcUser; 

        public Cl_DynamicQueryBuilder(I_QueryCreatorProperties vrpQueryCreatorProperties, I_User vrpUser)
        {
            vrcQueryCreatorProperties = vrpQueryCreatorProperties;
            vrcUser = vrpUser;
        }

        /// <summary>
        /// Returns whatever the properties object exposes; with Cl_DynamicQueryCreator that is its
        /// live column list.
        /// </summary>
        internal System.Collections.Generic.IEnumerable<Cl_Column> GetColumns()
        {
            return vrcQueryCreatorProperties.Columns;
        }

        public Cl_LoadQuery<T> CreateLoadQuery()
        {
            return new Cl_LoadQuery<T>(vrcQueryCreatorProperties);
        }

        public Cl_SaveQuery<T> CreateSaveQuery()
        {
            return new Cl_SaveQuery<T>(vrcQueryCreatorProperties, vrcUser);
        }

        public Cl_UpdateByPrimaryQuery<T> CreateUpdateByPrimaryQuery()
        {
            return new Cl_UpdateByPrimaryQuery<T>(vrcQueryCreatorProperties, vrcUser);
        }

        public Cl_DeleteByPrimaryQuery<T> CreateDeleteByPrimaryQuery()
        {
            return new Cl_DeleteByPrimaryQuery<T>(vrcQueryCreatorProperties);
        }
    }
}
