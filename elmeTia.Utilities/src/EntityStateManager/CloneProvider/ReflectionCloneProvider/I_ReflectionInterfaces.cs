/*
 * Splits a reflection-based cloner's work into three contracts: changing collections, listing a
 * type's properties, and classifying a property or object as value, collection, virtual or
 * writable.
 */
using System;
using System.Reflection;

namespace elmeTia.Utilities.EntityStateManager.CloneProvider.ReflectionCloneProvider
{
    public interface I_ReflectionCollectionManager
    {
        void RemoveFromCollection(object vrpDestinationEnumerable, object vrpObjectsToRemove);
        void AddObjectToCollection(object vrpCollection, object vrpClonedObject);
        void InjectReflectionObjectStateManager(I_ObjectSystemStateManager vrpStateManager);
    }

    public interface I_ReflectionPropertyGetter
    {
        PropertyInfo[] GetPropertiesFromType(Type vrpType);
    }

    public interface I_ReflectionPropertyChecker
    {
        bool IsValueProperty(PropertyInfo vrpProperty);
        bool IsCollection(object vrpObject);
        bool IsVirtualProperty(PropertyInfo vrpProperty);
        bool IsWriteable(PropertyInfo vrpProperty);
    }
}
