/*
 * Extension method that returns the text of an enum value's Description attribute, or its ToString
 * name when the value has none.
 */
using System;
using System.ComponentModel;
using System.Linq;
using System.Reflection;

namespace Talvevan.EZZone.UI.Infrastructure.Utility
{
    public static class EnumerationHelper
    {
        public static string GetDescription(this Enum targetEnum)
        {
            // GetField returns null for values with no matching field, such as undefined numbers,
            // and ?. then makes description null so the name is returned.
            DescriptionAttribute description = targetEnum.GetType()
                .GetField(targetEnum.ToString())?.GetCustomAttributes(typeof(DescriptionAttribute), false)
                .FirstOrDefault() as DescriptionAttribute;
            if (description == null)
            {
                return targetEnum.ToString();
            }
            return description.Description;
        }
    }
}
