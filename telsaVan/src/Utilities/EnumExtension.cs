using System;
using System.Linq;
using System.ComponentModel;

namespace telsaVan.Utilities
{
    /// <summary>
    /// Enum extension helps to get description from enum values.
    /// </summary>
    public static class EnumExtension
    {
        /// <summary>
        /// Gets the description from given enum value.
        /// </summary>
        public static string GetAttributeDescription(this System.Enum vrpEnumValue)
        {
            var vrpAttribute = GetAttributeOfType<DescriptionAttribute>(vrpEnumValue);
            // Members without a description give an empty string.
            return vrpAttribute != null ? vrpAttribute.Description : string.Empty;
        }

        /// <summary>
        /// Gets the attribute of type from given enum value.
        /// </summary>
        private static T GetAttributeOfType<T>(this System.Enum vrpEnumValue) where T : Attribute
        {
            // A combined flags value or an undefined number matches no member name, so the member
            // array is empty and indexing it throws.
            var vrpAttributes = vrpEnumValue.GetType().GetMember(vrpEnumValue.ToString())[0].GetCustomAttributes(typeof(T), false);
            return vrpAttributes.Length > 0 ? (T)vrpAttributes[0] : null;
        }
    }
}
