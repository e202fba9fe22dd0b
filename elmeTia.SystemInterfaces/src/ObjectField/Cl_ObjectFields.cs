/*
 * Exposes the properties of a wrapped object by name. The public properties of the static type T
 * are listed once at construction. The indexer reads or writes a listed property through
 * PropertyInfo and falls back to Type.InvokeMember for names not in that list.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Reflection;

namespace elmeTia.SystemInterfaces.ObjectField
{
    public class Cl_ObjectFields<T> : I_ObjectField where T : class
    {
        public Cl_ObjectFields(T vrpObject)
        {
            vrcObject = vrpObject;
            vrcProperties = GetObjectProperties();
        }

        /// <summary>
        /// Called from the constructor, so an override runs before the derived class's constructor
        /// body and cannot rely on fields set there.
        /// </summary>
        protected virtual List<PropertyInfo> GetObjectProperties()
        {
            return typeof(T).GetProperties().ToList();
        }

        public object this[string vrpName]
        {
            get
            {
                var myProp = vrcProperties.SingleOrDefault(x => x.Name == vrpName);

                if (myProp != null)
                {
                    return myProp.GetValue(vrcObject, null);
                }
                else
                {
                    // On this path any null result raises ArgumentException, including a property
                    // whose value is null.
                    return InvokeProperty(vrpName, BindingFlags.GetProperty);
                }
            }
            set
            {
                var myProp = vrcProperties.SingleOrDefault(x => x.Name == vrpName);

                if (myProp != null)
                {
                    myProp.SetValue(vrcObject, value, null);
                }
                else
                {
                    // Passes false because a property set returns null, which would otherwise
                    // raise ArgumentException.
                    InvokeProperty(vrpName, BindingFlags.SetProperty, new[] { value }, false);
                }

            }
        }

        private object InvokeProperty(string vrpName, BindingFlags vrpBindingFlag, object[] vrpValue = null, bool vrptrhrowException = true)
        {
            var myValue = typeof(T).InvokeMember(vrpName, vrpBindingFlag, null, vrcObject, vrpValue);

            if (myValue != null)
            {
                return myValue;
            }
            else if (vrptrhrowException)
            {
                throw new ArgumentException("Brak właściwości o podanej nazwie.");
            }

            return null;
        }

        readonly IEnumerable<PropertyInfo> vrcProperties;
        readonly T vrcObject;
    }
}
