using System;
using System.Collections.Generic;
using System.Reflection;
using System.Linq;

namespace elmeTia.Utilities.Reflection
{
	/// <summary>
	/// Class is responsible for reflection management
	/// </summary>
	public static class Cl_ReflectionManager
	{
		/// <summary>
		/// Create dictionary from type with variables as keys and values
		/// </summary>
		/// <param name="vrpType">
		/// Type to use in dictionary create
		/// </param>
		/// <returns></returns>
		public static Dictionary<String, String> CreateDictionaryFromVariables(Type vrpType)
		{
			Dictionary<String, String> retVal = new Dictionary<String, String>();
			// GetFields without flags returns public fields only. The field name is passed as the
			// target, and GetValue ignores the target for static fields. Key and value are both
			// the field's value as text, so two fields with equal values make Add throw
			// ArgumentException.
			FieldInfo[] fields = vrpType.GetFields();
			foreach (FieldInfo info in fields)
			{
				retVal.Add(info.GetValue(info.Name).ToString(), info.GetValue(info.Name).ToString());
			}

			return retVal;
		}

		/// <summary>
		/// Create list from fields of type <see cref="Cl_DictionaryType"/> declared in given type
		/// </summary>
		/// <param name="vrpType">
		/// Type to use in dictionary create
		/// </param>
		/// <returns>
		/// <see cref="List{T}"/> of <see cref="Cl_DictionaryType"/>
		/// </returns>
		public static List<Cl_DictionaryType> CreateListDictionaryTypeFromClass(Type vrpType)
		{
			List<Cl_DictionaryType> retVal = new List<Cl_DictionaryType>();
			FieldInfo[] fields = vrpType.GetFields();
			foreach (FieldInfo info in fields)
			{
				// Matching is by simple type name, so a subclass of Cl_DictionaryType is not
				// picked up.
				if (info.FieldType.Name.Equals("Cl_DictionaryType"))
					retVal.Add((Cl_DictionaryType) info.GetValue(info.Name));
			}

			return retVal;
		}

		/// <summary>
		/// Create dictionary from fields of given type that implement interface <see cref="I_DictionaryType"/>
		/// </summary>
		/// <param name="vrpType">
		/// Type to use in dictionary create
		/// </param>
		/// <returns>
		/// <see cref="Dictionary{TKey, TValue}"/>
		/// </returns>
		public static Dictionary<Int32, String> CreateDictionaryFromIDictionaryType(Type vrpType)
		{
			Dictionary<Int32, String> retVal = new Dictionary<Int32, String>();

			FieldInfo[] fields = vrpType.GetFields();
			foreach (FieldInfo info in fields)
			{
				// Any field whose type is I_DictionaryType or implements it is read. A null field
				// value makes the next line throw NullReferenceException, and a repeated TypeValue
				// makes Add throw ArgumentException.
				if (typeof(I_DictionaryType).IsAssignableFrom(info.FieldType))
				{
					I_DictionaryType value = info.GetValue(vrpType) as I_DictionaryType;
					retVal.Add(value.TypeValue, value.TypeName);
				}
			}

			return retVal;
		}
	}
}
