using System;
using SimioAPI;

namespace TeltaLix.Extensions
{
    public static class IPropertyReadersExtensions
    {
        /// <summary>
        /// False when no property has that name or its value cannot be read.
        /// </summary>
        public static bool TryGetValue(this IPropertyReaders properties, string name, IExecutionContext context, out double value)
        {
            value = 0;
            var property = properties.GetProperty(name);
            if (property == null)
            {
                return false;
            }

            try
            {
                value = property.GetDoubleValue(context);
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }
    }
}
