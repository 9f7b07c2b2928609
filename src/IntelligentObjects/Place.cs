using System;
using System.Collections.Generic;
using SimioAPI;
using TeltaLix.Extensions;
using TeltaLix.TravelSteeringBehaviors;
using TeltaLix.Types;

namespace TeltaLix.IntelligentObjects
{
    /// <summary>
    /// An area of the facility that agents are sent to, read from a facility object: its bounds
    /// are the object's footprint, its weight the property "Weight", its parent the place named by
    /// "ParentPlace". A sink place is made from the AgentSink and holds the agents leaving.
    /// </summary>
    public class Place
    {
        private readonly IExecutionContext executionContext;
        private readonly GlobalDataBase data;
        private readonly IIntelligentObject intelligentObject;
        private readonly List<AgentBase> agents = new List<AgentBase>();
        private readonly List<Place> subPlaces = new List<Place>();

        public Place(IExecutionContext executionContext, IIntelligentObject intelligentObject, GlobalDataBase data)
        {
            this.executionContext = executionContext;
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

        public void Remove(AgentBase agent) => agents.Remove(agent);

        /// <summary>
        /// The weight with which agents draw this place; a sink place is weighted by its leave rate.
        /// </summary>
        public double GetDistribution(DateTime time)
        {
            return IsSinkPlace ? data.AgentSink.GetLeaveRate(time) : intelligentObject.Properties.ReadDouble("Weight", 0);
        }

        public bool TryGetLocation(AgentBase agent, out PlaceLocation location) => throw new NotImplementedException(AgentPathIssue);

        public PlaceLocation RecomputePath(AgentBase agent, Vector2 from, PlaceLocation location) => throw new NotImplementedException(AgentPathIssue);

        public Vector3 GetRandomLocation() => throw new NotImplementedException(AgentPathIssue);

        private const string AgentPathIssue = "The \"Path Finding\" behaviour: grid, A*, places and paths";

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
