/*
 * Declares an action run on an agent through a steering object, with Reset and IsEmpty flags.
 */
using TeltaLix.TravelSteeringBehaviors;

namespace TeltaLix.IntelligentObjects.Agent.SteeringBehavior.Agent.Actions
{
    public interface ISimioAgentAction
    {
        void Execute(ISteering steering, AgentBase agent);
        bool Reset { get; }
        bool IsEmpty { get; }
    }
}
