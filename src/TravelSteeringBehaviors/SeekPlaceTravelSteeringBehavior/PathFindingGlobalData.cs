/*
 * Shared-data type for path finding; it declares no members of its own.
 */
using TeltaLix.Algorithms.AStar;

namespace TeltaLix.TravelSteeringBehaviors.SeekPlaceTravelSteeringBehavior
{
    public class PathFindingGlobalData : GlobalDataBase
    {
    }
}
