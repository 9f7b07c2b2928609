/*
 * Writes and reads named properties of a Simio model as strings.
 */
using SimioAPI;
using System.Linq;

namespace TeltaLix.Extensions
{
    public static class IModelExtensions
    {
        /// <summary>
        /// Uses the first property whose name matches exactly. When no name matches, the write is
        /// silently skipped.
        /// </summary>
        public static void WriteProperty(this IModel model, string propertyName, string value)
        {
            var property = model.Properties.FirstOrDefault(x => x.Name == propertyName);
            if (property != null)
            {
                property.Value = value;
            }
        }

        /// <summary>
        /// Delegates to the ReadProperty extension on the model's property collection.
        /// </summary>
        public static string ReadProperty(this IModel model, string propertyName)
        {
            return model.Properties.ReadProperty(propertyName);
        }
    }
}
