using System;

namespace PELBETOR.Common
{
    public static class Extensions
    {
        public static bool IsNull(this object obj) => obj == null;

        public static bool IsNotNull(this object obj) => obj != null;

        /// <summary>The integral and floating types and decimal.</summary>
        public static bool IsNumericType(this Type type)
        {
            TypeCode code = Type.GetTypeCode(type);
            return !type.IsEnum && code >= TypeCode.SByte && code <= TypeCode.Decimal;
        }

        public static bool IsDateTimeType(this Type type) => type == typeof(DateTime);
    }
}
