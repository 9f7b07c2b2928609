/*
 * Shared-data type for Pong; it declares no members of its own.
 */
namespace TeltaLix.TravelSteeringBehaviors.PongTravelSteeringBehavior
{
    public class PongGlobalData : GlobalDataBase
    {
    }
}
