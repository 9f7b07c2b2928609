using SimioAPI;
using TeltaLix.Types;

namespace TeltaLix.IntelligentObjects
{
    /// <summary>
    /// A goal spot inside a place for one agent, with the path that leads there.
    /// </summary>
    public class PlaceLocation
    {
        public PlaceLocation(FacilityLocation location, AgentPath path)
        {
            Location = location;
            Path = path;
        }

        public FacilityLocation Location { get; }

        public AgentPath Path { get; }
    }

    /// <summary>
    /// The way points of an agent's path, in world coordinates.
    /// </summary>
    public class AgentPath
    {
        private const string Issue = "The \"Path Finding\" behaviour: grid, A*, places and paths";

        public Vector2? First => throw new System.NotImplementedException(Issue);

        public bool TryGetNextVector2(Vector2 current, out Vector2 next) => throw new System.NotImplementedException(Issue);

        public bool TryGetNextIntermediateTarget(Vector2 current, Vector2 last, out Vector2 next) => throw new System.NotImplementedException(Issue);

        public object GetNearestNode(Vector2 current) => throw new System.NotImplementedException(Issue);
    }
}
