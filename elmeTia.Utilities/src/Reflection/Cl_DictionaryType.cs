using System;
using System.Collections.Generic;
using System.Linq;

namespace elmeTia.Utilities.Reflection
{
	/// <summary>
	/// Class that is used in dictionaries in form binding
	/// </summary>
	public class Cl_DictionaryType : I_DictionaryType
	{
		/// <summary>
		/// Create class with type name and value
		/// </summary>
		/// <param name="vrpTypeValue">
		/// Value of the field
		/// </param>
		/// <param name="vrpTypeName">
		/// Name of the field
		/// </param>
		public Cl_DictionaryType(Int32 vrpTypeValue, String vrpTypeName)
		{
			TypeValue = vrpTypeValue;
			TypeName = vrpTypeName;
		}

		/// <summary>
		/// Wraps each key/value pair as TypeValue and TypeName. The sequence is lazy, so it is
		/// built on each enumeration and reflects the dictionary's contents at that time.
		/// </summary>
		public static IEnumerable<Cl_DictionaryType> GetDictionaryTypeFromDictionary(IDictionary<Int32, String> vrpDictionary)
		{
			return vrpDictionary.Select(c => new Cl_DictionaryType(c.Key, c.Value));
		}

		/// <summary>
		/// Value of the type
		/// </summary>
		public Int32 TypeValue { get; private set; }

		/// <summary>
		/// Name of the type
		/// </summary>
		public String TypeName { get; private set; }
	}
}
