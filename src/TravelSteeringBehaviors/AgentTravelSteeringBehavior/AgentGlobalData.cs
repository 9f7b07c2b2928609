/*
 * Run-wide shared data for agents, which adds the model state machine taken from the configuration
 * each time Initialize is called.
 */
using TeltaLix.IntelligentObjects.Agent.SteeringBehavior.Agent.StateMachine;

namespace TeltaLix.TravelSteeringBehaviors.AgentTravelSteeringBehavior
{
    public class AgentGlobalData : GlobalDataBase
    {
        public ModelStateMachine ModelStateMachine { get; private set; }
        public void Initialize(AgentConfiguration configuration)
        {
            ModelStateMachine = configuration.ModelStateMachine;
        }
    }
}
