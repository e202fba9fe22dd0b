/*
 * Stores and reads program parameters through the base parameter store. The ParameterData tags on
 * I_inMobilusParameters map typed properties to stored keys. Init registers each tagged property
 * as a nullable parameter. The generic members resolve a property lambda to its key before
 * touching the store, and reads convert the stored value to the property's type.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using elmeTia.Utilities.Log;
using elmeTia.Utilities.Log.ExceptionHandler;
using elmeTia.Utilities.Parameter;
using elmeTia.Utilities.Parameter.Utilities;
using elmeTia.Utilities.Utilities;
using inMobilus.Common.Parameter.Interface;
using inMobilus.Common.Parameter.Attribute;
using elmeTia.Utilities.Exceptions;
using System.Reflection;
using System.Linq.Expressions;

namespace inMobilus.Common.Parameter
{
    public class inMobilusParameters : Cl_ParameterBase
    {
        public inMobilusParameters(I_LicenseDetails vrpLicense) : base(vrpLicense.ProgramId)
        {
        }

        protected override void Init()
        {
            IEnumerable<PropertyInfo> vrlParameters = typeof(I_inMobilusParameters).GetProperties();
            
            foreach (PropertyInfo vrlParameter in vrlParameters)
            {
                // SingleOrDefault yields null for an untagged property, which is then skipped, and
                // throws if a property carries more than one ParameterData.
                object vrlAttributeData = vrlParameter.GetCustomAttributes(true)
                                                      .Where(x => x.GetType() == typeof(ParameterData))
                                                      .SingleOrDefault();
                
                if (vrlAttributeData != null)
                {
                    ParameterData x = vrlAttributeData as ParameterData;
                    // Every parameter is registered as allowing null with the Void default type,
                    // and the attribute's DefaultValue is not used.
                    InitAllowNullParam(x.Name, x.Description, E_DefaultValueType.Void);
                }
            }
        }

        public string GetParameterName<T>(Expression<Func<I_inMobilusParameters, T>> vrpValue)
        {
            // The lambda must be a direct property access such as x => x.IsDevelop. Any other body
            // makes an as-cast yield null and the call throws. An untagged property gives an empty
            // name.
            object obj = ((vrpValue.Body as MemberExpression).Member as PropertyInfo).GetCustomAttributes(true)
                                                                                     .Where(x => x.GetType() == typeof(ParameterData))
                                                                                     .SingleOrDefault();

            if (obj != null)
            {
                return (obj as ParameterData).Name;
            }

            return string.Empty;
        }

        public T GetParameterValue<T>(Expression<Func<I_inMobilusParameters, T>> vrpProperty)
        {
            object obj = ((vrpProperty.Body as MemberExpression).Member as PropertyInfo).GetCustomAttributes(true)
                                                                                     .Where(x => x.GetType() == typeof(ParameterData))
                                                                                     .SingleOrDefault();
            
            if (obj != null)
            {
                ParameterData attributeData = obj as ParameterData;
                
                // A missing stored value yields default(T): null for int?, false for bool and 0
                // for int. Both branches of the conditional produce that same default.
                if (attributeData == null || base[attributeData.Name] == null)
                {
                    return default(T) == null ? default(T) : (T)Convert.ChangeType(default(T), typeof(T));
                }

                // For int? the target type becomes int, because Convert.ChangeType cannot convert
                // to a Nullable type directly; the boxed int result is then cast to int?.
                var vrlUnderlyingType = Nullable.GetUnderlyingType(typeof(T)) ?? typeof(T);
                
                return (T)Convert.ChangeType(base[attributeData.Name], vrlUnderlyingType);
            }

            // This line is reached only for an untagged property. Convert.ChangeType returns null
            // here for reference types and throws for value types.
            return (T) Convert.ChangeType(null, typeof(T));
        }

        public void SetValue<T>(Expression<Func<I_inMobilusParameters, T>> vrpProperty, object vrpValue)
        {
            object obj = ((vrpProperty.Body as MemberExpression).Member as PropertyInfo).GetCustomAttributes(true)
                                                                                     .Where(x => x.GetType() == typeof(ParameterData))
                                                                                     .SingleOrDefault();

            if (obj != null)
            {
                ParameterData attributeData = obj as ParameterData;
                // The value is stored as given, without conversion to the property's type, and an
                // untagged property leaves the store unchanged.
                this[attributeData.Name] = vrpValue;
            }
        }
    }
}
