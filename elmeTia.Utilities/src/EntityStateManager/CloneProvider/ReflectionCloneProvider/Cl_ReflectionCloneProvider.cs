using System;
using System.Linq;
using System.Reflection;
using System.Collections.Generic;

namespace elmeTia.Utilities.EntityStateManager.CloneProvider.ReflectionCloneProvider
{
    /// <summary>
    /// Deep clones and restores objects through their writable, non-indexed properties, remembering
    /// which clone came from which collection item.
    /// </summary>
    public class Cl_ReflectionCloneProvider : I_CloneProvider
    {
        /// <summary>
        /// Maps each source collection to a map from its original items to their clones;
        /// RestoreCollection uses it to tell kept items from added ones.
        /// </summary>
        private readonly Dictionary<object, Dictionary<object, object>> vrcObjectDictionary;

        /// <summary>
        /// Manager Kolekcji do Reflectiona, używany m.in w odzyskiwaniu kolekcji obiektu.
        /// </summary>
        private readonly I_ReflectionCollectionManager vrcCollectionManager;
        private readonly I_ReflectionPropertyGetter vrcPropertyGetter;
        private readonly I_ReflectionPropertyChecker vrcPropertyChecker;

        /// <summary>
        /// Konstruktor, domyslnie tworzy usługi potrzebne do poprawnego działania.
        /// </summary>
        public Cl_ReflectionCloneProvider() : this(new Cl_ReflectionCollectionManager(), new Cl_ReflectionPropertyChecker(), new Cl_ReflectionPropertyGetter())
        {
        }

        /// <summary>
        /// Konstruktor, przyjmuje usługi potrzebne do poprawnego działania(tworzone poza obiektem).
        /// 
        /// </summary>
        /// <param name="vrpCollectionManager"></param>
        /// <param name="vrpPropertyChecker"></param>
        /// <param name="vrpPropertyGetter"></param>
        public Cl_ReflectionCloneProvider(I_ReflectionCollectionManager vrpCollectionManager, I_ReflectionPropertyChecker vrpPropertyChecker, I_ReflectionPropertyGetter vrpPropertyGetter)
        {
            vrcPropertyGetter = vrpPropertyGetter;
            vrcPropertyChecker = vrpPropertyChecker;
            vrcCollectionManager = vrpCollectionManager;
            vrcObjectDictionary = new Dictionary<object, Dictionary<object, object>>();
        }

        /// <summary>
        /// Copies the saved state back into the live object in place, so references held elsewhere
        /// keep pointing at the same instance.
        /// </summary>
        public object RestoreObject(object vrpDestinationObject, object vrpSourceObject)
        {
            Type vrlSourceType = vrpSourceObject.GetType();
            PropertyInfo[] vrlSourceProperties = vrcPropertyGetter.GetPropertiesFromType(vrlSourceType);

            foreach (PropertyInfo vrlProperty in vrlSourceProperties)
            {
                if (vrcPropertyChecker.IsWriteable(vrlProperty) && !vrlProperty.GetIndexParameters().Any())
                {
                    if (vrcPropertyChecker.IsValueProperty(vrlProperty))
                    {
                        vrlProperty.SetValue(vrpDestinationObject, vrlProperty.GetValue(vrpSourceObject, null), null);
                    }
                    else
                    {
                        var vrlDestinationPropertyValue = vrlProperty.GetValue(vrpDestinationObject, null);
                        var vrlSourcePropertyValue = vrlProperty.GetValue(vrpSourceObject, null);

                        // Collections are restored in place on the live collection, using the
                        // item map recorded during cloning. A live collection that was not cloned
                        // (the property got another one since) is replaced by the saved copy.
                        if (vrcPropertyChecker.IsCollection(vrlSourcePropertyValue))
                        {
                            if (vrlDestinationPropertyValue != null && vrcObjectDictionary.ContainsKey(vrlDestinationPropertyValue))
                                RestoreCollection(vrlDestinationPropertyValue as IEnumerable<object>);
                            else
                                vrlProperty.SetValue(vrpDestinationObject, vrlSourcePropertyValue, null);
                        }
                        else if (vrcPropertyChecker.IsVirtualProperty(vrlProperty))
                        {
                            vrlProperty.SetValue(vrpDestinationObject, vrlSourcePropertyValue, null);
                        }
                        else if (vrlSourcePropertyValue == null)
                        {
                            vrlProperty.SetValue(vrpDestinationObject, null, null);
                        }
                        else
                        {
                            // Recurses into the live nested object; if that object is null, the
                            // recursive call throws on its property reads.
                            vrlProperty.SetValue(vrpDestinationObject, RestoreObject(vrlDestinationPropertyValue, vrlSourcePropertyValue), null);
                        }
                    }
                }
            }
            return vrpDestinationObject;
        }

        /// <summary>
        /// Wstrzykuje obiekt odpowiedzialny za Undo/Immortalset - tym samym pozwalając implementacji kilonowania odczepić obiekt narzucony przez UnitOfWork.
        /// </summary>
        /// <param name="vrpStateManager"></param>
        public void InjectObjectStateManager(I_ObjectSystemStateManager vrpStateManager)
        {
            if (vrcCollectionManager != null)
            {
                vrcCollectionManager.InjectReflectionObjectStateManager(vrpStateManager); 
            }
        }

        /// <summary>
        /// Metoda dokonuje głębokiego sklonowania obiektu przy pomocy Reflectiona.
        /// </summary>
        /// <param name="vrpSourceObject">Obiekt do sklonowania.</param>
        /// <returns></returns>
        public object Clone(object vrpSourceObject)
        {
            if (vrpSourceObject == null)
            {
                throw new ArgumentNullException("Klonowany obiekt nie może mieć wartości null");
            }

            Type vrlSourceType = vrpSourceObject.GetType();
            PropertyInfo[] vrlSourceProperties = vrcPropertyGetter.GetPropertiesFromType(vrlSourceType);
            // Requires a public parameterless constructor for every cloned type except byte[], or
            // Activator throws.
            object vrlDestinationObject = CreateInstance(vrpSourceObject, vrlSourceType);

            foreach (PropertyInfo vrlSourceProperty in vrlSourceProperties)
            {
                if (vrcPropertyChecker.IsWriteable(vrlSourceProperty) && !vrlSourceProperty.GetIndexParameters().Any())
                {
                    if (vrcPropertyChecker.IsValueProperty(vrlSourceProperty))
                    {
                        vrlSourceProperty.SetValue(vrlDestinationObject, vrlSourceProperty.GetValue(vrpSourceObject, null), null); //Jeśli wartość, to po prostu przekazujemy gotową wartość do nowego obiektu.
                        continue;
                    }

                    object vrlSourcePropertyValue = vrlSourceProperty.GetValue(vrpSourceObject, null);

                    if (vrcPropertyChecker.IsCollection(vrlSourcePropertyValue)) //To kolekcja, musimy zrobić coś więcej, zmemoizować itp.
                    {
                        object clonedCollection = CloneCollection(vrlSourcePropertyValue as IEnumerable<object>); //Kolekcja implementuje IEnumerable, musimy dodać sklonowane obiekty do tej kolekcji.
                        vrlSourceProperty.SetValue(vrlDestinationObject, clonedCollection, null);
                        continue;
                    }

                    // Virtual properties are copied by reference, not cloned, to avoid endless
                    // recursion through back references.
                    if (vrcPropertyChecker.IsVirtualProperty(vrlSourceProperty))//To wirtualna właściwość, tymczasowo(nieskończona rekurencja :)) nie ruszamy jej.
                    {
                        vrlSourceProperty.SetValue(vrlDestinationObject, vrlSourcePropertyValue, null);
                        continue;
                    }

                    if (vrlSourcePropertyValue == null)
                    {
                        vrlSourceProperty.SetValue(vrlDestinationObject, null, null);
                    }
                    else
                    {
                        vrlSourceProperty.SetValue(vrlDestinationObject, Clone(vrlSourcePropertyValue), null);
                    }
                }
            }
            return vrlDestinationObject;
        }

        /// <summary>
        /// Tworzy instancje nowego obiektu - jesli to zwykly byte[], utworz nowy array byte.
        /// </summary>
        /// <param name="vrpObject">Obiekt przekazany jako parametr do sklonowania, potrzebny do spenienia warunku jak wyżej.</param>
        /// <param name="vrpObjectType">Typ, którego obiekt bedzie utworzony</param>
        /// <returns>Nowy utworzony obiekt.</returns>
        private static object CreateInstance(object vrpObject, Type vrpObjectType)
        {
            //Specjalny warunek, konstruktor dla byte[] jako wartosci pojedynczej generuj inny obiekt - enumerable.

            if (vrpObject is byte[])
            {
                return new byte[((vrpObject as byte[]).Length)];
            }
            else
            {
                return Activator.CreateInstance(vrpObjectType);
            }
        }

        /// <summary>
        /// Metoda klonuje kolekcje
        /// </summary>
        /// <param name="vrpCollection">Kolekcja do sklonowania.</param>
        /// <returns>Sklonowana kolekcja.</returns>
        private object CloneCollection(IEnumerable<object> vrpCollection)
        {
            object vrlObject = Activator.CreateInstance(vrpCollection.GetType());
            // The item map is keyed by the original collection instance and made even when the
            // collection is empty, so RestoreObject can tell whether the live object still holds it.
            vrcObjectDictionary[vrpCollection] = new Dictionary<object, object>();

            foreach (var vrlCollectionObject in vrpCollection)
            {
                object vrlClonedObject = Clone(vrlCollectionObject);
                vrcCollectionManager.AddObjectToCollection(vrlObject, vrlClonedObject);

                // Dictionary.Add throws if the same item appears twice in one collection.
                vrcObjectDictionary[vrpCollection].Add(vrlCollectionObject, vrlClonedObject);
            }

            return vrlObject;
        }


        /// <summary>
        /// Metoda dokonuje głębokiego przywrócenia kolekcji obiektów.
        /// </summary>
        /// <param name="vrpDestinationCollection">Kolekcja do przywrócenia.</param>
        private void RestoreCollection(IEnumerable<object> vrpDestinationCollection)
        {
            if (vrpDestinationCollection != null)
            {
                List<object> vrlObjectsToRemove = new List<object>();

                foreach (object vrlCollectionItem in vrpDestinationCollection)
                {
                    if (vrcObjectDictionary.ContainsKey(vrpDestinationCollection))
                    {
                        object vrlCollectionItemInSourceCollection;
                        if (vrcObjectDictionary[vrpDestinationCollection].TryGetValue(vrlCollectionItem, out vrlCollectionItemInSourceCollection))
                        {
                            RestoreObject(vrlCollectionItem, vrlCollectionItemInSourceCollection);
                            // Removing matched entries leaves only items that were removed from
                            // the live collection since the save.
                            vrcObjectDictionary[vrpDestinationCollection].Remove(vrlCollectionItem);
                        }
                        else
                        {
                            vrlObjectsToRemove.Add(vrlCollectionItem);
                        }
                    }
                    else
                    {
                        vrlObjectsToRemove.Add(vrlCollectionItem);
                    }
                }

                // The clones re-added here are the saved copies, not the original instances that
                // were removed.
                if (vrcObjectDictionary.ContainsKey(vrpDestinationCollection) && vrcObjectDictionary[vrpDestinationCollection].Count > 0)
                {
                    foreach (KeyValuePair<object, object> vrlClassObjectPair in vrcObjectDictionary[vrpDestinationCollection])
                    {
                        vrcCollectionManager.AddObjectToCollection(vrpDestinationCollection, vrlClassObjectPair.Value);
                    }
                    vrcObjectDictionary.Remove(vrpDestinationCollection);
                }

                // Removal runs after the loop because changing the collection while enumerating it
                // would throw.
                vrcCollectionManager.RemoveFromCollection(vrpDestinationCollection, vrlObjectsToRemove);
            }      
        }
    }
}
