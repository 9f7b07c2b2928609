using SimioAPI;

namespace TeltaLix.Utils
{
    public static class PropertyUtilities
    {
        /// <summary>
        /// False when there is no reader or its value is not above zero.
        /// </summary>
        public static bool TryGetPositiveDoubleValue(IPropertyReader reader, IExecutionContext context, out double value)
        {
            value = reader?.GetDoubleValue(context) ?? 0;
            return value > 0;
        }
    }
}
