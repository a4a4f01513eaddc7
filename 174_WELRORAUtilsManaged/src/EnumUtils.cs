using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;

namespace WELRORA.UtilsManaged
{
    public static class EnumUtils
    {
        /// <summary>
        /// The text of an enum member: its [Description], else its name.
        /// </summary>
        public static string stringValueOf(Enum value)
        {
            if (value == null)
                return null;
            var field = value.GetType().GetField(value.ToString());
            var description = field?.GetCustomAttributes(typeof(DescriptionAttribute), false).FirstOrDefault() as DescriptionAttribute;
            return description != null ? description.Description : value.ToString();
        }

        public static IEnumerable<T> EnumToList<T>()
        {
            return Enum.GetValues(typeof(T)).Cast<T>();
        }

        /// <summary>
        /// The number behind an enum value (or any convertible value).
        /// </summary>
        public static T ToIntegral<T>(object value)
        {
            return (T)Convert.ChangeType(value, typeof(T));
        }
    }
}
