// Stand-in for SubSonic 2's ActiveRecord, which no package registry serves: the conversion of
// column values that the records read.
using System;
using System.Globalization;

namespace SubSonic.Utilities
{
    public static class Utility
    {
        /// <summary>
        /// Converts a value read from the database to the type of a record's property; a null or
        /// DBNull becomes that type's default.
        /// </summary>
        public static object ChangeType(object value, Type type)
        {
            if (value == null || value is DBNull)
                return type.IsValueType ? Activator.CreateInstance(type) : null;
            Type target = Nullable.GetUnderlyingType(type) ?? type;
            if (target.IsInstanceOfType(value))
                return value;
            if (target == typeof(Guid))
                return value is byte[] ? new Guid((byte[])value) : new Guid(value.ToString());
            return Convert.ChangeType(value, target, CultureInfo.InvariantCulture);
        }
    }
}
