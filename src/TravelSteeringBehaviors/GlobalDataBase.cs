/*
 * Holds data shared by all steering behaviours of a run, plus a string-keyed store for extra
 * values. Subclasses add their own fields, and callers reach them through As.
 */
using System.Collections.Generic;
using TeltaLix.IntelligentObjects;
using SimioAPI;
using TeltaLix.Types;
using TeltaLix.Algorithms.AStar;

namespace TeltaLix.TravelSteeringBehaviors
{
    public abstract class GlobalDataBase
    {
        public List<LineSegment> Segments { get; set; }
        public ComplexGatewayList ComplexGateways { get; set; }
        public FireList Fires { get; set; }
        public AgentSink AgentSink { get; set; }
        public IPropertyReaders SteeringBehaviorProperties { get; set; }
        public IRandom Random { get; set; }
        /// <summary>
        /// Navigation grid cells per metre.
        /// </summary>
        public double PathFindingResolution { get; set; }
        public int Population { get; set; }
        public PlaceList Places { get; set; }
        public SpatialAStar<PathNode, object> AStar { get; set; }

        /// <summary>
        /// Plain cast: asking for a subclass that this object is not throws InvalidCastException.
        /// </summary>
        public T As<T>() where T : GlobalDataBase
        {
            return (T) this;
        }

        private readonly Dictionary<string, object> datastore = new Dictionary<string, object>();

        public void Set(string key, object value)
        {
            datastore[key] = value;
        }

        public T Get<T>(string key)
        {
            return Get(key, default(T));
        }

        /// <summary>
        /// Returns def when the key is missing or its value is not a T, including a stored null;
        /// Set with an existing key overwrites the value.
        /// </summary>
        public T Get<T>(string key, T def)
        {
            if (datastore.TryGetValue(key, out var value) // why not use an indexer? because it throws an error if key is not found
                && value is T)
                return (T) value;
            return def;
        }
    }
}
