/*
 * Draws random numbers from one shared generator, and converts loosely typed values, often text
 * from UI fields, to a requested type. CoerceValue tries the simple cases first: direct
 * assignment, blank nullables, Guid and bool text, enums and blank numbers. After those it tries
 * Convert.ChangeType, and last the type's TypeDescriptor converter.
 */
using System;
using System.ComponentModel;

namespace TeltaLix.Utils
{
    public static class Util
    {
        /// <summary>
        /// The fixed seed means every process gets the same sequence from its first draw.
        /// </summary>
        private static readonly Random rnd = new Random(seed);
        private const int seed = 326589;

        /// <summary>
        /// Computes a random integer based on a uniform distribution.
        /// </summary>
        public static int GetRandomInt(int minValue, int maxValue)
        {
            // maxValue is exclusive, as in Random.Next, so (1, 4) yields 1, 2 or 3.
            return rnd.Next(minValue, maxValue);
        }

        public static int GetRandomInt(int maxValue)
        {
            return rnd.Next(maxValue);
        }

        public static double GetRandomDouble(double minValue, double maxValue)
        {
            if (minValue > maxValue)
            {
                throw new ArgumentOutOfRangeException("minValue", "maxValue must be greater than minValue");
            }

            var distance = maxValue - minValue;

            // NextDouble lies in [0, 1), so the result lies in [minValue, maxValue). For example,
            // 2 and 5 with a draw of 0.5 give 0.5 * 3 + 2 = 3.5.
            return rnd.NextDouble() * distance + minValue;
        }

        public static double GetRandomDouble(double maxValue)
        {
            if (maxValue < 0)
            {
                throw new ArgumentOutOfRangeException("maxValue", "maxValue must be positive");
            }

            return rnd.NextDouble() * maxValue;
        }

        public static double GetRandomDouble()
        {
            return rnd.NextDouble();
        }

        public static Type GetPropertyType(Type propertyType)
        {
            var type = propertyType;
            // int? becomes int; any other type is returned unchanged.
            if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(Nullable<>))
                return Nullable.GetUnderlyingType(type);
            return type;
        }

        public static object CoerceValue(Type desiredType, Type valueType, object oldValue, object value)
        {
            if (desiredType.IsAssignableFrom(valueType))
            {
                return value;
            }

            if (desiredType.IsGenericType)
            {
                if (desiredType.GetGenericTypeDefinition() == typeof(Nullable<>))
                {
                    if (value == null) return null;
                    // Null or blank text for a nullable target gives null, not a conversion error.
                    if (valueType.Equals(typeof(string)) && Convert.ToString(value) == string.Empty) return null;
                }
            }

            // From here on a nullable target is handled as its underlying type.
            desiredType = GetPropertyType(desiredType);

            //handle: Guid empties in UI
            if (desiredType == typeof(System.Guid) && valueType.Equals(typeof(string)))
            {
                if (value == null || string.IsNullOrEmpty(value.ToString()))
                {
                    return System.Guid.Empty;
                }
            }

            //handle: checkboxes return null instead False
            if (desiredType == typeof(bool) && valueType.Equals(typeof(string)))
            {
                if (value == null || string.IsNullOrEmpty(value.ToString()))
                {
                    return false;
                }

                // The text is upper-cased and looked up as a slash-delimited token, so "yes" or
                // "1" gives true, and any text not in the list, such as "no", gives false.
                return
                    "/EIN/AN/ON/JA/J/YES/Y/BITTE/.T./TRUE/1/!/OK/JAWOHL/JO/SI/OUI/".Contains(
                        "/" + value.ToString().ToUpper() + "/");
            }

            //enum
            if (desiredType.IsEnum &&
                (valueType.Equals(typeof(string)) || Enum.GetUnderlyingType(desiredType).Equals(valueType)))
                return Enum.Parse(desiredType, value.ToString());

            // Blank text for a number becomes 0 before conversion.
            if ((desiredType.IsPrimitive || desiredType.Equals(typeof(decimal))) && valueType.Equals(typeof(string)) &&
                string.IsNullOrEmpty((string)value))
                value = 0;

            //regular convert
            try
            {
                // A string target uses ToString, which works for values that IConvertible does not
                // cover.
                if (desiredType.Equals(typeof(string)) && value != null)
                {
                    return value.ToString();
                }

                return Convert.ChangeType(value, desiredType);
            }
            catch
            {
                // If no converter accepts the value's type, the original conversion exception is
                // rethrown.
                var converter = TypeDescriptor.GetConverter(desiredType);
                if (converter != null && converter.CanConvertFrom(valueType))
                    return converter.ConvertFrom(value);

                throw;
            }
        }

        public static D CoerceValue<D>(Type valueType, object oldValue, object value)
        {
            // The result is cast to D, so a null result throws when D is a non-nullable value
            // type.
            return (D)CoerceValue(typeof(D), valueType, oldValue, value);
        }
    }
}
