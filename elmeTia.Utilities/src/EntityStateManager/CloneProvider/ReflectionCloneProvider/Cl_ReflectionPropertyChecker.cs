using System;
using System.Reflection;
using System.Collections.Generic;

namespace elmeTia.Utilities.EntityStateManager.CloneProvider.ReflectionCloneProvider
{
    /// <summary>
    /// Classifies properties for the reflection cloner into values, collections, virtual references
    /// and writable ones.
    /// </summary>
    public class Cl_ReflectionPropertyChecker : I_ReflectionPropertyChecker
    {
        /// <summary>
        /// Sprawdza czy dana właściwość jest wartością. Jeśli nie jest to sprawdzamy czy jest referencją w kolejnych metodach.
        /// ( jeśli właściwość nie jest referencją to jednocześnie nie może implementować interfejsu I_Enumerable czy być właściwością wirtualną.)
        /// </summary>
        /// <param name="vrpProperty">Właściwość obiektu</param>
        /// <returns>True jesli obiekt jest warotością lub stringiem, false w innym przypadku.</returns>
        public bool IsValueProperty(PropertyInfo vrpProperty)
        {
            // IsEnum is already covered by IsValueType; string is added because it is immutable
            // and can be shared as is.
            return (vrpProperty.PropertyType.IsValueType || vrpProperty.PropertyType.IsEnum || vrpProperty.PropertyType == typeof(string));
        }

        /// <summary>
        /// Sprawdza czy obiekt jest kolekcją.
        /// </summary>
        /// <param name="vrpObject">Obiekt do sprawdzenia.</param>
        /// <returns>True jeśli jest kolekcją, w innym przypadku false.</returns>
        public bool IsCollection(object vrpObject)
        {
            // Only collections of reference types match, since IEnumerable<object> covariance
            // excludes value types such as List<int> or byte[].
            return (vrpObject is IEnumerable<object>);
        }

        /// <summary>
        /// Sprawdza czy właściwość jest wirtualna.
        /// </summary>
        /// <param name="vrpProperty">Właściwość do sprawdzenia.</param>
        /// <returns>True jeśli właściwość jest wirtualną, w innym przypadku false.</returns>
        public bool IsVirtualProperty(PropertyInfo vrpProperty)
        {
            // A property is virtual only if every accessor is virtual; a property with no
            // accessors counts as virtual.
            bool vrlIsVirtual = true;

            if (vrpProperty==null)
            {
                throw new ArgumentException("Właściwość nie istnieje");
            }
                foreach (var vrlAccessor in vrpProperty.GetAccessors())
                {
                    if (!vrlAccessor.IsVirtual)
                    {
                        vrlIsVirtual = false;
                    }
                }

            return vrlIsVirtual;
        }

        /// <summary>
        /// Sprawdza czy właściwość ma uprawnienia do zapisu.
        /// </summary>
        /// <param name="vrpProperty">Właściwość obiektu.</param>
        /// <returns>True jeśli właściwość ma atrybut zapisu, w innym przypadku false.</returns>
        public bool IsWriteable(PropertyInfo vrpProperty)
        {
            return vrpProperty.CanWrite;
        }
    }
}
