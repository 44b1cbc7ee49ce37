/*
 * Reads a DescriptionAttribute text from an enum value.
 */
namespace SharedUtils
{
    using System;
    using System.ComponentModel;
    using System.Reflection;

    public static class MyExtensions
    {
        /// <summary>
        /// Finds the enum field with the value's name and returns the first DescriptionAttribute
        /// text on it, or null when the field has none.
        /// </summary>
        public static string GetDescriptionValue(this Enum value)
        {
            Type type = value.GetType();
            FieldInfo fi = type.GetField(value.ToString());

            DescriptionAttribute[] attributes =
                    (fi.GetCustomAttributes(typeof(DescriptionAttribute), false) as DescriptionAttribute[]);

            return (attributes != null && attributes.Length > 0) ? attributes[0].Description : null;
        }
    }
}
