namespace TeltaLix.Common.JsonDotNet.CustomContractResolvers
{
    using Newtonsoft.Json;
    using Newtonsoft.Json.Serialization;
    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.Globalization;
    using System.Linq;
    using System.Reflection;
    using System.Runtime.Serialization;

    /// <summary>
    /// Base contract resolver that lets derived classes decide, per property, whether it is serialized.
    /// </summary>
    public abstract class CustomPropertyContractResolver : DefaultContractResolver
    {
        /// <summary>
        /// The returned predicate becomes JsonProperty.ShouldSerialize, which Json.NET calls with
        /// the object being serialized. Returning null attaches no check, so the property is always
        /// written.
        /// </summary>
        protected abstract Predicate<object> ShouldSerialize(JsonProperty jsonProperty);
        protected override JsonProperty CreateProperty(MemberInfo member, MemberSerialization memberSerialization)
        {
            // The base property must be built first so that the predicate is attached to a fully
            // configured JsonProperty. This runs when the contract is created, not on every
            // serialization.
            var property = base.CreateProperty(member, memberSerialization); property.ShouldSerialize = this.ShouldSerialize(property); return property;
        }
    }
    /// <summary>
    /// Represents a collection of properties, each unique element being separated by a space or comma character.
    /// </summary>
    public class PropertiesCollection : HashSet<string>
    {
        /// <summary>
        /// Comma, space and tab are the only separators, so a newline stays inside one entry.
        /// </summary>
        private const char CommaSeparator = ',';
        private const char SpaceSeparator = ' ';
        private const char TabSeparator = '\t';

        /// <summary>
        /// Initializes an empty instance of the <see cref="PropertiesCollection"/> class.
        /// </summary>
        public PropertiesCollection() : base(StringComparer.OrdinalIgnoreCase) { }

        /// <summary>
        /// Initializes a new instance of the <see cref="PropertiesCollection"/> class
        /// from the specified <paramref name="collection"/>.
        /// </summary>
        /// <param name="collection">Collection to extract unique properties from.</param>
        public PropertiesCollection(IEnumerable<string> collection)
          : base(collection, StringComparer.OrdinalIgnoreCase) { }

        /// <summary>
        /// Initializes a new instance of the <see cref="PropertiesCollection"/>
        /// class from the specified list of <paramref name="properties"/>.
        /// </summary>
        /// <param name="properties">The properties.</param>
        /// <exception cref="ArgumentNullException"><paramref name="properties"/> is <c>null</c>.</exception>
        public PropertiesCollection(string properties)
          : base(ParseProperties(properties), StringComparer.OrdinalIgnoreCase) { }

        /// <summary>
        /// This constructor is needed so the set, with its ISerializable base, can be deserialized.
        /// </summary>
        protected PropertiesCollection(SerializationInfo info, StreamingContext context)
          : base(info, context) { }

        /// <summary>
        /// Adds a new property (or properties) to this instance. Adding multiple properties to this instance is specified
        /// either using comma or space characters.
        /// </summary>
        /// <param name="item">Property (or list of properties) to add.</param>
        /// <returns>A value indicating whether the operation succeeded.</returns>
        /// <exception cref="ArgumentNullException"><paramref name="item"/> is <c>null</c>.</exception>
        public new bool Add(string item) => ParseProperties(item).Aggregate(false, (current, property) => current | base.Add(property));

        /// <summary>
        /// Gets a comma-separated representation of this instance.
        /// </summary>
        /// <returns>A string comma-separated representation of this instance.</returns>
        public override string ToString() => string.Join(CommaSeparator.ToString(CultureInfo.InvariantCulture), this);

        /// <summary>
        /// Input like "Name, Speed\tId" gives Name, Speed and Id. The empty pieces between adjacent
        /// separators are dropped. With the case-insensitive comparer, "name" and "Name" count as
        /// one entry.
        /// </summary>
        private static IEnumerable<string> ParseProperties(string properties)
        {
            // This method does not use yield, so a null argument throws at the call rather than on
            // first enumeration.
            if (properties == null) { throw new ArgumentNullException(nameof(properties)); }
            // Where is deferred, but every caller enumerates it straight away through the set's
            // constructor or Add.
            return properties.Split(CommaSeparator, SpaceSeparator, TabSeparator).Where(p => !string.IsNullOrWhiteSpace(p));
        }
    }
    public enum PropertyMatchMode
    {
        Name, NameAndType
    }
}
