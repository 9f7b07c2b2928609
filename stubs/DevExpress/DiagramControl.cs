// Plain stand-in for DevExpress.XtraDiagram's diagram control (not served here): the items of a chart
// and loading them from a plain XML document (format in the README).
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Xml.Linq;

namespace DevExpress.XtraDiagram
{
    public class DiagramItem
    {
        /// <summary>The control the item was loaded into.</summary>
        public DiagramControl Diagram { get; internal set; }

        /// <summary>The container holding the item; null at the top level.</summary>
        public DiagramItem ParentItem { get; internal set; }
    }

    /// <summary>An item that holds other items.</summary>
    public interface IDiagramContainer
    {
        List<DiagramItem> Items { get; }
    }

    /// <summary>An item that joins two items.</summary>
    public interface IDiagramConnector
    {
        DiagramItem BeginItem { get; set; }
        DiagramItem EndItem { get; set; }
    }

    public class DiagramConnector : DiagramItem, IDiagramConnector
    {
        public DiagramItem BeginItem { get; set; }
        public DiagramItem EndItem { get; set; }
    }

    public class DiagramControl : IDisposable
    {
        private static readonly Dictionary<string, Type> ItemTypes = new Dictionary<string, Type> { [nameof(DiagramConnector)] = typeof(DiagramConnector) };

        /// <summary>Top-level items.</summary>
        public List<DiagramItem> Items { get; } = new List<DiagramItem>();

        /// <summary>Lets documents name the item type by its class name.</summary>
        public static void RegisterItemType(Type type)
        {
            ItemTypes[type.Name] = type;
        }

        /// <summary>
        /// Reads &lt;Diagram&gt; with nested &lt;Item Type="..."&gt; elements. Every other attribute or
        /// child element sets the item's property of that name; "Begin" and "End" name a connector's
        /// items by their "Id"; the &lt;Item&gt; children of a container are its items.
        /// </summary>
        public void LoadDocument(Stream stream)
        {
            var byId = new Dictionary<string, DiagramItem>();
            var connections = new List<Tuple<IDiagramConnector, string, string>>();
            Items.AddRange(XDocument.Load(stream).Root.Elements("Item").Select(x => Load(x, null, byId, connections)));
            foreach (var connection in connections)
            {
                connection.Item1.BeginItem = connection.Item2 == null ? null : byId[connection.Item2];
                connection.Item1.EndItem = connection.Item3 == null ? null : byId[connection.Item3];
            }
        }

        private DiagramItem Load(XElement element, DiagramItem parent, Dictionary<string, DiagramItem> byId, List<Tuple<IDiagramConnector, string, string>> connections)
        {
            var typeName = (string)element.Attribute("Type");
            if (typeName == null || !ItemTypes.TryGetValue(typeName, out var type))
            {
                throw new InvalidDataException($"Unknown diagram item type '{typeName}'.");
            }

            var item = (DiagramItem)Activator.CreateInstance(type);
            item.Diagram = this;
            item.ParentItem = parent;
            var values = element.Attributes().Where(x => x.Name != "Type").Select(x => Tuple.Create(x.Name.LocalName, x.Value))
                .Concat(element.Elements().Where(x => x.Name != "Item").Select(x => Tuple.Create(x.Name.LocalName, x.Value)));
            foreach (var value in values.Where(x => x.Item1 != "Begin" && x.Item1 != "End"))
            {
                var property = type.GetProperty(value.Item1) ?? throw new InvalidDataException($"{typeName} has no property '{value.Item1}'.");
                property.SetValue(item, TypeDescriptor.GetConverter(property.PropertyType).ConvertFromInvariantString(value.Item2));
            }

            var id = (string)element.Attribute("Id") ?? (string)element.Element("Id");
            if (id != null)
            {
                byId[id] = item;
            }

            if (item is IDiagramConnector connector)
            {
                connections.Add(Tuple.Create(connector, (string)element.Attribute("Begin"), (string)element.Attribute("End")));
            }

            if (item is IDiagramContainer container)
            {
                container.Items.AddRange(element.Elements("Item").Select(x => Load(x, item, byId, connections)));
            }

            return item;
        }

        public virtual void Dispose()
        {
            Items.Clear();
        }
    }
}
