using System;
using System.Collections.Generic;
using System.Linq;
using SimioAPI;
using TeltaLix.Extensions;
using TeltaLix.TravelSteeringBehaviors;
using TeltaLix.Types;
using TeltaLix.Utils;

namespace TeltaLix.IntelligentObjects
{
    /// <summary>
    /// An area of the facility that agents are sent to, read from a facility object: its bounds
    /// are the object's footprint, its weight the property "Weight", its parent the place named by
    /// "ParentPlace". A sink place is made from the AgentSink and holds the agents leaving.
    /// </summary>
    public class Place
    {
        private readonly GlobalDataBase data;
        private readonly IIntelligentObject intelligentObject;
        private readonly List<AgentBase> agents = new List<AgentBase>();
        private readonly List<Place> subPlaces = new List<Place>();
        private readonly Dictionary<AgentBase, PlaceLocation> locations = new Dictionary<AgentBase, PlaceLocation>();

        public Place(IExecutionContext executionContext, IIntelligentObject intelligentObject, GlobalDataBase data)
        {
            this.intelligentObject = intelligentObject;
            this.data = data;
            var location = intelligentObject.Location;
            var size = intelligentObject.Size;
            Bounds = new Bounds(location.X - size.Length / 2, location.Z - size.Width / 2, location.X + size.Length / 2, location.Z + size.Width / 2);
        }

        public Place(IExecutionContext executionContext, AgentSink sink, GlobalDataBase data) : this(executionContext, sink.IntelligentObject, data)
        {
            IsSinkPlace = true;
        }

        public string Name => intelligentObject.ObjectName;

        public string ParentPlace => intelligentObject.Properties.ReadProperty("ParentPlace");

        public Place Parent { get; private set; }

        public IReadOnlyList<Place> SubPlaces => subPlaces;

        public bool IsSinkPlace { get; }

        public Bounds Bounds { get; }

        public IReadOnlyList<AgentBase> Agents => agents;

        public void AddSubPlace(Place place)
        {
            place.Parent = this;
            subPlaces.Add(place);
        }

        public bool Contains(AgentBase agent) => agents.Contains(agent);

        public void Add(AgentBase agent) => agents.Add(agent);

        public void Remove(AgentBase agent)
        {
            agents.Remove(agent);
            locations.Remove(agent);
        }

        /// <summary>
        /// The weight with which agents draw this place; a sink place is weighted by its leave rate.
        /// </summary>
        public double GetDistribution(DateTime time)
        {
            return IsSinkPlace ? data.AgentSink.GetLeaveRate(time) : intelligentObject.Properties.ReadDouble("Weight", 0);
        }

        /// <summary>
        /// The agent's goal spot in this place: a random walkable spot, chosen once while the agent
        /// belongs to the place, with the A* path from where the agent is. False when no path leads there.
        /// </summary>
        public bool TryGetLocation(AgentBase agent, out PlaceLocation location)
        {
            if (!locations.TryGetValue(agent, out location))
            {
                var goal = GetRandomLocation();
                location = RecomputePath(agent, agent.Location.ToVector2(), new PlaceLocation(new FacilityLocation(goal.X, goal.Y, goal.Z), null));
            }

            return location.Path.First.HasValue;
        }

        /// <summary>
        /// The same goal spot with a new path from the given point; a path without way points when
        /// the goal cannot be reached.
        /// </summary>
        public PlaceLocation RecomputePath(AgentBase agent, Vector2 from, PlaceLocation location)
        {
            var aStar = data.AStar;
            var goal = location.Location.ToVector2();
            var nodes = aStar.Search(from, goal, null);
            var points = nodes == null ? Enumerable.Empty<Vector2>() : nodes.Skip(1).Take(nodes.Count - 2).Select(aStar.ToWorld).Concat(new[] { goal });
            var result = new PlaceLocation(location.Location, new AgentPath(points, 0.5 / aStar.Resolution));
            locations[agent] = result;
            return result;
        }

        /// <summary>
        /// A random point inside the place that lies in a walkable cell of the navigation grid, or
        /// the place's centre when none was hit.
        /// </summary>
        public Vector3 GetRandomLocation()
        {
            for (var i = 0; i < 100; i++)
            {
                var point = new Vector2(Util.GetRandomDouble(Bounds.MinX, Bounds.MaxX), Util.GetRandomDouble(Bounds.MinZ, Bounds.MaxZ));
                if (data.AStar?.ToNode(point)?.IsWalkable(null) ?? true)
                {
                    return new Vector3(point.X, intelligentObject.Location.Y, point.Y);
                }
            }

            return intelligentObject.Location.ToVector3();
        }

        public bool Equals(IIntelligentObject other) => other != null && other.ObjectName == Name;

        public bool Equals(IIntelligentObjectRuntimeData other) => other != null && other.GetElementTypeName() == Name;

        public override string ToString() => Name;
    }

    /// <summary>
    /// The same area as <see cref="Place"/>, read from objects of type "ComplexGateway".
    /// </summary>
    public class ComplexGateway : Place
    {
        public ComplexGateway(IExecutionContext executionContext, IIntelligentObject intelligentObject, GlobalDataBase data) : base(executionContext, intelligentObject, data)
        {
        }

        public ComplexGateway(IExecutionContext executionContext, AgentSink sink, GlobalDataBase data) : base(executionContext, sink, data)
        {
        }

        public string ParentComplexGateway => ParentPlace;

        public bool IsSinkComplexGateway => IsSinkPlace;

        public void AddSubComplexGateway(ComplexGateway complexGateway) => AddSubPlace(complexGateway);
    }
}
