// Stand-in for the simulation host: property definitions a plug-in defines, and the readers it gets.
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using SimioAPI;
using SimioAPI.Extensions;

namespace HostStandIn
{
    public class Unit : IUnit
    {
        public TimeUnit Time { get; set; } = TimeUnit.Hours;
        public LengthUnit Length { get; set; } = LengthUnit.Meters;
    }

    public class PropertyDefinition : IExpressionPropertyDefinition
    {
        public string Name { get; set; }
        public string DefaultValue { get; set; }
        public string Description { get; set; }
        public bool Required { get; set; }
        public string DisplayName { get; set; }
        public bool Visible { get; set; } = true;
        public SimioUnitType UnitType { get; set; }
        public IUnit DefaultUnit { get; } = new Unit();

        public IUnit GetDefaultUnit(IPropertyDefinitions definitions) => DefaultUnit;

        /// <summary>
        /// A value given in the default unit, in the host's base unit (hours for time).
        /// </summary>
        public double ToBaseUnit(double value)
        {
            if (UnitType != SimioUnitType.Time)
            {
                return value;
            }

            switch (DefaultUnit.Time)
            {
                case TimeUnit.Seconds:
                    return value / 3600;
                case TimeUnit.Minutes:
                    return value / 60;
                default:
                    return value;
            }
        }
    }

    public class PropertyDefinitions : List<PropertyDefinition>, IPropertyDefinitions
    {
        public IPropertyDefinition AddExpressionProperty(string name, string defaultValue)
        {
            var definition = new PropertyDefinition { Name = name, DefaultValue = defaultValue };
            Add(definition);
            return definition;
        }
    }

    /// <summary>
    /// An element's property values: the defined ones with their defaults, then the values the
    /// model file gives (which may name properties the plug-in did not define).
    /// </summary>
    public class PropertyReaders : IPropertyReaders
    {
        private readonly Dictionary<string, PropertyReader> readers = new Dictionary<string, PropertyReader>();

        public PropertyReaders(ModelRun run, IEnumerable<PropertyDefinition> definitions, Dictionary<string, string> values)
        {
            foreach (var definition in definitions)
            {
                readers[definition.Name] = new PropertyReader(run, definition, definition.DefaultValue);
            }

            foreach (var value in values)
            {
                readers[value.Key] = new PropertyReader(run, readers.TryGetValue(value.Key, out var known) ? known.Definition : null, value.Value);
            }
        }

        public IPropertyReader GetProperty(string name) => readers.TryGetValue(name, out var reader) ? reader : null;
    }

    public class PropertyReader : IExpressionPropertyReader, IIntelligentObjectReferencePropertyReader
    {
        private readonly ModelRun run;

        public PropertyReader(ModelRun run, PropertyDefinition definition, string value)
        {
            this.run = run;
            Definition = definition;
            Value = value;
        }

        public PropertyDefinition Definition { get; }

        public string Value { get; }

        public double GetDoubleValue(IExecutionContext context)
        {
            var value = double.Parse(Value, NumberStyles.Float, CultureInfo.InvariantCulture);
            return Definition?.ToBaseUnit(value) ?? value;
        }

        /// <summary>
        /// The run-time object the value names; null for an unknown name.
        /// </summary>
        public IIntelligentObjectRuntimeData GetIntelligentObjectReference(IExecutionContext context)
        {
            return run.Objects.FirstOrDefault(x => x.HierarchicalDisplayName == Value);
        }
    }
}
