using System.Collections.Generic;
using System.Linq;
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
    /// The way points of an agent's path in world coordinates (X and facility Z), the goal last.
    /// A way point counts as reached within the tolerance, half a grid cell.
    /// </summary>
    public class AgentPath
    {
        private readonly List<Vector2> points;
        private readonly double tolerance;

        public AgentPath(IEnumerable<Vector2> points, double tolerance)
        {
            this.points = points.ToList();
            this.tolerance = tolerance;
        }

        public Vector2? First => points.Count > 0 ? points[0] : (Vector2?)null;

        /// <summary>
        /// The way point after the one nearest to the agent; false when that one is the goal.
        /// </summary>
        public bool TryGetNextVector2(Vector2 current, out Vector2 next)
        {
            var index = NearestIndex(current) + 1;
            next = index > 0 && index < points.Count ? points[index] : default(Vector2);
            return index > 0 && index < points.Count;
        }

        /// <summary>
        /// The first way point after the nearest one that the agent has not reached yet; the target
        /// it was heading for is skipped once reached.
        /// </summary>
        public bool TryGetNextIntermediateTarget(Vector2 current, Vector2 last, out Vector2 next)
        {
            var index = NearestIndex(current) + 1;
            while (index > 0 && index < points.Count && (points[index].Distance(current) < tolerance || (points[index] == last && last.Distance(current) < 2 * tolerance)))
            {
                index++;
            }

            next = index > 0 && index < points.Count ? points[index] : default(Vector2);
            return index > 0 && index < points.Count;
        }

        /// <summary>
        /// Null for a path without way points.
        /// </summary>
        public Vector2? GetNearestNode(Vector2 current)
        {
            var index = NearestIndex(current);
            return index < 0 ? (Vector2?)null : points[index];
        }

        private int NearestIndex(Vector2 current)
        {
            var result = -1;
            for (var i = 0; i < points.Count; i++)
            {
                if (result < 0 || points[i].Distance(current) <= points[result].Distance(current))
                {
                    result = i;
                }
            }

            return result;
        }
    }
}
