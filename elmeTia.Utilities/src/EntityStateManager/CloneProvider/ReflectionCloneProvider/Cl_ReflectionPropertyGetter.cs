using System;
using System.Reflection;


namespace elmeTia.Utilities.EntityStateManager.CloneProvider.ReflectionCloneProvider
{
    public class Cl_ReflectionPropertyGetter: I_ReflectionPropertyGetter
    {
        /// <summary>
        /// Pobiera właściwości z konkretnego typu.
        /// </summary>
        /// <param name="vrpType">Typ obiektu.</param>
        /// <returns>Właściwości obiektu.</returns>
        public PropertyInfo[] GetPropertiesFromType(Type vrpType)
        {
            // NonPublic includes private and protected properties, so their values are copied as
            // well.
            return vrpType.GetProperties(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
        }
    }
}
