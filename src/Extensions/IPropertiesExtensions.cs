using System.Globalization;
using System.Linq;
using SimioAPI;

namespace TeltaLix.Extensions
{
    public static class IPropertiesExtensions
    {
        /// <summary>
        /// Null when no property has that name.
        /// </summary>
        public static string ReadProperty(this IProperties properties, string name)
        {
            return properties.FirstOrDefault(x => x.Name == name)?.Value;
        }

        /// <summary>
        /// The property's value as an invariant number; the default when it is missing or not a number.
        /// </summary>
        public static double ReadDouble(this IProperties properties, string name, double defaultValue)
        {
            return double.TryParse(properties.ReadProperty(name), NumberStyles.Float, CultureInfo.InvariantCulture, out var value) ? value : defaultValue;
        }
    }
}
