/*
 * Collects the settings for entity type T through a fluent chain: the table name, a column prefix,
 * the column-to-property mappings and two user-column flags. It then hands itself to a query
 * builder as I_QueryCreatorProperties. AddColumn returns a column creator whose EndCreateColumn
 * appends to Columns and returns here. So the chain runs AddColumn to EndCreateColumn for each
 * column, then the flag and user setters, then GetDynamicQuery.
 */
using System;
using System.Linq;
using System.Reflection;
using System.Linq.Expressions;

using elmeTia.Utilities.User.Interface;
using System.Collections.Generic;
using elmeTia.Utilities.DynamicQueryCreator.Fluent;

namespace elmeTia.Utilities.DynamicQueryCreator
{
    public class Cl_DynamicQueryCreator<T> : I_QueryCreatorProperties
    {
        /// <summary>
        /// Filled only by Cl_DynamicColumnCreator.EndCreateColumn. The same list instance is
        /// exposed through the interface, so a builder sees columns added later.
        /// </summary>
        internal List<Cl_Column> Columns { get; private set; }

        IEnumerable<Cl_Column> I_QueryCreatorProperties.Columns { get { return Columns; } }

        private I_User vrcCustomUser;


        private readonly string vrcTableName;
        string I_QueryCreatorProperties.TableName { get { return vrcTableName; } }
        
        private readonly string vrcColumnPrefix;
        string I_QueryCreatorProperties.ColumnPrefix { get { return vrcColumnPrefix; } }

        private bool vrcGenerateInsertColumns;
        bool I_QueryCreatorProperties.GenerateInsertColumns { get { return vrcGenerateInsertColumns; } }

        private bool vrcGenerateUpdateColumns;
        bool I_QueryCreatorProperties.GenerateUpdateColumns { get { return vrcGenerateUpdateColumns; } }

        public Cl_DynamicQueryCreator(string vrpTableName, string vrpPrefix, bool vrpIgnoreUserData = false)
        {
            vrcTableName = vrpTableName;
            Columns = new List<Cl_Column>();
            vrcColumnPrefix = vrpPrefix;

            // Appends an underscore when the prefix lacks one: "usr" becomes "usr_", and "usr_"
            // stays as it is. An empty prefix makes Last() throw InvalidOperationException.
            if (vrcColumnPrefix.Last() != '_')
            {
                vrcColumnPrefix += "_";
            }

            // The global user is captured once here. SetCustomUser can still replace it, and
            // without either it stays null.
            if (!vrpIgnoreUserData && Cl_ProgramProperties.IsUserInitialized())
            {
                vrcCustomUser = Cl_ProgramProperties.User;
            }
        }

        public Cl_DynamicColumnCreator<T> AddColumn<U>(Expression<Func<T, U>> vrpFieldSelector, string vrpColumnName)
        {
            Expression vrlSelector = vrpFieldSelector;
            // Takes the lambda body, so x => x.Name yields the member access x.Name. Any other
            // body, such as a method call or arithmetic, throws InvalidOperationException.
            if (vrlSelector is LambdaExpression)
            {
                vrlSelector = ((LambdaExpression)vrlSelector).Body;
            }

            PropertyInfo vrlProperty = null; ;
            switch (vrlSelector.NodeType)
            {
                case ExpressionType.MemberAccess:
                    // A field access passes the switch but fails this cast with
                    // InvalidCastException, so only properties can be mapped.
                    vrlProperty = (PropertyInfo)((MemberExpression)vrlSelector).Member;
                    break;
                default:
                    throw new InvalidOperationException();
            }

            return new Cl_DynamicColumnCreator<T>(this, vrlProperty, vrpColumnName);
        }

        public Cl_DynamicColumnCreator<T> AddColumn<U>(Expression<Func<T, U>> vrpFieldSelector)
        {
            Expression vrlSelector = vrpFieldSelector;
            if (vrlSelector is LambdaExpression)
            {
                vrlSelector = ((LambdaExpression)vrlSelector).Body;
            }

            PropertyInfo vrlProperty = null;;
            switch (vrlSelector.NodeType)
            {
                case ExpressionType.MemberAccess:
                    vrlProperty = (PropertyInfo)((MemberExpression)vrlSelector).Member;
                    break;
                default:
                    throw new InvalidOperationException();
            }

            // The default name is the prefix plus the lower-cased property name: prefix "usr" and
            // property UserId give "usr_userid".
            return new Cl_DynamicColumnCreator<T>(this, vrlProperty, vrcColumnPrefix + vrlProperty.Name.ToLower());
        }

        public Cl_DynamicQueryCreator<T> AddUserInsertColumns()
        {
            vrcGenerateInsertColumns = true;
            return this;
        }

        public Cl_DynamicQueryCreator<T> AddUserUpdateColumns()
        {
            vrcGenerateUpdateColumns = true;
            return this;
        }

        public Cl_DynamicQueryCreator<T> SetCustomUser(I_User vrpUser)
        {
            vrcCustomUser = vrpUser;
            return this;
        }
        
        public Cl_DynamicQueryBuilder<T> GetDynamicQuery()
        {
            // The builder keeps this instance, so later flag or column changes show through it.
            // The user, however, is taken as it is at this call.
            return new Cl_DynamicQueryBuilder<T>(this, vrcCustomUser);
        } 
    }
}
