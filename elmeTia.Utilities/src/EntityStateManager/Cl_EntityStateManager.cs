/*
 * Keeps one snapshot per object so that a later call can roll the object back. SaveState stores a
 * clone made by the clone provider. RestoreState copies the snapshot back into the same instance
 * and then forgets it. SaveState must come before RestoreState, because a restore without a saved
 * snapshot throws Cl_ItemStateNotSavedException. The default constructor uses the reflection-based
 * clone provider.
 */
using System;
using elmeTia.Utilities.ObjectStateManager;
using elmeTia.Utilities.EntityStateManager.CloneProvider;
using elmeTia.Utilities.EntityStateManager.CloneProvider.ReflectionCloneProvider;
using elmeTia.Utilities.EntityStateManager.Utilities;
using System.Collections.Generic;

namespace elmeTia.Utilities.EntityStateManager
{
    public class Cl_EntityStateManager : I_ObjectStateManager
    {
        /// <summary>
        /// Maps each live object to its clone; keys compare with the object's own Equals and
        /// GetHashCode.
        /// </summary>
        private readonly Dictionary<object, object> vrcObjectsList;

        private readonly I_CloneProvider vrcCloneProvider;
        public Cl_EntityStateManager() : this(new Cl_ReflectionCloneProvider())
        { }

        public Cl_EntityStateManager(I_CloneProvider vrpCloneProvider)
        {
            vrcCloneProvider = vrpCloneProvider;
            vrcObjectsList = new Dictionary<object, object>();
        }


        public void SaveState(object vrpObject)
        {
            if (vrpObject==null)
            {
                throw new ArgumentNullException("Do metody SaveState należy przekazać poprawny obiekt o wartości innej nuż null");
            }

            // Cloning runs before the old entry is removed, so if Clone throws, the previous
            // snapshot is kept. Saving again replaces the snapshot.
            object vrlClonedObject = vrcCloneProvider.Clone(vrpObject);
            if (vrcObjectsList.ContainsKey(vrpObject))
            {
                vrcObjectsList.Remove(vrpObject);
            }

            vrcObjectsList.Add(vrpObject, vrlClonedObject);
        }

        public void RestoreState(object vrpObject)
        {
            if (vrpObject==null)
            {
                throw new ArgumentNullException("Do metody RestoreState należy przekazać poprawny obiekt o wartości innej nuż null");
            }

            object vrlOriginalState = null;
            bool vrlIsObjectExisting = vrcObjectsList.TryGetValue(vrpObject,out vrlOriginalState);

            if (vrlIsObjectExisting)
            {
                vrcCloneProvider.RestoreObject(vrpObject, vrlOriginalState);
                // Removed after restoring, so a second RestoreState without a new SaveState
                // throws. If RestoreObject throws, the entry stays.
                vrcObjectsList.Remove(vrpObject);
            }
            else
            {
                throw new Cl_ItemStateNotSavedException();
            }
        }

        public void InjectObjectStateManager(I_ObjectSystemStateManager vrpStateManager)
        {
            if (vrcCloneProvider != null)
            {
                vrcCloneProvider.InjectObjectStateManager(vrpStateManager);
            }
        }
    }
}
