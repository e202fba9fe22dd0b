/*
 * Collects one column's settings for a Cl_DynamicQueryCreator. On EndCreateColumn it writes them
 * as a Cl_Column into that creator's list, then returns the creator so the fluent chain continues.
 */
using System.Reflection;

namespace elmeTia.Utilities.DynamicQueryCreator.Fluent
{
    public class Cl_DynamicColumnCreator<T>
    {
        private readonly string vrcColumnName;
        private readonly Cl_DynamicQueryCreator<T> vrcQueryCreator;
        private readonly PropertyInfo vrcProperty;

        /// <summary>
        /// Both flags start false, and no method clears them.
        /// </summary>
        private bool vrcIsIdentity;
        private bool vrcIsPrimaryKey;


        public Cl_DynamicColumnCreator(Cl_DynamicQueryCreator<T> vrpQueryCreator, PropertyInfo vrpProperty, string vrpColumnName)
        {
            vrcProperty = vrpProperty;
            vrcQueryCreator = vrpQueryCreator;
            vrcColumnName = vrpColumnName;
        }

        public Cl_DynamicColumnCreator<T> AsIdentity()
        {
            vrcIsIdentity = true;
            return this;
        }

        public Cl_DynamicColumnCreator<T> AsPrimaryKey()
        {
            vrcIsPrimaryKey = true;
            return this;
        }

        public Cl_DynamicQueryCreator<T> EndCreateColumn()
        {
            // Nothing is added until this runs; calling it twice appends two identical columns.
            vrcQueryCreator.Columns.Add(new Cl_Column()
            {
                IsIdentity = vrcIsIdentity,
                Name = vrcColumnName,
                Property = vrcProperty,
                IsPrimaryKey = vrcIsPrimaryKey,
            });

            return vrcQueryCreator;
        }
    }
}
