/*
 * Filters serialization by property name. A property is written only when its name is in the
 * include list and not in the ignore list. Every other property gets a ShouldSerialize predicate
 * that always answers false.
 */
namespace TeltaLix.Common.JsonDotNet.CustomContractResolvers
{
    using Newtonsoft.Json.Serialization;
    using System;

    /// <summary>
    /// Serializes only the properties named in <see cref="Properties"/> and not named in
    /// <see cref="IgnoredProperties"/>.
    /// </summary>
    public class PropertiesContractResolver : CustomPropertyContractResolver
    {
        public PropertiesContractResolver(string properties, string ignoredProperties)
        {
            Properties = new PropertiesCollection(properties);
            IgnoredProperties = new PropertiesCollection(ignoredProperties);
        }

        public PropertiesCollection Properties { get; }

        public PropertiesCollection IgnoredProperties { get; }

        protected override Predicate<object> ShouldSerialize(JsonProperty jsonProperty)
        {
            // The ignore list wins, so a name in both lists is not written.
            if (Properties.Contains(jsonProperty.PropertyName) && !IgnoredProperties.Contains(jsonProperty.PropertyName))
            {
                return null;
            }

            return _ => false;
        }
    }
}
