/*
 * Unwraps Nullable<T>, then returns true only for the eleven integral and floating-point type
 * codes, so int? and decimal give true while bool, char, string and DateTime give false.
 */
using System;

namespace elmeTia.Utilities.DynamicQueryCreator
{
    /// <summary>
    /// Tells whether a property type (or its nullable form) is a number.
    /// </summary>
    public class Cl_NumericTypeChecker
    {
        public bool IsNumericType(Type vrpType)
        {
            Type vrlType = Nullable.GetUnderlyingType(vrpType) ?? vrpType;
            // GetTypeCode reports an enum's underlying integer code, so enums are refused before
            // the switch.
            if (vrlType.IsEnum)
                return false;

            switch (Type.GetTypeCode(vrlType))
            {
                case TypeCode.Byte:
                case TypeCode.SByte:
                case TypeCode.Int16:
                case TypeCode.UInt16:
                case TypeCode.Int32:
                case TypeCode.UInt32:
                case TypeCode.Int64:
                case TypeCode.UInt64:
                case TypeCode.Single:
                case TypeCode.Double:
                case TypeCode.Decimal:
                    return true;
                default:
                    return false;
            }
        }
    }
}
