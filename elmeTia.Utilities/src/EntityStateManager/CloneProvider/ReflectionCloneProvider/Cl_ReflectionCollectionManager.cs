using System;
using System.Linq;
using System.Reflection;
using System.Collections; 
using System.Collections.Generic;

namespace elmeTia.Utilities.EntityStateManager.CloneProvider.ReflectionCloneProvider
{
    /// <summary>
    /// Adds and removes collection items by calling the collection's own Add and Remove methods
    /// through reflection.
    /// </summary>
    public class Cl_ReflectionCollectionManager : I_ReflectionCollectionManager
    {
        private I_ObjectSystemStateManager vrcObjectStateManager;
        /// <summary>
        /// Usuwa elementy z kolekcji.
        /// </summary>
        /// <param name="vrpDestinationEnumerable">Obiekt implementujacy IEnumerable, z ktorego bedziemy usuwac elementy.</param>
        /// <param name="vrpObjectsToRemove">Elementy do usunięcia.</param>
        public void RemoveFromCollection(object vrpDestinationEnumerable, object vrpObjectsToRemove)
        {
            IEnumerable<object> vrlObjectsToRemove = vrpObjectsToRemove as IEnumerable<object>;

            if (vrlObjectsToRemove == null)
            {
                throw new ArgumentException("Obiekt elementów do usunięcia musi implementować interfejs IEnumerable");
            }
            else
            {
                // With nothing to remove, the Remove method is not looked up at all.
                if (vrlObjectsToRemove.Any())
                {
                    // GetMethod throws AmbiguousMatchException if the type has more than one
                    // public Remove overload.
                    MethodInfo vrcRemoveMethod = vrpDestinationEnumerable.GetType().GetMethod("Remove");

                    // Collections without a Remove method are left unchanged and the items are not
                    // detached.
                    if (vrcRemoveMethod != null)
                    {
                        foreach (object vrlObjectToRemove in vrlObjectsToRemove)
                        {
                            vrcRemoveMethod.Invoke(vrpDestinationEnumerable, new object[] { vrlObjectToRemove });
                            if (vrcObjectStateManager != null)
                            {
                                // Each removed item is also detached through the injected manager,
                                // if one was set, so the unit of work stops tracking it.
                                vrcObjectStateManager.RemoveObjectFromSystem(vrlObjectToRemove);
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Dodaje nowy obiekt do kolekcji.
        /// </summary>
        /// <param name="vrpCollection">Kolekcja do dodania.</param>
        /// <param name="vrpClonedObject">Element do dodania.</param>
        public void AddObjectToCollection(object vrpCollection, object vrpClonedObject)
        {
            // A collection without a public Add method silently receives nothing.
            MethodInfo vrlAddMethodInfo = vrpCollection.GetType().GetMethod("Add");
            if (vrlAddMethodInfo != null)
            {
                vrlAddMethodInfo.Invoke(vrpCollection, new object[] { vrpClonedObject });
            }
        }

        /// <summary>
        /// Wstrzykuje obiekt odpowiedzialny za Undo/Immortalset - tym samym pozwalając implementacji Reflection... odczepić obiekt narzucony przez UnitOfWork.
        /// </summary>
        /// <param name="vrpStateManager"></param>
        public void InjectReflectionObjectStateManager(I_ObjectSystemStateManager vrpStateManager)
        {
            vrcObjectStateManager = vrpStateManager;
        }
    }
}
