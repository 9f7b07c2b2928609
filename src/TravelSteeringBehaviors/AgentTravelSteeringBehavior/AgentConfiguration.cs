/*
 * Settings handed to the agent definition; of these, AgentGlobalData.Initialize copies only
 * ModelStateMachine into the run's shared data.
 */
using TeltaLix.IntelligentObjects.Agent.SteeringBehavior.Agent.StateMachine;

namespace TeltaLix.TravelSteeringBehaviors.AgentTravelSteeringBehavior
{
    public class AgentConfiguration : ISteeringBehaviorConfiguration
    {
        public double EnvironmentResolution { get; set; }
        public bool EnvironmentModelFullyKnown { get; set; }
        public ModelStateMachine ModelStateMachine { get; set; }
    }
}
