using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using SELRODEX.Kaluza.Model.Properties;

namespace SELRODEX.Kaluza.Model.Utility
{
    /// <summary>
    /// Pair of an enumeration value and its description.
    /// </summary>
    public class EnumerationPair
    {
        /// <summary>
        /// Gets or sets the value.
        /// </summary>
        /// <value>The value.</value>
        public object Value { get; set; }

        /// <summary>
        /// Gets or sets the description.
        /// </summary>
        /// <value>The description.</value>
        public string Description { get; set; }
    }

    /// <summary>
    /// Description Helper for Enum
    /// </summary>
    public static class EnumHelper
    {
        /// <summary>
        /// Descriptions the specified enum value.
        /// </summary>
        /// <param name="eValue">The enum value.</param>
        public static string Description(this Enum eValue)
        {
            // The resource key is "<EnumTypeName>_<MemberName>"; a value with no matching resource
            // returns null for the current UI culture.
            var currentEnumType = eValue.GetType().Name;
            return Resources.ResourceManager.GetString(currentEnumType + @"_" + eValue, CultureInfo.CurrentUICulture);
        }

        /// <summary>
        /// Gets all values and descriptions.
        /// </summary>
        public static IEnumerable<EnumerationPair> GetAllValuesAndDescriptions<TEnum>()
            where TEnum : struct, IConvertible, IComparable, IFormattable
        {
            // The generic constraints cannot restrict TEnum to enums, so the check is made at run
            // time.
            if (!typeof(TEnum).IsEnum)
            {
                throw new ArgumentException("TEnum must be an Enumeration type");
            }

            // ToList makes the list once, so descriptions use the culture in effect at this call,
            // not at a later enumeration.
            return (from Enum e in Enum.GetValues(typeof(TEnum)).Cast<Enum>() select new EnumerationPair { Value = e, Description = e.Description() }).ToList();
        }
    }
}
