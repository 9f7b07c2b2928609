/*
 * Runs the agent's current action with the given steering. It then clears the action if its Reset
 * flag is set, so such actions run once while others run again each step.
 */
using TeltaLix.IntelligentObjects.Agent.SteeringBehavior.Agent.Actions;
using TeltaLix.IntelligentObjects.Agent.SteeringBehavior.Agent.StateMachine;

namespace TeltaLix.IntelligentObjects.Agent.SteeringBehavior.Agent
{
    public class SimioActor
    {
        private readonly AgentBase agent;

        public SimioActor(AgentBase agent)
        {
            this.agent = agent;
        }

        public void Execute(ISteering steering)
        {
            agent.CurrentAction.Execute(steering, agent);
            if (agent.CurrentAction.Reset)
            {
                agent.CurrentAction = null;
            }
        }
    }
}
